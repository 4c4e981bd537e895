/*
 * Groups the texture descriptions for a gymnast's eight body parts, filled from the child elements
 * of one XML element.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Dorsalix;

using System.Xml;

namespace Gymnast
{
    class GymnastTextureSet
    {
        public GymnastTextureDesc torso;
        public GymnastTextureDesc pelvis;

        public GymnastTextureDesc head;
        
        public GymnastTextureDesc arm;
        public GymnastTextureDesc hand;

        public GymnastTextureDesc femur;
        public GymnastTextureDesc calf;
        public GymnastTextureDesc foot;

        /// <summary>
        /// Leaves every part null; the public fields can be filled in afterwards.
        /// </summary>
        public GymnastTextureSet()
        {

        }

        /// <summary>
        /// Each child named after a part builds that part's description. Unknown names are skipped,
        /// a repeated name overwrites the earlier one, and a part with no child stays null. The
        /// foreach casts every child to XmlElement, so a text or comment node under the element
        /// throws InvalidCastException.
        /// </summary>
        public GymnastTextureSet(XmlElement elem)
        {
            XmlNodeList textureDescList = elem.ChildNodes;

            foreach (XmlElement node in textureDescList)
            {
                switch (node.Name)
                {
                    case "torso":
                        torso = new GymnastTextureDesc(node);
                        break;
                    case "pelvis":
                        pelvis = new GymnastTextureDesc(node);
                        break;
                    case "head":
                        head = new GymnastTextureDesc(node);
                        break;
                    case "arm":
                        arm = new GymnastTextureDesc(node);
                        break;
                    case "hand":
                        hand = new GymnastTextureDesc(node);
                        break;
                    case "femur":
                        femur = new GymnastTextureDesc(node);
                        break;
                    case "calf":
                        calf = new GymnastTextureDesc(node);
                        break;
                    case "foot":
                        foot = new GymnastTextureDesc(node);
                        break;
                }
            }
        }
    }
}
