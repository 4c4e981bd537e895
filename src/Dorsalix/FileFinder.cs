/*
 * Builds a full path by joining a relative path onto the title's storage location.
 */
using Microsoft.Xna.Framework.Storage;

namespace Dorsalix
{
    public static class FileFinder
    {
        public static string getFullPathTo(string local)
        {
            return System.IO.Path.Combine(StorageContainer.TitleLocation, local);
        }
    }
}
