/*
 * Modal confirmation dialog whose state is all static, so one shared instance serves every
 * showing. A caller sets the question and dialog type, then pushes Instance through ScreenManager;
 * enter lays out the text, picks the default answer and builds the background texture once. While
 * it holds input, update moves the highlight between the two answers, and confirming either pops
 * the screen, leaving the choice readable in Result, or exits the game when a quit confirmation is
 * answered Yes. exit removes the text entries it added to the shared text display.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Dorsalix;

namespace Gymnast.GameScreens
{
    public class Screen_DialogBox : GameScreen
    {
        /// <summary>
        /// Created on the first enter and reused by every later showing, because it needs the
        /// graphics device that enter receives.
        /// </summary>
        private static SpriteBatch mSpriteBatch = null;
        private static GraphicsDevice mDevice;
        private static ContentManager mContent;
        private static string mQuestion;
        private static Texture2D mBG = null;
        /// <summary>
        /// Read in enter, so it must be set before the screen is pushed; JustOK hides the second
        /// answer and fixes the result to Yes.
        /// </summary>
        private static DialogType mType = DialogType.YesNo;
        /// <summary>
        /// Keeps its value after the screen is popped, so callers read the chosen answer through
        /// Result afterwards.
        /// </summary>
        private static DialogResult mResult = DialogResult.No;
        public enum DialogResult { Yes, No };
        public enum DialogType { YesNo, OKCancel, JustOK };
        /// <summary>
        /// Seconds left before a released Enter key may confirm; enter resets it to one second on
        /// each showing.
        /// </summary>
        private static float timer = 1.0f;

        private static TextDisplay mTextDisplay = new TextDisplay();

        // display strings:
        private static TextDisplay.DisplayString mDispQuestion = null,
            mDispYes = null, mDispNo = null;

        private static Screen_DialogBox mInstance = new Screen_DialogBox();

        /// <summary>
        /// Previous frame's input, compared with the current one so that only transitions count as
        /// presses.
        /// </summary>
        private static DorsalixPadState mOldPad;
        private static KeyboardState mOldKey;
        
        /// <summary>
        /// enter clears this, so QuitConfirmation only takes effect if it is set after the screen
        /// has been pushed.
        /// </summary>
        private static bool mQuitConfirmation = false;

        public override void enter(GraphicsDevice d, ContentManager c)
        {
            mDevice = d;
            mContent = c;

            // not a quit screen:
            mQuitConfirmation = false;

            // reset it to no...
            if (mType == DialogType.JustOK)
                mResult = DialogResult.Yes;
            else
                mResult = DialogResult.No;

            // create a sprite batch..
            if (mSpriteBatch == null) 
                mSpriteBatch = new SpriteBatch(mDevice);

            // copy the old pad state...
            mOldPad = InputManager.getPadState(PlayerIndex.One);

            // set up text... 
            string disp_yes = TextManager.getString("DialogYes");
            string disp_no = TextManager.getString("DialogNO");
            string disp_ok = TextManager.getString("DialogOK");
            string disp_cancel = TextManager.getString("DialogCancel");

            // create the display strings...
            mDispQuestion = mTextDisplay.addStaticTextCentered(mQuestion, new ScreenCoord(0.5f, 0.43f).toScreen(),
                Vector2.One * ScreenCoord.ResConvertFactor, Color.Black, TextManager.getString("FontBig"));
            // The first answer reads Yes for YesNo and OK otherwise, and sits at 0.5 across when
            // it is the only answer; whichever answer is selected is drawn red at 1.3 times scale.
            mDispYes = mTextDisplay.addStaticTextCentered((mType == DialogType.YesNo ? disp_yes : disp_ok), new ScreenCoord( (mType == DialogType.JustOK ? 0.5f : 0.33f), 0.55f).toScreen(),
                Vector2.One * ScreenCoord.ResConvertFactor, Color.Black, TextManager.getString("FontBig"));
            mDispYes.color = (mResult == DialogResult.Yes ? Color.Red : Color.Black);
            mDispYes.scale = (mResult == DialogResult.Yes ? Vector2.One * 1.3f : Vector2.One);
            // The red passed here is overwritten just below by the colour matching the default
            // result.
            mDispNo = mTextDisplay.addStaticTextCentered((mType == DialogType.YesNo ? disp_no : disp_cancel), new ScreenCoord(0.66f, 0.55f).toScreen(),
                Vector2.One * ScreenCoord.ResConvertFactor, Color.Red, TextManager.getString("FontBig"));
            mDispNo.color = (mResult == DialogResult.No ? Color.Red : Color.Black);
            mDispNo.scale = (mResult == DialogResult.No ? Vector2.One * 1.3f : Vector2.One);


            // For JustOK the second entry stays in the display list with empty text, so exit still
            // removes it like the others.
            if (mType == DialogType.JustOK)
            {
                mDispNo.text = "";
                mResult = DialogResult.Yes;
            }

            // create the bg first time...
            if (mBG == null)
            {
                // 64x16 texture stretched over the dialog area: edge pixels are light grey at
                // alpha 96, and interior rows darken by 2 per row, e.g. row 1 is 253 and row 14 is
                // 227, all at alpha 155.
                mBG = new Texture2D(mDevice, 64, 16, 1, TextureUsage.None, SurfaceFormat.Color);
                Color[] colors = new Color[64 * 16];
                for (int i = 0; i < 16; i++)
                {
                    for (int j = 0; j < 64; j++)
                    {
                        if (j == 0 || j == 63 || i == 0 || i == 15)
                            colors[i * 64 + j] = new Color(200, 200, 200, 96);
                        else
                            colors[i * 64 + j] = new Color(255 - i * 2, 255 - i * 2, 255 - i * 2, 155);
                    }
                }
                mBG.SetData<Color>(colors);
            }

            SoundManager.Play("ERR");
            // Captured so a key already held when the dialog opens is not taken as a fresh press.
            mOldKey = Keyboard.GetState(PlayerIndex.One);
            timer = 1.0f;
        }

        public override void loadResources(GraphicsDevice d, ContentManager c) { }

        public override void exit()
        {
            // The text display is shared by every showing, so entries left behind would be drawn
            // again the next time the dialog opens.
            mTextDisplay.remove(mDispQuestion);
            mTextDisplay.remove(mDispYes);
            mDispQuestion = null;
            mDispYes = null;
            if (mDispNo != null)
            {
                mTextDisplay.remove(mDispNo);
                mDispNo = null;
            }
        }

        public override bool update(float elapsedSec, bool allowInput)
        {
            // Without allowInput nothing here runs, including the timer countdown and the stored
            // input states.
            if (allowInput)
            {
                // decrement so they don't skip result...
                if (timer > 0)
                    timer -= elapsedSec;

                // get states...
                DorsalixPadState ps = InputManager.getPadState(PlayerIndex.One);
                KeyboardState kbs = Keyboard.GetState(PlayerIndex.One);

                // check for left/right...
                if (mType != DialogType.JustOK && ((ps.ThumbSticks.Left.X < -0.8f && mOldPad.ThumbSticks.Left.X >= -0.8f)
                    || (ps.DPad.Left == ButtonState.Pressed && mOldPad.DPad.Left == ButtonState.Released)
                    || (kbs.IsKeyDown(Keys.Left) && mOldKey.IsKeyUp(Keys.Left))))
                {
                    // A left move, by the stick crossing -0.8, the d-pad or the arrow key, selects
                    // the first answer and refreshes both highlights to match.
                    Result = DialogResult.Yes;
                    mDispYes.color = (mResult == DialogResult.Yes ? Color.Red : Color.Black);
                    mDispNo.color = (mResult == DialogResult.No ? Color.Red : Color.Black);
                    mDispYes.scale = (mResult == DialogResult.Yes ? Vector2.One * 1.3f : Vector2.One);
                    mDispNo.scale = (mResult == DialogResult.No ? Vector2.One * 1.3f : Vector2.One);
                    SoundManager.Play("SWITCH");
                }
                if (mType != DialogType.JustOK && ((ps.ThumbSticks.Left.X > 0.8f && mOldPad.ThumbSticks.Left.X <= 0.8f)
                    || (ps.DPad.Right == ButtonState.Pressed && mOldPad.DPad.Right == ButtonState.Released)
                    || (kbs.IsKeyDown(Keys.Right) && mOldKey.IsKeyUp(Keys.Right))))
                {
                    // A right move, by the same edge checks mirrored, selects the second answer.
                    Result = DialogResult.No;
                    mDispYes.color = (mResult == DialogResult.Yes ? Color.Red : Color.Black);
                    mDispNo.color = (mResult == DialogResult.No ? Color.Red : Color.Black);
                    mDispYes.scale = (mResult == DialogResult.Yes ? Vector2.One * 1.3f : Vector2.One);
                    mDispNo.scale = (mResult == DialogResult.No ? Vector2.One * 1.3f : Vector2.One);
                    SoundManager.Play("SWITCH");
                }

                // Pad A confirms on its press, but Enter confirms on its release and only once the
                // timer has run out.
                if ((ps.Buttons.A == ButtonState.Pressed && mOldPad.Buttons.A == ButtonState.Released) ||
                    (kbs.IsKeyUp(Keys.Enter) && mOldKey.IsKeyDown(Keys.Enter) && timer <= 0))
                {
                    // Only a quit confirmation answered Yes ends the game; every other
                    // confirmation, including No on a quit prompt, just closes the dialog.
                    if (mQuitConfirmation && mResult == DialogResult.Yes)
                    {
                        // QUIT!
                        ScreenManager.Game.Exit();
                    }
                    else
                    {
                        ScreenManager.popScreen();
                        SoundManager.Play("CLICK");
                    }
                }
                // A fresh Enter press made while the dialog is open clears the timer so its
                // release confirms at once; an Enter held from before the dialog opened gives no
                // fresh press, so releasing it within the first second is ignored.
                if (kbs.IsKeyDown(Keys.Enter) && mOldKey.IsKeyUp(Keys.Enter))
                {
                    timer = 0;
                }

                mOldPad = ps;
                mOldKey = kbs;

                // Returning true tells ScreenManager that input was used, so screens beneath this
                // one get allowInput false.
                return true;
            }
            return false;
        }

        public override void draw(GraphicsDevice device)
        {
            // draw the bg...
            mSpriteBatch.Begin();
            // White tint leaves the texture's own grey gradient and alpha unchanged.
            mSpriteBatch.Draw(mBG, new ScreenCoord(0.05f, 0.3f).toRectangle(new ScreenCoord(0.95f, 0.65f)), Color.White);
            mTextDisplay.draw(mSpriteBatch);
            SpriteFont buttons = SpriteFontManager.getFont("buttons");
            string butt = "'"; // A button.
            // Measured at the same 0.42 scale used to draw it; the entries' origins are half their
            // size, so pos is each answer's centre and shifting left by half this width centres
            // the glyph over it.
            Vector2 size = buttons.MeasureString(butt) * 0.42f * ScreenCoord.ResConvertFactor;
            // The glyph marks the selected answer; for JustOK the result stays Yes, so it always
            // sits over OK.
            if (mResult == DialogResult.Yes)
            {
                mSpriteBatch.DrawString(buttons, butt, mDispYes.pos +
                    new ScreenCoord(0, -0.01f, -size.X / 2, 0).toScreen(), Color.White, 0, Vector2.Zero, ScreenCoord.ResConvertFactor * 0.42f, SpriteEffects.None, 0);
            }
            else
            {
                mSpriteBatch.DrawString(buttons, butt, mDispNo.pos +
                    new ScreenCoord(0, -0.01f, -size.X / 2, 0).toScreen(), Color.White, 0, Vector2.Zero, ScreenCoord.ResConvertFactor * 0.42f, SpriteEffects.None, 0);
            }
            mSpriteBatch.End();
        }

        /// <summary>
        /// Setting this from outside does not refresh the highlight colours; update refreshes them
        /// itself after each change.
        /// </summary>
        public static DialogResult Result
        {
            get { return mResult; }
            set { mResult = value; }
        }

        public static string Question
        {
            get { return mQuestion; }
            set { mQuestion = value; }
        }

        public static Screen_DialogBox Instance
        {
            get { return mInstance; }
        }

        public static DialogType DiagType
        {
            get { return mType; }
            set { mType = value; }
        }

        public static float QuestionScale
        {
            // Only valid between enter and exit, since mDispQuestion is null otherwise, so set it
            // after pushing the screen.
            set { mDispQuestion.scale = Vector2.One * value * ScreenCoord.ResConvertFactor; }
        }

        public static bool QuitConfirmation
        {
            set { mQuitConfirmation = value; }
        }
    }
}
