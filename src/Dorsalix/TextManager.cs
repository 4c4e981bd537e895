/*
 * Keeps a string table for each language, filled from XML script files, and looks strings up by
 * name in a given language or in the current one set by setLanguage. loadScript fills the table
 * named by the root element's language attribute. A lookup that finds no language or no name
 * returns a marker string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace Dorsalix
{
    public static class TextManager
    {
        public enum Language
        {
            US_English = 0,
            Intl_English = 1,
            French = 2,
            Italian = 3,
            German = 4,
            Spanish = 5,
            Dutch = 6,
            Norwegian = 7,
            Polish = 8,
            Danish = 9,
            Finnish = 10,
            Romanian = 11,
            Japanese = 12,
            Chinese_SIMPLE = 13,
            Chinese_COMPLEX = 14,
        }

        /// <summary>
        /// The outer key is the language. The inner table maps a string name, which is an element
        /// name in a script file, to its text. Several scripts for one language merge into the same
        /// inner table.
        /// </summary>
        static private Dictionary<Language, Dictionary<string, string>> mDictionary = new Dictionary<Language, Dictionary<string, string>>();
        /// <summary>
        /// Starts as US_English. setLanguage does not check that a table for the new language is
        /// loaded; if none is, getString(name) returns "LANG_ERR".
        /// </summary>
        static private Language mCurrentLang = Language.US_English;

        public static string getString(string name, Language l)
        {
            //first, make sure the language exists!!!!
            if (mDictionary.ContainsKey(l))
            {
                // A language that is loaded but lacks the name gives "STRING_NAME_ERR", so callers
                // can tell the two failures apart.
                if (mDictionary[l].ContainsKey(name))
                    return mDictionary[l][name];
                else
                    return "STRING_NAME_ERR";
            }
            else
            {
                return "LANG_ERR";
            }
        }
        public static string getString(string name)
        {
            return getString(name, mCurrentLang);
        }

        public static void setLanguage(Language l)
        {
            mCurrentLang = l;
        }

        public static void loadScript(string filename)
        {
            //Create the XML parser for the script file that we're loading.
            XmlDocument document = new XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities that the file refers
            // to.
            document.XmlResolver = null;
            document.Load(filename);
            XmlElement rootNode = document.DocumentElement;

            if ( rootNode == null )
                throw new Exception("Error parsing XML file!  No root element in file:"+filename);
            if ( rootNode.Name != "Script" )
                throw new Exception("Error parsing Script file!  " + filename + " is not a valid script file." );

            //check what language we have, and create the language if it doesn't already exist.
            Language l = stringToLanguage( rootNode.GetAttribute("language"));
            // An existing table is kept, so a later script for the same language adds to its
            // entries or overwrites them rather than replacing the table.
            if ( !mDictionary.ContainsKey(l) )
                mDictionary[l] = new Dictionary<string, string>();

            //get the strings!
            XmlNodeList nodes = rootNode.ChildNodes;
            foreach ( XmlNode node in nodes )
            {
                // Only element children become entries; text, comment and whitespace nodes are
                // skipped. The element name is the key and its InnerText, which joins all nested
                // text, is the value. A repeated name keeps the last one read.
                if ( node.NodeType == XmlNodeType.Element )
                    mDictionary[l][node.Name] = node.InnerText;
            }
        }

        public static Language stringToLanguage( string name ) 
        {
            // Lowercasing with the invariant culture makes matching ignore case the same way on
            // every machine, so "French" and "FRENCH" both give French. A null name throws here.
            string low = name.ToLower(CultureInfo.InvariantCulture);

            switch (low)
            {
                case "intl_english":
                    return Language.Intl_English;
                case "french":
                    return Language.French;
                case "italian":
                    return Language.Italian;
                case "german":
                    return Language.German;
                case "spanish":
                    return Language.Spanish;
                case "dutch":
                    return Language.Dutch;
                case "norwegian":
                    return Language.Norwegian;
                case "polish":
                    return Language.Polish;
                case "danish":
                    return Language.Danish;
                case "finnish":
                    return Language.Finnish;
                case "romanian":
                    return Language.Romanian;
                case "japanese":
                    return Language.Japanese;
                case "chinese_simple":
                    return Language.Chinese_SIMPLE;
                case "chinese_complex":
                    return Language.Chinese_COMPLEX;
                // Any name not listed, "us_english" included, gives US_English.
                default:
                    return Language.US_English;
            }
        }

        public static string languageToString(Language l)
        {
            // Returns the member name, e.g. "Chinese_SIMPLE". Because stringToLanguage lowercases
            // before matching, every member maps back to itself.
            return l.ToString();
        }
    }
}
