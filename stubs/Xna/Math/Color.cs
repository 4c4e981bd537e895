// A stand-in for Color and Rectangle of XNA Framework 3.1.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A 32-bit colour, packed as R, G, B, A bytes (R in the low byte).
    /// </summary>
    public struct Color
    {
        private uint packed;

        public Color(byte r, byte g, byte b)
            : this(r, g, b, (byte)255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            packed = (uint)(r | (g << 8) | (b << 16) | (a << 24));
        }

        public Color(float r, float g, float b, float a)
            : this(toByte(r), toByte(g), toByte(b), toByte(a))
        {
        }

        public Color(Vector4 v)
            : this(v.X, v.Y, v.Z, v.W)
        {
        }

        private static byte toByte(float f)
        {
            return (byte)Math.Round(MathHelper.Clamp(f, 0f, 1f) * 255f);
        }

        public byte R { get { return (byte)packed; } }
        public byte G { get { return (byte)(packed >> 8); } }
        public byte B { get { return (byte)(packed >> 16); } }
        public byte A { get { return (byte)(packed >> 24); } }

        public Vector3 ToVector3()
        {
            return new Vector3(R / 255f, G / 255f, B / 255f);
        }

        public static bool operator ==(Color a, Color b) { return a.packed == b.packed; }
        public static bool operator !=(Color a, Color b) { return a.packed != b.packed; }
        public override bool Equals(object obj) { return obj is Color && packed == ((Color)obj).packed; }
        public override int GetHashCode() { return (int)packed; }

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color DarkGray { get { return new Color(169, 169, 169); } }
        public static Color DarkBlue { get { return new Color(0, 0, 139); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0); } }
        public static Color DarkOrange { get { return new Color(255, 140, 0); } }
        public static Color Goldenrod { get { return new Color(218, 165, 32); } }
        public static Color LightPink { get { return new Color(255, 182, 193); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color Purple { get { return new Color(128, 0, 128); } }
        public static Color Maroon { get { return new Color(128, 0, 0); } }
        public static Color HotPink { get { return new Color(255, 105, 180); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47); } }
        public static Color Firebrick { get { return new Color(178, 34, 34); } }
        public static Color DeepSkyBlue { get { return new Color(0, 191, 255); } }
        public static Color BlueViolet { get { return new Color(138, 43, 226); } }
    }
}

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// An integer rectangle.
    /// </summary>
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        /// <summary>
        /// Only the four fields and this constructor exist; XNA's Rectangle also offers members
        /// such as Contains, Intersects, Left and Right.
        /// </summary>
        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
