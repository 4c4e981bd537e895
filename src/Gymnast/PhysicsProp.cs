/*
 * Defines the common contract for props in the physics scene: position and angle access, drawing,
 * removal, hit zones and XML saving. It also provides optional per-frame update, background
 * drawing and grabbable geometry, which do nothing by default.
 */
using System.Collections.Generic;
using System.Xml;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Dorsalix;

namespace Gymnast
{
    abstract class PhysicsProp
    {
        public abstract void setPosition(Vector2 pos);
        public abstract void setAngle(float angle);

        public abstract Vector2 getPosition();
        public abstract float getAngle();

        public abstract void draw(BasicEffect e, GraphicsDevice d);
        public abstract void kill();

        public abstract string getName();
        public abstract void serializeToXml(XmlElement me, XmlDocument doc);

        public abstract List<AABB> getHitZones();

        public virtual void update(float elapsedSec) { }
        public virtual void drawBG(BasicEffect e, GraphicsDevice d) { }

        /// <summary>
        /// Writes a PhysicsProp element with the type name, pos and rot, then calls the subclass
        /// overload so it can add its own attributes to the same element.
        /// </summary>
        public XmlElement serializeToXml(XmlDocument doc)
        {
            XmlElement result = doc.CreateElement("PhysicsProp");
            result.SetAttribute("type", getName());

            XmlValueParser.insert(result, getPosition(), "pos");
            XmlValueParser.insert(result, getAngle(), "rot");

            serializeToXml(result, doc);

            return result;
        }

        /// <summary>
        /// The defaults describe a prop with nothing to grab: a count of 0, an id of -1 and no
        /// geometry.
        /// </summary>
        public virtual int getGrabbableGeomCount() { return 0; }
        public virtual int getGrabbableGeomIDAt(Vector2 pos) { return -1; }
        public virtual Geom getGrabbableGeom(int idx) { return null; }
    }
}
