/*
 * Draws filled circles, filled rectangles and rectangle outlines with a BasicEffect from two
 * shared unit-sized vertex arrays built once by the static constructor. Each draw call recolours
 * the shared vertices and sets the vertex declaration, which is made once on the first call. It
 * then places the shape through the effect's World matrix as scale, then Z rotation, then
 * translation to (pos, depth), and draws inside the first pass of the effect's current technique.
 * The overloads without depth draw at depth 0.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Mathematics;
using Dorsalix;


namespace Gymnast
{
    // this is a helper class with draw functions for primitive world shapes
    static class PrimitiveViewer
    {
        // verts for basic primitives
        private static VertexPositionColor[] circleVerts = new VertexPositionColor[13];    // circle is drawn as a 12-sided polygon
        /// <summary>
        /// Corners of a unit square centred on the origin, with the first corner repeated at the
        /// end so the same array closes an outline.
        /// </summary>
        private static VertexPositionColor[] rectVerts = new VertexPositionColor[5];       //unit square in the x/y axis
        /// <summary>
        /// Created from the device given to the first draw call and reused by every later call.
        /// </summary>
        private static VertexDeclaration vertDecl = null;


        static PrimitiveViewer()
        {
            // build the rectangle/circle verts
            _buildCircleVerts();
            _buildRectVerts();
        }

        public static void drawCircle(BasicEffect effect, GraphicsDevice device, Vector2 pos, float angle, float rad, Color c)
        {
            drawCircle(effect, device, pos, angle, rad, c, 0);
        }

        public static void drawCircle(BasicEffect effect, GraphicsDevice device, Vector2 pos, float angle, float rad, Color c, float depth)
        {
            // update vert colors
            for (int i = 0; i < circleVerts.Length; ++i)
                circleVerts[i].Color = c;


            // create vertex declaration
            if (vertDecl == null)
                vertDecl = new VertexDeclaration(device, VertexPositionColor.VertexElements);

            device.VertexDeclaration = vertDecl;


            //update effect
            effect.World = Matrix.CreateScale(rad) * Matrix.CreateRotationZ(angle) * Matrix.CreateTranslation(new Vector3(pos, depth));

            // draw triangle fan
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();

            // A fan over 13 vertices gives 13 - 2 = 11 triangles hinged on vertex 0, a point on
            // the rim; the last is degenerate because vertex 12 repeats vertex 0, leaving a filled
            // 12-sided polygon.
            device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleFan, circleVerts, 0, circleVerts.Length - 2);

            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        public static void drawRect(BasicEffect effect, GraphicsDevice device, Vector2 pos, float angle, Vector2 size, Color c)
        {
            drawRect(effect, device, pos, angle, size, c, 0);
        }
        public static void drawRect(BasicEffect effect, GraphicsDevice device, Vector2 pos, float angle, Vector2 size, Color c, float depth)
        {
            // update vert colors
            for (int i = 0; i < rectVerts.Length; ++i)
                rectVerts[i].Color = c;


            // create vertex declaration
            if (vertDecl == null)
                vertDecl = new VertexDeclaration(device, VertexPositionColor.VertexElements);

            device.VertexDeclaration = vertDecl;


            //update effect
            effect.World = Matrix.CreateScale(size.X, size.Y, 1) * Matrix.CreateRotationZ(angle) * Matrix.CreateTranslation(new Vector3(pos, depth));

            // draw triangle fan
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();

            // Only the first four vertices are used: 5 - 3 = 2 triangles, (0,1,2) and (0,2,3),
            // cover the square. Scaling the ±0.5 corners by size makes size the full width and
            // height; size (4, 2) puts the corners at ±2, ±1 before rotation.
            device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleFan, rectVerts, 0, rectVerts.Length - 3);

            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }


        public static void drawRectOutline(BasicEffect effect, GraphicsDevice device, Vector2 pos, float angle, Vector2 size, Color c, float depth)
        {

            // update vert colors
            for (int i = 0; i < rectVerts.Length; ++i)
                rectVerts[i].Color = c;


            // create vertex declaration
            if (vertDecl == null)
                vertDecl = new VertexDeclaration(device, VertexPositionColor.VertexElements);

            device.VertexDeclaration = vertDecl;


            //update effect
            effect.World = Matrix.CreateScale(size.X, size.Y, 1) * Matrix.CreateRotationZ(angle) * Matrix.CreateTranslation(new Vector3(pos, depth));

            // draw line strip for rect
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();

            // A line strip over all 5 vertices gives 4 segments, with the repeated first corner
            // closing the outline.
            device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, rectVerts, 0, rectVerts.Length - 1);

            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
        public static void drawRectOutline(BasicEffect effect, GraphicsDevice device, Vector2 pos, float angle, Vector2 size, Color c)
        {
            drawRectOutline(effect, device, pos, angle, size, c, 0);
        }






        //private functions

        private static void _buildCircleVerts()
        {
            // Vertex i lies at angle i × 30° as (sin, cos), so vertex 0 is (0, 1) and vertex 12,
            // at 360°, lands back on it. The radius is 1, so scaling by rad gives the requested
            // radius, and the red set here is replaced by each draw call's colour.
            for (int i = 0; i <= 12; ++i)
            {
                float angle = (MathHelper.TwoPi * (i / 12f));
                circleVerts[i] = new VertexPositionColor(new Vector3((float)Math.Sin(angle), (float)Math.Cos(angle), 0), Color.Red);
            }
        }

        private static void _buildRectVerts()
        {
            rectVerts[0] = new VertexPositionColor(new Vector3(-0.5f, 0.5f, 0), Color.Green);
            rectVerts[1] = new VertexPositionColor(new Vector3(0.5f, 0.5f, 0), Color.Green);
            rectVerts[2] = new VertexPositionColor(new Vector3(0.5f, -0.5f, 0), Color.Green);
            rectVerts[3] = new VertexPositionColor(new Vector3(-0.5f, -0.5f, 0), Color.Green);
            rectVerts[4] = new VertexPositionColor(new Vector3(-0.5f, 0.5f, 0), Color.Green);
        }

    }
}
