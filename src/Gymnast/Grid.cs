/*
 * Draws one flat, textured rectangle centred on the origin, with the grid texture tiled across it.
 * The constructor loads the effect and texture and fixes the four vertices, whose texture
 * coordinates grow with the ratio of size to tile size; draw then sets render states and effect
 * parameters and renders the quad as a two-triangle strip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Gymnast
{
    class Grid
    {
        private Vector2 mTotalSize = Vector2.Zero;
        private Vector2 mGridTexUnits = Vector2.Zero;
        private Texture2D mGridTexture = null;
        private Effect mEffect = null;
        private VertexPositionTexture[] mVerts = null;
        private VertexDeclaration mDecl = null; 

        public Grid(Vector2 size, Vector2 texGridUnits, ContentManager content)
        {
            mTotalSize = size;
            mGridTexUnits = texGridUnits;
            mEffect = content.Load<Effect>("Effects/TexturedNoLighting");
            mGridTexture = content.Load<Texture2D>("Textures/grid");

            // set up verts normally...
            mVerts = new VertexPositionTexture[4];
            // Order is low-left, high-left, low-right, high-right, which a triangle strip turns
            // into two triangles covering the rectangle.
            mVerts[0].Position = new Vector3(-size.X/2, -size.Y/2, 0);
            // Coordinates scale by size / texGridUnits so one repeat spans texGridUnits of world
            // space; size (200, 100) with units (10, 10) gives coordinates up to (20, 10), i.e. 20
            // by 10 tiles.
            mVerts[0].TextureCoordinate = new Vector2(0, 1) * (size / texGridUnits);
            mVerts[1].Position = new Vector3(-size.X/2, size.Y/2, 0);
            mVerts[1].TextureCoordinate = new Vector2(0, 0) * (size / texGridUnits);
            mVerts[2].Position = new Vector3(size.X/2, -size.Y/2, 0);
            mVerts[2].TextureCoordinate = new Vector2(1, 1) * (size / texGridUnits);
            mVerts[3].Position = new Vector3(size.X/2, size.Y/2, 0);
            mVerts[3].TextureCoordinate = new Vector2(1, 0) * (size / texGridUnits);
        }

        public void draw(ref Matrix viewProj, GraphicsDevice device)
        {
            // Created on first draw because it needs the device, which the constructor does not
            // receive.
            if (mDecl == null)
                mDecl = new VertexDeclaration(device, VertexPositionTexture.VertexElements);

            device.VertexDeclaration = mDecl;
            // Culling is off so the quad shows whichever way it faces.
            device.RenderState.CullMode = CullMode.None;
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.AlphaBlendEnable = false;
            device.RenderState.AlphaTestEnable = false;
            // Wrap addressing makes coordinates above 1 repeat the grid tile instead of clamping
            // at the edge.
            device.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            mEffect.Parameters["matViewProjection"].SetValue(viewProj);
            // Places the plane 100 units along negative Z.
            mEffect.Parameters["matWorld"].SetValue(Matrix.CreateTranslation(0, 0, -100));
            mEffect.Parameters["base_Tex"].SetValue(mGridTexture);

            mEffect.Begin();
            foreach (EffectPass pass in mEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, mVerts, 0, 2);
                pass.End();
            }
            mEffect.End();
        }
    }
}
