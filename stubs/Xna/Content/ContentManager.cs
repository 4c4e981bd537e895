// A stand-in for ContentManager of XNA Framework 3.1: it reads placeholder files (PNG textures,
// .spritefont descriptions, .fx effects) from <TitleLocation>/<RootDirectory> instead of built
// .xnb assets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Loads each asset once by name and keeps it.
    /// </summary>
    public class ContentManager
    {
        /// <summary>
        /// Finds each asset as the file with its name and any extension under TitleLocation and
        /// RootDirectory, taking the ordinally first match, builds a texture, font or effect from
        /// it, and caches the result under the name with backslashes turned into slashes.
        /// </summary>
        private Dictionary<string, object> loaded = new Dictionary<string, object>();

        /// <summary>
        /// The service provider is ignored here, even null, unlike XNA's ContentManager, which
        /// throws ArgumentNullException for a null provider.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider)
        {
            RootDirectory = string.Empty;
        }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            string key = assetName.Replace('\\', '/');
            object asset;
            if (!loaded.TryGetValue(key, out asset))
            {
                string file = findFile(key);
                if (typeof(T) == typeof(Texture2D))
                {
                    asset = readPng(file, assetName);
                }
                else if (typeof(T) == typeof(SpriteFont))
                {
                    asset = readFont(file);
                }
                else if (typeof(T) == typeof(Effect))
                {
                    asset = readEffect(file);
                }
                else
                {
                    throw new ContentLoadException("Cannot load " + assetName + " as " + typeof(T).Name + ".");
                }
                loaded[key] = asset;
            }
            return (T)asset;
        }

        private string findFile(string assetName)
        {
            string path = Path.Combine(Path.Combine(StorageContainer.TitleLocation, RootDirectory), assetName.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(path);
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*") : new string[0];
            if (files.Length == 0)
            {
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
            }
            Array.Sort(files, StringComparer.Ordinal);
            return files[0];
        }

        /// <summary>
        /// Width and height come from the PNG's IHDR chunk; the pixels stay blank.
        /// </summary>
        private static Texture2D readPng(string file, string assetName)
        {
            byte[] head = new byte[24];
            using (FileStream s = File.OpenRead(file))
            {
                if (s.Read(head, 0, 24) < 24 || head[1] != 'P' || head[12] != 'I' || head[13] != 'H' || head[14] != 'D' || head[15] != 'R')
                {
                    throw new ContentLoadException("Error loading \"" + assetName + "\". Not a PNG file.");
                }
            }
            return new Texture2D(bigEndian(head, 16), bigEndian(head, 20));
        }

        private static int bigEndian(byte[] b, int i)
        {
            return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
        }

        private static SpriteFont readFont(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNode spacing = doc.SelectSingleNode("//Asset/Spacing");
            return new SpriteFont(float.Parse(doc.SelectSingleNode("//Asset/Size").InnerText, CultureInfo.InvariantCulture),
                                  spacing == null ? 0f : float.Parse(spacing.InnerText, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Parameters are the variables declared outside any braces: "float4x4 matWorld;",
        /// "texture base_Tex;", "sampler2D s = sampler_state { ... };".
        /// </summary>
        private static Effect readEffect(string file)
        {
            string text = Regex.Replace(File.ReadAllText(file), @"//[^\n]*|/\*.*?\*/", " ", RegexOptions.Singleline);
            System.Text.StringBuilder top = new System.Text.StringBuilder();
            int depth = 0;
            foreach (char c in text)
            {
                if (c == '{' && depth++ == 0)
                {
                    top.Append(';');
                }
                else if (c == '}')
                {
                    depth--;
                }
                else if (depth == 0)
                {
                    top.Append(c);
                }
            }
            List<string> names = new List<string>();
            Regex decl = new Regex(@"^\s*(?:(?:uniform|shared|extern|const)\s+)*(\w+)\s+(\w+)\s*(\[\s*\d*\s*\])?\s*(:\s*\w+\s*)?(<[^>]*>\s*)?(=.*)?$", RegexOptions.Singleline);
            foreach (string statement in top.ToString().Split(';'))
            {
                Match m = decl.Match(statement);
                if (m.Success && Array.IndexOf(new string[] { "struct", "technique", "typedef", "static" }, m.Groups[1].Value) < 0)
                {
                    names.Add(m.Groups[2].Value);
                }
            }
            return new Effect(names);
        }
    }

    /// <summary>
    /// Thrown when an asset cannot be found or read.
    /// </summary>
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }
}
