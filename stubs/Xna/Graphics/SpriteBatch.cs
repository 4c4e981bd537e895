// A stand-in for SpriteBatch and SpriteFont of XNA Framework 3.1: sprites are discarded, every
// string drawn is recorded as "x,y: text".
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteEffects { None }

    /// <summary>
    /// Draws sprites and text in batches.
    /// </summary>
    public class SpriteBatch
    {
        /// <summary>
        /// Every string drawn since the game last cleared it, in draw order.
        /// </summary>
        internal static readonly List<string> DrawnText = new List<string>();

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
        }

        public void Begin()
        {
        }

        public void End()
        {
        }

        /// <summary>
        /// Releases the batch; the stand-in holds no device resources.
        /// </summary>
        public void Dispose()
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            DrawnText.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1}: {2}", (int)Math.Round(position.X), (int)Math.Round(position.Y), text));
        }
    }

    /// <summary>
    /// A font in which every glyph is a fixed cell derived from the font size.
    /// </summary>
    public class SpriteFont
    {
        private float cellWidth;

        internal SpriteFont(float size, float spacing)
        {
            cellWidth = 0.6f * size;
            Spacing = spacing;
            LineSpacing = (int)Math.Round(1.2f * size);
        }

        public int LineSpacing { get; set; }
        public float Spacing { get; set; }

        public Vector2 MeasureString(string text)
        {
            if (text.Length == 0)
            {
                return Vector2.Zero;
            }
            string[] lines = text.Split('\n');
            int widest = 0;
            foreach (string line in lines)
            {
                widest = Math.Max(widest, line.TrimEnd('\r').Length);
            }
            return new Vector2(widest * (cellWidth + Spacing), lines.Length * LineSpacing);
        }
    }
}
