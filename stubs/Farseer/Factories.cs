// A small replacement for the factories (BodyFactory, GeomFactory, JointFactory,
// ControllerFactory) of Farseer Physics 2.x.
using System;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics
{
    /// <summary>
    /// Makes bodies at (0,0), rotation 0, with the moment of inertia of a solid shape, and adds
    /// them to the world.
    /// </summary>
    public class BodyFactory
    {
        public static BodyFactory Instance { get; } = new BodyFactory();

        public Body CreateRectangleBody(PhysicsSimulator physicsSimulator, float width, float height, float mass)
        {
            Body body = new Body(mass, mass * (width * width + height * height) / 12f);
            physicsSimulator.Add(body);
            return body;
        }

        public Body CreateCircleBody(PhysicsSimulator physicsSimulator, float radius, float mass)
        {
            Body body = new Body(mass, mass * radius * radius * 0.5f);
            physicsSimulator.Add(body);
            return body;
        }
    }

    /// <summary>
    /// Makes geoms on a body and adds them to the world. Circles are regular polygons.
    /// </summary>
    public class GeomFactory
    {
        public static GeomFactory Instance { get; } = new GeomFactory();

        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height)
        {
            return CreateRectangleGeom(physicsSimulator, body, width, height, Vector2.Zero, 0f);
        }

        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height, Vector2 offset, float rotationOffset)
        {
            return CreateRectangleGeom(physicsSimulator, body, width, height, offset, rotationOffset, 0f);
        }

        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height, Vector2 offset, float rotationOffset, float gridCellSize)
        {
            Vertices vertices = new Vertices();
            vertices.Add(new Vector2(-width * 0.5f, -height * 0.5f));
            vertices.Add(new Vector2(width * 0.5f, -height * 0.5f));
            vertices.Add(new Vector2(width * 0.5f, height * 0.5f));
            vertices.Add(new Vector2(-width * 0.5f, height * 0.5f));
            Geom geom = new Geom(body, vertices, offset, rotationOffset, gridCellSize);
            physicsSimulator.Add(geom);
            return geom;
        }

        public Geom CreateCircleGeom(PhysicsSimulator physicsSimulator, Body body, float radius, int edges)
        {
            return CreateCircleGeom(physicsSimulator, body, radius, edges, Vector2.Zero, 0f);
        }

        public Geom CreateCircleGeom(PhysicsSimulator physicsSimulator, Body body, float radius, int edges, Vector2 offset, float rotationOffset)
        {
            Vertices vertices = new Vertices();
            for (int i = 0; i < edges; i++)
            {
                float angle = MathHelper.TwoPi * i / edges;
                vertices.Add(new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius);
            }
            Geom geom = new Geom(body, vertices, offset, rotationOffset, 0f);
            physicsSimulator.Add(geom);
            return geom;
        }

        /// <summary>
        /// A tenth of the shorter side of the points' bounds.
        /// </summary>
        public float CalculateGridCellSizeFromAABB(Vertices vertices)
        {
            AABB bounds = new AABB(vertices);
            return Math.Min(bounds.Width, bounds.Height) * 0.1f;
        }
    }

    /// <summary>
    /// Makes joints and adds them to the world.
    /// </summary>
    public class JointFactory
    {
        public static JointFactory Instance { get; } = new JointFactory();

        public RevoluteJoint CreateRevoluteJoint(PhysicsSimulator physicsSimulator, Body body1, Body body2, Vector2 initialAnchorPosition)
        {
            RevoluteJoint joint = new RevoluteJoint(body1, body2, initialAnchorPosition);
            physicsSimulator.Add(joint);
            return joint;
        }

        public FixedRevoluteJoint CreateFixedRevoluteJoint(PhysicsSimulator physicsSimulator, Body body, Vector2 anchor)
        {
            FixedRevoluteJoint joint = new FixedRevoluteJoint(body, anchor);
            physicsSimulator.Add(joint);
            return joint;
        }

        public AngleJoint CreateAngleJoint(PhysicsSimulator physicsSimulator, Body body1, Body body2, float softness, float biasFactor)
        {
            AngleJoint joint = new AngleJoint(body1, body2, softness, biasFactor);
            physicsSimulator.Add(joint);
            return joint;
        }

        public PinJoint CreatePinJoint(PhysicsSimulator physicsSimulator, Body body1, Vector2 anchor1, Body body2, Vector2 anchor2)
        {
            PinJoint joint = new PinJoint(body1, anchor1, body2, anchor2);
            physicsSimulator.Add(joint);
            return joint;
        }

        public SliderJoint CreateSliderJoint(PhysicsSimulator physicsSimulator, Body body1, Vector2 anchor1, Body body2, Vector2 anchor2, float min, float max)
        {
            SliderJoint joint = new SliderJoint(body1, anchor1, body2, anchor2, min, max);
            physicsSimulator.Add(joint);
            return joint;
        }
    }

    /// <summary>
    /// Makes springs and adds them to the world.
    /// </summary>
    public class ControllerFactory
    {
        public static ControllerFactory Instance { get; } = new ControllerFactory();

        public LinearSpring CreateLinearSpring(PhysicsSimulator physicsSimulator, Body body1, Vector2 attachPoint1, Body body2, Vector2 attachPoint2, float springConstant, float dampingConstant)
        {
            LinearSpring spring = new LinearSpring(body1, attachPoint1, body2, attachPoint2, springConstant, dampingConstant);
            physicsSimulator.Add(spring);
            return spring;
        }
    }
}
