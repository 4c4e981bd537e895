/*
 * Writes debug lines to a text file that is created, replacing any earlier file, the first time
 * the class is used.
 */
using System.IO;

namespace Dorsalix
{
    static class Logger
    {
        static StreamWriter mFile;

        static Logger()
        {
            mFile = File.CreateText(FileFinder.getFullPathTo("debugLog.txt"));
        }

        public static void writeString(string s)
        {
            mFile.WriteLine(s);
            // Flushing after every line puts it on disk at once rather than leaving it in the
            // writer's buffer.
            mFile.Flush();
        }

        public static StreamWriter Stream { get { return mFile; } }
    }
}
