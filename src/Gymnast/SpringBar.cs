/*
 * Builds a grabbable bar that slides along a fixed track. A dynamic circle body is joined by a
 * SliderJoint to a static rectangle of the given length that does not collide. The rectangle is
 * placed so that one end sits at the bar's start and it runs along the angle. A LinearSpring ties
 * the bar's centre to a point on the track's line half a length beyond that start end. In the
 * XML-built bar, bodyMoved moves the joint's track anchor after every physics step to the bar's
 * projection, clamped to the track ends. The bar's body is also registered with ReplayManager so
 * it can be rewound.
 */
using System;
using System.Collections.Generic;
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
using Dorsalix;

namespace Gymnast
{
    /// <summary>
    /// "gooey bar" --> the bar itself is attached by a
    /// sliding joint to the static body of the bar, and has a spring attached.  this makes it unbelievably
    /// stretchy, which is fun.
    /// </summary>
    class SpringBar : PhysicsProp
    {
        #region Physics Properties

        protected PhysicsSimulator world;
        protected Body body;
        protected Geom geom;
        /// <summary>
        /// The track. Only the joint and spring use it, because its geom has collision disabled.
        /// </summary>
        protected Body staticBody;
        protected Geom staticGeom;
        protected SliderJoint slider;
        protected LinearSpring spring;

        /// <summary>
        /// Records the moving body so the rewind screen can play it back.
        /// </summary>
        protected BodyReplay replay;

        #endregion

        #region Bar Properties

        protected float radius;
        protected float length;
        /// <summary>
        /// Track direction in radians. getAngle returns this stored value, not either body's
        /// rotation.
        /// </summary>
        protected float angle;

        protected float springK;
        protected float springD;

        #endregion

        #region Constructors

        public SpringBar(PhysicsSimulator w, Vector2 pos, float rad, float rot, float l, float sK, float sD)
        {
            world = w;

            radius = rad;
            length = l;
            angle = rot;
            springK = sK;
            springD = sD;

            //bar
            body = BodyFactory.Instance.CreateCircleBody(world, rad, 1.0f);
            // The circle geom uses 12 vertices. The same group-100 and Cat5 rules as Bar apply.
            geom = GeomFactory.Instance.CreateCircleGeom(world, body, rad, 12);

            geom.CollisionGroup = 100;
            geom.CollisionCategories = CollisionCategories.All & ~CollisionCategories.Cat5;
            geom.Collision += new Geom.CollisionEventHandler(barHit);

            body.Position = pos;
            
            body.Tag = new PhysicsTag((int)PhysicsObjectType.SpringBar, this);

            
            //static body
            staticBody = BodyFactory.Instance.CreateRectangleBody(world, length, 0.1f, 1.0f);
            staticGeom = GeomFactory.Instance.CreateRectangleGeom(world, staticBody, length, 0.1f);
            staticGeom.CollisionGroup = 100;
            staticGeom.CollisionEnabled = false;

            // Moving half a length along the angle puts the track centre there, so the track
            // starts at pos. For example, pos (0, 0), angle 0 and length 2 give a centre of (1, 0)
            // and a track from (0, 0) to (2, 0).
            staticBody.Position = pos + MathHelpers.rotateVector(new Vector2(length / 2, 0), rot);
            staticBody.Rotation = rot;
            staticBody.IsStatic = true;
            

            //joint and spring
            slider = JointFactory.Instance.CreateSliderJoint(world, body, Vector2.Zero, staticBody, Vector2.Zero, 0.0f, 0.005f);
            // (−length/2, 0) in the track's frame is its start end, where the bar begins.
            slider.Anchor2 = new Vector2(-length / 2, 0);

            // (−length, 0) in the track's frame lies half a length past the start end. In the
            // example above it is (−1, 0).
            spring = ControllerFactory.Instance.CreateLinearSpring(world, body, Vector2.Zero, staticBody, new Vector2(-length, 0), springK, springD);

            //replay
            replay = new BodyReplay(body);
            ReplayManager.addReplayObject(replay);
        }
        /// <summary>
        /// Unlike the other constructor, this one gives the bar a mass of 20, adds linear drag and
        /// subscribes bodyMoved. In the other constructor, Anchor2 stays at the start end.
        /// </summary>
        public SpringBar(PhysicsSimulator w, XmlElement elem)
        {
            world = w;

            radius = XmlValueParser.parseFloat(elem, "rad");
            length = XmlValueParser.parseFloat(elem, "length");
            angle = XmlValueParser.parseFloat(elem, "rot");
            springK = XmlValueParser.parseFloat(elem, "springK");
            springD = XmlValueParser.parseFloat(elem, "springD");

            //bar
            body = BodyFactory.Instance.CreateCircleBody(world, radius, 20.0f);
            geom = GeomFactory.Instance.CreateCircleGeom(world, body, radius, 12);

            geom.CollisionGroup = 100;
            geom.CollisionCategories = CollisionCategories.All & ~CollisionCategories.Cat5;
            geom.Collision += new Geom.CollisionEventHandler(barHit);

            body.Position = XmlValueParser.parseVector2(elem, "pos");
            
            body.Tag = new PhysicsTag((int)PhysicsObjectType.SpringBar, this);

            // Runs after every physics update of the bar body, with its new position and rotation.
            body.Updated += new Body.UpdatedEventHandler(bodyMoved);
            
            body.LinearDragCoefficient = 0.3f;

            //static body
            staticBody = BodyFactory.Instance.CreateRectangleBody(world, length, 0.1f, 1.0f);
            staticGeom = GeomFactory.Instance.CreateRectangleGeom(world, staticBody, length, 0.1f);
            staticGeom.CollisionGroup = 100;
            staticGeom.CollisionEnabled = false;

            staticBody.Position = body.Position + MathHelpers.rotateVector(new Vector2(length / 2, 0), angle);
            staticBody.Rotation = angle;
            staticBody.IsStatic = true;


            //joint and spring
            slider = JointFactory.Instance.CreateSliderJoint(world, body, Vector2.Zero, staticBody, Vector2.Zero, 0.0f, 0.005f);
            slider.Anchor2 = new Vector2(-length / 2, 0);

            spring = ControllerFactory.Instance.CreateLinearSpring(world, body, Vector2.Zero, staticBody, new Vector2(-length, 0), springK, springD);

            //replay
            replay = new BodyReplay(body);
            ReplayManager.addReplayObject(replay);
        }

        #endregion

        #region Public Methods

        public override void kill()
        {
            world.Remove(body);
            world.Remove(geom);
            world.Remove(staticBody);
            world.Remove(staticGeom);
            // The joint and spring are removed along with both bodies and geoms before anything is
            // disposed.
            world.Remove(slider);
            world.Remove(spring);

            body.Dispose();
            geom.Dispose();
            staticBody.Dispose();
            staticGeom.Dispose();
            slider.Dispose();
            spring.Dispose();
        }

        //just draw the static bar
        public override void drawBG(BasicEffect e, GraphicsDevice d)
        {
            // The frame is 0.12 longer than the track, so it reaches 0.06 past each end. A thinner
            // maroon line is drawn over it.
            PrimitiveViewer.drawRect(e, d, staticBody.Position, staticBody.Rotation, new Vector2(length + 0.12f, 0.12f), new Color(128, 128, 128), -1.0f);
            PrimitiveViewer.drawRect(e, d, staticBody.Position, staticBody.Rotation, new Vector2(length + 0.09f, 0.01f), Color.Maroon, -1.0f);
        }

        //just draw the moving bar
        public override void draw(BasicEffect e, GraphicsDevice d)
        {
            PrimitiveViewer.drawCircle(e, d, body.Position, body.Rotation, radius, Color.Red);
        }

        public override void setPosition(Vector2 pos)
        {
            body.Position = pos;
            // The track is recomputed from the stored angle so that its start end stays under the
            // bar.
            staticBody.Position = pos + MathHelpers.rotateVector(new Vector2(length / 2, 0), angle);
        }
        public override void setAngle(float rot)
        {
            angle = rot;
            staticBody.Rotation = angle;
            // The track is rotated about the bar's current position, not about its own centre.
            staticBody.Position = body.Position + MathHelpers.rotateVector(new Vector2(length / 2, 0), angle);
        }
        
        public override Vector2 getPosition()
        {
            return body.Position;
        }
        public override float getAngle()
        {
            return angle;
        }

        public bool barHit(Geom geom1, Geom geom2, ContactList cl)
        {
            Gymnast g = null;
            PhysicsTag tag1 = (PhysicsTag)geom1.Body.Tag;
            PhysicsTag tag2 = (PhysicsTag)geom2.Body.Tag;

            if (tag1.ID == (int)PhysicsObjectType.SpringBar)
            {
                SpringBar l = (SpringBar)tag1.Obj;
                if (tag2.ID == (int)PhysicsObjectType.GymnastHand)
                {
                    g = (Gymnast)tag2.Obj;
                }
            }
            else if (tag2.ID == (int)PhysicsObjectType.SpringBar)
            {
                SpringBar l = (SpringBar)tag2.Obj;
                if (tag1.ID == (int)PhysicsObjectType.GymnastHand)
                {
                    g = (Gymnast)tag1.Obj;
                }
            }

            if (g != null)
            {
                // This follows the same matching rules as Bar.barHit, but for SpringBar tags.
                g.grab(body, geom);
                return false;
            }
            return true;
        }

        public override void serializeToXml(XmlElement me, XmlDocument doc)
        {
            // Writes the same six keys the XML constructor reads, so a saved bar loads back with
            // the same settings and current position.
            XmlValueParser.insert(me, body.Position, "pos");
            XmlValueParser.insert(me, angle, "rot");
            XmlValueParser.insert(me, radius, "rad");
            XmlValueParser.insert(me, length, "length");
            XmlValueParser.insert(me, springK, "springK");
            XmlValueParser.insert(me, springD, "springD");

        }
        
        public override List<AABB> getHitZones()
        {
            List<AABB> ret = new List<AABB>();

            // A square with half-extents of twice the radius around the bar's current position.
            Vector2 sizeVec = new Vector2(radius, radius) * 2;
            ret.Add(new AABB(body.Position - sizeVec, body.Position + sizeVec));

            return ret;
        }
        
        public override string getName()
        {
            return "SpringBar";
        }

        #endregion

        #region Internal Methods

        //each physics update, this bar will clip the attach position to the ends of the static body.
        public void bodyMoved(ref Vector2 position, ref float rotation)
        {
            Vector2 staticCentre = staticBody.Position;
            // staticEnd is half a length along the track's rotation from its centre. A zero length
            // would make staticN NaN.
            Vector2 staticEnd = staticBody.Position + MathHelpers.rotateVector(new Vector2(length / 2, 0), staticBody.Rotation);
            Vector2 staticN = Vector2.Normalize(staticEnd - staticCentre);
            Vector2 relPos = position - staticCentre;

            float dot;
            // Projects the bar onto the track axis to get its signed distance from the track
            // centre.
            Vector2.Dot(ref relPos, ref staticN, out dot);

            dot = MathHelpers.clipToLimits(dot, -length / 2, length / 2);

            // Anchor2 is in the track's local frame. For example, with length 2 and centre (1, 0),
            // a bar at (2.5, 0.3) gives a dot of 1.5, clamped to 1.0, so Anchor2 becomes the far
            // end at world (2, 0).
            slider.Anchor2 = new Vector2(dot, 0.0f);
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

        #endregion
    }    
}
