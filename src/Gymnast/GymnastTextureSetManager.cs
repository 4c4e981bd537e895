/*
 * Keeps texture sets in one static dictionary keyed by name; addFromFile fills it from XML, and
 * the character select screen enumerates it to list the characters.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Dorsalix;

using System.Xml;

namespace Gymnast
{
    static class GymnastTextureSetManager
    {
        static private Dictionary<string, GymnastTextureSet> mSets = new Dictionary<string,GymnastTextureSet>();

        static public void addSet(GymnastTextureSet set, string name)
        {
            // Indexer assignment replaces an existing set of the same name instead of throwing.
            mSets[name] = set;
        }

        static public GymnastTextureSet getSet(String name)
        {
            if (mSets.ContainsKey(name))
                return mSets[name];
            return null;
        }

        static public void addFromFile(String file)
        {
            //load document containing sets.
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the document from loading external resources such as a DTD.
            doc.XmlResolver = null;
            doc.Load(Dorsalix.FileFinder.getFullPathTo(file));
            XmlElement rootNode = doc.DocumentElement;
            if (rootNode == null)
                return;

            // A file whose root isn't GymnastTextureSets adds nothing and raises no error.
            if (rootNode.Name != "GymnastTextureSets")
                return;

            XmlNodeList textureSetNodeList = rootNode.ChildNodes;

            foreach (XmlElement textureSetNode in textureSetNodeList)
            {
                // Only TextureSet children are read, but every child must still be an element
                // because of the XmlElement cast.
                if (textureSetNode.Name == "TextureSet")
                {
                    GymnastTextureSet newSet = new GymnastTextureSet(textureSetNode);
                    addSet(newSet, textureSetNode.GetAttribute("name"));
                }
            }
        }

        static public int SetCount { get { return mSets.Count; } }

        /// <summary>
        /// The enumerator throws if sets are added while it is in use, and entries come in no
        /// guaranteed order.
        /// </summary>
        static public Dictionary<string, GymnastTextureSet>.Enumerator getEnumerator()
        {
            return mSets.GetEnumerator();
        }
    }
}
