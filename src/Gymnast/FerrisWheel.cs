/*
 * Builds a physics wheel pinned at its centre so that it can only spin, with four small circular
 * bars that gymnast hands latch onto. Both constructors create the body, attach the bars as geoms
 * offset from the centre, and tag the body and each geom. They then pin the body with a fixed
 * revolute joint and register a BodyReplay for it. The collision handler barHit reads those tags
 * to find which bar a hand touched, calls grab on that hand's gymnast and cancels the contact.
 * Drawing, hit zones and the grab lookup all place each bar by rotating its offset by the body's
 * current angle.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;
using Dorsalix;

namespace Gymnast
{
    class FerrisWheel : PhysicsProp
    {
        #region nested classes
        /// <summary>
        /// Pairs a bar's geom with its offset from the wheel centre in body space. The geom's Tag
        /// points back to this object, so barHit can recover both.
        /// </summary>
        protected class InternalBar
        {
            public Vector2 offset = Vector2.Zero;
            public Geom geom = null;
        }
        #endregion

        protected PhysicsSimulator world;
        protected Body body;
        protected FixedRevoluteJoint anchor;
        /// <summary>
        /// Rim radius, used to size the body and draw the rim, and written out by serializeToXml.
        /// </summary>
        protected float radius;

        protected List<InternalBar> bars = new List<InternalBar>();

        //replay!
        protected BodyReplay replay;

        public FerrisWheel( PhysicsSimulator w, Vector2 pos, float rot, float wheelRad )
        {
            float barRadius = 0.05f;

            //save settings
            this.world = w;
            // The body below is a circle of this radius with mass 50. Only the bars get geoms, so
            // the rim has no collision shape of its own.
            this.radius = wheelRad;

            //create the body.
            this.body = BodyFactory.Instance.CreateCircleBody(world, wheelRad, 50);

            //create the bars that comprise the wheel.
            for (int rx = -1; rx <= 1; ++rx)
                for ( int ry = -1; ry <= 1; ++ry)
                    if ( (rx == 0 || ry == 0) && !(rx == 0 && ry == 0))
                    {
                        InternalBar iB = new InternalBar();
                        // The loop conditions keep the four cells where exactly one of rx and ry
                        // is zero, which puts the bars on the axes at 0.95 of the radius. With
                        // wheelRad 2 the offsets are (-1.9,0), (0,-1.9), (0,1.9) and (1.9,0).
                        iB.offset = new Vector2(wheelRad * 0.95f * rx, wheelRad * 0.95f * ry);
                        // Each bar is a 12-edged circle of radius barRadius attached to the shared
                        // body at its offset, so all four turn together.
                        iB.geom = GeomFactory.Instance.CreateCircleGeom(w, body, barRadius, 12, iB.offset, 0f);
                        // The bars belong to every collision category except Cat5, so a geom that
                        // collides only with Cat5 passes through them.
                        iB.geom.CollisionCategories = (CollisionCategories.All & ~CollisionCategories.Cat5); //no Cat5 collisions.
                        iB.geom.Collision += barHit;
                        iB.geom.Tag = iB;
                        this.bars.Add(iB);
                    }

            // Position and rotation are set before the anchor is created at the same pos. The
            // fixed revolute joint therefore pins the body's centre where it stands and leaves
            // rotation as its only freedom.
            this.body.Position = pos;
            this.body.Rotation = rot;
            // barHit casts this tag to PhysicsTag and compares its ID with FerrisWheel to tell the
            // bar from the other geom in a contact.
            this.body.Tag = new PhysicsTag((int)PhysicsObjectType.FerrisWheel, this); //ferris wheel tag

            //anchor it
            anchor = JointFactory.Instance.CreateFixedRevoluteJoint(world, body, pos);

            //create the replay object.
            replay = new BodyReplay(body);
            ReplayManager.addReplayObject(replay);
        }

        /// <summary>
        /// Builds the same wheel as the other constructor. The radius, which serializeToXml writes,
        /// is read from the element along with pos and rot.
        /// </summary>
        public FerrisWheel(PhysicsSimulator w, System.Xml.XmlElement elem)
        {
            float barRadius = 0.05f;

            //save settings

            this.radius = XmlValueParser.parseFloat(elem, "radius");

            Vector2 pos = XmlValueParser.parseVector2(elem, "pos");
            float rot = XmlValueParser.parseFloat(elem, "rot");

            this.world = w;

            //create the body.
            this.body = BodyFactory.Instance.CreateCircleBody(world, radius, 50);

            //create the bars that comprise the wheel.
            for (int rx = -1; rx <= 1; ++rx)
                for (int ry = -1; ry <= 1; ++ry)
                    if ((rx == 0 || ry == 0) && !(rx == 0 && ry == 0))
                    {
                        InternalBar iB = new InternalBar();
                        iB.offset = new Vector2(radius * 0.95f * rx, radius * 0.95f * ry);
                        iB.geom = GeomFactory.Instance.CreateCircleGeom(w, body, barRadius, 12, iB.offset, 0f);
                        iB.geom.CollisionCategories = (CollisionCategories.All & ~CollisionCategories.Cat5); //no Cat5 collisions.
                        iB.geom.Collision += barHit;
                        iB.geom.Tag = iB;
                        this.bars.Add(iB);
                    }

            this.body.Position = pos;
            this.body.Rotation = rot;
            this.body.Tag = new PhysicsTag((int)PhysicsObjectType.FerrisWheel, this); //ferris wheel tag

            //anchor it
            anchor = JointFactory.Instance.CreateFixedRevoluteJoint(world, body, pos);

            //create the replay object.
            replay = new BodyReplay(body);
            ReplayManager.addReplayObject(replay);
        }

        #region PhysicsProp virtual overrides
        public override void kill()
        {
        }

        public override void setPosition(Vector2 pos)
        {
            body.Position = pos;
        }
        public override Vector2 getPosition()
        {
            return body.Position;
        }

        public override void setAngle(float angle)
        {
            body.Rotation = angle;
        }
        public override float getAngle()
        {
            return body.Rotation;
        }


        public override void drawBG(BasicEffect e, GraphicsDevice d)
        {
            // The rim is drawn as a full-radius circle in the background pass, behind the bars
            // drawn in draw.
            PrimitiveViewer.drawCircle(e, d, body.Position, body.Rotation, radius, Color.DarkOrange, -1f );
        }

        public override void draw(BasicEffect e, GraphicsDevice d)
        {
            // Each bar's world position is the body position plus its offset rotated by the body
            // angle. This is the same placement that getGrabbableGeomIDAt and getHitZones use.
            foreach (InternalBar iB in this.bars)
            {
                // Draws each bar with a radius of 0.05, the same value as barRadius in the
                // constructors.
                PrimitiveViewer.drawCircle(e, d, body.Position + MathHelpers.rotateVector(iB.offset, body.Rotation), body.Rotation, 0.05f, Color.Black);
            }
        }

        public override int getGrabbableGeomCount()
        {
            // Both constructors add four bars and nothing removes any, so valid indices for
            // getGrabbableGeom are 0 to 3.
            return this.bars.Count;
        }
        public override Geom getGrabbableGeom(int idx)
        {
            return this.bars[idx].geom;
        }

        /// <summary>
        /// Returns the index of the bar whose current world centre is nearest pos. The result is -1
        /// only if every bar is at least 10000 units away.
        /// </summary>
        public override int getGrabbableGeomIDAt(Vector2 pos)
        {
            //loop through our bars, and return the closest one.
            float smallestDist = 10000;
            int id = -1;
            for (int i = 0; i < this.bars.Count; ++i )
            {
                InternalBar iB = this.bars[i];
                float dist = Vector2.Distance(pos, this.body.Position + MathHelpers.rotateVector(iB.offset, body.Rotation));
                if (dist < smallestDist)
                {
                    smallestDist = dist;
                    id = i;
                }
            }
            return id;
        }

        public override string getName()
        {
            return "FerrisWheel";
        }

        public override List<AABB> getHitZones()
        {
            List<AABB> boxes = new List<AABB>();
            // The half-extent is twice the 0.05 bar radius. Each box is therefore a 0.2 by 0.2
            // square around a bar centre, twice the bar's diameter.
            Vector2 barDim = new Vector2(0.05f, 0.05f) * 2;
            foreach (InternalBar iB in bars )
            {
                Vector2 pos = body.Position + MathHelpers.rotateVector(iB.offset, body.Rotation);
                boxes.Add(new AABB(pos - barDim, pos + barDim));
            }
            return boxes;
        }

        public override void serializeToXml(System.Xml.XmlElement me, System.Xml.XmlDocument doc)
        {
            XmlValueParser.insert(me, radius, "radius");
        }
        #endregion

        #region collision code
        /// <summary>
        /// Collision handler subscribed on every bar geom. Returning false cancels the contact
        /// response; returning true lets the engine resolve the contact normally.
        /// </summary>
        public bool barHit(Geom geom1, Geom geom2, ContactList cl)
        {
            InternalBar b = null;
            Gymnast g = null;

            //first, figure out if we hit.
            PhysicsTag tag1 = (PhysicsTag)geom1.Body.Tag;
            PhysicsTag tag2 = (PhysicsTag)geom2.Body.Tag;

            //if we hit a gymnast (tag 2), grab onto the bar (ferris wheel is tag 12).
            if (tag1.ID == (int)PhysicsObjectType.FerrisWheel)
            {
                // Either geom of the pair may be the bar. Its InternalBar comes from the geom Tag
                // set in the constructor.
                b = (InternalBar)geom1.Tag;
                // Only a gymnast hand leads to a grab. Any other body that touches a bar gets an
                // ordinary contact.
                if (tag2.ID == (int)PhysicsObjectType.GymnastHand)
                    g = (Gymnast)tag2.Obj;
            }
            else if (tag2.ID == (int)PhysicsObjectType.FerrisWheel)
            {
                b = (InternalBar)geom2.Tag;
                if (tag1.ID == (int)PhysicsObjectType.GymnastHand)
                    g = (Gymnast)tag1.Obj;
            }

            if (g != null)
            {
                // The gymnast receives the wheel body, the touched bar's geom and that bar's
                // body-space offset.
                g.grab(this.body, b.geom, b.offset );
                return false; //ignore the collision, so there's no reaction.
            }
            else
                return true; //ok, we didn't hit a gymnast.
        }
        #endregion
    }
}
