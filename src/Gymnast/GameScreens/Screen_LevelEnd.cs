/*
 * Shows the results after a high-bar run, working against the Screen_HighBar it is given and a
 * menu loaded from LevelEnd.menu. When the screen is entered with mLevelSuccess set (and not in
 * Editor mode), it compares the run's score, release count and play time with the stored
 * LevelRecord for the selected level. It then queues centred text for the old and new values and
 * saves the records if any value improved. Draw renders that text and, in Circus mode, thumbs-up
 * icons for met goals. Menu clicks restart the run, open the replay, go back to a screen chosen by
 * GameMode, or ask to quit. LevelSuccess has to be set before enter runs, because enter reads it
 * once.
 */
using System.Collections.Generic;
using Dorsalix;
using MenuSystem = Dorsalix.MenuSystem;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using System.IO;

namespace Gymnast.GameScreens
{
    /// <summary>
    /// Results screen that reads from and writes to the Screen_HighBar beneath it; it is used from
    /// enter onward and needs mHighBar and its Base to be non-null.
    /// </summary>
    class Screen_LevelEnd : GameScreen
    {
        GraphicsDevice mDevice;
        ContentManager mContent;
        Screen_HighBar mHighBar;
        SpriteBatch mSpriteBatch;
        Texture2D mThumbsUp;
        MenuSystem.Menu mMenu;
        MenuSystem.DefaultMenuRenderer mMenuRenderer;
        /// <summary>
        /// Gates both the score bookkeeping in enter and everything drawn in draw; it is public and
        /// also exposed through LevelSuccess.
        /// </summary>
        public bool mLevelSuccess = false;
        bool mHighScoreAchieved = false;
        /// <summary>
        /// mOldScores stays null when the level has no stored record; mNewScores is only created on
        /// the success path, and draw reads it only on that path.
        /// </summary>
        LevelRecord mOldScores, mNewScores;
        TextDisplay mTextDisplay;
        /// <summary>
        /// Every string added to mTextDisplay is recorded here so that exit can remove exactly
        /// those entries.
        /// </summary>
        List<TextDisplay.DisplayString> mDisps = new List<TextDisplay.DisplayString>();

        public Screen_LevelEnd(Screen_HighBar highBar)
            : base()
        {
            mHighBar = highBar;
        }

        /// <summary>
        /// Captures the device and content for later screen swaps, builds the menu and renderer,
        /// and on success computes, shows and saves records.
        /// </summary>
        public override void enter(GraphicsDevice d, ContentManager c)
        {
            mDevice = d;
            mContent = c;
            mSpriteBatch = new SpriteBatch(mDevice);
            mTextDisplay = new TextDisplay();

            // create the menu.
            MenuSystem.Menu.Navigation[] navs = new MenuSystem.Menu.Navigation[3];
            // Only slots 0 and 2 are filled; slot 1 keeps the enum's zero value, and the array
            // goes to the loader along with menuClick as the click handler.
            navs[0] = MenuSystem.Menu.Navigation.OK;
            navs[2] = MenuSystem.Menu.Navigation.Down;
            mMenu = MenuSystem.XMLMenuLoader.loadFromXML(FileFinder.getFullPathTo("Content/Menus/LevelEnd.menu"),
                menuClick, navs);
            // Must come after mMenu is assigned, since the renderer it builds takes mMenu as its
            // MyMenu.
            showMenu();

            // Hides the high-bar HUD while results are shown; TRY AGAIN turns it back on.
            mHighBar.DrawHUD = false;

            string gameMode = (string)GameSettings.getSetting("GameMode").setting;

            // if this is a test level, dont bother with hack-attempt.
            if (gameMode == "Editor")
            {
                // Editor test runs never touch the stored records, and because draw also checks
                // mLevelSuccess, nothing is drawn for them.
                mLevelSuccess = false;
            }

            if (mLevelSuccess)
            {
                // Records are keyed by the level file name without its folder or extension, so
                // "Levels/Circus03.level" becomes "Circus03".
                string levelKey = Path.GetFileNameWithoutExtension((string)GameSettings.getSetting("SelectedLevel").setting);

                if (LevelRecords.Records.ContainsKey(levelKey))
                {
                    mOldScores = LevelRecords.Records[levelKey];
                }

                // The new record starts as a copy of the old one, and each field is replaced only
                // if this run beats it.
                mNewScores = new LevelRecord();

                if (mOldScores != null)
                {
                    mNewScores.mBestScore = mOldScores.mBestScore;
                    mNewScores.mFinishTime = mOldScores.mFinishTime;
                    mNewScores.mMinReleases = mOldScores.mMinReleases;


                    // A higher score, fewer releases and a shorter time each count as better. For
                    // example, with an old best of 1200 and 4 releases, a run of 1500 points and 6
                    // releases stores best 1500, keeps 4 releases, and sets the flag.
                    if (mHighBar.Base.Score > mOldScores.mBestScore)
                    {
                        mNewScores.mBestScore = mHighBar.Base.Score;
                        mHighScoreAchieved = true;
                    }

                    if (mHighBar.Releases < mOldScores.mMinReleases)
                    {
                        mNewScores.mMinReleases = mHighBar.Releases;
                        mHighScoreAchieved = true;
                    }

                    if (mHighBar.PlayTime < mOldScores.mFinishTime)
                    {
                        mNewScores.mFinishTime = mHighBar.PlayTime;
                        mHighScoreAchieved = true;
                    }
                }
                else
                {
                    // With no earlier record, the run becomes the record and the flag is set, so a
                    // first successful clear is always saved.
                    mNewScores.mFinishTime = mHighBar.PlayTime;
                    mNewScores.mMinReleases = mHighBar.Releases;
                    mNewScores.mBestScore = mHighBar.Base.Score;
                    mHighScoreAchieved = true;
                }

                // Circus mode lays out three columns at 0.25, 0.5 and 0.75 of the width for score,
                // time and releases; other modes centre the single score column.
                float CenterX = (gameMode == "Circus") ? 0.25f : 0.5f;

                // show text.
                TextDisplay.DisplayString scorestring;
                // Positions are fractions of the screen converted by ScreenCoord, and scales are
                // multiplied by ResConvertFactor so text size follows the resolution.
                scorestring = mTextDisplay.addStaticTextCentered(TextManager.getString("LevelEndHighScore"),
                                  ScreenCoord.toScreen(new ScreenCoord(CenterX, 0.15f)),
                                  Vector2.One * 0.8f * ScreenCoord.ResConvertFactor,
                                  Color.Black, TextManager.getString("FontBig"));
                mDisps.Add(scorestring);

                // "???" stands in for the previous best when the level has never been cleared.
                scorestring = mTextDisplay.addStaticTextCentered(mOldScores != null ? mOldScores.mBestScore.ToString() : "???",
                                  ScreenCoord.toScreen(new ScreenCoord(CenterX, 0.2f)),
                                  Vector2.One * 1.5f * ScreenCoord.ResConvertFactor,
                                  Color.Red, TextManager.getString("FontBig"));
                mDisps.Add(scorestring);

                scorestring = mTextDisplay.addStaticTextCentered(TextManager.getString("LevelEndYourScore"),
                                  ScreenCoord.toScreen(new ScreenCoord(CenterX, 0.30f)),
                                  Vector2.One * 0.8f * ScreenCoord.ResConvertFactor,
                                  Color.Black, TextManager.getString("FontBig"));
                mDisps.Add(scorestring);

                // Gold when this run's score equals the stored best, which includes ties and first
                // clears; dark blue when an older best still stands.
                scorestring = mTextDisplay.addStaticTextCentered(mHighBar.Base.Score.ToString(),
                                  ScreenCoord.toScreen(new ScreenCoord(CenterX, 0.35f)),
                                  Vector2.One * 1.5f * ScreenCoord.ResConvertFactor,
                                  (mHighBar.Base.Score != mNewScores.mBestScore) ? Color.DarkBlue : Color.Goldenrod, TextManager.getString("FontBig"));
                mDisps.Add(scorestring);

                if (gameMode == "Circus")
                {
                    scorestring = mTextDisplay.addStaticTextCentered(TextManager.getString("LevelEndBestTime"),
                                      ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.15f)),
                                      Vector2.One * 0.8f * ScreenCoord.ResConvertFactor,
                                      Color.Black, TextManager.getString("FontBig"));
                    mDisps.Add(scorestring);

                    // Time placeholder shown when there is no earlier record.
                    scorestring = mTextDisplay.addStaticTextCentered(mOldScores != null ? MathHelpers.timeSpanToString(mOldScores.mFinishTime) : "?:??.??",
                                      ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.2f)),
                                      Vector2.One * 1.5f * ScreenCoord.ResConvertFactor,
                                      Color.Red, TextManager.getString("FontBig"));
                    mDisps.Add(scorestring);

                    scorestring = mTextDisplay.addStaticTextCentered(TextManager.getString("LevelEndYourTime"), 
                                      ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.3f)),
                                      Vector2.One * 0.8f * ScreenCoord.ResConvertFactor,
                                      Color.Black, TextManager.getString("FontBig"));
                    mDisps.Add(scorestring);

                    scorestring = mTextDisplay.addStaticTextCentered(MathHelpers.timeSpanToString(mHighBar.PlayTime),
                                      ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.35f)),
                                      Vector2.One * 1.5f * ScreenCoord.ResConvertFactor,
                                      (mHighBar.PlayTime != mNewScores.mFinishTime) ? Color.DarkBlue : Color.Goldenrod, TextManager.getString("FontBig"));
                    mDisps.Add(scorestring);

                    scorestring = mTextDisplay.addStaticTextCentered(TextManager.getString("LevelEndLeastReleases"),
                                      ScreenCoord.toScreen(new ScreenCoord(0.75f, 0.15f)),
                                      Vector2.One * 0.8f * ScreenCoord.ResConvertFactor,
                                      Color.Black, TextManager.getString("FontBig"));
                    mDisps.Add(scorestring);

                    // "00" pads to two digits, so 3 releases shows as "03".
                    scorestring = mTextDisplay.addStaticTextCentered(mOldScores != null ? mOldScores.mMinReleases.ToString("00") : "??",
                                      ScreenCoord.toScreen(new ScreenCoord(0.75f, 0.2f)),
                                      Vector2.One * 1.5f * ScreenCoord.ResConvertFactor,
                                      Color.Red, TextManager.getString("FontBig"));
                    mDisps.Add(scorestring);

                    scorestring = mTextDisplay.addStaticTextCentered(TextManager.getString("LevelEndYourReleases"),
                                      ScreenCoord.toScreen(new ScreenCoord(0.75f, 0.3f)),
                                      Vector2.One * 0.8f * ScreenCoord.ResConvertFactor,
                                      Color.Black, TextManager.getString("FontBig"));
                    mDisps.Add(scorestring);

                    scorestring = mTextDisplay.addStaticTextCentered(mHighBar.Releases.ToString("00"),
                                      ScreenCoord.toScreen(new ScreenCoord(0.75f, 0.35f)),
                                      Vector2.One * 1.5f * ScreenCoord.ResConvertFactor,
                                      (mHighBar.Releases != mNewScores.mMinReleases) ? Color.DarkBlue : Color.Goldenrod, TextManager.getString("FontBig"));
                    mDisps.Add(scorestring);
                } 
                
                // Writes the whole record table to high.scores in the storage path, but only when
                // at least one value improved.
                if (mHighScoreAchieved)
                {
                    LevelRecords.Records[levelKey] = mNewScores;
                    LevelRecords.save(StorageManager.Path + "/high.scores");
                }

                SoundManager.Play("RIFF");
            }

            // Reset on every entry, including failed or editor runs.
            mHighBar.ZoomedOut = false;
        }

        public override void loadResources(GraphicsDevice d, ContentManager c)
        {
            // Drawn centred on its own midpoint in draw for each Circus goal that is met.
            mThumbsUp = c.Load<Texture2D>("Textures/thumbsup");
        }

        /// <summary>
        /// Disposes the renderer while another screen, such as the quit dialog, sits on top.
        /// </summary>
        public override void beingStacked()
        {
            hideMenu();
        }

        /// <summary>
        /// Builds a fresh renderer when this screen is on top again.
        /// </summary>
        public override void regainedTop()
        {
            showMenu();
        }

        public void showMenu()
        {
            // A new renderer is created on each call, so hideMenu or exit must dispose the
            // previous one first.
            mMenuRenderer = new MenuSystem.DefaultMenuRenderer(ScreenManager.Game, mDevice);
            mMenuRenderer.MyMenu = mMenu;
            mMenuRenderer.Font = SpriteFontManager.getFont(TextManager.getString("Font"));
            // The menu's upper-left corner sits at 42% of the width and 55% of the height, below
            // the results rows that end at 0.35.
            mMenuRenderer.UpperLeft = ScreenCoord.toScreen(new ScreenCoord(0.42f, 0.55f));
            mMenuRenderer.ColorTitleBG = Color.Black;
            mMenuRenderer.ColorTitleText = new Color(0, 230, 16);
            mMenuRenderer.ColorUnselectedBG = new Color(220, 240, 220);
            mMenuRenderer.ColorUnselectedText = new Color(3, 126, 12);
            mMenuRenderer.ColorSelectedBG = new Color(0, 230, 16);
            mMenuRenderer.ColorSelectedText = Color.Black;
        }

        public void hideMenu()
        {
            // Expects a live renderer, so it must follow a showMenu call.
            mMenuRenderer.Dispose();
            mMenuRenderer = null;
        }

        /// <summary>
        /// Removes this screen's text from the shared display and releases the renderer and the
        /// sprite batch created in enter.
        /// </summary>
        public override void exit()
        {
            // remove the text.
            foreach (TextDisplay.DisplayString dispString in mDisps)
            {
                mTextDisplay.remove(dispString);
            }
            mDisps.Clear();

            mMenuRenderer.Dispose();
            mMenuRenderer = null;
            mMenu = null;
            mSpriteBatch.Dispose();
        }

        /// <summary>
        /// Text animates only while input is allowed, and the return value is true exactly in that
        /// case.
        /// </summary>
        public override bool update(float elapsedSec, bool allowInput)
        {
            if (allowInput)
            {
                mTextDisplay.Update(elapsedSec);
                return true;
            }

            return false;
        }

        public override void draw(GraphicsDevice device)
        {
            // Handles only the result text and icons; on failure or an editor test it draws
            // nothing.
            if (mLevelSuccess)
            {
                string gameMode = (string)GameSettings.getSetting("GameMode").setting;

                mSpriteBatch.Begin();

                mTextDisplay.draw(mSpriteBatch);

                if (gameMode == "Circus")
                {
                    // Icons compare goals with the best-ever values in mNewScores, not with this
                    // run. The score goal is met when the best is at or above it; time and
                    // releases are met when the best is at or below. For example, a GoalTime of
                    // 1:30 and a best of 1:20 shows the middle icon.
                    if (mHighBar.Base.GoalScore <= mNewScores.mBestScore)
                    {
                        mSpriteBatch.Draw(mThumbsUp, ScreenCoord.toScreen(new ScreenCoord(0.25f, 0.39f)),
                            null, Color.White, 0.0f, new Vector2(mThumbsUp.Width, mThumbsUp.Height) / 2.0f,
                            Vector2.One * 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1.0f);
                    }

                    if (mHighBar.Base.GoalTime >= mNewScores.mFinishTime)
                    {
                        mSpriteBatch.Draw(mThumbsUp, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.39f)),
                             null, Color.White, 0.0f, new Vector2(mThumbsUp.Width, mThumbsUp.Height) / 2.0f,
                             Vector2.One * 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1.0f);
                    }

                    if (mHighBar.Base.GoalReleases >= mNewScores.mMinReleases)
                    {
                        mSpriteBatch.Draw(mThumbsUp, ScreenCoord.toScreen(new ScreenCoord(0.75f, 0.39f)),
                             null, Color.White, 0.0f, new Vector2(mThumbsUp.Width, mThumbsUp.Height) / 2.0f,
                             Vector2.One * 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1.0f);
                    }
                }

                mSpriteBatch.End();
            }
        }

        // menu delegate.
        void menuClick(MenuSystem.Menu m, MenuSystem.Menu.Navigation nav)
        {
            // OK plays a click and then acts on the menu item. Up and Down only play a sound and
            // stop there, while other navigation values reach the switch silently.
            if (nav == MenuSystem.Menu.Navigation.OK)
            {
                SoundManager.Play("CLICK");
            }
            else if (nav == MenuSystem.Menu.Navigation.Up ||
                nav == MenuSystem.Menu.Navigation.Down)
            {
                SoundManager.Play("SWITCH");
                return;
            }

            // The IDs are the ones defined in LevelEnd.menu; unknown IDs do nothing.
            switch (m.MenuID)
            {
                case 1: // TRY AGAIN
                    // Marks the high bar for a reset, restores both HUDs, and pops this screen so
                    // the high bar is on top again.
                    mHighBar.Return = Screen_HighBar.ReturnMode.Reset;
                    mHighBar.DrawHUD = true;
                    mHighBar.Base.DrawHUD = true;
                    ScreenManager.popScreen();
                    break;

                case 2: // SHOW REPLAY.
                    // Replaces this results screen with the replay, which gets the same high bar.
                    ScreenManager.swapScreen(new Screen_Replay(mHighBar), mDevice, mContent);
                    break;

                case 3: // BACK.
                    // Each branch pops this screen and then swaps the screen now on top for the
                    // destination, using the base screen's device and content.
                    string gameMode = (string)GameSettings.getSetting("GameMode").setting;
                    switch (gameMode)
                    {
                        case "Editor":
                            // The mode is changed before the editor is built, marking that control
                            // is returning from a test run.
                            GameSettings.setSetting("GameMode", "BackFromTest");
                            Screen_Editor editor = new Screen_Editor();
                            editor.Base = mHighBar.Base;
                            ScreenManager.popScreen();
                            ScreenManager.swapScreen(editor, mHighBar.Base.Device, mHighBar.Base.Content);
                            break;

                        case "Gymnastics":
                            Screen_CharacterSelect characterSelect = new Screen_CharacterSelect();
                            characterSelect.Base = mHighBar.Base;
                            ScreenManager.popScreen();
                            ScreenManager.swapScreen(characterSelect, mHighBar.Base.Device, mHighBar.Base.Content);
                            break;

                        case "Circus":
                            Screen_LevelSelect levelSelect = new Screen_LevelSelect();
                            levelSelect.Base = mHighBar.Base;
                            ScreenManager.popScreen();
                            ScreenManager.swapScreen(levelSelect, mHighBar.Base.Device, mHighBar.Base.Content);
                            break;

                        default:
                            // Any unrecognised game mode falls back to the title screen.
                            Screen_Title title = new Screen_Title();
                            title.Base = mHighBar.Base;
                            ScreenManager.popScreen();
                            ScreenManager.swapScreen(title, mHighBar.Base.Device, mHighBar.Base.Content);
                            break;
                    }
                    break;

                case 4: // QUIT.
                    // Sets up the shared dialog instance as a yes/no quit confirmation and pushes
                    // it over this screen.
                    Screen_DialogBox.Question = TextManager.getString("QuitConf");
                    Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.YesNo;
                    ScreenManager.pushScreen(Screen_DialogBox.Instance, mHighBar.Base.Device, mHighBar.Base.Content);
                    Screen_DialogBox.QuitConfirmation = true;
                    Screen_DialogBox.QuestionScale = 1.3f;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Wraps mLevelSuccess; set it before the screen is entered, because enter decides on it
        /// once.
        /// </summary>
        public bool LevelSuccess
        {
            get { return mLevelSuccess; }
            set { mLevelSuccess = value; }
        }
    }
}
