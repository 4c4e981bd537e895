/*
 * Controller test screen: shows two stick sprites, glyphs for the face, shoulder, trigger, Back
 * and Start inputs of one input device, and that device's index and name. F1 cycles through the
 * devices, and Escape pops the screen. update feeds stick positions into the sprites only while
 * input is allowed. draw reads the pad state itself each frame for the button glyphs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Dorsalix;

namespace Gymnast.GameScreens
{
    class Screen_ControllerCheck : GameScreen
    {
        SpriteBatch spriteBatch;

        AnalogSprite analogLeft;
        AnalogSprite analogRight;

        /// <summary>
        /// Zero-based device index, kept between 0 and DeviceCount - 1 by the wrap in update.
        /// </summary>
        int controllerID;

        /// <summary>
        /// Last frame's keyboard, used to spot a new F1 press rather than a held key.
        /// </summary>
        KeyboardState mOldKey;


        public override void enter(GraphicsDevice d, ContentManager c)
        {
            spriteBatch = new SpriteBatch(d);

            analogLeft = new AnalogSprite(ScreenCoord.toScreen(new ScreenCoord(0.2f, 0.5f)), Vector2.One * 0.75f * ScreenCoord.ResConvertFactor, c);
            analogRight = new AnalogSprite(ScreenCoord.toScreen(new ScreenCoord(0.45f, 0.5f)), Vector2.One * 0.75f * ScreenCoord.ResConvertFactor, c);

            controllerID = 0;

            // Seeds the previous state so an F1 already held on entry isn't counted as a press.
            mOldKey = Keyboard.GetState();
        }

        public override void loadResources(GraphicsDevice d, ContentManager c)
        {

        }

        public override void exit()
        {
            spriteBatch.Dispose();
        }

        /// <summary>
        /// Returns false when input is not allowed, leaving the sprites and mOldKey unchanged;
        /// otherwise returns true.
        /// </summary>
        public override bool update(float elapsedSec, bool allowInput)
        {
            if (allowInput)
            {
                KeyboardState state = Keyboard.GetState();
                if (state.IsKeyDown(Keys.Escape))
                {
                    ScreenManager.popScreen();
                }

                // Counts a press only when F1 is down now and was up last frame. With 2 devices,
                // the index runs 0, 1, 0.
                if (state.IsKeyDown(Keys.F1) && mOldKey.IsKeyUp(Keys.F1))
                {
                    controllerID++;
                    SoundManager.Play("SWITCH");

                    if (controllerID >= InputManager.DeviceCount)
                        controllerID = 0;
                }

                // IndependentAxes applies the dead zone to each stick axis separately.
                DorsalixPadState pstate = InputManager.getPadState(controllerID, GamePadDeadZone.IndependentAxes);

                analogLeft.Stick = pstate.ThumbSticks.Left;
                analogLeft.Clicked = pstate.Buttons.LeftStick == ButtonState.Pressed;

                analogRight.Stick = pstate.ThumbSticks.Right;
                analogRight.Clicked = pstate.Buttons.RightStick == ButtonState.Pressed;

                // Stored after all checks, so the next frame compares against this frame.
                mOldKey = state;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The pad is read again here, so the glyphs follow the current device even on frames where
        /// update took no input.
        /// </summary>
        public override void draw(GraphicsDevice device)
        {
            spriteBatch.Begin();

            analogLeft.draw(spriteBatch);
            analogRight.draw(spriteBatch);

            DorsalixPadState pstate = InputManager.getPadState(controllerID, GamePadDeadZone.IndependentAxes);

            SpriteFont f = SpriteFontManager.getFont("buttons");
            // Each button glyph is drawn full white while its button is pressed and at alpha 64
            // otherwise, scaled by ResConvertFactor like every other element.
            spriteBatch.DrawString(f, "#", ScreenCoord.toScreen(new ScreenCoord(0.35f, 0.55f)), pstate.Buttons.Back == ButtonState.Pressed ? Color.White : new Color(255, 255, 255, 64), 0.0f, Vector2.Zero, Vector2.One * 0.65f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(f, "%", ScreenCoord.toScreen(new ScreenCoord(0.41f, 0.55f)), pstate.Buttons.Start == ButtonState.Pressed ? Color.White : new Color(255, 255, 255, 64), 0.0f, Vector2.Zero, Vector2.One * 0.65f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(f, "*", ScreenCoord.toScreen(new ScreenCoord(0.26f, 0.42f)), pstate.Buttons.LeftShoulder == ButtonState.Pressed ? Color.White : new Color(255, 255, 255, 64), 0.0f, Vector2.Zero, Vector2.One * 0.4f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);
            // Triggers fade instead: alpha is 64 + value * 191. A trigger at 0 gives 64, at 0.5
            // gives 159 after the byte cast, and fully pressed gives 255.
            spriteBatch.DrawString(f, "+", ScreenCoord.toScreen(new ScreenCoord(0.21f, 0.38f)), new Color(255, 255, 255, (byte)(64.0f + (pstate.Triggers.Left * 191.0f))), 0.0f, Vector2.Zero, Vector2.One * 0.6f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(f, "-", ScreenCoord.toScreen(new ScreenCoord(0.48f, 0.42f)), pstate.Buttons.RightShoulder == ButtonState.Pressed ? Color.White : new Color(255, 255, 255, 64), 0.0f, Vector2.Zero, Vector2.One * 0.4f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(f, ",", ScreenCoord.toScreen(new ScreenCoord(0.56f, 0.38f)), new Color(255, 255, 255, (byte)(64.0f + (pstate.Triggers.Right * 191.0f))), 0.0f, Vector2.Zero, Vector2.One * 0.6f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);

            spriteBatch.DrawString(f, "'", ScreenCoord.toScreen(new ScreenCoord(0.7f, 0.55f)), pstate.Buttons.A == ButtonState.Pressed ? Color.White : new Color(255, 255, 255, 64), 0.0f, Vector2.Zero, Vector2.One * 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(f, "(", ScreenCoord.toScreen(new ScreenCoord(0.7f, 0.35f)), pstate.Buttons.Y == ButtonState.Pressed ? Color.White : new Color(255, 255, 255, 64), 0.0f, Vector2.Zero, Vector2.One * 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(f, "&", ScreenCoord.toScreen(new ScreenCoord(0.65f, 0.45f)), pstate.Buttons.X == ButtonState.Pressed ? Color.White : new Color(255, 255, 255, 64), 0.0f, Vector2.Zero, Vector2.One * 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(f, ")", ScreenCoord.toScreen(new ScreenCoord(0.75f, 0.45f)), pstate.Buttons.B == ButtonState.Pressed ? Color.White : new Color(255, 255, 255, 64), 0.0f, Vector2.Zero, Vector2.One * 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);

            // Shown one-based: for the first of two devices, the label reads "[1/2] " followed by
            // its name.
            String text = "[" + (controllerID + 1) + "/" + InputManager.DeviceCount + "] " + InputManager.getDeviceName(controllerID);
            Vector2 measure = SpriteFontManager.getFont(TextManager.getString("Font")).MeasureString(text) * 1.0f * ScreenCoord.ResConvertFactor;
            // Centered at 0.5 by shifting left by half the width measured at the same scale used
            // to draw.
            spriteBatch.DrawString(SpriteFontManager.getFont(TextManager.getString("Font")), text, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.32f, -measure.X / 2.0f, 0.0f)), new Color(64, 64, 64), 0.0f, Vector2.Zero, Vector2.One * 1.0f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);

            text = TextManager.getString("ControllerCheckPressESC");
            measure = SpriteFontManager.getFont(TextManager.getString("Font")).MeasureString(text) * 1.0f * ScreenCoord.ResConvertFactor;
            spriteBatch.DrawString(SpriteFontManager.getFont(TextManager.getString("Font")), text, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.8f, -measure.X / 2.0f, 0.0f)), Color.Black, 0.0f, Vector2.Zero, Vector2.One * 1.0f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0.0f);

            spriteBatch.End();
        }
    }
}
