// A small replacement for the collision shapes (Geom, Vertices, AABB, ContactList, Contact) of
// Farseer Physics 2.x.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// A list of points.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        internal Vertices(IEnumerable<Vector2> points) : base(points)
        {
        }
    }

    /// <summary>
    /// An axis-aligned box.
    /// </summary>
    public class AABB
    {
        Vector2 min;
        Vector2 max;

        public AABB(Vector2 min, Vector2 max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// The bounds of the points.
        /// </summary>
        public AABB(Vertices vertices)
        {
            min = max = vertices[0];
            foreach (Vector2 v in vertices)
            {
                min = new Vector2(Math.Min(min.X, v.X), Math.Min(min.Y, v.Y));
                max = new Vector2(Math.Max(max.X, v.X), Math.Max(max.Y, v.Y));
            }
        }

        public Vector2 Min { get { return min; } }
        public Vector2 Max { get { return max; } }
        public float Width { get { return max.X - min.X; } }
        public float Height { get { return max.Y - min.Y; } }

        public Vector2 GetCenter()
        {
            return (min + max) * 0.5f;
        }

        public bool Contains(ref Vector2 point)
        {
            return point.X >= min.X && point.X <= max.X && point.Y >= min.Y && point.Y <= max.Y;
        }
    }

    /// <summary>
    /// One touching point: world position and unit normal (from the first geom to the second).
    /// </summary>
    public struct Contact
    {
        public Vector2 Position;
        public Vector2 Normal;

        internal Contact(Vector2 position, Vector2 normal)
        {
            Position = position;
            Normal = normal;
        }
    }

    /// <summary>
    /// The contacts of one touching pair, as handed to collision handlers.
    /// </summary>
    public class ContactList : List<Contact>
    {
    }

    /// <summary>
    /// A convex shape fixed to a body. Any outline is kept as its convex hull, counter-clockwise.
    /// </summary>
    public class Geom : IDisposable
    {
        /// <summary>
        /// Returning false skips the collision response for the pair this step.
        /// </summary>
        public delegate bool CollisionEventHandler(Geom geom1, Geom geom2, ContactList contactList);

        /// <summary>
        /// Raised every step while this geom touches another, before the response.
        /// </summary>
        public event CollisionEventHandler Collision;

        static int nextId;

        internal readonly int id;
        internal Body body;
        internal Vector2[] localVertices;
        internal Vector2[] worldVertices;
        internal Vector2[] worldNormals;
        internal Vector2 boundsMin;
        internal Vector2 boundsMax;
        internal int collisionGroup;
        internal CollisionCategories categories = CollisionCategories.All;
        internal bool collisionEnabled = true;
        internal float friction = 0.2f;
        internal float restitution;
        internal bool disposed;
        internal PhysicsSimulator world;
        Vector2 offset;
        float rotationOffset;

        /// <summary>
        /// Vertices are in the geom's frame, which sits at offset and rotationOffset in the body's
        /// frame. The grid cell size is not used.
        /// </summary>
        public Geom(Body body, Vertices vertices, Vector2 offset, float rotationOffset, float gridCellSize)
        {
            id = ++nextId;
            this.body = body;
            this.offset = offset;
            this.rotationOffset = rotationOffset;

            List<Vector2> points = new List<Vector2>();
            foreach (Vector2 v in vertices)
            {
                points.Add(offset + Calc.rotate(v, rotationOffset));
            }
            localVertices = convexHull(points);
            worldVertices = new Vector2[localVertices.Length];
            worldNormals = new Vector2[localVertices.Length];
        }

        public Body Body { get { return body; } }
        public object Tag { get; set; }
        public int CollisionGroup { set { collisionGroup = value; } }
        public CollisionCategories CollisionCategories { set { categories = value; } }
        public bool CollisionEnabled { set { collisionEnabled = value; } }
        public float FrictionCoefficient { set { friction = value; } }
        public float RestitutionCoefficient { set { restitution = value; } }

        /// <summary>
        /// World position of the geom's frame.
        /// </summary>
        public Vector2 Position { get { return body.toWorld(offset); } }
        public float Rotation { get { return body.rotation + rotationOffset; } }

        public Vertices WorldVertices
        {
            get
            {
                updateWorld();
                return new Vertices(worldVertices);
            }
        }

        /// <summary>
        /// Moves the world vertices, outward edge normals and bounds to the body's pose.
        /// </summary>
        internal void updateWorld()
        {
            int n = localVertices.Length;
            for (int i = 0; i < n; i++)
            {
                worldVertices[i] = body.toWorld(localVertices[i]);
            }
            boundsMin = boundsMax = worldVertices[0];
            for (int i = 0; i < n; i++)
            {
                Vector2 v = worldVertices[i];
                Vector2 edge = worldVertices[(i + 1) % n] - v;
                worldNormals[i] = new Vector2(edge.Y, -edge.X) / edge.Length();
                boundsMin = new Vector2(Math.Min(boundsMin.X, v.X), Math.Min(boundsMin.Y, v.Y));
                boundsMax = new Vector2(Math.Max(boundsMax.X, v.X), Math.Max(boundsMax.Y, v.Y));
            }
        }

        /// <summary>
        /// Calls every handler; false if any of them returned false.
        /// </summary>
        internal bool raiseCollision(Geom geom1, Geom geom2, ContactList contacts)
        {
            bool respond = true;
            if (Collision != null)
            {
                foreach (CollisionEventHandler handler in Collision.GetInvocationList())
                {
                    if (!handler(geom1, geom2, contacts))
                    {
                        respond = false;
                    }
                }
            }
            return respond;
        }

        /// <summary>
        /// Monotone chain hull, counter-clockwise, collinear points dropped.
        /// </summary>
        static Vector2[] convexHull(List<Vector2> points)
        {
            points.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
            Vector2[] hull = new Vector2[points.Count * 2];
            int k = 0;
            for (int pass = 0; pass < 2; pass++)
            {
                int start = k;
                for (int j = 0; j < points.Count; j++)
                {
                    Vector2 p = points[pass == 0 ? j : points.Count - 1 - j];
                    while (k >= start + 2 && Calc.cross(hull[k - 1] - hull[k - 2], p - hull[k - 2]) <= 1e-9f)
                    {
                        k--;
                    }
                    hull[k++] = p;
                }
                k--;
            }
            Vector2[] result = new Vector2[k];
            Array.Copy(hull, result, k);
            return result;
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
