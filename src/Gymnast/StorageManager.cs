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
        public static void clearAll()
        {

        }

        public static string Path { get { return mPath; } }
    }
}
