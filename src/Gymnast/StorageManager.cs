using System.IO;
using Dorsalix;

namespace Gymnast
{
    static class StorageManager
    {
        static string mPath;

        /// <summary>
        /// The title argument is unused; saves always go to a UserFiles folder found through
        /// FileFinder, created if absent.
        /// </summary>
        public static bool init(string titlename)
        {
            mPath = FileFinder.getFullPathTo("UserFiles");
            if (!Directory.Exists(mPath))
                Directory.CreateDirectory(mPath);

            // Always reports success; a failure to create the folder throws instead.
            return true;
        }

        public static void saveAndKeep()
        {

        }
        public static void saveAndClose()
        {

        }
        /// <summary>
        /// Removes everything saved under UserFiles (records, replays, levels) and the records
        /// held in memory; the folder itself stays, ready for new saves.
        /// </summary>
        public static void clearAll()
        {
            foreach (string dir in Directory.GetDirectories(mPath))
                Directory.Delete(dir, true);
            foreach (string file in Directory.GetFiles(mPath))
                File.Delete(file);
            LevelRecords.Records.Clear();
        }

        public static string Path { get { return mPath; } }
    }
}
