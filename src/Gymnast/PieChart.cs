/*
 * Draws a circular progress indicator: a background texture centred on the point, then one
 * 45-degree wedge texture per eighth of percent, each rotated about its bottom-left corner placed
 * at the centre.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Gymnast
{
    class PieChart
    {
        Texture2D mTexBack;
        Texture2D mTexPiece;
        Vector2 mOffsetBack;
        Vector2 mOffsetPiece;

        public PieChart(ContentManager c, string backTex, string pieceTex)
        {
            mTexBack = c.Load<Texture2D>(backTex);
            mOffsetBack = new Vector2(mTexBack.Width, mTexBack.Height) / 2;

            mTexPiece = c.Load<Texture2D>(pieceTex);
            mOffsetPiece = new Vector2(0, mTexPiece.Height);
        }

        public void draw(SpriteBatch sb, Vector2 center, Vector2 scale, Color backCol, Color pieceCol, float percent)
        {
            // back.
            sb.Draw(mTexBack, center, null, backCol,
                0, mOffsetBack, scale, SpriteEffects.None, 1.0f);

            // percent runs from 0 to 1 in eighths: 0.3 gives ceil(2.4) = 3 wedges, and 0 gives
            // none.
            int numFills = (int)Math.Ceiling(percent / 0.125f);
            // slices in the middle.
            for (int i = 0; i < numFills; i++)
            {
                // The last wedge fades by its filled share; for 0.3, min is 0.25 and pc is 0.4, so
                // its alpha drops to 40%.
                if (i == numFills - 1)
                {
                    float min = ((numFills - 1) * 0.125f);
                    float pc = (percent - min) / 0.125f;
                    pieceCol = new Color(pieceCol.R, pieceCol.G, pieceCol.B, (byte)(pieceCol.A * pc));
                }
                sb.Draw(mTexPiece, center, null, pieceCol, i * MathHelper.ToRadians(45), mOffsetPiece, scale, SpriteEffects.None, 0.0f);
            }
        }
    }
}
