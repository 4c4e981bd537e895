/*
 * A grabbable circle that slides back and forth along a straight track in the physics world. The
 * circle's body is held by a slider joint to a static, non-colliding rectangle that forms the
 * track. Each update moves the joint's anchor on the track to sin(phase) times half the length, so
 * the circle swings between the track's ends. Phase grows by pi over period per second, so one
 * end-to-end sweep takes period seconds. A gymnast hand touching the circle triggers grab and
 * skips the physics contact. The circle's body is recorded for replay, and its settings round-trip
 * through the XML constructor and serializeToXml.
 */
using System;
using System.Collections.Generic;
using Dorsalix;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace Gymnast
{
    class SliderBar : PhysicsProp
    {
        protected PhysicsSimulator world;
        protected Body body;
        protected Geom geom;

        protected Body staticBody;
        protected Geom staticGeom;

        /// <summary>
        /// Ties the circle to the track; its second anchor is the point on the track, moved every
        /// update.
        /// </summary>
        protected SliderJoint slider;

        protected BodyReplay replay;

        /// <summary>
        /// Circle radius; length is the full length of the track, so the circle ranges from
        /// -length/2 to +length/2 along it.
        /// </summary>
        protected float radius;
        protected float length;

        protected Vector2 position;
        protected float angle;

        /// <summary>
        /// start is the initial phase in radians; phase is the running phase.
        /// </summary>
        protected float start;

        protected float phase;
        /// <summary>
        /// Seconds the circle takes to travel from one end of the track to the other; the field
        /// default is overwritten by both constructors.
        /// </summary>
        protected float period = 5.0f;

        public SliderBar(PhysicsSimulator w, Vector2 pos, float rad, float rot, float l, float p, float st)
        {
            world = w;
            radius = rad;
            length = l;
            angle = rot;
            period = p;
            position = pos;
            phase = st;
            start = st;

            body = BodyFactory.Instance.CreateCircleBody(world, rad, 50.0f);
            geom = GeomFactory.Instance.CreateCircleGeom(world, body, rad, 12);
            // The circle and the track share collision group 100, and Farseer does not collide
            // geoms of the same nonzero group, so the circle never collides with its own track.
            geom.CollisionGroup = 100;
            geom.CollisionCategories = Defines.CAT_GRABBABLES;

            geom.Collision += new Geom.CollisionEventHandler(barHit);

            // Starting offset along the track: with start = pi/2 and length 4, sin(start) is 1, so
            // the circle begins 2 units from the centre at the track's end, turned by angle.
            body.Position = position + MathHelpers.rotateVector(new Vector2((float)Math.Sin(start) * length / 2.0f, 0), angle);
            body.Tag = new PhysicsTag((int)PhysicsObjectType.SliderBar, this);
            body.LinearDragCoefficient = 0.9f;
            
            // dangle
            staticBody = BodyFactory.Instance.CreateRectangleBody(world, length, 0.1f, 1.0f);
            // The track is a thin length by 0.1 rectangle, static and with collision turned off;
            // it exists only to anchor the slider joint.
            staticGeom = GeomFactory.Instance.CreateRectangleGeom(world, staticBody, length, 0.1f);
            staticGeom.CollisionGroup = 100;
            staticGeom.CollisionEnabled = false;
            staticBody.Position = position;
            staticBody.Rotation = rot;
            staticBody.IsStatic = true;

            // The last two arguments set the joint's distance range to 0 to 0, pinning the circle
            // to the anchor point that update moves along the track.
            slider = JointFactory.Instance.CreateSliderJoint(world, body, Vector2.Zero, staticBody, Vector2.Zero, 0, 0);
            // Softness 0 gives no give in the joint; the bias factor sets how strongly drift from
            // the anchor is corrected each step.
            slider.Softness = 0;
            slider.BiasFactor = 0.5f;

            // The circle's body is registered for replay recording and playback.
            replay = new BodyReplay(body);
            ReplayManager.addReplayObject(replay);
        }

        /// <summary>
        /// Reads the attributes written by serializeToXml; any missing attribute reads as 0.
        /// </summary>
        public SliderBar(PhysicsSimulator w, XmlElement elem)
        {
            world = w;
            radius     = XmlValueParser.parseFloat(elem, "rad");
            length     = XmlValueParser.parseFloat(elem, "length");
            angle      = XmlValueParser.parseFloat(elem, "rot");
            period     = XmlValueParser.parseFloat(elem, "period");
            start      = XmlValueParser.parseFloat(elem, "start");
            position   = XmlValueParser.parseVector2(elem, "pos");

            phase = start;

            body = BodyFactory.Instance.CreateCircleBody(world, radius, 50.0f);
            geom = GeomFactory.Instance.CreateCircleGeom(world, body, radius, 12);
            geom.CollisionGroup    = 100;
            geom.CollisionCategories = Defines.CAT_GRABBABLES;

            geom.Collision += new Geom.CollisionEventHandler(barHit);

            body.Position = position + MathHelpers.rotateVector(new Vector2((float)Math.Sin(start) * length / 2.0f, 0), angle);
            body.Tag = new PhysicsTag((int)PhysicsObjectType.SliderBar, this);
            body.LinearDragCoefficient = 0.9f;

            // dangle
            staticBody = BodyFactory.Instance.CreateRectangleBody(world, length, 0.1f, 1.0f);
            staticGeom = GeomFactory.Instance.CreateRectangleGeom(world, staticBody, length, 0.1f);
            staticGeom.CollisionGroup = 100;
            staticGeom.CollisionEnabled = false;
            staticBody.Position = position;
            staticBody.Rotation = angle;
            staticBody.IsStatic = true;

            // Here the track anchor starts at the circle's start offset, the same point the first
            // update will set.
            slider = JointFactory.Instance.CreateSliderJoint(world, body, Vector2.Zero, staticBody, new Vector2((float)Math.Sin(start) * length / 2.0f, 0), 0, 0);
            slider.Softness = 0;
            slider.BiasFactor = 0.9f;

            replay = new BodyReplay(body);
            ReplayManager.addReplayObject(replay);
        }

        /// <summary>
        /// Takes both bodies and both geoms out of the simulator and then disposes them.
        /// </summary>
        public override void kill()
        {
            world.Remove(body);
            world.Remove(geom);
            world.Remove(staticBody);
            world.Remove(staticGeom);

            body.Dispose();
            geom.Dispose();
            staticBody.Dispose();
            staticGeom.Dispose();
        }

        public override void update(float elapsedSec)
        {
            // The anchor sits in the track's local frame: phase 0 puts the circle at the centre,
            // and phase pi/2 puts it at +length/2.
            slider.Anchor2 = new Vector2((float)Math.Sin(phase) * length / 2.0f, 0);
            // Rotation is reset every frame so the circle never spins while it slides.
            body.Rotation = 0;

            // With period 5 and an elapsed time of 0.1 s, phase grows by pi times 0.1 / 5, about
            // 0.063 rad.
            phase += elapsedSec * ((float)Math.PI / period);
            phase = MathHelpers.normalizeAngle(phase);
        }

        /// <summary>
        /// Draws the track in grey behind the circle, 0.12 longer than length and 0.12 thick, at
        /// the track's position and angle.
        /// </summary>
        public override void drawBG(BasicEffect e, GraphicsDevice d)
        {
            // draw BG
            PrimitiveViewer.drawRect(e, d, position, angle, new Vector2(length + 0.12f, 0.12f), new Color(100, 100, 100), -1);
        }
        public override void draw(BasicEffect e, GraphicsDevice d)
        {
            PrimitiveViewer.drawCircle(e, d, body.Position, body.Rotation, radius, Color.Red);
        }

        /// <summary>
        /// The track moves and turns with the circle, so the joint keeps the circle on it.
        /// </summary>
        public override void setPosition(Vector2 pos)
        {
            position = pos;
            staticBody.Position = position;
            // The circle is put back at its start offset, not at the current phase; the next
            // update moves the anchor from there.
            body.Position = position + MathHelpers.rotateVector(new Vector2((float)Math.Sin(start) * length / 2.0f, 0), angle);
        }

        /// <summary>
        /// Turns the track and re-places the circle at its start offset along the new direction.
        /// </summary>
        public override void setAngle(float rot)
        {
            angle = rot;
            staticBody.Rotation = angle;
            body.Position = position + MathHelpers.rotateVector(new Vector2((float)Math.Sin(start) * length / 2.0f, 0), angle);
        }

        public override Vector2 getPosition()
        {
            return position;
        }

        public override float getAngle()
        {
            return angle;
        }

        /// <summary>
        /// Finds which geom belongs to a SliderBar through the body tags. If the other geom is a
        /// gymnast hand, that Gymnast grabs this bar's body and geom, and returning false tells
        /// Farseer to skip the contact response. Any other contact returns true and collides
        /// normally.
        /// </summary>
        public bool barHit(Geom geom1, Geom geom2, ContactList cl)
        {
            Gymnast g = null;

            PhysicsTag tag1 = geom1.Body.Tag as PhysicsTag;
            PhysicsTag tag2 = geom2.Body.Tag as PhysicsTag;

            if (tag1.ID == (int)PhysicsObjectType.SliderBar)
            {
                SliderBar s = tag1.Obj as SliderBar;

                if (tag2.ID == (int)PhysicsObjectType.GymnastHand)
                    g = tag2.Obj as Gymnast;
            }
            else if (tag2.ID == (int)PhysicsObjectType.SliderBar)
            {
                SliderBar s = tag2.Obj as SliderBar;

                if (tag1.ID == (int)PhysicsObjectType.GymnastHand)
                    g = tag1.Obj as Gymnast;
            }

            if (g != null)
            {
                // Always grabs this instance's own body and geom, which are the ones whose
                // Collision event invoked this handler.
                g.grab(body, geom);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes position as "pos_x" and "pos_y", plus "rot", "rad", "length", "period" and
        /// "start", the names the XML constructor reads.
        /// </summary>
        public override void serializeToXml(XmlElement me, XmlDocument doc)
        {
            XmlValueParser.insert(me, position, "pos");
            XmlValueParser.insert(me, angle, "rot");
            XmlValueParser.insert(me, radius, "rad");
            XmlValueParser.insert(me, length, "length");
            XmlValueParser.insert(me, period, "period");
            XmlValueParser.insert(me, start, "start");
        }

        public override List<AABB> getHitZones()
        {
            // The box reaches two radii from the circle's centre on each side, e.g. radius 0.5
            // gives a box 2 units wide.
            Vector2 sizeVec = new Vector2(radius, radius) * 2.0f;
            List<AABB> ret = new List<AABB>();
            ret.Add(new AABB(body.Position - sizeVec, body.Position + sizeVec));
            return ret;
        }

        public override string getName()
        {
            return "SliderBar";
        }

        /// <summary>
        /// There is a single grabbable geom, so getGrabbableGeom ignores its index and
        /// getGrabbableGeomIDAt always answers 0.
        /// </summary>
        public override int getGrabbableGeomCount()
        {
            return 1;
        }
        public override Geom getGrabbableGeom(int idx)
        {
            return geom;
        }
        public override int getGrabbableGeomIDAt(Vector2 pos)
        {
            return 0;
        }

        public Body Body { get { return body; } }
        public Geom Geom { get { return geom; } }

        public float Period { get { return period; } set { period = value; } }
        /// <summary>
        /// Setting Start re-places the circle at the new start offset through setPosition; phase is
        /// not changed.
        /// </summary>
        public float Start { get { return start; } set { start = value; setPosition(position); } }
    }
}
