/*
 * Per-level bests, starting at a 5:59 finish time and -1 for releases and score.
 */
using System;

namespace Gymnast
{
    public class LevelRecord
    {
        public TimeSpan mFinishTime = new TimeSpan( 0, 5, 59 );
        public int mMinReleases = -1;
        public int mBestScore = -1;

        public LevelRecord()
        {
        }
    }
}
