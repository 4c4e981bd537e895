/*
 * Redirects scene rendering into an off-screen render target sized like the back buffer. When
 * enabled, begin points the device at that target and finish points it back at the back buffer,
 * then begins and ends the first pass of a loaded effect. RenderTargetAsTexture copies the
 * target's pixels out as a separate texture. loadContentAndInit must run first, because the other
 * methods use the device, effect and target it creates.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Dorsalix
{
    /// <summary>
    /// a class for applying a shader effect to the entire scene...
    /// </summary>
    static class FullScreenEffect
    {
        // vars

        static GraphicsDevice graphicsDevice;
        static ContentManager content;
        static Effect mScreenEffect;
        static RenderTarget2D mRT;
        static SpriteBatch mSpriteBatch;
        /// <summary>
        /// The static constructor runs after this initializer, so the flag starts false, and begin
        /// and finish do nothing until Enabled is set true.
        /// </summary>
        static bool enabled = true;

        // methods

        static FullScreenEffect() { enabled = false; }

        public static void loadContentAndInit( GraphicsDevice d, ContentManager c )
        {
            graphicsDevice = d;
            content = c;
            mScreenEffect = content.Load<Effect>("Effects/TexturedNoLighting");
            mSpriteBatch = new SpriteBatch(d);
            PresentationParameters pp = graphicsDevice.PresentationParameters;
            // Matches the back buffer's width, height, format and multisampling as they are at
            // load time. A later change of back buffer size is not picked up unless this runs
            // again.
            mRT = new RenderTarget2D(graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality);
        }

        public static void update( float elapsed )
        {
        }

        public static void begin()
        {
            if (enabled)
            {
                graphicsDevice.SetRenderTarget(0, mRT);     // redirect all rendering to the RenderTarget instead of the backbuffer
            }
        }

        public static void finish()
        {
            if (!enabled)
                return;

            graphicsDevice.SetRenderTarget(0, null);        // re-enable backbuffer rendering
            
            // now apply the effect...
            mScreenEffect.Begin();
            mScreenEffect.CurrentTechnique.Passes[0].Begin();

            mScreenEffect.CurrentTechnique.Passes[0].End();
            mScreenEffect.End();
        }

        public static bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public static Texture2D RenderTargetAsTexture
        {
            get { 
                // Each read builds a new texture and copies every pixel from the render target
                // into it. The caller owns the result, and reading this once per frame allocates a
                // full-screen texture each time.
                Texture2D ret = new Texture2D(graphicsDevice, mRT.Width, mRT.Height, 1, TextureUsage.None, SurfaceFormat.Color );
                Color[] c = new Color[ret.Width * ret.Height];
                mRT.GetTexture().GetData<Color>(c);
                ret.SetData<Color>(0, new Rectangle(0, 0, ret.Width, ret.Height), c, 0, c.Length, SetDataOptions.None);
                return ret;
            }
        }

    }
}
