using System;
using System.Collections.Generic;

namespace Gymnast
{
    /// <summary>
    /// Best scores per level name, filled from and written back to one XML file.
    /// </summary>
    static class LevelRecords
    {
        public static Dictionary<String, LevelRecord> Records = new Dictionary<string,LevelRecord>();

        /// <summary>
        /// Missing file, empty document or wrong root name leaves Records as it was. Records whose
        /// name is already present are overwritten; others are kept.
        /// </summary>
        public static void loadFromXml(string filename)
        {
            if (!System.IO.File.Exists(filename))
                return;

            System.IO.FileStream fileStream = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);

            //ok, load the XML doc from the file stream, and get the root node.
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, no external DTDs or entities are fetched while loading.
            doc.XmlResolver = null;
            // The file is closed once read, whatever the load or the checks below do.
            using (fileStream) doc.Load(fileStream);
            System.Xml.XmlElement root = doc.DocumentElement;

            //get the proper root node.
            if (root == null)
                return;

            if (root.Name != "LevelRecords")
                return;

            //ok, load each level that exists.
            System.Xml.XmlNodeList nodeList = root.ChildNodes;
            // Every child is cast to XmlElement, so a comment or text node directly under the root
            // makes the cast throw.
            foreach (System.Xml.XmlElement elem in nodeList)
            {
                if (elem.Name == "Record")
                {
                    LevelRecord lr = new LevelRecord();
                    lr.mBestScore = Dorsalix.XmlValueParser.parseInt(elem, "score");
                    lr.mFinishTime = Dorsalix.XmlValueParser.parseTimeSpan(elem, "time");
                    lr.mMinReleases = Dorsalix.XmlValueParser.parseInt(elem, "releases");

                    // A Record without a name attribute is stored under the empty-string key.
                    LevelRecords.Records[elem.GetAttribute("name")] = lr;
                }
            }
        }

        /// <summary>
        /// Rewrites the whole file from Records; an empty dictionary still writes an empty
        /// LevelRecords root.
        /// </summary>
        public static void save(string filename)
        {
            //make a new xml doc
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

            //create the root node.
            System.Xml.XmlElement root = doc.CreateElement("LevelRecords");

            //now go through our scores and add nodes for them to the root.
            foreach (KeyValuePair<String, LevelRecord> lrpair in Records)
            {
                LevelRecord lr = lrpair.Value;
                System.Xml.XmlElement child = doc.CreateElement("Record");
                child.SetAttribute("name", lrpair.Key);
                Dorsalix.XmlValueParser.insert(child, lr.mFinishTime, "time");
                Dorsalix.XmlValueParser.insert(child, lr.mBestScore, "score");
                Dorsalix.XmlValueParser.insert(child, lr.mMinReleases, "releases");

                root.AppendChild(child);
            }

            //ok, everythings in place, let's save it.
            doc.AppendChild(root);
            doc.Save(filename);
        }
    }
}
