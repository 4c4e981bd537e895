/*
 * Maps names to font content paths, loading each SpriteFont on the first getFont for that name and
 * caching it. Every addFont call replaces the single shared ContentManager, so all fonts load
 * through the one passed last, and at least one addFont must come before any getFont. unloadAll
 * only drops the cached references, so the next getFont for a name loads it again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Gymnast
{
    static class SpriteFontManager
    {
        private static ContentManager mContent;

        private struct FontData
        {
            public string contentString;
            public SpriteFont font;

        }

        private static Dictionary<string, FontData> mFontDictionary = new Dictionary<string, FontData>();

        /// <summary>
        /// Registering an existing name overwrites its path and discards any cached font.
        /// </summary>
        public static void addFont(string name, string contentPath, ContentManager c)
        {
            FontData f = new FontData();
            f.contentString = contentPath;
            f.font = null;

            mFontDictionary[name] = f;
            mContent = c;
        }

        /// <summary>
        /// Returns null for a name that was never added.
        /// </summary>
        public static SpriteFont getFont(string name)
        {
            if (mFontDictionary.ContainsKey(name))
            {
                FontData f = mFontDictionary[name];
                if (f.font == null)
                {
                    f.font = mContent.Load<SpriteFont>(f.contentString);
                    // f is a copy of the struct, so the loaded font must be stored back for the
                    // cache to keep it.
                    mFontDictionary[name] = f;
                }

                return f.font;
            }

            return null;
        }

        public static void unloadAll()
        {
            // The keys are copied first, since writing an entry back ends an enumeration.
            List<string>.Enumerator e = new List<string>(mFontDictionary.Keys).GetEnumerator();
            while (e.MoveNext())
            {
                FontData f = mFontDictionary[e.Current];
                if (f.font != null)
                {
                    // FontData is a struct, so the cleared copy is written back.
                    f.font = null;
                    mFontDictionary[e.Current] = f;
                }
            }
        }
    }
}
