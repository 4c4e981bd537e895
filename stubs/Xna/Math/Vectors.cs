// A stand-in for the vector types (Vector2, Vector3, Vector4) of XNA Framework 3.1.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A two-component vector.
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public Vector2(float value)
        {
            X = value;
            Y = value;
        }

        public static Vector2 Zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 One { get { return new Vector2(1f, 1f); } }
        public static Vector2 UnitX { get { return new Vector2(1f, 0f); } }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y;
        }

        public void Normalize()
        {
            float inv = 1f / Length();
            X *= inv;
            Y *= inv;
        }

        public static Vector2 Normalize(Vector2 value)
        {
            value.Normalize();
            return value;
        }

        public static float Dot(Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        public static void Dot(ref Vector2 a, ref Vector2 b, out float result)
        {
            result = a.X * b.X + a.Y * b.Y;
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (a - b).Length();
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float amount)
        {
            return new Vector2(a.X + (b.X - a.X) * amount, a.Y + (b.Y - a.Y) * amount);
        }

        public static void Subtract(ref Vector2 a, ref Vector2 b, out Vector2 result)
        {
            result = new Vector2(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
        public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
        public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
        public static Vector2 operator *(float s, Vector2 a) { return new Vector2(a.X * s, a.Y * s); }
        public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.X / b.X, a.Y / b.Y); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.X / d, a.Y / d); }
    }

    /// <summary>
    /// A three-component vector.
    /// </summary>
    public struct Vector3
    {
        /// <summary>
        /// Unlike XNA's Vector3, this one has subtraction but no addition, Dot or Cross, which is
        /// why Matrix keeps its own cross and dot helpers.
        /// </summary>
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(Vector2 value, float z)
        {
            X = value.X;
            Y = value.Y;
            Z = z;
        }

        public static Vector3 Zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 Up { get { return new Vector3(0f, 1f, 0f); } }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public void Normalize()
        {
            float inv = 1f / Length();
            X *= inv;
            Y *= inv;
            Z *= inv;
        }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    }

    /// <summary>
    /// A four-component vector.
    /// </summary>
    public struct Vector4
    {
        /// <summary>
        /// Only the two constructors and UnitW are present, without the arithmetic that XNA's
        /// Vector4 provides.
        /// </summary>
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Vector4(Vector3 value, float w)
        {
            X = value.X;
            Y = value.Y;
            Z = value.Z;
            W = w;
        }

        public static Vector4 UnitW { get { return new Vector4(0f, 0f, 0f, 1f); } }
    }
}
