/*
 * Draws segmented horizontal progress bars with a SpriteBatch, tinting one small solid white
 * texture per call; init must run before any draw so the texture exists.
 */
namespace Gymnast
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    internal class ProgressMeter
    {
        private static Texture2D mTex;

        public static void init(GraphicsDevice d)
        {
            mTex = new Texture2D(d, 8, 8, 1, TextureUsage.None, SurfaceFormat.Color);
            Color[] tempArr = new Color[64];
            for (int i = 0; i < tempArr.Length; i++)
            {
                tempArr[i] = Color.White;
            }
            mTex.SetData<Color>(tempArr);
        }

        public static void drawHorizontalFillToRight(SpriteBatch sb, Vector2 pos, Vector2 size, float progress, int numPieces, Color col)
        {
            if (progress <= 0f)
            {
                return;
            }
            Vector2 pieceSize = new Vector2(size.X / (numPieces + 1), size.Y);

            // Rounds to the nearest whole piece and, for example, at 10 pieces draws 5 for 0.5 and
            // 12 for 1.2.
            int numDraw = (int)((numPieces * progress) + 0.5f);
            for (int i = 0; i < numDraw; i++)
            {
                sb.Draw(mTex, new Rectangle((int)pos.X, (int)pos.Y, (int)pieceSize.X, (int)pieceSize.Y), col);
                // With width 100 and 10 pieces, each piece is about 9.09 wide and spaced about
                // 10.1 apart, so ten pieces span the full width.
                pos.X += pieceSize.X + (pieceSize.X / (numPieces - 1));
            }
        }
    }
}
