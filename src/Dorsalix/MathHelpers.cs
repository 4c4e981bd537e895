/*
 * Provides small math and formatting helpers that the rest of the game calls directly. Every
 * vector clamp forwards each axis to the scalar clamp, so vectors are clamped per component to a
 * box and never by length. All three rotation overloads use the same cosine/sine formula; they
 * differ only in where the result is written.
 */
using System;
using Microsoft.Xna.Framework;

namespace Dorsalix
{
    /// <summary>
    /// static class containing a whole mess of helper functions.
    /// </summary>
    public static class MathHelpers
    {
        /// <summary>
        /// Clamps to [min, max]. For example, (5, 0, 3) gives 3 and (-1, 0, 3) gives 0. When min is
        /// greater than max, the min test runs first, so (1, 4, 2) gives 4. A NaN val fails both
        /// comparisons and is returned unchanged.
        /// </summary>
        public static float clipToLimits(float val, float min, float max)
        {
            if (val < min)
                return min;
            else if (val > max)
                return max;
            else
                return val;
        }
        /// <summary>
        /// Both bounds are taken by ref, so the callers must pass variables, not temporaries.
        /// Cursor passes Vector2.Zero and the screen size to keep the pointer on screen.
        /// </summary>
        public static void clipToLimits(ref Vector2 val, ref Vector2 min, ref Vector2 max)
        {
            val.X = clipToLimits(val.X, min.X, max.X);
            val.Y = clipToLimits(val.Y, min.Y, max.Y);
        }
        /// <summary>
        /// Same per-axis clamp, but min and max are taken by value, so literal or computed bounds
        /// can be passed.
        /// </summary>
        public static void clipToLimits(ref Vector2 val, Vector2 min, Vector2 max)
        {
            val.X = clipToLimits(val.X, min.X, max.X);
            val.Y = clipToLimits(val.Y, min.Y, max.Y);
        }
        public static void clipToLimits(ref Vector3 val, ref Vector3 min, ref Vector3 max)
        {
            val.X = clipToLimits(val.X, min.X, max.X);
            val.Y = clipToLimits(val.Y, min.Y, max.Y);
            val.Z = clipToLimits(val.Z, min.Z, max.Z);
        }
        /// <summary>
        /// Wraps into [0, 2π) by repeatedly adding or subtracting 2π. For example, 7.0 becomes 7.0
        /// − 6.2832 = 0.7168, and −1.0 becomes 5.2832. The number of loop passes grows with how far
        /// the input lies outside the range.
        /// </summary>
        public static float normalizeAngle(float angle)
        {
            while (angle >= (MathHelper.Pi * 2))
            {
                angle -= (MathHelper.Pi * 2);
            }
            while (angle < 0)
            {
                angle = (MathHelper.Pi * 2) + angle;
            }

            return angle;
        }
        /// <summary>
        /// Applies the 2D rotation matrix: x' = cos·x − sin·y and y' = cos·y + sin·x. A positive
        /// angle turns +X toward +Y, so (1, 0) rotated by π/2 gives about (0, 1).
        /// </summary>
        public static Vector2 rotateVector(Vector2 vec, float angleRadians)
        {
            Vector2 ret = new Vector2();

            float cs = (float)System.Math.Cos(angleRadians);
            float sn = (float)System.Math.Sin(angleRadians);

            ret.X = (cs * vec.X) - (sn * vec.Y);
            ret.Y = (cs * vec.Y) + (sn * vec.X);

            return ret;
        }
        /// <summary>
        /// Passing the same variable as vecIn and vecOut would make the Y line read an X that has
        /// already been rotated. The in-place overload below copies both components first to avoid
        /// that.
        /// </summary>
        public static void rotateVector(ref Vector2 vecIn, float angleRadians, ref Vector2 vecOut)
        {
            float cs = (float)System.Math.Cos(angleRadians);
            float sn = (float)System.Math.Sin(angleRadians);
            
            vecOut.X = (cs * vecIn.X) - (sn * vecIn.Y);
            vecOut.Y = (cs * vecIn.Y) + (sn * vecIn.X);
        }
        public static void rotateVector(ref Vector2 vecInOut, float angleRadians)
        {
            // Both components are copied before either is overwritten, because each output depends
            // on both inputs.
            float tx = vecInOut.X;
            float ty = vecInOut.Y;
            
            float cs = (float)System.Math.Cos(angleRadians);
            float sn = (float)System.Math.Sin(angleRadians);

            vecInOut.X = (cs * tx) - (sn * ty);
            vecInOut.Y = (cs * ty) + (sn * tx);
        }

        /// <summary>
        /// Formats the time as minutes, a colon, two-digit seconds and then hundredths. For
        /// example, 1 min 5 s 250 ms gives "1:05.25". TimeSpan.Minutes is only the 0–59 component,
        /// so hours are dropped: 1 h 2 min shows as "2:…".
        /// </summary>
        public static string timeSpanToString(TimeSpan ts)
        {
            int minutes = ts.Minutes;

            return minutes.ToString("0") + ":" + ts.Seconds.ToString("00") + (ts.Milliseconds / 1000.0f).ToString(".00");
        }

        /// <summary>
        /// Inclusive range test: true when min ≤ val ≤ max.
        /// </summary>
        public static bool isInLimits(int val, int min, int max)
        {
            // When min is greater than max, no value passes.
            if ((val >= min) && (val <= max))
            {
                return true;
            }

            return false;
        }
    }
}
