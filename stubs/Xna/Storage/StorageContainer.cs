// A stand-in for StorageContainer of XNA Framework 3.1 (only the title location is used).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// Storage locations of the game.
    /// </summary>
    public sealed class StorageContainer
    {
        private StorageContainer()
        {
        }

        /// <summary>
        /// The folder the game's exe runs from.
        /// </summary>
        public static string TitleLocation
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
        }
    }
}
