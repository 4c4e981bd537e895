// A small replacement for the rigid body (Body) of Farseer Physics 2.x.
using System;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    /// <summary>
    /// A rigid body: a pose, velocities, mass and moment of inertia. Made by BodyFactory.
    /// Rotation is wrapped into [0, 2pi) by the step; TotalRotation keeps counting whole turns.
    /// </summary>
    public class Body : IDisposable
    {
        public delegate void UpdatedEventHandler(ref Vector2 position, ref float rotation);

        /// <summary>
        /// Raised once a step after the body moved.
        /// </summary>
        public event UpdatedEventHandler Updated;

        internal Vector2 position;
        internal float rotation;
        internal float totalRotation;
        internal Vector2 linearVelocity;
        internal float angularVelocity;
        internal Vector2 force;
        internal float torque;
        internal float mass;
        internal float momentOfInertia;
        internal bool isStatic;
        internal bool disposed;
        internal PhysicsSimulator world;
        float linearDrag = 0.001f;
        float rotationalDrag = 0.001f;

        internal Body(float mass, float momentOfInertia)
        {
            this.mass = mass;
            this.momentOfInertia = momentOfInertia;
        }

        public Vector2 Position { get { return position; } set { position = value; } }

        /// <summary>
        /// Setting it also sets TotalRotation.
        /// </summary>
        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; totalRotation = value; }
        }

        public float TotalRotation { get { return totalRotation; } set { totalRotation = value; } }
        public Vector2 LinearVelocity { get { return linearVelocity; } set { linearVelocity = value; } }
        public float AngularVelocity { get { return angularVelocity; } set { angularVelocity = value; } }
        public bool IsStatic { get { return isStatic; } set { isStatic = value; } }
        public object Tag { get; set; }

        /// <summary>
        /// Drag force = -coefficient * velocity.
        /// </summary>
        public float LinearDragCoefficient { set { linearDrag = value; } }
        public float RotationalDragCoefficient { set { rotationalDrag = value; } }

        internal float InverseMass { get { return (isStatic || mass <= 0f) ? 0f : 1f / mass; } }
        internal float InverseInertia { get { return (isStatic || momentOfInertia <= 0f) ? 0f : 1f / momentOfInertia; } }

        /// <summary>
        /// Velocity of the body's material at a world point: v + w x r.
        /// </summary>
        public void GetVelocityAtWorldPoint(ref Vector2 worldPoint, out Vector2 velocity)
        {
            velocity = linearVelocity + Calc.cross(angularVelocity, worldPoint - position);
        }

        internal Vector2 toWorld(Vector2 localPoint)
        {
            return position + Calc.rotate(localPoint, rotation);
        }

        internal Vector2 toLocal(Vector2 worldPoint)
        {
            return Calc.rotate(worldPoint - position, -rotation);
        }

        internal void applyImpulse(Vector2 impulse, Vector2 r)
        {
            linearVelocity += impulse * InverseMass;
            angularVelocity += Calc.cross(r, impulse) * InverseInertia;
        }

        internal void applyForce(Vector2 f, Vector2 r)
        {
            force += f;
            torque += Calc.cross(r, f);
        }

        /// <summary>
        /// Adds gravity, accumulated forces and drag to the velocities.
        /// </summary>
        internal void integrateVelocity(Vector2 gravity, float dt)
        {
            if (isStatic)
            {
                linearVelocity = Vector2.Zero;
                angularVelocity = 0f;
            }
            else
            {
                Vector2 f = force - linearVelocity * linearDrag;
                float t = torque - angularVelocity * rotationalDrag;
                linearVelocity += (gravity + f * InverseMass) * dt;
                angularVelocity += t * InverseInertia * dt;
            }
            force = Vector2.Zero;
            torque = 0f;
        }

        internal void integratePosition(float dt)
        {
            if (isStatic)
            {
                return;
            }
            position += linearVelocity * dt;
            float turn = angularVelocity * dt;
            totalRotation += turn;
            rotation += turn;
            if (rotation >= MathHelper.TwoPi || rotation < 0f)
            {
                rotation -= MathHelper.TwoPi * (float)Math.Floor(rotation / MathHelper.TwoPi);
            }
        }

        internal void raiseUpdated()
        {
            if (Updated != null && !isStatic)
            {
                Updated(ref position, ref rotation);
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
