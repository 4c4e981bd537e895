/*
 * Times numbered code sections with one shared static list of stopwatches. A caller brackets a
 * region with startCodeSection and stopCodeSection using the same index. printResults then formats
 * each section's total time, call count and mean time per call. Sections are created on their
 * first start and stay in the list for the whole program; reset only zeroes them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace Dorsalix
{
    public static class Profiler
    {
        public class CodeSection
        {
            public void start()
            {
                mStopwatch.Start();
            }

            public void stop()
            {
                mStopwatch.Stop();
                // Calls are counted on stop, not on start. The stopwatch keeps adding time across
                // every start/stop pair until reset.
                ++mCallCount;
            }

            public void reset()
            {
                mStopwatch.Reset();
                mCallCount = 0;
            }

            public long CallCount { get { return mCallCount; } }
            public long TotalElapsedMS { get { return mStopwatch.ElapsedMilliseconds; } }
            /// <summary>
            /// This is the mean over counted calls: 30 ms total over 4 calls gives 7.5. With no
            /// calls it is 0/0 in float, which gives NaN rather than throwing.
            /// </summary>
            public float AverageMS { get { return (float)mStopwatch.ElapsedMilliseconds / (float)mCallCount; } }

            private Stopwatch mStopwatch = new Stopwatch();
            private long mCallCount = 0;
        }

        public static void startCodeSection(int index)
        {
            // A section is created only when index equals the current count, so indices must first
            // be used in order 0, 1, 2. A higher unused index has no entry, and the list indexer
            // throws ArgumentOutOfRangeException.
            if (CodeSections.Count == index)
            {
                CodeSections.Add(new CodeSection());
            }

            CodeSections[index].start();
        }

        public static void stopCodeSection(int index)
        {
            CodeSections[index].stop();
        }

        public static string printResults()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("=== ////Profiler RESULTS ===\n");

            for (int i = 0; i < CodeSections.Count; ++i)
            {
                sb.Append(printCodeSection(i));
            }

            sb.Append("================================\n");

            return sb.ToString();
        }

        /// <summary>
        /// Every section stays in the list, so existing indices remain valid; only timers and
        /// counts go back to zero.
        /// </summary>
        public static void reset()
        {
            for (int i = 0; i < CodeSections.Count; ++i)
            {
                CodeSections[i].reset();
            }
        }

        public static string printCodeSection(int index)
        {
            // This produces, for example, "CodeSection 0  AverageMS 7.5  TotalMS 30  Called 4
            // times" with a trailing newline.
            return  "CodeSection " + index + "  AverageMS " + CodeSections[index].AverageMS +
                    "  TotalMS " + CodeSections[index].TotalElapsedMS +
                    "  Called " + CodeSections[index].CallCount + " times\n";
        }

        public static int CodeSectionCount { get { return CodeSections.Count; } }

        private static List<CodeSection> CodeSections = new List<CodeSection>();
    }
}
