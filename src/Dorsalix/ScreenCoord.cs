/*
 * Describes a screen position as a fraction of the screen (Unit) plus a pixel offset (Pixels), and
 * turns it into pixel positions or rectangles using one resolution held in static fields shared by
 * every instance. ScreenResolution must be set before any conversion, because screenSize starts at
 * zero and every Unit term then maps to zero. It must also be set before DesignResolution, whose
 * setter computes ResConvertFactor from the screen size at that moment. The arithmetic operators
 * work on both parts component by component.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Dorsalix
{
    internal struct ScreenCoord
    {
        // members.
        public Vector2 Unit;
        public Vector2 Pixels;

        // constructors.
        public ScreenCoord(Vector2 unit)
        {
            Unit = unit;
            Pixels = Vector2.Zero;
        }

        public ScreenCoord(Vector2 unit, Vector2 pixels)
        {
            Unit = unit;
            Pixels = pixels;
        }

        public ScreenCoord(float unitX, float unitY)
        {
            Unit = new Vector2(unitX, unitY);
            Pixels = Vector2.Zero;
        }

        public ScreenCoord(float unitX, float unitY, float pixelX, float pixelY)
        {
            Unit = new Vector2(unitX, unitY);
            Pixels = new Vector2(pixelX, pixelY);
        }

        // conversion routines.
        public static Vector2 toScreen(ScreenCoord sc)
        {
            // Pixel result = Unit * screen size + Pixels. For example, Unit (0.5, 0.5) with Pixels
            // (-10, 0) on 1280x720 gives (630, 360).
            Vector2 temp = sc.Unit;
            temp *= screenSize;
            temp += sc.Pixels;
            return temp;
        }

        public Vector2 toScreen()
        {
            return toScreen(this);
        }

        public static Vector2 toScreenSafe(ScreenCoord sc, float safePercent)
        {
            // safePercent is the share of each axis that is kept. A value of 0.9 gives a margin of
            // 0.05, so on 1280x720 the point is clamped into (64, 36)..(1216, 684). Only the final
            // point is clamped, so a Pixels offset cannot push it outside.
            float safeMargin = (1f - safePercent) * 0.5f;
            Vector2 safeTopLeft = screenSize * safeMargin;
            Vector2 safeBotRight = screenSize - safeTopLeft;

            Vector2 result = toScreen(sc);
            result.X = MathHelper.Clamp(result.X, safeTopLeft.X, safeBotRight.X);
            result.Y = MathHelper.Clamp(result.Y, safeTopLeft.Y, safeBotRight.Y);

            return result;
        }

        public static Rectangle toRectangle(ScreenCoord topLeft, ScreenCoord botRight)
        {
            Vector2 sTopLeft = toScreen(topLeft);
            Vector2 sBotRight = toScreen(botRight);

            // The int cast truncates toward zero, and width or height comes out negative when
            // botRight lies left of or above topLeft.
            return new Rectangle(
                (int)sTopLeft.X, 
                (int)sTopLeft.Y,
                (int)(sBotRight.X - sTopLeft.X),
                (int)(sBotRight.Y - sTopLeft.Y)
                );
        }

        public Rectangle toRectangle(ScreenCoord botRight)
        {
            return toRectangle(this, botRight);
        }

        public static Rectangle toRectangleSafe(ScreenCoord topLeft, ScreenCoord botRight, float safePercent)
        {
            // Each corner is clamped on its own, so a rectangle that lies partly outside the safe
            // area shrinks rather than moves.
            Vector2 sTopLeft = toScreenSafe(topLeft, safePercent);
            Vector2 sBotRight = toScreenSafe(botRight, safePercent);

            return new Rectangle(
                (int)sTopLeft.X,
                (int)sTopLeft.Y,
                (int)(sBotRight.X - sTopLeft.X),
                (int)(sBotRight.Y - sTopLeft.Y)
                );
        }

        // operators.
        public static ScreenCoord operator +(ScreenCoord sc1, ScreenCoord sc2)
        {
            ScreenCoord result = new ScreenCoord(sc1.Unit, sc1.Pixels);
            result.Unit += sc2.Unit;
            result.Pixels += sc2.Pixels;
            return result;
        }

        public static ScreenCoord operator -(ScreenCoord sc1, ScreenCoord sc2)
        {
            ScreenCoord result = new ScreenCoord(sc1.Unit, sc1.Pixels);
            result.Unit -= sc2.Unit;
            result.Pixels -= sc2.Pixels;
            return result;
        }

        public static ScreenCoord operator *(ScreenCoord sc1, ScreenCoord sc2)
        {
            ScreenCoord result = new ScreenCoord(sc1.Unit, sc1.Pixels);
            result.Unit *= sc2.Unit;
            result.Pixels *= sc2.Pixels;
            return result;
        }

        public static ScreenCoord operator /(ScreenCoord sc1, ScreenCoord sc2)
        {
            ScreenCoord result = new ScreenCoord(sc1.Unit, sc1.Pixels);
            // This is float division, so a zero component in sc2 gives infinity or NaN rather than
            // an exception.
            result.Unit /= sc2.Unit;
            result.Pixels /= sc2.Pixels;
            return result;
        }

        // members.
        public static Vector2 ScreenResolution
        {
            get { return screenSize; }
            set
            {
                screenSize = value;
                // aspect stays 16/9 until this setter runs.
                aspect = screenSize.X / screenSize.Y;
            }
        }

        public static Vector2 DesignResolution
        {
            get { return designRes; }
            set
            {
                designRes = value;
                // ResConvertFactor is fixed at this point; changing ScreenResolution later leaves
                // it as it was.
                resConvert = screenSize / designRes;
            }
        }

        public static Vector2 ResConvertFactor
        {
            get { return resConvert; }
        }

        public static float AspectRatio
        {
            get { return aspect; }
        }

        // members.
        private static Vector2 screenSize = Vector2.Zero;
        private static Vector2 designRes = Vector2.Zero;
        private static Vector2 resConvert = Vector2.One;
        private static float aspect = 16f / 9f;
    }
}
