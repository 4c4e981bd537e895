/*
 * Draws and measures text that may hold several lines separated by '\n', handling one line at a
 * time.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Dorsalix
{
    static class TextHelper
    {
        static char[] splits = { '\n' };

        public static void multiLineText(SpriteBatch sb, SpriteFont sf, string text, Vector2 pos, Color col, float rot, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth)
        {
            string[] lines = text.Split(splits);
            foreach (string line in lines)
            {
                sb.DrawString(sf, line, pos, col, rot, origin, scale, effects, depth);
                // Steps to the next line by LineSpacing scaled by scale.Y, passing that offset to
                // MathHelpers.rotateVector together with rot.
                pos += MathHelpers.rotateVector(new Vector2(0, sf.LineSpacing * scale.Y), rot);
            }
        }

        /// <summary>
        /// Width is the widest line and height is the sum of the line heights. The result is
        /// unscaled, so multiply it by the draw scale.
        /// </summary>
        public static Vector2 measureMultiLine(SpriteFont sf, string text)
        {
            string[] lines = text.Split(splits);
            Vector2 size = Vector2.Zero;

            foreach (string line in lines)
            {
                Vector2 lineSize = sf.MeasureString(line);
                size.X = Math.Max(size.X, lineSize.X);
                size.Y += lineSize.Y;
            }

            return size;
        }
    }
}
