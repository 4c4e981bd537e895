/*
 * Holds one body part's texture name and two colors, given directly or read from an XML element.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Dorsalix;
using System.Xml;

namespace Gymnast
{
    class GymnastTextureDesc
    {
        public String tex;
        public Color color1 = Color.White;
        public Color color2 = Color.Black;

        public GymnastTextureDesc(String t, Color c1, Color c2)
        {
            tex = t;
            color1 = c1;
            color2 = c2;
        }

        /// <summary>
        /// color2 keeps its Black default.
        /// </summary>
        public GymnastTextureDesc(String t, Color c1)
        {
            tex = t;
            color1 = c1;
        }

        /// <summary>
        /// tex comes from the "tex" attribute, which is empty when absent. Children named color1 or
        /// color2 replace the defaults, a later duplicate wins, and other names are ignored. Every
        /// child must be an element, because the foreach casts each node to XmlElement.
        /// </summary>
        public GymnastTextureDesc(XmlElement elem)
        {
            tex = elem.GetAttribute("tex");

            XmlNodeList valueNodeList = elem.ChildNodes;

            foreach (XmlElement node in valueNodeList)
            {
                if (node.Name == "color1")
                    color1 = XmlValueParser.parseColorByte(node);

                else if (node.Name == "color2")
                    color2 = XmlValueParser.parseColorByte(node);
            }
        }
    }
}
