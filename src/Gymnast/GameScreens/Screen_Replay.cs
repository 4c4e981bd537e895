/*
 * Plays back a recording on top of an existing Screen_HighBar: the player can pause, scan forward
 * and back, rewind, toggle prompts and zoom, and open an options menu. enter puts ReplayManager
 * into playback at time zero and loads either the tutorial menu or the replay menu; in tutorial
 * mode input reaches playback only through the menu. Each update reads pad one and acts only on
 * buttons newly pressed since the previous frame. It advances the replay clock by elapsed time
 * times the current speed, but only while no menu is open. The menu counts as open exactly when
 * mMenuRenderer is non-null.
 */
using System;
using System.Linq;
using Dorsalix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using Dorsalix.MenuSystem;

namespace Gymnast.GameScreens
{
    /// <summary>
    /// Holds no replay data of its own: the playback position lives in ReplayManager, and display
    /// flags live on the Screen_HighBar given to the constructor.
    /// </summary>
    class Screen_Replay : GameScreen
    {
        public override void enter(GraphicsDevice d, ContentManager c) {
            mDevice = d;
            mContent = c;

            // Playback restarts from zero on every entry, whatever position an earlier visit
            // reached.
            ReplayManager.RecordState = ReplayManager.RecordMode.Playing;
            ReplayManager.playbackSetTime(0);

            // Seeding the previous pad state means a button already held when the screen appears
            // is not read as a fresh press on the first update.
            mOldPad = InputManager.getPadState(PlayerIndex.One);

            mHighBar.DrawHUD = false;
            mHighBar.Base.DrawHUD = false;

            Menu.Navigation[] navs =
            {
                Menu.Navigation.OK,
                Menu.Navigation.Cancel, 
                Menu.Navigation.Up, 
                Menu.Navigation.Down, 
            };

            // load menu
            if ((string)GameSettings.getSetting("GameMode").setting == "Tutorial")
            {
                // Tutorial mode turns off direct playback controls. Playback runs at the default
                // speed, and options are reached only through the menu, which opens on Start or at
                // the end of the replay.
                mMenu = XMLMenuLoader.loadFromXML(FileFinder.getFullPathTo("Content/Menus/TutorialOptions.menu"), tutorialClick, navs);

                mInteractive = false;

                mHighBar.DrawAnalogs = true;
                mHighBar.Base.DrawHUD = true;
            }
            else
            {
                // Outside tutorial mode, mInteractive keeps its current value, which is true
                // unless the Interactive setter changed it. Prompts start visible and the base HUD
                // hidden, since the two are shown as alternatives.
                mMenu = XMLMenuLoader.loadFromXML(FileFinder.getFullPathTo("Content/Menus/ReplayOptions.menu"), menuClick, navs);

                mHighBar.DrawAnalogs = true;
                mDrawPrompts = true;

                mHighBar.Base.DrawHUD = false;
            }

            // Every entry starts zoomed in, which matches the ReplayZoomOut label drawn for the
            // zoom prompt.
            mHighBar.ZoomedOut = false;
        }

        public override void exit() {
            // This disposes the batch created in loadResources, so loadResources must have run for
            // this screen before exit.
            mSpriteBatch.Dispose();
        }

        public override void loadResources(GraphicsDevice d, ContentManager c) {
            mSpriteBatch = new SpriteBatch(d);
        }

        /// <summary>
        /// When input is not allowed, this returns false and changes nothing, not even the playback
        /// clock. Otherwise it handles input, advances playback and returns true. Each button test
        /// compares with mOldPad, so an action fires once per press rather than on every frame the
        /// button is held.
        /// </summary>
        public override bool update(float elapsedSec, bool allowInput) {
            if (allowInput)
            {
                DorsalixPadState pad = InputManager.getPadState(PlayerIndex.One);

                if (mInteractive)
                {
                    // The shared text display advances only in interactive mode.
                    mHighBar.Base.TextDisp.Update(elapsedSec);

                    // In interactive mode X both opens and closes the options menu.
                    if (pad.Buttons.X == ButtonState.Pressed && mOldPad.Buttons.X != ButtonState.Pressed)
                    {
                        SoundManager.Play("CLICK");
                        if (mMenuRenderer == null)
                        {
                            showMenu();
                        }
                        else
                        {
                            hideMenu();
                        }
                    }

                    // While the menu is open, all other playback controls are ignored, so menu
                    // navigation cannot also scrub the replay.
                    if (mMenuRenderer == null)
                    {
                        if (pad.Buttons.A == ButtonState.Pressed && mOldPad.Buttons.A != ButtonState.Pressed)
                        {
                            SoundManager.Play("CLICK");
                            // pause
                            if (mPlaySpeed != 0)
                            {
                                // A switches between paused (0) and the default 0.5. Pausing after
                                // a scan therefore resumes at 0.5, not at the scan speed.
                                mPlaySpeed = 0;
                            }
                            else
                            {
                                mPlaySpeed = 0.5f;
                            }
                        }

                        if (pad.Buttons.RightShoulder == ButtonState.Pressed && mOldPad.Buttons.RightShoulder != ButtonState.Pressed)
                        {
                            // Prompts and the base HUD are kept opposite: showing prompts also
                            // turns on the analog display and hides the HUD, and the reverse.
                            mDrawPrompts = !mDrawPrompts;
                            mHighBar.DrawAnalogs = mDrawPrompts;
                            mHighBar.Base.DrawHUD = !mDrawPrompts;
                        }

                        if (pad.Buttons.LeftShoulder == ButtonState.Pressed && mOldPad.Buttons.LeftShoulder != ButtonState.Pressed)
                        {
                            mHighBar.ZoomedOut = !mHighBar.ZoomedOut;
                        }

                        // The right trigger scans forward and the left trigger backward. If the
                        // triggers are released or cancel out, the left stick's X axis is used
                        // instead.
                        float speedMult = pad.Triggers.Right - pad.Triggers.Left;

                        if (speedMult == 0) speedMult = pad.ThumbSticks.Left.X;

                        // Speed changes only while a scan input is non-zero, so releasing it
                        // leaves playback at the last scan speed. For example, the right trigger
                        // at 0.75 gives 0.75 × 2 = 1.5, and stick X at −0.5 gives −1, a negative
                        // step for playbackAddTime.
                        if (speedMult != 0)
                        {
                            mPlaySpeed = speedMult * mFastSpeed;
                        }

                        if (pad.Buttons.B == ButtonState.Pressed && mOldPad.Buttons.B != ButtonState.Pressed)
                        {
                            SoundManager.Play("CLICK");
                            // In Replay mode the stack is popped once before swapping to the
                            // replay list, which reuses the high-bar screen's Base. Otherwise
                            // there is only a swap to the level-end screen, which is passed the
                            // high-bar screen.
                            string mode = (string)GameSettings.getSetting("GameMode").setting;
                            if (mode == "Replay")
                            {
                                Screen_ReplaySelect replaysel = new Screen_ReplaySelect();
                                replaysel.Base = mHighBar.Base;
                                ScreenManager.popScreen();
                                ScreenManager.swapScreen(replaysel, mDevice, mContent);
                            }
                            else
                            {
                                ScreenManager.swapScreen(new Screen_LevelEnd(mHighBar), mDevice, mContent);
                            }
                            // Returning here skips the playback advance and leaves mOldPad
                            // unchanged for this frame.
                            return true;
                        }

                        if (pad.Buttons.Y == ButtonState.Pressed && mOldPad.Buttons.Y != ButtonState.Pressed)
                        {
                            // Rewinding keeps the current speed.
                            ReplayManager.playbackSetTime(0);
                            SoundManager.Play("CLICK");
                        }
                    }
                }
                else
                {
                    // When not interactive, reaching the end opens the menu automatically. At the
                    // end Start is not checked, and if a callback closes the menu without
                    // rewinding, it reopens on the next update.
                    if (ReplayManager.CurrentTime >= ReplayManager.TotalTime)
                    {
                        if (mMenuRenderer == null)
                        {
                            showMenu();
                        }
                    }
                    else
                    {
                        if (pad.Buttons.Start == ButtonState.Pressed && mOldPad.Buttons.Start != ButtonState.Pressed)
                        {
                            if (mMenuRenderer == null)
                            {
                                showMenu();
                            }
                            else
                            {
                                hideMenu();
                            }
                        }
                    }
                }

                if (mMenuRenderer == null)
                {
                    // Time is frozen while the menu is open. At the default 0.5, one real second
                    // moves the replay half a second.
                    ReplayManager.playbackAddTime(elapsedSec * mPlaySpeed);
                    mHighBar.updateAnalogsFromReplay();
                }

                // Pitch follows the size of the speed, so forward and reverse scans sound alike:
                // 0.5 gives 0, 2 gives 0.15 and a pause gives −0.05. It is set on every frame,
                // whether or not the menu is open.
                float pitch = (Math.Abs(mPlaySpeed) - 0.5f) * 0.1f;

                SoundManager.setGlobalVariable("GlobalPitch", pitch);

                mOldPad = pad;

                return true;
            }
            return false;
        }

        private void hideMenu()
        {
            // The menu must be open when this is called, since it dereferences mMenuRenderer.
            // Setting the field to null is what marks the menu closed for update and draw.
            mMenuRenderer.Dispose();
            mMenuRenderer = null;
        }

        private void showMenu()
        {
            // A new renderer is built on every opening, always over the mMenu loaded in enter.
            mMenuRenderer = new DefaultMenuRenderer(ScreenManager.Game, mDevice);
            mMenuRenderer.MyMenu = mMenu;

            mMenuRenderer.Font = SpriteFontManager.getFont(TextManager.getString("Font"));

            // The menu is placed at ScreenCoord (0.4, 0.45), the same coordinate system draw uses
            // for the prompts.
            mMenuRenderer.UpperLeft = ScreenCoord.toScreen(new ScreenCoord(0.4f, 0.45f));

            mMenuRenderer.ColorTitleBG = Color.Black;
            mMenuRenderer.ColorTitleText = new Color(0, 230, 16);

            mMenuRenderer.ColorUnselectedBG = new Color(220, 240, 220);
            mMenuRenderer.ColorUnselectedText = new Color(3, 126, 12);
            mMenuRenderer.ColorSelectedBG = new Color(0, 230, 16);
            mMenuRenderer.ColorSelectedText = Color.Black;
        }

        /// <summary>
        /// This only overlays the prompt panel, which appears when the menu is closed, play is
        /// interactive and prompts are on.
        /// </summary>
        public override void draw(GraphicsDevice device) {
            mSpriteBatch.Begin();

            // ui
            if (mMenuRenderer == null && mInteractive && mDrawPrompts)
            {
                mHighBar.Base.TextDisp.draw(mSpriteBatch);

                // The same bar is drawn twice: first fully filled in translucent black as a track,
                // then filled to the fraction played. For example, 15 of 60 seconds fills a
                // quarter.
                ProgressMeter.drawHorizontalFillToRight(mSpriteBatch, ScreenCoord.toScreen(new ScreenCoord(0.12f, 0.13f)), ScreenCoord.toScreen(new ScreenCoord(0.76f, 0.02f)), 1, 25, new Color(0, 0, 0, 64));
                ProgressMeter.drawHorizontalFillToRight(mSpriteBatch, ScreenCoord.toScreen(new ScreenCoord(0.12f, 0.13f)), ScreenCoord.toScreen(new ScreenCoord(0.76f, 0.02f)), ReplayManager.CurrentTime / ReplayManager.TotalTime, 25, new Color(0, 230, 16));

                SpriteFont buttons = SpriteFontManager.getFont("buttons");
                SpriteFont text = SpriteFontManager.getFont(TextManager.getString("Font"));

                // Each row pairs a white glyph from the buttons font at x 0.12 with a black
                // localized label to its right. Using half the line spacing as the origin centres
                // both on the row's y, and every scale is multiplied by ResConvertFactor.
                mSpriteBatch.DrawString(SpriteFontManager.getFont("buttons"), "'", ScreenCoord.toScreen(new ScreenCoord(0.12f, 0.2f)), Color.White, 0, new Vector2(0, buttons.LineSpacing / 2.0f), (new Vector2(0.45f, 0.45f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);
                // The label names what the press would do: Play while paused, Pause otherwise.
                mSpriteBatch.DrawString(SpriteFontManager.getFont(TextManager.getString("Font")), TextManager.getString((mPlaySpeed == 0) ? "ReplayPlay" : "ReplayPause"), ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.2f)), Color.Black, 0, new Vector2(0, text.LineSpacing / 2.0f), (new Vector2(1.35f, 1.35f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);

                mSpriteBatch.DrawString(SpriteFontManager.getFont("buttons"), "(", ScreenCoord.toScreen(new ScreenCoord(0.12f, 0.25f)), Color.White, 0, new Vector2(0, buttons.LineSpacing / 2.0f), (new Vector2(0.45f, 0.45f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);
                mSpriteBatch.DrawString(SpriteFontManager.getFont(TextManager.getString("Font")), TextManager.getString("ReplayReset"), ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.25f)), Color.Black, 0, new Vector2(0, text.LineSpacing / 2.0f), (new Vector2(1.35f, 1.35f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);

                mSpriteBatch.DrawString(SpriteFontManager.getFont("buttons"), "&", ScreenCoord.toScreen(new ScreenCoord(0.12f, 0.3f)), Color.White, 0, new Vector2(0, buttons.LineSpacing / 2.0f), (new Vector2(0.45f, 0.45f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);
                mSpriteBatch.DrawString(SpriteFontManager.getFont(TextManager.getString("Font")), TextManager.getString("ReplaySave"), ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.3f)), Color.Black, 0, new Vector2(0, text.LineSpacing / 2.0f), (new Vector2(1.35f, 1.35f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);

                mSpriteBatch.DrawString(SpriteFontManager.getFont("buttons"), ")", ScreenCoord.toScreen(new ScreenCoord(0.12f, 0.35f)), Color.White, 0, new Vector2(0, buttons.LineSpacing / 2.0f), (new Vector2(0.45f, 0.45f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);
                mSpriteBatch.DrawString(SpriteFontManager.getFont(TextManager.getString("Font")), TextManager.getString("ReplayBack"), ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.35f)), Color.Black, 0, new Vector2(0, text.LineSpacing / 2.0f), (new Vector2(1.35f, 1.35f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);

                // This row's glyph string has two characters, so it is drawn smaller and its label
                // starts further right, at 0.17.
                mSpriteBatch.DrawString(SpriteFontManager.getFont("buttons"), ",+", ScreenCoord.toScreen(new ScreenCoord(0.12f, 0.42f)), Color.White, 0, new Vector2(0, buttons.LineSpacing / 2.0f), (new Vector2(0.3f, 0.3f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);
                mSpriteBatch.DrawString(SpriteFontManager.getFont(TextManager.getString("Font")), TextManager.getString("ReplayScan"), ScreenCoord.toScreen(new ScreenCoord(0.17f, 0.42f)), Color.Black, 0, new Vector2(0, text.LineSpacing / 2.0f), (new Vector2(1.35f, 1.35f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);

                // The bottom row holds the prompt-hide and zoom toggles, drawn smaller than the
                // rows above.
                mSpriteBatch.DrawString(SpriteFontManager.getFont("buttons"), "-", ScreenCoord.toScreen(new ScreenCoord(0.32f, 0.8f)), Color.White, 0, new Vector2(0, buttons.LineSpacing / 2.0f), (new Vector2(0.25f, 0.25f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);
                mSpriteBatch.DrawString(SpriteFontManager.getFont(TextManager.getString("Font")), TextManager.getString("ReplayHidePrompts"), ScreenCoord.toScreen(new ScreenCoord(0.37f, 0.8f)), Color.Black, 0, new Vector2(0, text.LineSpacing / 2.0f), (new Vector2(1f, 1f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);

                mSpriteBatch.DrawString(SpriteFontManager.getFont("buttons"), "*", ScreenCoord.toScreen(new ScreenCoord(0.12f, 0.8f)), Color.White, 0, new Vector2(0, buttons.LineSpacing / 2.0f), (new Vector2(0.25f, 0.25f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);
                // The label shows the opposite of the current zoom state, as the action the press
                // would take.
                mSpriteBatch.DrawString(SpriteFontManager.getFont(TextManager.getString("Font")), TextManager.getString(mHighBar.ZoomedOut ? "ReplayZoomIn" : "ReplayZoomOut"), ScreenCoord.toScreen(new ScreenCoord(0.17f, 0.8f)), Color.Black, 0, new Vector2(0, text.LineSpacing / 2.0f), (new Vector2(1f, 1f)) * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1f);
            }

            mSpriteBatch.End();
        }

        /// <summary>
        /// Callback for the replay options menu; it receives the menu item that got the navigation.
        /// Cancel on any item closes the whole menu.
        /// </summary>
        private void menuClick(Menu m, Menu.Navigation nav)
        {
            if (nav == Menu.Navigation.OK || nav == Menu.Navigation.Cancel)
            {
                SoundManager.Play("CLICK");
            }
            else if (nav == Menu.Navigation.Up || nav == Menu.Navigation.Down)
            {
                SoundManager.Play("SWITCH");
            }

            if (nav == Menu.Navigation.Cancel) // clicked cancel
            {
                hideMenu();
                return;
            }

            switch (m.MenuID)
            {
                case(2): // save request
                    if (nav == Menu.Navigation.OK)
                    {
                        // see if we have a name
                        string name = ((Menu_TextInput)mMenu.findMenu(1)).Text;

                        // The name comes from the text-input item with ID 1. An empty name does
                        // nothing, which leaves the menu open for another try.
                        if (name.Length > 0)
                        {
                            // save it
                            mHighBar.saveReplay(name);
                            // The confirmation dialog is pushed with the high-bar Base's device
                            // and content, and then the options menu is closed.
                            Screen_DialogBox.Question = TextManager.getString("Menus-SaveConfirmed");
                            Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.JustOK;
                            ScreenManager.pushScreen(Screen_DialogBox.Instance, mHighBar.Base.Device, mHighBar.Base.Content);
                            hideMenu();
                        }
                    }
                    break;

                // This only closes the menu and returns to playback.
                case(3): // exit to menu
                    if (nav == Menu.Navigation.OK)
                    {
                        hideMenu();
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Callback for the tutorial menu. Unlike menuClick, it plays no click up front and has no
        /// Cancel handling, so this menu closes only through an item's OK action.
        /// </summary>
        private void tutorialClick(Menu m, Menu.Navigation nav)
        {
            if (nav == Menu.Navigation.Up || nav == Menu.Navigation.Down)
            {
                SoundManager.Play("SWITCH");
            }

            switch (m.MenuID)
            {
                case (1): // next tutorial
                    if (nav == Menu.Navigation.OK)
                    {
                        // The next tutorial is the current number plus one, padded to two digits:
                        // after tutorial 3 it looks for TUTORIAL-04.replay.
                        int tutNum = (int)GameSettings.getSetting("Tutorial").setting + 1;

                        string tutorial = FileFinder.getFullPathTo("Content/Tutorials/TUTORIAL-") + tutNum.ToString("00") + ".replay";

                        // If that file does not exist, an error sound plays and the menu stays
                        // open.
                        if (System.IO.File.Exists(tutorial))
                        {
                            hideMenu();

                            // Both settings are written before the new high-bar screen is created
                            // with the current Base. The stack is then popped once and swapped to
                            // that screen.
                            GameSettings.setSetting("SelectedReplay", tutorial);
                            GameSettings.setSetting("Tutorial", tutNum);

                            Screen_HighBar hb = new Screen_HighBar();
                            hb.Base = mHighBar.Base;
                            ScreenManager.popScreen();
                            ScreenManager.swapScreen(hb, mHighBar.Base.Device, mHighBar.Base.Content);

                            SoundManager.Play("CLICK");
                        }
                        else
                        {
                            SoundManager.Play("ERR");
                        }
                    }
                    break;

                case (2): // return to main menu
                    if (nav == Menu.Navigation.OK)
                    {
                        Screen_Title title = new Screen_Title();
                        title.Base = mHighBar.Base;
                        // The HUD flags are cleared on both the high-bar screen and its Base
                        // before the title screen takes over that Base.
                        mHighBar.DrawHUD = false;
                        mHighBar.Base.DrawHUD = false;
                        ScreenManager.popScreen();
                        ScreenManager.swapScreen(title, mHighBar.Base.Device, mHighBar.Base.Content);
                        hideMenu();
                    }
                    break;

                case (3): // quit game
                    if (nav == Menu.Navigation.OK)
                    {
                        hideMenu();

                        // The dialog is pushed first, and its quit flag and text scale are set
                        // afterwards; both are static members of Screen_DialogBox.
                        Screen_DialogBox.Question = TextManager.getString("QuitConf");
                        Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.YesNo;
                        ScreenManager.pushScreen(Screen_DialogBox.Instance, mHighBar.Base.Device, mHighBar.Base.Content);

                        Screen_DialogBox.QuitConfirmation = true;
                        Screen_DialogBox.QuestionScale = 1.3f;
                    }
                    break;

                case(4): // replay from start
                    if (nav == Menu.Navigation.OK)
                    {
                        hideMenu();
                        // Rewinding moves CurrentTime back below TotalTime, so update does not
                        // reopen the menu straight away.
                        ReplayManager.playbackSetTime(0);
                    }
                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Read on every update; enter sets it to false in tutorial mode and leaves it unchanged
        /// otherwise.
        /// </summary>
        public bool Interactive { get { return mInteractive; } set { mInteractive = value; } }

        public Screen_Replay(Screen_HighBar hb) { mHighBar = hb; }

        private GraphicsDevice mDevice;
        private ContentManager mContent;

        private Screen_HighBar mHighBar;

        private SpriteBatch mSpriteBatch;

        private Menu mMenu = null;
        private DefaultMenuRenderer mMenuRenderer = null;

        private DorsalixPadState mOldPad;

        /// <summary>
        /// Replay seconds advanced per real second: 0 means paused, and negative values give
        /// negative time steps.
        /// </summary>
        private float mPlaySpeed = 0.5f;
        /// <summary>
        /// Multiplier applied to the trigger or stick value when scanning, so full input gives a
        /// speed of ±2.
        /// </summary>
        private float mFastSpeed = 2;

        /// <summary>
        /// When false, update ignores playback controls, and only the menu is available, through
        /// Start or at the end of the replay.
        /// </summary>
        private bool mInteractive = true;

        private bool mDrawPrompts = true;
    }
}
