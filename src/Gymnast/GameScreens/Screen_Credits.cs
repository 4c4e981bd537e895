/*
 * Shows the credits over a replay running behind the high bar scene. On entry it switches
 * ReplayManager to playback from time 0 and hides the high bar's HUD and zoom. Each update
 * advances the replay at half speed. A toggles a pause, and B or the end of the replay swaps back
 * to a title screen that shares the high bar's Base. Drawing places the credit textures as
 * alpha-blended quads in the high bar's world space, so loadResources must run before draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Dorsalix;

namespace Gymnast.GameScreens
{
    class Screen_Credits : Dorsalix.GameScreen
    {
        GraphicsDevice mDevice;
        ContentManager mContent;

        Screen_HighBar mHighBar;
        DorsalixPadState mOldPad;

        Texture2D mTexDorsalix, mTexFarseer, mTexXNA, mTexLibraries, mTexLoc;

        /// <summary>
        /// Fraction of real time the replay advances by each update; A toggles it between 0
        /// (paused) and 0.5.
        /// </summary>
        float mPlaySpeed = 0.5f;

        public Screen_Credits( Screen_HighBar hb )
        {
            mHighBar = hb;
        }

        #region GameScreen Functions

        public override void enter(GraphicsDevice d, ContentManager c)
        {
            mDevice = d; mContent = c;
            // Setting playback mode and rewinding to 0 starts the replay from its beginning every
            // time the screen is entered.
            ReplayManager.RecordState = ReplayManager.RecordMode.Playing;

            ReplayManager.playbackSetTime(0f);
            // Storing the pad at entry means a button already held when the screen opens is not
            // taken as a fresh press on the first update.
            mOldPad = InputManager.getPadState(PlayerIndex.One);

            // The HUD flag is cleared on both the high bar screen and its Base, and the camera is
            // set to the zoomed-in view behind the credits.
            mHighBar.DrawHUD = false;
            mHighBar.Base.DrawHUD = false;
            mHighBar.ZoomedOut = false;
        }
        public override void exit()
        {

        }
        public override void loadResources(GraphicsDevice d, ContentManager c)
        {
            mTexFarseer = c.Load<Texture2D>("Credits/credits_farseer");
            mTexLibraries = c.Load<Texture2D>("Credits/credits_libraries");
            mTexDorsalix = c.Load<Texture2D>("Credits/credits_dorsalix");
            mTexXNA = c.Load<Texture2D>("Credits/credits_xna");
            mTexLoc = c.Load<Texture2D>("Credits/credits_localization");
        }

        public override bool update(float elapsedSec, bool allowInput)
        {
            // While input is not allowed, the replay is not advanced, the pad state is not saved,
            // and false is returned.
            if (allowInput)
            {
                DorsalixPadState pad = InputManager.getPadState(PlayerIndex.One);

                // are we over?
                if (ReplayManager.CurrentTime >= ReplayManager.TotalTime)
                {
                    // quit automatically...
                    Screen_Title t = new Screen_Title();
                    // The title screen takes over the high bar's Base so it keeps the same device,
                    // content and scene.
                    t.Base = mHighBar.Base;

                    ScreenManager.popScreen();
                    ScreenManager.swapScreen(t, mHighBar.Base.Device, mHighBar.Base.Content);

                    // Returning here skips advancing the replay and saving the pad state for this
                    // frame, since the screen is being replaced.
                    return true;
                }

                // Edge detection: a press counts only when the button is down now and was up on
                // the last update, so holding B fires once.
                if (pad.Buttons.B == ButtonState.Pressed && mOldPad.Buttons.B == ButtonState.Released)
                {
                    // escape...
                    Screen_Title t = new Screen_Title();
                    t.Base = mHighBar.Base;

                    ScreenManager.popScreen();
                    ScreenManager.swapScreen(t, mHighBar.Base.Device, mHighBar.Base.Content);
                    return true;
                }
                else if (pad.Buttons.A == ButtonState.Pressed && mOldPad.Buttons.A == ButtonState.Released)
                {
                    // toggle play speed
                    if (mPlaySpeed > 0f)
                        mPlaySpeed = 0f;
                    else
                        mPlaySpeed = 0.5f;
                }

                // At 60 updates per second, elapsedSec is about 0.0167 and speed 0.5 advances the
                // replay by about 0.0083 s; at speed 0 it stays frozen.
                ReplayManager.playbackAddTime(elapsedSec * mPlaySpeed);
                // Saved only on this path, so the next update compares against this frame's
                // buttons.
                mOldPad = pad;
                return true;
            }

            return false;
        }

        public override void draw(GraphicsDevice device)
        {
            // The combined view-projection matrix puts the quads in the same world space as the
            // high bar scene.
            Matrix mat = mHighBar.Base.View * mHighBar.Base.Projection;

            // Standard alpha blending (source times alpha plus destination times one minus alpha)
            // lets the scene show through transparent parts of the credit textures.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaBlendOperation = BlendFunction.Add;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            device.RenderState.SeparateAlphaBlendEnabled = false;

            // draw our names...
            Vector3 Pos = new Vector3(-7f, 5.3f, 0f);
            Vector2 Size = new Vector2(3f,1.5f);
            // Each credit has its own hard-coded world position and size, and every size keeps a
            // 2:1 width-to-height ratio, e.g. 3 by 1.5 here and 4 by 2 below.
            SimpleQuad.draw(device, ref mat, mTexDorsalix, ref Pos, ref Size);

            Pos = new Vector3(-4f, 5.3f, 0f);
            Size = new Vector2(2f,1f);
            SimpleQuad.draw(device, ref mat, mTexXNA, ref Pos, ref Size);

            Pos = new Vector3(1f, 6.5f, 0f);
            Size = new Vector2(4f, 2f);
            SimpleQuad.draw(device, ref mat, mTexFarseer, ref Pos, ref Size);

            Pos = new Vector3(-0.75f, 10.5f, 0f);
            Size = new Vector2(4f, 2f);
            SimpleQuad.draw(device, ref mat, mTexLibraries, ref Pos, ref Size);

            Pos = new Vector3(4.5f, 9f, 0f);
            Size = new Vector2(4f, 2f);
            SimpleQuad.draw(device, ref mat, mTexLoc, ref Pos, ref Size);
        }
        #endregion
    }
}
