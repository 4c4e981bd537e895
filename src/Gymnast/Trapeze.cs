/*
 * A trapeze: a fixed circle and a free circle hung length below it, joined by a revolute joint at
 * the fixed circle's centre so the free one swings like a pendulum. Both circles are grabbable,
 * and a gymnast-hand contact with either one calls grab with the half that was touched. Only the
 * free body is recorded for replay. Moving or turning the trapeze places both bodies again and
 * rebuilds the joint so its pivot matches the new layout.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;
using Dorsalix;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Graphics;

namespace Gymnast
{
    class Trapeze : PhysicsProp
    {
        PhysicsSimulator world;

        Body bodyStatic, bodyDynamic;
        Geom geomStatic, geomDynamic;

        RevoluteJoint joint;

        float length;
        float radius;
        float angle;

        /// <summary>
        /// Size of the grey bar drawn between the circles: the full length by 0.08.
        /// </summary>
        Vector2 connectBar;

        BodyReplay dynamicReplay;

        public Trapeze(PhysicsSimulator w, Vector2 pos, float a, float rad, float l)
        : base()
        {
            world = w;
            length = l;
            radius = rad;
            angle = a;

            connectBar = new Vector2(length, 0.08f);
            _buildBodies(pos, angle, rad, length);
        }
        public Trapeze(PhysicsSimulator w, XmlElement elem)
        : base()
        {
            world = w;
            length = XmlValueParser.parseFloat(elem, "length");
            radius = XmlValueParser.parseFloat(elem, "radius");
            angle = XmlValueParser.parseFloat(elem, "rot");
            connectBar = new Vector2(length, 0.08f);
            _buildBodies(XmlValueParser.parseVector2(elem, "pos"), angle, radius, length);
        }
        /// <summary>
        /// The parameters shadow the fields of the same names; the callers pass the field values.
        /// </summary>
        private void _buildBodies(Vector2 pos, float angle, float rad, float length)
        {
            // build our main body, and geom
            bodyStatic = BodyFactory.Instance.CreateCircleBody(world, rad, 10.0f);
            geomStatic = GeomFactory.Instance.CreateCircleGeom(world, bodyStatic, rad, 12);
            // Both halves share collision group 200, so the fixed and free circles do not collide
            // with each other.
            geomStatic.CollisionGroup = 200;
            geomStatic.CollisionCategories = Defines.CAT_GRABBABLES;

            geomStatic.Collision += new Geom.CollisionEventHandler(barHit);

            bodyStatic.Position = pos;
            bodyStatic.IsStatic = true;
            bodyStatic.Tag = new PhysicsTag((int)PhysicsObjectType.Trapeze, this);

            bodyDynamic = BodyFactory.Instance.CreateCircleBody(world, rad, 10.0f);
            geomDynamic = GeomFactory.Instance.CreateCircleGeom(world, bodyDynamic, rad, 12);
            geomDynamic.CollisionGroup = 200;
            geomDynamic.CollisionCategories = Defines.CAT_GRABBABLES;

            geomDynamic.Collision += new Geom.CollisionEventHandler(barHit);
            // The free circle is offset by (0, length) turned by angle; with length 3, pos (0,5)
            // and no turn, it starts at (0,2).
            bodyDynamic.Position = pos - MathHelpers.rotateVector(new Vector2(0, length), angle);
            bodyDynamic.Tag = new PhysicsTag((int)PhysicsObjectType.Trapeze, this);

            // Only the free body is recorded for replay, since the fixed body is static.
            dynamicReplay = new BodyReplay(bodyDynamic);
            ReplayManager.addReplayObject(dynamicReplay);

            // The pivot is the fixed circle's centre, so the free circle swings around it at
            // radius length.
            joint = JointFactory.Instance.CreateRevoluteJoint(world, bodyStatic, bodyDynamic, bodyStatic.Position);
        }

        public override void kill()
        {
            // remove from world, and dispose of everything.
            world.Remove(bodyDynamic);
            world.Remove(bodyStatic);
            world.Remove(geomStatic);
            world.Remove(geomDynamic);

            bodyStatic.Dispose();
            bodyDynamic.Dispose();
            geomStatic.Dispose();
            geomDynamic.Dispose();
        }

        public override void draw(BasicEffect e, GraphicsDevice d)
        {
            // diff is half the vector from the free circle to the fixed one, so the free position
            // plus diff is the midpoint; e.g. fixed at (0,5) and free at (0,2) give diff (0,1.5),
            // midpoint (0,3.5) and angle pi/2.
            Vector2 diff = (bodyStatic.Position - bodyDynamic.Position) * 0.5f;
            float a = (float)Math.Atan2(diff.Y, diff.X);

            PrimitiveViewer.drawRect(e, d, bodyDynamic.Position + diff, a, connectBar, Color.Gray);
            PrimitiveViewer.drawCircle(e, d, bodyDynamic.Position, bodyDynamic.Rotation, radius, Color.Orange);
            PrimitiveViewer.drawCircle(e, d, bodyStatic.Position, bodyStatic.Rotation, radius, Color.Red);
        }

        /// <summary>
        /// Writes the "length" and "radius" attributes that the XML constructor reads.
        /// </summary>
        public override void serializeToXml(XmlElement me, XmlDocument doc)
        {
            XmlValueParser.insert(me, length, "length");
            XmlValueParser.insert(me, radius, "radius");
        }

        /// <summary>
        /// Moves both circles and keeps the current angle, then removes, disposes and recreates the
        /// joint so its pivot is at the new fixed position.
        /// </summary>
        public override void setPosition(Vector2 pos)
        {
            bodyStatic.Position = pos;
            bodyDynamic.Position = pos - MathHelpers.rotateVector(new Vector2(0, length), angle);

            world.Remove(joint);
            joint.Dispose();
            joint = JointFactory.Instance.CreateRevoluteJoint(world, bodyStatic, bodyDynamic, bodyStatic.Position);
        }
        public override Vector2 getPosition()
        {
            return bodyStatic.Position;
        }

        public override float getAngle()
        {
            return angle;
        }

        /// <summary>
        /// Swings the free circle to the new angle around the fixed one and rebuilds the joint in
        /// the same way as setPosition.
        /// </summary>
        public override void setAngle(float rot)
        {
            angle = rot;
            bodyDynamic.Position = bodyStatic.Position - MathHelpers.rotateVector(new Vector2(0, length), angle);
            world.Remove(joint);
            joint.Dispose();
            joint = JointFactory.Instance.CreateRevoluteJoint(world, bodyStatic, bodyDynamic, bodyStatic.Position);
        }

        public override string getName()
        {
            return "Trapeze";
        }

        /// <summary>
        /// One box per circle, each reaching two radii from that circle's centre.
        /// </summary>
        public override List<AABB> getHitZones()
        {
            List<AABB> ret = new List<AABB>();

            // both halves...
            Vector2 sizeVec = new Vector2(radius, radius) * 2.0f;
            ret.Add(new AABB(bodyStatic.Position - sizeVec, bodyStatic.Position + sizeVec));
            ret.Add(new AABB(bodyDynamic.Position - sizeVec, bodyDynamic.Position + sizeVec));

            return ret;
        }

        /// <summary>
        /// Index 0 is the fixed circle and index 1 is the free circle.
        /// </summary>
        public override int getGrabbableGeomCount()
        {
            return 2;
        }
        /// <summary>
        /// Picks the nearer circle centre: a point 1 unit from the free circle and 2 from the fixed
        /// one gives 1; on a tie the fixed circle, 0, wins.
        /// </summary>
        public override int getGrabbableGeomIDAt(Vector2 pos)
        {
            float distStatic, distDynamic;
            
            distStatic = (pos - bodyStatic.Position).Length();

            distDynamic = (pos - bodyDynamic.Position).Length();

            if (distDynamic < distStatic)
                return 1;
            return 0;
        }
        /// <summary>
        /// Any index other than 0 returns the free circle's geom.
        /// </summary>
        public override Geom getGrabbableGeom(int idx)
        {
            if (idx == 0)
                return geomStatic;
            return geomDynamic;
        }

        /// <summary>
        /// When either geom belongs to a gymnast hand, that Gymnast grabs the other geom and its
        /// body, so the hand holds whichever half it touched; returning false skips Farseer's
        /// contact response, and any other contact returns true.
        /// </summary>
        private bool barHit(Geom geom1, Geom geom2, ContactList cl)
        {
            Gymnast g = null;
            Body b = null;
            Geom geom = null;

            PhysicsTag p1 = geom1.Body.Tag as PhysicsTag;
            PhysicsTag p2 = geom2.Body.Tag as PhysicsTag;

            if (p1.ID == (int)PhysicsObjectType.GymnastHand)
            {
                g = p1.Obj as Gymnast;
                geom = geom2;
                b = geom2.Body;
            }
            else if (p2.ID == (int)PhysicsObjectType.GymnastHand)
            {
                g = p2.Obj as Gymnast;
                geom = geom1;
                b = geom1.Body;
            }

            if (g != null)
            {
                g.grab(b, geom);
                return false;
            }
            return true;
        }
    }
}
