/*
 * Draws a textured rectangle in 3D using one shared unit quad and an effect that init loads, so
 * init must run before any draw. The static constructor fills four vertices of a 1×1 square
 * centred on the origin in the XY plane. draw scales and moves that square for each call, binds
 * the effect parameters and issues one indexed draw of two triangles from client memory.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Dorsalix
{
    public static class SimpleQuad
    {
        static SimpleQuad()
        {
            // Define vertex data
            mVerts = new VertexPositionTexture[4];
            // The bottom corners get v = 1 and the top corners v = 0, so the texture's first row
            // appears at the top of the quad.
            mVerts[0].Position = new Vector3(-0.5f, -0.5f, 0);
            mVerts[0].TextureCoordinate = new Vector2(0, 1);
            mVerts[1].Position = new Vector3(-0.5f, 0.5f, 0);
            mVerts[1].TextureCoordinate = new Vector2(0, 0);
            mVerts[2].Position = new Vector3(0.5f, 0.5f, 0);
            mVerts[2].TextureCoordinate = new Vector2(1, 0);
            mVerts[3].Position = new Vector3(0.5f, -0.5f, 0);
            mVerts[3].TextureCoordinate = new Vector2(1, 1);
        }

        public static void init(ContentManager content, string effect)
        {
            mEffect = content.Load<Effect>(effect);
        }

        public static void draw(GraphicsDevice device, 
                                ref Matrix viewProj, 
                                Texture2D tex, 
                                ref Vector3 pos,
                                ref Vector2 size)
        {
            // Scaling comes before translation, so the unit square becomes size wide and high
            // around pos. For example, size (4, 2) at pos (10, 0, 0) covers x 8 to 12 and y −1 to
            // 1.
            Matrix matWorld = Matrix.CreateScale(new Vector3(size.X, size.Y, 1)) * Matrix.CreateTranslation(pos);

            // These names must match parameters declared in the loaded effect.
            mEffect.Parameters["matWorld"].SetValue(matWorld);
            mEffect.Parameters["matViewProjection"].SetValue(viewProj);
            mEffect.Parameters["base_Tex"].SetValue(tex);

            // The declaration is built on the first draw with that call's device and reused by
            // every later draw.
            if (vdecl == null)
            {
                vdecl = new VertexDeclaration(device, VertexPositionTexture.VertexElements);
            }
            device.VertexDeclaration = vdecl;

            mEffect.Begin();
            // Only the first pass of the current technique is applied.
            mEffect.CurrentTechnique.Passes[0].Begin();

            device.DrawUserIndexedPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, mVerts, 0, 4, mIndices, 0, 2);

            mEffect.CurrentTechnique.Passes[0].End();
            mEffect.End();
        }

        private static VertexPositionTexture[] mVerts;
        /// <summary>
        /// The two triangles, 0-1-2 and 0-2-3, share the diagonal from vertex 0 to vertex 2, which
        /// is why draw passes a primitive count of 2.
        /// </summary>
        private static int[] mIndices = new int[] { 0, 1, 2, 0, 2, 3 };

        private static Effect mEffect = null;

        private static VertexDeclaration vdecl = null;
    }
}
