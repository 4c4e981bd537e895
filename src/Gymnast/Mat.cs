/*
 * Builds a hinged mat from a row of equal rectangular bodies laid along the rotated X axis and
 * centred on position. Each body is joined to its neighbour by a revolute joint and an angle joint
 * that use the given softness and bias. Each piece except the last also carries a circle geom at
 * its right edge, which draw renders as the hinge. _buildBodies runs once from either constructor;
 * setPosition and setAngle then move the existing bodies through _updatePositionOrientation, and
 * kill removes everything from the simulator.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using System.Xml;
using Dorsalix;

// describes a retractable piece of matting. 
// draws as a long rectangle with several cylinders comprising a hinge
// between each matting segment. 

namespace Gymnast
{
    class Mat : PhysicsProp
    {
        PhysicsSimulator world;

        List<Body> bodies = new List<Body>();
        List<Geom> geoms = new List<Geom>();
        List<RevoluteJoint> revJoints = new List<RevoluteJoint>();
        List<AngleJoint> angleJoints = new List<AngleJoint>();
        List<BodyReplay> replays = new List<BodyReplay>();

        Vector2 position = Vector2.Zero;
        Vector2 singleSize;
        float angle;
        float softness = 0.5f;
        float bias = 0.5f;

        /// <summary>
        /// Shared by all mats; each constructor increments it before building, so the first mat's
        /// geoms get group 501 and every later mat a new group.
        /// </summary>
        static int matCount = 0;

        public Mat(PhysicsSimulator w, Vector2 pos, float rot, Vector2 oneSize, int pieceCount, float jointSoft, float jointBias)
        {
            world = w;
            singleSize = oneSize;
            angle = rot;
            position = pos;
            softness = jointSoft;
            bias = jointBias;
            matCount += 1;

            _buildBodies(pieceCount);
        }

        /// <summary>
        /// Reads size, rot, pos, softness, bias and a byte-sized count.
        /// </summary>
        public Mat(PhysicsSimulator w, XmlElement elem)
        {
            world = w;

            singleSize = XmlValueParser.parseVector2(elem, "size");
            angle = XmlValueParser.parseFloat(elem, "rot");
            position = XmlValueParser.parseVector2(elem, "pos");
            softness = XmlValueParser.parseFloat(elem, "softness");
            bias = XmlValueParser.parseFloat(elem, "bias");
            int c = XmlValueParser.parseByte(elem, "count");

            matCount += 1;

            _buildBodies(c);
        }

        /// <summary>
        /// Lays pieces out from the centre of the first one. With width 1 and four pieces, r is 4
        /// and start lies 1.5 back from position, giving centres at -1.5, -0.5, 0.5 and 1.5 along
        /// the rotated X axis.
        /// </summary>
        void _buildBodies(int pieceCount)
        {
            float r = singleSize.X * pieceCount;
            Vector2 start = position - MathHelpers.rotateVector(new Vector2(r / 2 - singleSize.X / 2, 0), angle);
            for (int i = 0; i < pieceCount; i++)
            {
                Body b = BodyFactory.Instance.CreateRectangleBody(world, singleSize.X, singleSize.Y, 10);
                Geom g = GeomFactory.Instance.CreateRectangleGeom(world, b, singleSize.X, singleSize.Y, Vector2.Zero, 0);
                // One group per mat keeps pieces and hinge circles of the same mat from colliding
                // with each other, while different mats still collide.
                g.CollisionGroup = 500 + matCount;
                g.FrictionCoefficient = 0.8f;
                g.RestitutionCoefficient = 0.1f;
                bodies.Add(b);
                geoms.Add(g);

                if (i < pieceCount - 1)
                {
                    // A circle whose diameter equals the piece height, centred on the right edge,
                    // so it overlaps the next piece's left edge.
                    g = GeomFactory.Instance.CreateCircleGeom(world, b, singleSize.Y / 2f, 12, new Vector2(singleSize.X / 2, 0), 0);
                    g.CollisionGroup = 500 + matCount;
                    g.FrictionCoefficient = 0.8f;
                    geoms.Add(g);
                }

                b.Position = start + MathHelpers.rotateVector(new Vector2(singleSize.X, 0) * i, angle);
                b.Rotation = angle;

                // make a body replay.
                BodyReplay br = new BodyReplay(b);
                ReplayManager.addReplayObject(br);

                // The tag marks the body as a mat owned by this instance.
                b.Tag = new PhysicsTag((int)PhysicsObjectType.Mat, this);

                if (i > 0)
                {
                    // The hinge anchor is b's centre minus half its width and half its height in
                    // the rotated frame, a corner of the edge b shares with the previous piece.
                    RevoluteJoint rj = JointFactory.Instance.CreateRevoluteJoint(world, bodies[i - 1], b, b.Position - MathHelpers.rotateVector(this.singleSize / 2, angle));

                    AngleJoint aj = JointFactory.Instance.CreateAngleJoint(world, bodies[i - 1], b, softness, bias);

                    revJoints.Add(rj);
                    angleJoints.Add(aj);
                }
            }
        }

        #region PhysicsProp implementation

        public override void setPosition(Vector2 pos)
        {
            position = pos;
            _updatePositionOrientation();
        }

        public override Vector2 getPosition()
        {
            return position;
        }

        public override void setAngle(float rot)
        {
            angle = rot;
            _updatePositionOrientation();
        }

        public override float getAngle()
        {
            return angle;
        }

        /// <summary>
        /// Repeats the _buildBodies layout using bodies.Count without rebuilding joints; after kill
        /// the list is empty, so nothing moves.
        /// </summary>
        void _updatePositionOrientation()
        {
            float r = singleSize.X * bodies.Count;
            Vector2 start = position - MathHelpers.rotateVector(new Vector2(r / 2 - singleSize.X / 2, 0), angle);
            for (int i = 0; i < bodies.Count; i++)
            {
                bodies[i].Position = start + MathHelpers.rotateVector(new Vector2(singleSize.X, 0) * i, angle);
                bodies[i].Rotation = angle;
            }
        }

        public override void draw(BasicEffect e, GraphicsDevice d)
        {
            for (int i = 0; i < bodies.Count; i++)
            {
                Body b = bodies[i];
                PrimitiveViewer.drawRect(e, d, b.Position, b.Rotation, this.singleSize, Color.Blue);
                
                // Hinge circles are drawn only where _buildBodies created them, on every piece but
                // the last.
                if(i < bodies.Count - 1)
                    PrimitiveViewer.drawCircle(e, d, b.Position + MathHelpers.rotateVector(new Vector2(singleSize.X / 2, 0), b.Rotation), b.Rotation, singleSize.Y / 2, Color.Blue);
            }
        }

        /// <summary>
        /// Removes and disposes bodies, geoms and both joint lists, then clears the lists, so draw
        /// and getHitZones produce nothing afterwards and setPosition has no effect.
        /// </summary>
        public override void kill()
        {
            foreach (Body b in bodies)
            {
                world.Remove(b);
                b.Dispose();
            }

            foreach (Geom g in geoms)
            {
                world.Remove(g);
                g.Dispose();
            }

            foreach (RevoluteJoint rj in revJoints)
            {
                world.Remove(rj);
                rj.Dispose();
            }

            foreach (AngleJoint aj in angleJoints)
            {
                world.Remove(aj);
                aj.Dispose();
            }

            bodies.Clear();
            geoms.Clear();
            revJoints.Clear();
            angleJoints.Clear();
        }

        public override string getName()
        {
            return "Mat";
        }

        public override void serializeToXml(XmlElement me, XmlDocument doc)
        {
            // The count is cast to a byte to match the parseByte read, so counts above 255 wrap;
            // for example, 300 is written as 44. Position and angle are not written here.
            XmlValueParser.insert(me, (byte)bodies.Count, "count");
            XmlValueParser.insert(me, singleSize, "size");
            XmlValueParser.insert(me, softness, "softness");
            XmlValueParser.insert(me, bias, "bias");
        }

        /// <summary>
        /// One box per geom, hinge circles included, so n pieces give 2n - 1 boxes.
        /// </summary>
        public override List<AABB> getHitZones()
        {
            List<AABB> aabbs = new List<AABB>();

            foreach (Geom g in this.geoms)
            {
                aabbs.Add(new AABB(g.WorldVertices));
            }

            return aabbs;
        }
        #endregion
    }
}
