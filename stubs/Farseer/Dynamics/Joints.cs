// A small replacement for the joints and springs of Farseer Physics 2.x.
using System;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// Base of all joints. By default it ties a point of body1 to a point of body2: held together
    /// when maxDistance is 0, else kept between minDistance and maxDistance apart. Solved by
    /// sequential impulses. Softness 0 is rigid and 1 slack (the converged impulse is scaled by
    /// 1 - softness); biasFactor is the fraction of the error corrected in one step.
    /// </summary>
    public abstract class Joint : IDisposable
    {
        internal Body body1;
        internal Body body2;
        internal Vector2 localAnchor1;
        internal Vector2 localAnchor2;
        internal float softness;
        internal float biasFactor = 0.2f;
        internal float minDistance;
        internal float maxDistance;
        internal bool disposed;
        internal bool active;
        internal float impulse;
        internal float bias;
        internal float massFactor;
        internal float gamma;
        Vector2 pointImpulse;
        Vector2 pointBias;
        Vector2 r1;
        Vector2 r2;
        Vector2 normal;
        bool upper;
        bool lower;
        float inv11, inv12, inv22;

        internal Joint(Body body1, Vector2 localAnchor1, Body body2, Vector2 localAnchor2)
        {
            this.body1 = body1;
            this.body2 = body2;
            this.localAnchor1 = localAnchor1;
            this.localAnchor2 = localAnchor2;
        }

        internal bool isLive
        {
            get { return !disposed && !body1.disposed && !body2.disposed; }
        }

        /// <summary>
        /// The extra compliance that scales a converged impulse by 1 - softness.
        /// </summary>
        internal float softGamma(float k)
        {
            return softness <= 0f ? 0f : k * softness / (1f - softness);
        }

        internal virtual void preStep(float inverseDt)
        {
            active = softness < 1f;
            r1 = Calc.rotate(localAnchor1, body1.rotation);
            r2 = Calc.rotate(localAnchor2, body2.rotation);
            Vector2 d = body2.position + r2 - body1.position - r1;
            float m = body1.InverseMass + body2.InverseMass;
            float i1 = body1.InverseInertia;
            float i2 = body2.InverseInertia;

            if (maxDistance <= 0f)
            {
                float k11 = m + i1 * r1.Y * r1.Y + i2 * r2.Y * r2.Y;
                float k12 = -i1 * r1.X * r1.Y - i2 * r2.X * r2.Y;
                float k22 = m + i1 * r1.X * r1.X + i2 * r2.X * r2.X;
                gamma = softGamma((k11 + k22) * 0.5f);
                k11 += gamma;
                k22 += gamma;
                float det = k11 * k22 - k12 * k12;
                active = active && det > 0f;
                if (!active)
                {
                    pointImpulse = Vector2.Zero;
                    return;
                }
                inv11 = k22 / det;
                inv12 = -k12 / det;
                inv22 = k11 / det;
                pointBias = d * (-biasFactor * inverseDt);
                body1.applyImpulse(-pointImpulse, r1);
                body2.applyImpulse(pointImpulse, r2);
                return;
            }

            float length = d.Length();
            normal = length > 1e-6f ? d / length : Vector2.UnitX;
            upper = length > maxDistance || minDistance == maxDistance;
            lower = length < minDistance || minDistance == maxDistance;
            float rn1 = Calc.cross(r1, normal);
            float rn2 = Calc.cross(r2, normal);
            float k = m + i1 * rn1 * rn1 + i2 * rn2 * rn2;
            active = active && (upper || lower) && k > 0f;
            if (!active)
            {
                impulse = 0f;
                return;
            }
            gamma = softGamma(k);
            massFactor = 1f / (k + gamma);
            bias = -biasFactor * inverseDt * (length - (upper ? maxDistance : minDistance));
            body1.applyImpulse(-normal * impulse, r1);
            body2.applyImpulse(normal * impulse, r2);
        }

        internal virtual void solve()
        {
            if (!active)
            {
                return;
            }
            Vector2 dv = body2.linearVelocity + Calc.cross(body2.angularVelocity, r2)
                - body1.linearVelocity - Calc.cross(body1.angularVelocity, r1);

            if (maxDistance <= 0f)
            {
                Vector2 rhs = pointBias - dv - pointImpulse * gamma;
                Vector2 step = new Vector2(inv11 * rhs.X + inv12 * rhs.Y, inv12 * rhs.X + inv22 * rhs.Y);
                pointImpulse += step;
                body1.applyImpulse(-step, r1);
                body2.applyImpulse(step, r2);
                return;
            }

            float old = impulse;
            impulse += massFactor * (bias - Vector2.Dot(dv, normal) - gamma * impulse);
            if (!lower)
            {
                impulse = Math.Min(impulse, 0f);
            }
            if (!upper)
            {
                impulse = Math.Max(impulse, 0f);
            }
            body1.applyImpulse(-normal * (impulse - old), r1);
            body2.applyImpulse(normal * (impulse - old), r2);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics
{
    /// <summary>
    /// Holds a point of each body together; the anchor is given in world space at creation.
    /// </summary>
    public class RevoluteJoint : Joint
    {
        internal RevoluteJoint(Body body1, Body body2, Vector2 worldAnchor)
            : base(body1, body1.toLocal(worldAnchor), body2, body2.toLocal(worldAnchor))
        {
        }
    }

    /// <summary>
    /// Pins a point of the body to a fixed world point; the body turns freely about it.
    /// </summary>
    public class FixedRevoluteJoint : Joint
    {
        internal FixedRevoluteJoint(Body body, Vector2 worldAnchor)
            : base(new Body(0f, 0f) { isStatic = true }, worldAnchor, body, body.toLocal(worldAnchor))
        {
        }
    }

    /// <summary>
    /// Holds an anchor of each body TargetDistance apart (together at 0).
    /// </summary>
    public class PinJoint : Joint
    {
        internal PinJoint(Body body1, Vector2 localAnchor1, Body body2, Vector2 localAnchor2)
            : base(body1, localAnchor1, body2, localAnchor2)
        {
            TargetDistance = (body2.toWorld(localAnchor2) - body1.toWorld(localAnchor1)).Length();
        }

        public float Softness { set { softness = value; } }
        public float BiasFactor { set { biasFactor = value; } }
        public float TargetDistance { set { minDistance = maxDistance = value; } }
    }

    /// <summary>
    /// Keeps the distance between an anchor of each body within [min, max].
    /// </summary>
    public class SliderJoint : Joint
    {
        internal SliderJoint(Body body1, Vector2 localAnchor1, Body body2, Vector2 localAnchor2, float min, float max)
            : base(body1, localAnchor1, body2, localAnchor2)
        {
            minDistance = min;
            maxDistance = max;
        }

        /// <summary>
        /// The anchor on body2, in body2's frame.
        /// </summary>
        public Vector2 Anchor2 { set { localAnchor2 = value; } }
        public float Softness { set { softness = value; } }
        public float BiasFactor { set { biasFactor = value; } }
    }

    /// <summary>
    /// Drives body2's rotation minus body1's (counter-clockwise positive) toward TargetAngle. It
    /// measures with TotalRotation, so a wrapping Rotation makes no jump.
    /// </summary>
    public class AngleJoint : Joint
    {
        float targetAngle;

        internal AngleJoint(Body body1, Body body2, float softness, float biasFactor)
            : base(body1, Vector2.Zero, body2, Vector2.Zero)
        {
            this.softness = softness;
            this.biasFactor = biasFactor;
        }

        public float TargetAngle { get { return targetAngle; } set { targetAngle = value; } }
        public float Softness { set { softness = value; } }
        public float BiasFactor { set { biasFactor = value; } }

        internal override void preStep(float inverseDt)
        {
            float k = body1.InverseInertia + body2.InverseInertia;
            active = softness < 1f && k > 0f;
            if (!active)
            {
                impulse = 0f;
                return;
            }
            gamma = softGamma(k);
            massFactor = 1f / (k + gamma);
            bias = -biasFactor * inverseDt * (body2.totalRotation - body1.totalRotation - targetAngle);
            body1.angularVelocity -= body1.InverseInertia * impulse;
            body2.angularVelocity += body2.InverseInertia * impulse;
        }

        internal override void solve()
        {
            if (!active)
            {
                return;
            }
            float step = massFactor * (bias - (body2.angularVelocity - body1.angularVelocity) - gamma * impulse);
            impulse += step;
            body1.angularVelocity -= body1.InverseInertia * step;
            body2.angularVelocity += body2.InverseInertia * step;
        }
    }

    /// <summary>
    /// A spring between an attach point of each body: force = k * stretch plus damping times the
    /// speed of stretching, along the line between the points. Rest length is the distance at
    /// creation.
    /// </summary>
    public class LinearSpring : IDisposable
    {
        internal Body body1;
        internal Body body2;
        internal bool disposed;
        Vector2 attach1;
        Vector2 attach2;
        float springConstant;
        float damping;
        float restLength;

        internal LinearSpring(Body body1, Vector2 attach1, Body body2, Vector2 attach2, float springConstant, float damping)
        {
            this.body1 = body1;
            this.body2 = body2;
            this.attach1 = attach1;
            this.attach2 = attach2;
            this.springConstant = springConstant;
            this.damping = damping;
            restLength = (body2.toWorld(attach2) - body1.toWorld(attach1)).Length();
        }

        internal void applyForce()
        {
            if (disposed || body1.disposed || body2.disposed)
            {
                return;
            }
            Vector2 r1 = Calc.rotate(attach1, body1.rotation);
            Vector2 r2 = Calc.rotate(attach2, body2.rotation);
            Vector2 d = body2.position + r2 - body1.position - r1;
            float length = d.Length();
            if (length < 1e-6f)
            {
                return;
            }
            Vector2 n = d / length;
            Vector2 v = body2.linearVelocity + Calc.cross(body2.angularVelocity, r2)
                - body1.linearVelocity - Calc.cross(body1.angularVelocity, r1);
            Vector2 f = n * (springConstant * (length - restLength) + damping * Vector2.Dot(v, n));
            body1.applyForce(f, r1);
            body2.applyForce(-f, r2);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    /// <summary>
    /// Only named by the game, in a list that is never filled.
    /// </summary>
    public class AngleSpring
    {
    }
}
