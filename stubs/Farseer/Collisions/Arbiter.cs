// A small replacement for the contact handling of Farseer Physics 2.x: polygon-polygon contact
// points by separating axes, and their impulse response.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// One contact point with its solver state.
    /// </summary>
    internal class ContactPoint
    {
        public Vector2 position;
        public float separation;
        public float normalImpulse;
        public float tangentImpulse;
        public float normalMass;
        public float tangentMass;
        public float bias;
        public Vector2 r1;
        public Vector2 r2;
    }

    /// <summary>
    /// The contacts between two touching geoms in one step. The normal points from geom1 to geom2.
    /// </summary>
    internal class Arbiter
    {
        const float biasFactor = 0.2f;
        const float allowedPenetration = 0.005f;
        const float bounceThreshold = 1f;

        public Geom geom1;
        public Geom geom2;
        public Vector2 normal;
        public List<ContactPoint> points = new List<ContactPoint>();
        public bool respond = true;

        /// <summary>
        /// Null when the geoms do not overlap.
        /// </summary>
        public static Arbiter collide(Geom a, Geom b)
        {
            // Contacts come from separating axes on the convex hulls here, so contact points and
            // counts can differ from Farseer Physics 2.x, which finds them by testing each geom's
            // vertices against the other geom's distance grid.
            int edgeA, edgeB;
            float sepA = maxSeparation(a, b, out edgeA);
            if (sepA > 0f)
            {
                return null;
            }
            float sepB = maxSeparation(b, a, out edgeB);
            if (sepB > 0f)
            {
                return null;
            }

            bool flip = sepB > 0.98f * sepA + 0.001f;
            Geom reference = flip ? b : a;
            Geom incident = flip ? a : b;
            int edge = flip ? edgeB : edgeA;

            Vector2 n = reference.worldNormals[edge];
            Vector2 v1 = reference.worldVertices[edge];
            Vector2 v2 = reference.worldVertices[(edge + 1) % reference.worldVertices.Length];

            // The incident edge is the one facing most against the reference normal.
            int inc = 0;
            float minDot = float.MaxValue;
            for (int i = 0; i < incident.worldNormals.Length; i++)
            {
                float d = Vector2.Dot(incident.worldNormals[i], n);
                if (d < minDot)
                {
                    minDot = d;
                    inc = i;
                }
            }
            Vector2 p0 = incident.worldVertices[inc];
            Vector2 p1 = incident.worldVertices[(inc + 1) % incident.worldVertices.Length];

            // Clip the incident edge to the side planes of the reference edge.
            Vector2 t = v2 - v1;
            t = t / t.Length();
            if (!clip(ref p0, ref p1, -t, -Vector2.Dot(t, v1)) || !clip(ref p0, ref p1, t, Vector2.Dot(t, v2)))
            {
                return null;
            }

            Arbiter arbiter = new Arbiter();
            arbiter.geom1 = a;
            arbiter.geom2 = b;
            arbiter.normal = flip ? -n : n;
            foreach (Vector2 p in new Vector2[] { p0, p1 })
            {
                float separation = Vector2.Dot(n, p - v1);
                if (separation <= 0f)
                {
                    ContactPoint c = new ContactPoint();
                    c.position = p - n * (separation * 0.5f);
                    c.separation = separation;
                    arbiter.points.Add(c);
                }
            }
            return arbiter.points.Count > 0 ? arbiter : null;
        }

        /// <summary>
        /// The largest, over a's edges, of b's deepest point measured along the edge normal.
        /// </summary>
        static float maxSeparation(Geom a, Geom b, out int edge)
        {
            edge = 0;
            float best = float.MinValue;
            for (int i = 0; i < a.worldNormals.Length; i++)
            {
                Vector2 n = a.worldNormals[i];
                Vector2 v = a.worldVertices[i];
                float deepest = float.MaxValue;
                foreach (Vector2 w in b.worldVertices)
                {
                    deepest = Math.Min(deepest, Vector2.Dot(n, w - v));
                }
                if (deepest > best)
                {
                    best = deepest;
                    edge = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Keeps the part of segment p0-p1 where dot(n, p) &lt;= offset; false if none is left.
        /// </summary>
        static bool clip(ref Vector2 p0, ref Vector2 p1, Vector2 n, float offset)
        {
            float d0 = Vector2.Dot(n, p0) - offset;
            float d1 = Vector2.Dot(n, p1) - offset;
            if (d0 > 0f && d1 > 0f)
            {
                return false;
            }
            Vector2 cut = p0 + (p1 - p0) * (d0 / (d0 - d1));
            if (d0 > 0f)
            {
                p0 = cut;
            }
            else if (d1 > 0f)
            {
                p1 = cut;
            }
            return true;
        }

        /// <summary>
        /// Carries the impulses of matching points from last step's arbiter of the same pair.
        /// </summary>
        public void warmStartFrom(Arbiter old)
        {
            foreach (ContactPoint c in points)
            {
                foreach (ContactPoint o in old.points)
                {
                    if ((c.position - o.position).LengthSquared() < 0.0025f)
                    {
                        c.normalImpulse = o.normalImpulse;
                        c.tangentImpulse = o.tangentImpulse;
                        break;
                    }
                }
            }
        }

        public ContactList makeContactList()
        {
            ContactList list = new ContactList();
            foreach (ContactPoint c in points)
            {
                list.Add(new Contact(c.position, normal));
            }
            return list;
        }

        public void preStep(float inverseDt)
        {
            Body b1 = geom1.body;
            Body b2 = geom2.body;
            float m = b1.InverseMass + b2.InverseMass;
            float i1 = b1.InverseInertia;
            float i2 = b2.InverseInertia;
            float restitution = Math.Max(geom1.restitution, geom2.restitution);
            Vector2 tangent = new Vector2(normal.Y, -normal.X);

            foreach (ContactPoint c in points)
            {
                c.r1 = c.position - b1.position;
                c.r2 = c.position - b2.position;
                float rn1 = Calc.cross(c.r1, normal);
                float rn2 = Calc.cross(c.r2, normal);
                c.normalMass = 1f / (m + i1 * rn1 * rn1 + i2 * rn2 * rn2);
                float rt1 = Calc.cross(c.r1, tangent);
                float rt2 = Calc.cross(c.r2, tangent);
                c.tangentMass = 1f / (m + i1 * rt1 * rt1 + i2 * rt2 * rt2);

                float approach = Vector2.Dot(relativeVelocity(c), normal);
                float bounce = approach < -bounceThreshold ? -restitution * approach : 0f;
                float push = biasFactor * inverseDt * Math.Max(0f, -c.separation - allowedPenetration);
                c.bias = Math.Max(bounce, push);

                Vector2 impulse = normal * c.normalImpulse + tangent * c.tangentImpulse;
                b1.applyImpulse(-impulse, c.r1);
                b2.applyImpulse(impulse, c.r2);
            }
        }

        public void solve()
        {
            Body b1 = geom1.body;
            Body b2 = geom2.body;
            float friction = (float)Math.Sqrt(geom1.friction * geom2.friction);
            Vector2 tangent = new Vector2(normal.Y, -normal.X);

            foreach (ContactPoint c in points)
            {
                float vn = Vector2.Dot(relativeVelocity(c), normal);
                float old = c.normalImpulse;
                c.normalImpulse = Math.Max(old + c.normalMass * (c.bias - vn), 0f);
                Vector2 impulse = normal * (c.normalImpulse - old);
                b1.applyImpulse(-impulse, c.r1);
                b2.applyImpulse(impulse, c.r2);

                float vt = Vector2.Dot(relativeVelocity(c), tangent);
                float limit = friction * c.normalImpulse;
                old = c.tangentImpulse;
                c.tangentImpulse = Math.Max(-limit, Math.Min(limit, old - c.tangentMass * vt));
                impulse = tangent * (c.tangentImpulse - old);
                b1.applyImpulse(-impulse, c.r1);
                b2.applyImpulse(impulse, c.r2);
            }
        }

        Vector2 relativeVelocity(ContactPoint c)
        {
            Body b1 = geom1.body;
            Body b2 = geom2.body;
            return b2.linearVelocity + Calc.cross(b2.angularVelocity, c.r2)
                - b1.linearVelocity - Calc.cross(b1.angularVelocity, c.r1);
        }
    }
}
