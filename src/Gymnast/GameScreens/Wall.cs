/*
 * Implements a static straight wall prop for a Farseer physics world, running between a start and
 * an end point with a given thickness. When built from XML, it creates a rotated rectangular body
 * at the midpoint. For walls more than five times as long as they are thick, it also builds a
 * collision geometry with extra vertices along its edges. The position-only constructor creates no
 * body or geometry. Editing moves an endpoint or the whole wall through ids 0, 1 and 2, which
 * match the order of the three hit zones, and the endpoints drive both drawing and what
 * serializeToXml writes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Dorsalix;

namespace Gymnast.GameScreens
{
    class Wall : PhysicsProp
    {
        protected PhysicsSimulator world;
        protected Body body;
        protected Geom geom;

        protected Vector2 start = Vector2.Zero;
        protected Vector2 end = Vector2.Zero;
        protected float thickness = 0.1f;

        public Wall(PhysicsSimulator w, Vector2 pos, float thick)
        {
            world = w;
            start = end = pos;
            thickness = thick;
        }

        /// <summary>
        /// Reads the start, end and thickness attributes, the same names serializeToXml writes.
        /// Example: start (0, 0), end (4, 0) and thickness 0.5 give length 4 and ratio 8, so the
        /// long-skinny geometry is used, with the body at (2, 0) and rotation 0.
        /// </summary>
        public Wall(PhysicsSimulator w, XmlElement elem)
        {
            world = w;

            start = XmlValueParser.parseVector2(elem, "start");
            end = XmlValueParser.parseVector2(elem, "end");
            thickness = XmlValueParser.parseFloat(elem, "thickness");

            Vector2 diff = end - start;
            float length = diff.Length();
            
            body = BodyFactory.Instance.CreateRectangleBody(world, length, thickness, 1.0f);
            // A ratio above 5 picks the vertex-rich geometry; a ratio of exactly 5 or less uses
            // the factory rectangle.
            float ratio = length / thickness;
            if (ratio > 5.0f)
            {
                geom = createLongSkinnyGeom(world, body, length, thickness);
            }
            else
            {
                geom = GeomFactory.Instance.CreateRectangleGeom(world, body, length, thickness, Vector2.Zero, 0.0f, 0.01f);
            }
            geom.FrictionCoefficient = 0.8f;
            geom.RestitutionCoefficient = 0.9f;
            body.Position = start + (diff * 0.5f);
            // Rotation follows the start-to-end direction. Length was passed as the rectangle's
            // width, so the body's local X axis lies along the wall.
            body.Rotation = (float)Math.Atan2(diff.Y, diff.X);
            body.IsStatic = true;

            body.Tag = new PhysicsTag((int)PhysicsObjectType.Wall, this);
        }

        /// <summary>
        /// Builds a 24-vertex rectangle outline centred on the body origin. The short sides are
        /// split into quarters and the long sides into eighths, going up the left side, right along
        /// the top, down the right side and back along the bottom. The geometry is added to the
        /// world here before it is returned.
        /// </summary>
        private Geom createLongSkinnyGeom(PhysicsSimulator world, Body body, float width, float height)
        {
            Vertices vert = new Vertices();

            // left side.
            vert.Add(new Vector2(-width * 0.5f, -height * 0.5f));
            vert.Add(new Vector2(-width * 0.5f, -height * 0.25f));
            vert.Add(new Vector2(-width * 0.5f, 0));
            vert.Add(new Vector2(-width * 0.5f, height * 0.25f));
            vert.Add(new Vector2(-width * 0.5f, height * 0.5f));

            // top side.
            vert.Add(new Vector2(-width * 0.375f, height * 0.5f));
            vert.Add(new Vector2(-width * 0.25f, height * 0.5f));
            vert.Add(new Vector2(-width * 0.125f, height * 0.5f));
            vert.Add(new Vector2(0, height * 0.5f));
            vert.Add(new Vector2(width * 0.125f, height * 0.5f));
            vert.Add(new Vector2(width * 0.25f, height * 0.5f));
            vert.Add(new Vector2(width * 0.375f, height * 0.5f));
            vert.Add(new Vector2(width * 0.5f, height * 0.5f));

            // right side.
            vert.Add(new Vector2(width * 0.5f, height * 0.25f));
            vert.Add(new Vector2(width * 0.5f, 0));
            vert.Add(new Vector2(width * 0.5f, -height * 0.25f));
            vert.Add(new Vector2(width * 0.5f, -height * 0.5f));

            // bottom side.
            vert.Add(new Vector2(width * 0.375f, -height * 0.5f));
            vert.Add(new Vector2(width * 0.25f, -height * 0.5f));
            vert.Add(new Vector2(width * 0.125f, -height * 0.5f));
            vert.Add(new Vector2(0, -height * 0.5f));
            vert.Add(new Vector2(-width * 0.125f, -height * 0.5f));
            vert.Add(new Vector2(-width * 0.25f, -height * 0.5f));
            vert.Add(new Vector2(-width * 0.375f, -height * 0.5f));

            float gridCellSize = GeomFactory.Instance.CalculateGridCellSizeFromAABB(vert);
            Geom g = new Geom(body, vert, Vector2.Zero, 0.0f, gridCellSize);
            world.Add(g);
            return g;
        }

        /// <summary>
        /// Removes and disposes only when a body exists, so a wall made by the position constructor
        /// is left untouched.
        /// </summary>
        public override void kill()
        {
            if (body != null)
            {
                world.Remove(body);
                world.Remove(geom);
                body.Dispose();
                geom.Dispose();
            }
        }

        public override void setPosition(Vector2 pos)
        {
            
        }

        /// <summary>
        /// id 0 moves start, 1 moves end, and 2 shifts both so the midpoint lands on pos; any other
        /// id changes nothing. Example for id 2: start (0, 0), end (4, 0) and pos (5, 1) give
        /// middle (2, 0) and shift (3, 1), so start becomes (3, 1) and end becomes (7, 1).
        /// </summary>
        public void setPosition(Vector2 pos, int id)
        {
            switch (id)
            {
                case 0:
                    start = pos;
                    break;

                case 1:
                    end = pos;
                    break;

                case 2:
                    Vector2 middle = start + ((end - start) * 0.5f);
                    Vector2 diff = pos - middle;
                    start += diff;
                    end += diff;
                    break;
            }

            _rebuildBody();
        }

        private void _rebuildBody()
        {
        }

        public override void setAngle(float angle)
        {
        }

        public override Vector2 getPosition()
        {
            // Midpoint of the two endpoints, the same point that id 2 of setPosition moves.
            return start + ((end - start) * 0.5f);
        }

        public override float getAngle()
        {
            return 0.0f;
        }

        public override void update(float elapsedSec)
        {
            base.update(elapsedSec);
        }

        public override void draw(BasicEffect e, GraphicsDevice d)
        {
            // diff is half the start-to-end vector, so start + diff is the midpoint and twice its
            // length is the full wall length.
            Vector2 diff = (end - start) * 0.5f;
            float angle = (float)Math.Atan2(diff.Y, diff.X);
            PrimitiveViewer.drawRect(e, d, start + diff, angle, new Vector2(diff.Length() * 2.0f, thickness), Color.Gray);

            PrimitiveViewer.drawCircle(e, d, start, 0.0f, thickness / 2.0f, Color.DarkGray);
            PrimitiveViewer.drawCircle(e, d, end, 0.0f, thickness / 2.0f, Color.DarkGray);
            PrimitiveViewer.drawCircle(e, d, start + diff, 0.0f, thickness / 2.0f, Color.DarkGray);
        }

        public override int getGrabbableGeomCount() { return 0; }
        public override Geom getGrabbableGeom(int idx) { return null; }
        public override int getGrabbableGeomIDAt(Vector2 pos) { return -1; }

        public override System.Collections.Generic.List<FarseerGames.FarseerPhysics.Collisions.AABB> getHitZones()
        {
            // Three 0.2 by 0.2 boxes whatever the thickness, listed as start, end and middle in
            // the same order as the ids of setPosition.
            Vector2 rad = new Vector2(0.1f, 0.1f);
            List<AABB> result = new List<AABB>();
            result.Add(new AABB(start - rad, start + rad));
            result.Add(new AABB(end - rad, end + rad));

            Vector2 middle = start + ((end - start) * 0.5f);
            result.Add(new AABB(middle - rad, middle + rad));

            return result;
        }

        public override string getName()
        {
            return "Wall";
        }

        public override void serializeToXml(XmlElement me, XmlDocument doc)
        {
            Dorsalix.XmlValueParser.insert(me, start, "start");
            Dorsalix.XmlValueParser.insert(me, end, "end");
            Dorsalix.XmlValueParser.insert(me, thickness, "thickness");
        }
    }
}
