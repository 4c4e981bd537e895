/*
 * Shows a menu of gymnast texture sets over a gymnast on a bar, who plays back a randomly chosen
 * preview replay in the highlighted look. enter builds the menu from the texture set manager and
 * builds the first gymnast. update steps the replay at a fixed rate and rebuilds the gymnast once
 * the highlight has rested on a new entry. The menu callbacks store the choice and swap to the
 * next screen. In multiplayer, one instance runs per player, chained through the
 * "MultiplayerSelect" setting, and every instance shares one Screen_Base.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Soopah.Xna.Input;
using Dorsalix;
using Dorsalix.MenuSystem;

namespace Gymnast.GameScreens
{
    class Screen_CharacterSelect : GameScreen
    {
        Screen_Base mBase;
        SpriteBatch mSpriteBatch;

        Dorsalix.MenuSystem.Menu mMenu;
        DefaultMenuRenderer mMenuRenderer;

        /// <summary>
        /// Fixed replay step of 1/120 s, at most 10 steps per frame; mUpdateSpeed 0.5 feeds in only
        /// half the real time, so previews play at half speed.
        /// </summary>
        float mUpdateStep = 1.0f / 120.0f;
        float mUpdateElapsed = 0.0f;
        int mMaxUpdates = 10;
        float mUpdateSpeed = 0.5f;

        string mCharacterName;

        int mPreviewCount = 1;
        Random mRandom = new Random();

        /// <summary>
        /// Seconds the highlight has differed from the built character; menuMove zeroes it.
        /// </summary>
        float mLoadDelay;
        bool mMultiplayer;
        int mMultiplayerCharacter;


        public override void enter(GraphicsDevice d, ContentManager c)
        {
            ReplayManager.reset();

            mSpriteBatch = new SpriteBatch(d);

            //set up the world.
            mBase.initWorld();
            mBase.DrawHUD = false;

            mMenu = new Dorsalix.MenuSystem.Menu(TextManager.getString("Menus-CharacterSelect"));

            // mMultiplayerCharacter is the zero-based player whose turn it is and forms the
            // per-player key, e.g. "SelectedCharacter1" for player two.
            mMultiplayer = (bool)GameSettings.getSetting("Multiplayer").setting;
            mMultiplayerCharacter = (int)GameSettings.getSetting("MultiplayerSelect").setting;

            string selected_character = (string)GameSettings.getSetting("SelectedCharacter" + mMultiplayerCharacter).setting;

            Dorsalix.MenuSystem.Menu selected_menu = null;
            
            // Adds one child per texture set, in dictionary order, and gives every child the same
            // four handlers; the child whose name matches the stored choice is kept for
            // preselection.
            Dictionary<string, GymnastTextureSet>.Enumerator enumerator = GymnastTextureSetManager.getEnumerator();
            while (enumerator.MoveNext())
            {
                Dorsalix.MenuSystem.Menu menu = new Dorsalix.MenuSystem.Menu(enumerator.Current.Key);
                mMenu.addChild(menu);
                menu.addEvent(menuClick, Dorsalix.MenuSystem.Menu.Navigation.OK);
                menu.addEvent(menuBack, Dorsalix.MenuSystem.Menu.Navigation.Cancel);
                menu.addEvent(menuMove, Dorsalix.MenuSystem.Menu.Navigation.Up);
                menu.addEvent(menuMove, Dorsalix.MenuSystem.Menu.Navigation.Down);

                if (menu.Name == selected_character)
                    selected_menu = menu;
            }

            //build the menu renderer.
            mMenuRenderer = new DefaultMenuRenderer(ScreenManager.Game, d);
            mMenuRenderer.MyMenu = mMenu;
            mMenuRenderer.setSelectedMenu(selected_menu);
            mMenuRenderer.TooltipEnabled = false;
            mMenuRenderer.Font = SpriteFontManager.getFont(TextManager.getString("Font"));
            mMenuRenderer.ColorTitleBG = Color.Black;
            mMenuRenderer.ColorTitleText = new Color(0, 230, 16);
            mMenuRenderer.ColorUnselectedBG = new Color(220, 240, 220);
            mMenuRenderer.ColorUnselectedText = new Color(3, 126, 12);
            mMenuRenderer.ColorSelectedBG = new Color(0, 230, 16);
            mMenuRenderer.ColorSelectedText = Color.Black;

            mMenuRenderer.UpperLeft = ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.25f));

            // Of pad indices 0 to 3, only the current player's pad gets control of the menu.
            for (int i = 0; i < 4; ++i)
                mMenuRenderer.setPlayerControl(InputManager._intToPlayerIndex(i), i == mMultiplayerCharacter);

            //move camera.
            mBase.CamGoalPos = new Vector2(-0.5f, 3.5f);
            mBase.ViewGoalWidth = 5;

            // With no stored or matching choice, the first child's name drives the first gymnast
            // build.
            if (selected_menu == null)
                selected_menu = mMenu.getChildAt(0);

            //load previews file.
            DirectoryInfo info = new DirectoryInfo(Dorsalix.FileFinder.getFullPathTo("Content/Previews"));
            FileInfo[] files = info.GetFiles("*.bin");
            // Files are expected to be named PREVIEW-00.bin upward without gaps, since the index
            // is picked from the count alone; it is counted before the first gymnast is built.
            mPreviewCount = files.Length;

            mCharacterName = selected_menu.Name;
            _buildGymnast();

            //build bar.
            Bar barA = new Bar(mBase.World, new Vector2(0, 3.5f), 0.05f);
            mBase.Props.Add(barA);
        }

        /// <summary>
        /// Releases this screen's graphics objects and empties the shared base, so the next
        /// screen's enter starts from a cleared world.
        /// </summary>
        public override void exit()
        {
            mMenuRenderer.Dispose();
            mMenuRenderer = null;
            mMenu = null;
            mSpriteBatch.Dispose();

            mBase.clearAll();
        }

        public override void loadResources(GraphicsDevice d, ContentManager c)
        {
        }

        /// <summary>
        /// Adds scaled time and advances the replay in whole 1/120 s steps, carrying the remainder
        /// forward. Example: a 1/60 s frame adds 1/120 s and runs one step. A long stall is capped
        /// at 10 steps (1/12 s), so playback does not try to catch up. Always returns true.
        /// </summary>
        public override bool update(float elapsedSec, bool allowInput)
        {
            mUpdateElapsed += elapsedSec * mUpdateSpeed;

            if (mUpdateElapsed > mUpdateStep * mMaxUpdates)
                mUpdateElapsed = mUpdateStep * mMaxUpdates;

            while (mUpdateElapsed >= mUpdateStep)
            {
                ReplayManager.playbackSetTime(ReplayManager.CurrentTime + mUpdateStep);
                mUpdateElapsed -= mUpdateStep;
            }

            // The gymnast is rebuilt only after the highlight has differed for 0.5 s, so scrolling
            // quickly does not rebuild at every entry; each Up or Down move restarts the wait
            // through menuMove.
            if (mMenuRenderer.CurrentSelection.Name != mCharacterName)
            {
                if (mLoadDelay < 0.5f)
                    mLoadDelay += elapsedSec;
                else
                {
                    mCharacterName = mMenuRenderer.CurrentSelection.Name;
                    _buildGymnast();
                }
            }

            return true;
        }

        /// <summary>
        /// Resets the replay and replaces any gymnast with one at (0, 2.5) in mCharacterName's
        /// texture set. It then loads a preview replay and starts it from time 0 in playback mode.
        /// </summary>
        void _buildGymnast()
        {
            ReplayManager.reset();

            //create test gymnast.
            GymnastTextureSet set = GymnastTextureSetManager.getSet(mCharacterName);
            
            //clear gymnast if it exists.
            mBase.clearGymnasts();

            Gymnast g = new Gymnast(mBase.World, new Vector2(0, 2.5f), set, 0.4f, 0.1f, mBase.Device, mBase.Content);
            g.setAngularDampingAll(0.03f);
            g.setLinearDampingAll(0.03f);
            mBase.Gymnasts.Add(g);
            g.PlaybackOffset = new Vector2(0, 2.5f);

            //load up an idle replay.
            ReplayManager.overwriteWithFileDataBinary(Dorsalix.FileFinder.getFullPathTo("Content/Previews/" + "PREVIEW-" + mRandom.Next(mPreviewCount).ToString("00") + ".bin"));
            ReplayManager.playbackSetTime(0.0f);
            ReplayManager.RecordState = ReplayManager.RecordMode.Playing;
        }

        /// <summary>
        /// Draws only the turn banner, showing the zero-based player index plus one; the x offset
        /// of minus half the scaled text width centers the string at 0.5 of the screen width.
        /// </summary>
        public override void draw(GraphicsDevice device)
        {
            SpriteFont font = SpriteFontManager.getFont(TextManager.getString("FontBig"));
            Vector2 fontScale = Vector2.One * 1.3f * ScreenCoord.ResConvertFactor;
            String turnText = TextManager.getString("CharacterSelectPlayer_pt1") + (mMultiplayerCharacter + 1) + TextManager.getString("CharacterSelectPlayer_pt2");
            Vector2 turnMeasure = font.MeasureString(turnText) * fontScale;

            mSpriteBatch.Begin();
            mSpriteBatch.DrawString(font, turnText, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.13f, -turnMeasure.X / 2.0f, 0.0f)), Color.Black, 0.0f, Vector2.Zero, fontScale, SpriteEffects.None, 0.0f);
            mSpriteBatch.End();
        }

        /// <summary>
        /// Saves the highlighted name for the current player. It then either hands over to a new
        /// instance for the next player or, after the last player, opens the screen for the game
        /// mode. Example: with 2 devices, player 0 advances to player 1, and player 1's click (1
        /// &lt; 1 is false) goes to the mode screen. A mode other than "Gymnastics" or "Circus"
        /// leaves this screen in place.
        /// </summary>
        public void menuClick(Dorsalix.MenuSystem.Menu m, Dorsalix.MenuSystem.Menu.Navigation nav)
        {
            SoundManager.Play("CLICK");

            GameSettings.setSetting("SelectedCharacter" + mMultiplayerCharacter, m.Name);

            if (mMultiplayer && mMultiplayerCharacter < InputManager.DeviceCount - 1)
            {
                //next character.
                GameSettings.setSetting("MultiplayerSelect", mMultiplayerCharacter + 1);
                Screen_CharacterSelect screen = new Screen_CharacterSelect();
                screen.Base = mBase;

                ScreenManager.swapScreen(screen, mBase.Device, mBase.Content);
            }
            else
            {
                //display the next sub-menu.
                string mode = (string)GameSettings.getSetting("GameMode").setting;
                if (mode == "Gymnastics")
                {
                    Screen_HighBar screen = new Screen_HighBar();
                    screen.Base = mBase;

                    ScreenManager.swapScreen(screen, mBase.Device, mBase.Content);
                }
                else if (mode == "Circus")
                {
                    Screen_LevelSelect screen = new Screen_LevelSelect();
                    screen.Base = mBase;

                    ScreenManager.swapScreen(screen, mBase.Device, mBase.Content);
                }
            }
        }

        /// <summary>
        /// Mirrors menuClick: steps back to the previous player's selection, or goes to the title
        /// screen from the first player or in single-player play.
        /// </summary>
        public void menuBack(Dorsalix.MenuSystem.Menu m, Dorsalix.MenuSystem.Menu.Navigation nav)
        {
            SoundManager.Play("CLICK");

            if (mMultiplayer && mMultiplayerCharacter > 0)
            {
                //previous character.
                GameSettings.setSetting("MultiplayerSelect", mMultiplayerCharacter - 1);
                Screen_CharacterSelect screen = new Screen_CharacterSelect();
                screen.Base = mBase;

                ScreenManager.swapScreen(screen, mBase.Device, mBase.Content);
            }
            else
            {

                //return to the title screen.
                Screen_Title screen = new Screen_Title();
                screen.Base = mBase;

                ScreenManager.swapScreen(screen, mBase.Device, mBase.Content);
            }
        }

        /// <summary>
        /// Bound to Up and Down only; zeroing the delay restarts the 0.5 s wait before update
        /// rebuilds the gymnast.
        /// </summary>
        public void menuMove(Dorsalix.MenuSystem.Menu m, Dorsalix.MenuSystem.Menu.Navigation nav)
        {
            SoundManager.Play("SWITCH");
            mLoadDelay = 0;
        }


        /// <summary>
        /// Must be set before enter; every successor screen is handed the same instance.
        /// </summary>
        public Screen_Base Base
        {
            get
            {
                return mBase;
            }
            set
            {
                mBase = value;
            }
        }
    }
}
