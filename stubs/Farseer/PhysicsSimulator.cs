// A small replacement for the world (PhysicsSimulator) of Farseer Physics 2.x.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;

namespace FarseerGames.FarseerPhysics
{
    /// <summary>
    /// Holds bodies, geoms, joints and springs and steps them: collision handlers first (with the
    /// velocities from before the response), then forces, then sequential impulses for contacts
    /// and joints, then positions. Adding and removing from a handler is safe mid-step.
    /// </summary>
    public class PhysicsSimulator
    {
        /// <summary>
        /// A fixed count of ten solver passes in this stub; Farseer exposes the number of passes
        /// through its Iterations property, which can be changed.
        /// </summary>
        const int iterations = 10;

        Vector2 gravity;
        List<Body> bodies = new List<Body>();
        List<Geom> geoms = new List<Geom>();
        List<Joint> joints = new List<Joint>();
        List<LinearSpring> springs = new List<LinearSpring>();
        Dictionary<long, Arbiter> lastArbiters = new Dictionary<long, Arbiter>();

        public PhysicsSimulator(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        /// <summary>
        /// This stub only lets gravity be set; in Farseer, Gravity can also be read.
        /// </summary>
        public Vector2 Gravity { set { gravity = value; } }

        /// <summary>
        /// Registers a geom made with its constructor; the factories add what they make.
        /// </summary>
        public void Add(Geom geom)
        {
            if (geom.world != this)
            {
                geom.world = this;
                geoms.Add(geom);
            }
        }

        internal void Add(Body body)
        {
            if (body.world != this)
            {
                body.world = this;
                bodies.Add(body);
            }
        }

        internal void Add(Joint joint)
        {
            joints.Add(joint);
        }

        internal void Add(LinearSpring spring)
        {
            springs.Add(spring);
        }

        public void Remove(Body body)
        {
            if (bodies.Remove(body))
            {
                body.world = null;
            }
        }

        public void Remove(Geom geom)
        {
            if (geoms.Remove(geom))
            {
                geom.world = null;
            }
        }

        public void Remove(Joint joint)
        {
            joints.Remove(joint);
        }

        public void Remove(LinearSpring spring)
        {
            springs.Remove(spring);
        }

        public void Update(float dt)
        {
            if (dt <= 0f)
            {
                return;
            }
            float inverseDt = 1f / dt;

            List<Arbiter> arbiters = findContacts();

            // Handlers may add or remove anything; the lists are not being walked here.
            Dictionary<long, Arbiter> kept = new Dictionary<long, Arbiter>();
            foreach (Arbiter a in arbiters)
            {
                ContactList contacts = a.makeContactList();
                bool respond1 = a.geom1.raiseCollision(a.geom1, a.geom2, contacts);
                bool respond2 = a.geom2.raiseCollision(a.geom1, a.geom2, contacts);
                a.respond = respond1 && respond2;
            }
            arbiters.RemoveAll(a => !a.respond || !canCollide(a.geom1, a.geom2));
            foreach (Arbiter a in arbiters)
            {
                kept[pairKey(a.geom1, a.geom2)] = a;
            }
            lastArbiters = kept;

            foreach (LinearSpring s in springs)
            {
                s.applyForce();
            }
            foreach (Body b in bodies)
            {
                b.integrateVelocity(gravity, dt);
            }

            List<Joint> live = joints.FindAll(j => j.isLive);
            foreach (Arbiter a in arbiters)
            {
                a.preStep(inverseDt);
            }
            foreach (Joint j in live)
            {
                j.preStep(inverseDt);
            }
            for (int i = 0; i < iterations; i++)
            {
                foreach (Arbiter a in arbiters)
                {
                    a.solve();
                }
                foreach (Joint j in live)
                {
                    j.solve();
                }
            }

            foreach (Body b in bodies)
            {
                b.integratePosition(dt);
            }
            foreach (Body b in bodies.ToArray())
            {
                b.raiseUpdated();
            }
        }

        /// <summary>
        /// Every overlapping pair that may collide, warm started from last step's impulses.
        /// </summary>
        List<Arbiter> findContacts()
        {
            List<Geom> usable = geoms.FindAll(g => isUsable(g));
            foreach (Geom g in usable)
            {
                g.updateWorld();
            }

            List<Arbiter> arbiters = new List<Arbiter>();
            for (int i = 0; i < usable.Count; i++)
            {
                Geom a = usable[i];
                for (int j = i + 1; j < usable.Count; j++)
                {
                    Geom b = usable[j];
                    if (a.boundsMax.X < b.boundsMin.X || b.boundsMax.X < a.boundsMin.X ||
                        a.boundsMax.Y < b.boundsMin.Y || b.boundsMax.Y < a.boundsMin.Y ||
                        !canCollide(a, b))
                    {
                        continue;
                    }
                    Arbiter arbiter = Arbiter.collide(a, b);
                    if (arbiter != null)
                    {
                        Arbiter old;
                        if (lastArbiters.TryGetValue(pairKey(a, b), out old))
                        {
                            arbiter.warmStartFrom(old);
                        }
                        arbiters.Add(arbiter);
                    }
                }
            }
            return arbiters;
        }

        bool isUsable(Geom g)
        {
            return g.world == this && !g.disposed && g.collisionEnabled && g.body.world == this && !g.body.disposed;
        }

        /// <summary>
        /// Both usable, on different bodies, not both static, not in the same non-zero group, and
        /// sharing a category.
        /// </summary>
        bool canCollide(Geom a, Geom b)
        {
            return isUsable(a) && isUsable(b) && a.body != b.body && !(a.body.isStatic && b.body.isStatic) &&
                (a.collisionGroup == 0 || a.collisionGroup != b.collisionGroup) &&
                (a.categories & b.categories) != 0;
        }

        static long pairKey(Geom a, Geom b)
        {
            return a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;
        }
    }
}
