/*
 * Builds a static circular bar in the Farseer simulator that a gymnast's hands can grab. Both
 * constructors create a circle body and geom, place it in collision group 100 with Cat5 cleared
 * from its categories, and attach barHit to its collisions. They also tag the body with a
 * PhysicsTag so collision handlers can find the owning object. When a hand touches the bar, barHit
 * passes this bar's body and geom to that gymnast's grab and cancels the contact. HighBar keeps
 * the same physics and adds a drawn frame.
 */
namespace Gymnast
{
    using System.Collections.Generic;
    using Dorsalix;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using FarseerGames.FarseerPhysics;
    using FarseerGames.FarseerPhysics.Dynamics;
    using FarseerGames.FarseerPhysics.Collisions;
    using FarseerGames.FarseerPhysics.Enums;
    using System.Xml;

    class Bar : PhysicsProp
    {
        #region Physics Properties

        protected PhysicsSimulator world;
        protected Body body;
        protected Geom geom;
        protected float radius;

        #endregion

        #region Constructors
        
        public Bar(PhysicsSimulator w, Vector2 pos, float rad)
        {
            world = w;

            radius = rad;

            // Radius and a mass of 1. The geom approximates the circle with 12 vertices.
            body = BodyFactory.Instance.CreateCircleBody(world, rad, 1.0f);
            geom = GeomFactory.Instance.CreateCircleGeom(world, body, rad, 12);

            // Farseer does not collide geoms that share a non-zero collision group, so group-100
            // geoms pass through each other. Clearing Cat5 means geoms that collide only with Cat5
            // ignore this bar.
            geom.CollisionGroup = 100;
            geom.CollisionCategories = CollisionCategories.All & ~CollisionCategories.Cat5;
            geom.Collision += new Geom.CollisionEventHandler(barHit);

            body.Position = pos;
            // The bar is static, so the simulator never moves it. Only setPosition relocates it.
            body.IsStatic = true;
            
            // barHit casts the Tag of both colliding bodies to PhysicsTag. Any body that can touch
            // a bar must therefore carry a PhysicsTag, or the cast throws.
            body.Tag = new PhysicsTag((int)PhysicsObjectType.Bar, this);
        }
        /// <summary>
        /// Reads "radius" and "pos" from the element. Otherwise the bar is built exactly as in the
        /// other constructor.
        /// </summary>
        public Bar(PhysicsSimulator w, XmlElement elem)
        {
            world = w;

            radius = XmlValueParser.parseFloat(elem, "radius");
            body = BodyFactory.Instance.CreateCircleBody(world, radius, 1.0f);
            geom = GeomFactory.Instance.CreateCircleGeom(world, body, radius, 12);

            geom.CollisionGroup = 100;
            geom.CollisionCategories = CollisionCategories.All & ~CollisionCategories.Cat5;
            geom.Collision += new Geom.CollisionEventHandler(barHit);

            body.Position = XmlValueParser.parseVector2(elem, "pos");
            body.IsStatic = true;
            
            body.Tag = new PhysicsTag((int)PhysicsObjectType.Bar, this);
        }

        #endregion

        #region Public Methods

        public override void kill()
        {
            // The body and geom are taken out of the simulator before they are disposed, so the
            // simulator never steps disposed objects.
            world.Remove(body);
            world.Remove(geom);

            body.Dispose();
            geom.Dispose();
        }

        public override void draw(BasicEffect effect, GraphicsDevice device)
        {
            // Draws the bar as a red circle at the body's current pose.
            PrimitiveViewer.drawCircle(effect, device, body.Position, body.Rotation, radius, Color.Red);
        }

        public override void setPosition(Vector2 pos)
        {
            body.Position = pos;
        }
        public override void setAngle(float angle)
        {
            body.Rotation = angle;
        }

        public override Vector2 getPosition()
        {
            return body.Position;
        }
        public override float getAngle()
        {
            return body.Rotation;
        }

        /// <summary>
        /// Works out which side of the contact is the bar and whether the other side is a gymnast's
        /// hand.
        /// </summary>
        public bool barHit(Geom geom1, Geom geom2, ContactList cl)
        {
            Gymnast g = null;
            PhysicsTag tag1 = (PhysicsTag)geom1.Body.Tag;
            PhysicsTag tag2 = (PhysicsTag)geom2.Body.Tag;

            // Either geom in the pair may be the bar. Whichever one is, the other must be tagged
            // GymnastHand before a gymnast is picked.
            if (tag1.ID == (int)PhysicsObjectType.Bar)
            {
                Bar l = (Bar)tag1.Obj;               
                if (tag2.ID == (int)PhysicsObjectType.GymnastHand)
                {
                    g = (Gymnast)tag2.Obj;
                }
            }
            else if (tag2.ID == (int)PhysicsObjectType.Bar)
            {
                Bar l = (Bar)tag2.Obj;
                if (tag1.ID == (int)PhysicsObjectType.GymnastHand)
                {
                    g = (Gymnast)tag1.Obj;
                }
            }

            // grab is handed this instance's body and geom. Returning false cancels the Farseer
            // contact so the hand is not pushed off the bar. Returning true lets any other contact
            // resolve normally.
            if (g != null)
            {
                g.grab(body, geom);
                return false;
            }
            return true;
        }
        
        public override void serializeToXml(XmlElement me, XmlDocument doc)
        {
            // Writes only the radius.
            XmlValueParser.insert(me, radius, "radius");
        }
        public override string getName()
        {
            return "Bar";
        }
        
        public override List<AABB> getHitZones()
        {
            List<AABB> ret = new List<AABB>();

            // Each half-extent is twice the radius, so the box is twice the circle's diameter on
            // each side. For example, radius 0.05 spans position ± 0.1.
            Vector2 sizeVec = new Vector2(radius, radius) * 2;
            ret.Add(new AABB(body.Position - sizeVec, body.Position + sizeVec));

            return ret;
        }

        public override int getGrabbableGeomCount()
        {
            // Exactly one grabbable geom exists. Any position maps to index 0, and any index
            // returns that geom.
            return 1;
        }
        public override int getGrabbableGeomIDAt(Vector2 pos)
        {
            return 0;
        }
        public override Geom getGrabbableGeom(int idx)
        {
            return geom;
        }

        #endregion

        #region Public Properties

        public Body Body
        {
            get { return body; }
        }
        public Geom Geom
        {
            get { return geom; }
        }
        public float Radius
        {
            get
            {
                return radius;
            }
        }

        #endregion
    }

    class HighBar : Bar
    {
        /// <summary>
        /// A high bar has a fixed radius of 0.05.
        /// </summary>
        public HighBar(PhysicsSimulator w, Vector2 pos) : base(w, pos, 0.05f)
        {

        }
        public HighBar(PhysicsSimulator w, XmlElement elem) : base(w, elem) { }
        
        public override void draw(BasicEffect effect, GraphicsDevice device)
        {
            // Draws two legs at ±(90 − 24)°, 0.49 to either side, and a centre post, all offset
            // 1.0 in Y from the bar. The base call then draws the circle last.
            PrimitiveViewer.drawRect(effect, device, body.Position - new Vector2(0.49f, 1.0f), MathHelper.ToRadians(90 - 24), new Vector2(2.236f, 0.04f), Color.DarkGray);
            PrimitiveViewer.drawRect(effect, device, body.Position - new Vector2(-0.49f, 1.0f), MathHelper.ToRadians(24 - 90), new Vector2(2.236f, 0.04f), Color.DarkGray);
            PrimitiveViewer.drawRect(effect, device, body.Position - new Vector2(0.0f, 1.0f), 0.0f, new Vector2(0.12f, 2.0f), Color.DarkBlue);

            base.draw(effect, device);
        }
        public override string getName()
        {
            return "HighBar";
        }
    }
}
