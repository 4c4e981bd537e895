/*
 * Reads and writes typed values as string attributes on an XmlElement. Each parse method returns a
 * caller default when the attribute is missing, and the shorter overloads chain down with a
 * default of 0 and, where no name is given, the attribute name "val" (or "time" for time spans).
 * Bools are stored as "1" or "0", and numbers are written with the invariant culture. Vectors are
 * split into one attribute per component, named either plainly ("x", "y", "z") or from a base name
 * ("pos_x", "pos_y"). Colors are read from "r", "g", "b", "a", with alpha defaulting to opaque.
 */
using System;
using System.Xml;
using System.Globalization;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

namespace Dorsalix
{
    /// <summary>
    /// a helper class that wraps inserting/parsing common types.  Reduces code clutter when used.
    /// </summary>
    public static class XmlValueParser
    {
        // BOOLS (1 bool/node_name)
        public static bool parseBool(XmlElement elem, string att, bool defaultVal)
        {
            // Only the exact text "1" reads as true, so "0", "true" or any other text gives false;
            // the default is used only when the attribute is absent.
            if (elem.HasAttribute(att))
                return (elem.GetAttribute(att) == "1");
            return defaultVal;
        }

        public static void insert(XmlElement elem, bool b, string name)
        {
            elem.SetAttribute(name, (b ? "1" : "0"));
        }

        // BYTES (1 byte/node_name).
        public static byte parseByte(XmlElement elem, string att, byte defaultVal)
        {
            // No format provider is passed, so parsing follows the current culture; text outside 0
            // to 255 or non-numeric text throws rather than falling back to the default.
            if (elem.HasAttribute(att))
                return byte.Parse(elem.GetAttribute(att), System.Globalization.NumberStyles.Any);
            return defaultVal;
        }
        public static byte parseByte(XmlElement elem, string att)
        {
            return parseByte(elem, att, 0);
        }
        public static byte parseByte(XmlElement elem)
        {
            return parseByte(elem, "val");
        }
        public static void insert(XmlElement elem, byte val, string name)
        {
            elem.SetAttribute(name, val.ToString(CultureInfo.InvariantCulture));
        }
        public static void insert(XmlElement elem, byte val)
        {
            insert(elem, val, "val");
        }

        // INTS (1 int/node_name).
        public static int parseInt(XmlElement elem, string name, int defValue)
        {
            // As with bytes, a present but unparsable or out-of-range attribute throws instead of
            // returning defValue.
            if (elem.HasAttribute(name))
                return int.Parse(elem.GetAttribute(name), System.Globalization.NumberStyles.Any);
            return defValue;
        }
        public static int parseInt(XmlElement elem, string name)
        {
            return parseInt(elem, name, 0);
        }
        public static int parseInt(XmlElement elem)
        {
            return parseInt(elem, "val");
        }
        public static void insert(XmlElement elem, int val, string name)
        {
            elem.SetAttribute(name, val.ToString(CultureInfo.InvariantCulture));
        }
        public static void insert(XmlElement elem, int val)
        {
            insert(elem, val, "val");
        }

        // FLOATS (1 float/node_name).
        public static float parseFloat(XmlElement elem, string att, float defaultVal)
        {
            // Parsing with the invariant culture reads back exactly what insert writes, e.g. 0.5
            // is stored and read as "0.5" whatever the machine's locale.
            if (elem.HasAttribute(att))
                return float.Parse(elem.GetAttribute(att), CultureInfo.InvariantCulture);
            return defaultVal;
        }
        public static float parseFloat(XmlElement elem, string att)
        {
            return parseFloat(elem, att, 0.0f);
        }
        public static float parseFloat(XmlElement elem)
        {
            return parseFloat(elem, "val");
        }
        public static void insert(XmlElement elem, float val)
        {
            insert(elem, val, "val");
        }
        public static void insert(XmlElement elem, float val, string name)
        {
            elem.SetAttribute(name, val.ToString(CultureInfo.InvariantCulture));
        }

        // VECTOR2 (2 attributes/node_name)
        public static Vector2 parseVector2(XmlElement elem)
        {
            // A missing "x" or "y" leaves that component at 0 through parseFloat's two-argument
            // overload.
            Vector2 v = Vector2.Zero;
            v.X = parseFloat(elem, "x");
            v.Y = parseFloat(elem, "y");
            return v;
        }
        public static Vector2 parseVector2(XmlElement elem, string nameBase)
        {
            Vector2 v = Vector2.Zero;
            // With nameBase "pos" this reads the attributes "pos_x" and "pos_y".
            v.X = parseFloat(elem, nameBase + "_x");
            v.Y = parseFloat(elem, nameBase + "_y");
            return v;
        }
        public static void insert(XmlElement elem, Vector2 vec)
        {
            insert(elem, vec.X, "x");
            insert(elem, vec.Y, "y");
        }
        public static void insert(XmlElement elem, Vector2 vec, string nameBase)
        {
            // Writes the same names that parseVector2(elem, nameBase) reads, so a value
            // round-trips through this pair.
            elem.SetAttribute(nameBase + "_x", vec.X.ToString(CultureInfo.InvariantCulture));
            elem.SetAttribute(nameBase + "_y", vec.Y.ToString(CultureInfo.InvariantCulture));
        }

        // VECTOR3 (3 attributes/node_name)
        public static Vector3 parseVector3(XmlElement elem)
        {
            Vector3 v = Vector3.Zero;
            v.X = parseFloat(elem, "x");
            v.Y = parseFloat(elem, "y");
            v.Z = parseFloat(elem, "z");
            return v;
        }
        public static Vector3 parseVector3(XmlElement elem, string nameBase)
        {
            Vector3 v = Vector3.Zero;
            v.X = parseFloat(elem, nameBase + "_x");
            v.Y = parseFloat(elem, nameBase + "_y");
            v.Z = parseFloat(elem, nameBase + "_z");
            return v;
        }

        // COLORS (4 attributes/node_name)
        public static Color parseColor(XmlElement elem)
        {
            // Components are floats on the 0 to 1 scale taken by the Vector4 Color constructor;
            // missing r, g or b give 0, and a missing "a" gives 1, fully opaque.
            Vector4 v = Vector4.UnitW;
            v.X = parseFloat(elem, "r");
            v.Y = parseFloat(elem, "g");
            v.Z = parseFloat(elem, "b");
            v.W = parseFloat(elem, "a", 1.0f);

            return new Color(v);
        }

        public static Color parseColorByte(XmlElement elem)
        {
            // The byte form reads components on the 0 to 255 scale instead, with a missing "a"
            // defaulting to 255, fully opaque.
            byte r = XmlValueParser.parseByte(elem, "r");
            byte g = XmlValueParser.parseByte(elem, "g");
            byte b = XmlValueParser.parseByte(elem, "b");
            byte a = XmlValueParser.parseByte(elem, "a", 255);

            return new Color(r, g, b, a);
        }

        // TIMESPANS ("hh:mm:ss")
        public static System.TimeSpan parseTimeSpan(XmlElement elem, string name, System.TimeSpan defValue)
        {
            // A text such as "00:05:00" parses to five minutes; insert writes ts.ToString(), which
            // this parse reads back.
            if (elem.HasAttribute(name))
                return System.TimeSpan.Parse(elem.GetAttribute(name));
            return defValue;
        }
        public static System.TimeSpan parseTimeSpan(XmlElement elem, string name)
        {
            // Without an explicit default, a missing attribute yields five minutes.
            return parseTimeSpan(elem, name, new System.TimeSpan(0,5,0));
        }
        public static System.TimeSpan parseTimeSpan(XmlElement elem)
        {
            return parseTimeSpan(elem, "time");
        }
        public static void insert(XmlElement elem, System.TimeSpan ts, string name)
        {
            elem.SetAttribute(name, ts.ToString());
        }
        public static void insert(XmlElement elem, System.TimeSpan ts)
        {
            insert(elem, ts, "time");
        }
    }
}
