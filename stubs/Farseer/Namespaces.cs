// A small replacement for Farseer Physics 2.x: the collision categories, a vector helper, and the
// namespaces the game imports without using anything from them.
using System;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Enums
{
    /// <summary>
    /// Bit flags; two geoms touch only if their categories share a bit.
    /// </summary>
    [Flags]
    public enum CollisionCategories
    {
        Cat5 = 16,
        All = int.MaxValue
    }
}

namespace FarseerGames.FarseerPhysics.Mathematics
{
    /// <summary>
    /// 2D cross products and rotation.
    /// </summary>
    internal static class Calc
    {
        public static float cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// w x r for an angular velocity w about the z axis.
        /// </summary>
        public static Vector2 cross(float w, Vector2 r)
        {
            return new Vector2(-w * r.Y, w * r.X);
        }

        public static Vector2 rotate(Vector2 v, float angle)
        {
            float c = (float)Math.Cos(angle);
            float s = (float)Math.Sin(angle);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }
    }
}

namespace FarseerGames.FarseerPhysics.Factories
{
    /// <summary>
    /// Keeps the imported namespace; the factories themselves are in the root namespace.
    /// </summary>
    internal static class FactoriesNamespace
    {
    }
}

namespace FarseerGames.FarseerPhysics.Interfaces
{
    /// <summary>
    /// Keeps the imported namespace.
    /// </summary>
    internal static class InterfacesNamespace
    {
    }
}

namespace FarseerGames.GraphicsLibrary
{
    /// <summary>
    /// Keeps the imported namespace.
    /// </summary>
    internal static class GraphicsLibraryNamespace
    {
    }
}
