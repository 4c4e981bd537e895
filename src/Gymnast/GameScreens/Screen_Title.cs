/*
 * Title screen: draws the logo, shows the main menu and moves on to another screen once a menu
 * choice sets a game mode. enter loads the menu and sets a camera goal. update then builds the
 * menu renderer on the first frame the camera has settled while this screen is on top. A
 * confirming menuClick stores the mode and its options in GameSettings, sets exiting, disposes the
 * renderer and moves the camera goal. update then waits for the camera to arrive and swaps in the
 * screen that matches GameMode. Base must be set before enter, because nearly every method goes
 * through it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Dorsalix;
using Dorsalix.MenuSystem;
using System.IO;

namespace Gymnast.GameScreens
{
    class Screen_Title : GameScreen
    {
        #region member variables
        /// <summary>
        /// Owner of the camera, device, content and music. It is set through Base by whoever
        /// creates this screen.
        /// </summary>
        private Screen_Base mBase;
        private Menu mMenu;

        /// <summary>
        /// Null whenever the menu is hidden; update relies on that to decide when to build a new
        /// renderer.
        /// </summary>
        private DefaultMenuRenderer mMenuRenderer;

        private Texture2D mLogo;

        /// <summary>
        /// Set by menuClick when a mode is chosen. From then on update only waits for the camera
        /// and never shows the menu again.
        /// </summary>
        private bool exiting = false;
        /// <summary>
        /// False while another screen is stacked above this one, so update does not show the menu
        /// underneath it.
        /// </summary>
        private bool onTop = true;
        #endregion

        #region GameScreen virtual overrides
        public override void enter(GraphicsDevice d, ContentManager c)
        {
            Logger.writeString("Screen_Title::enter() TOP");
            mBase.clearAll();
            mBase.DrawHUD = false;
            mBase.playMusic();

            //load the menus.
            Menu.Navigation[] navs = { Menu.Navigation.OK, Menu.Navigation.Left, Menu.Navigation.Right, Menu.Navigation.Up, Menu.Navigation.Down };
            // The menu file is loaded anew on every enter, so the high-score text below is
            // appended to a fresh tooltip rather than added a second time.
            mMenu = XMLMenuLoader.loadFromXML(FileFinder.getFullPathTo("Content/Menus/MainMenu_win.menu"), menuClick, navs);

            if (LevelRecords.Records.ContainsKey("gym"))
            {
                Menu myMenu = mMenu.findMenu(2); //gymnastics mode
                myMenu.Tooltip += TextManager.getString("Menus-GymnasticsModeHighScore") + LevelRecords.Records["gym"].mBestScore.ToString();
            }

            // This camera goal and view width frame the logo, whose quad in draw is centred at
            // (-2, 5.76).
            mBase.CamGoalPos = new Vector2(-2, 5);
            mBase.ViewGoalWidth = 4;
            this.onTop = true;
            Logger.writeString("Screen_Title::enter() BOTTOM");
        }

        public override void exit()
        {
            this.hideMenu();
            this.mMenu = null;
        }

        public override void loadResources(GraphicsDevice d, ContentManager c)
        {
            mLogo = c.Load<Texture2D>("Textures/logo");
        }

        public override void beingStacked()
        {
            this.hideMenu();
            this.onTop = false;
        }

        public override void regainedTop()
        {
            this.onTop = true;
        }

        public override bool update(float elapsedSec, bool allowInput)
        {
            if (exiting)
            {
                //in this case, we need to wait until the camera has stopped.
                Vector2 cdiff = mBase.CamGoalPos - mBase.CamPos;
                // The camera counts as arrived within 0.1 units of its goal. Swapping waits for
                // that, so the camera move started in menuClick plays out first.
                if (cdiff.Length() < 0.1f)
                {
                    //ok, exit!!!
                    switch ((string)GameSettings.getSetting("GameMode").setting)
                    {
                        // "Settings" leaves this screen in place with no swap.
                        case "Settings":
                            break;
                        case "Editor":
                            Screen_Editor se = new Screen_Editor();
                            se.Base = mBase;
                            ScreenManager.swapScreen(se, mBase.Device, mBase.Content);
                            break;
                        case "Replay":
                            Screen_ReplaySelect sr = new Screen_ReplaySelect();
                            sr.Base = mBase;
                            ScreenManager.swapScreen(sr, mBase.Device, mBase.Content);
                            break;
                        // Tutorial and Credits both open Screen_HighBar.
                        case "Tutorial":
                            Screen_HighBar st = new Screen_HighBar();
                            st.Base = mBase;
                            ScreenManager.swapScreen(st, mBase.Device, mBase.Content);
                            break;
                        case "Credits":
                            Screen_HighBar sc = new Screen_HighBar();
                            sc.Base = mBase;
                            ScreenManager.swapScreen(sc, mBase.Device, mBase.Content);
                            break;
                        // Circus, Gymnastics and any other value reach character select. An unset
                        // GameMode also lands here, because its value is null.
                        default:
                            Screen_CharacterSelect s = new Screen_CharacterSelect();
                            s.Base = mBase;
                            ScreenManager.swapScreen(s, mBase.Device, mBase.Content);
                            break;
                    }
                }
            }
            else
            {
                //make sure the menu is visible.
                if ((mBase.CamGoalPos - mBase.CamPos).Length() < 0.1f && this.onTop && mMenuRenderer == null)
                {
                    // The null check means this runs once per hide. After beingStacked hides the
                    // menu and regainedTop sets onTop again, the next settled frame builds a fresh
                    // renderer.
                    this.showMenu();
                }

                //see if we need to load the highscore file, if it exists.
                string hspath = StorageManager.Path + "/high.scores";
                // The score file is loaded only while no records are in memory. A gymnastics
                // record found in it is appended to that item's tooltip, as in enter.
                if ( System.IO.File.Exists(hspath) && LevelRecords.Records.Count == 0)
                {
                    LevelRecords.loadFromXml(hspath);
                    if (LevelRecords.Records.ContainsKey("gym"))
                    {
                        Menu myMenu = mMenu.findMenu(2); //gymnastics mode
                        myMenu.Tooltip += TextManager.getString("Menus-GymnasticsModeHighScore") + LevelRecords.Records["gym"].mBestScore.ToString();
                    }
                }
            }
            return true;
        }

        private void showMenu()
        {
            this.mMenuRenderer = new DefaultMenuRenderer(ScreenManager.Game, mBase.Device);
            mMenuRenderer.MyMenu = this.mMenu;
            // The font name comes from the string table, so it follows the current language.
            // Before a language change, menuClick unloads all fonts so that this call loads the
            // new language's font.
            this.mMenuRenderer.Font = SpriteFontManager.getFont(TextManager.getString("Font"));
            this.mMenuRenderer.UpperLeft = ScreenCoord.toScreen(new ScreenCoord(0.4f, 0.35f));
            this.mMenuRenderer.ColorTitleBG = Color.Black;
            this.mMenuRenderer.ColorTitleText = new Color(0, 230, 16);
            this.mMenuRenderer.ColorUnselectedBG = new Color(220, 240, 220);
            this.mMenuRenderer.ColorUnselectedText = new Color(3, 126, 12);
            this.mMenuRenderer.ColorSelectedBG = new Color(0, 230, 16);
            this.mMenuRenderer.ColorSelectedText = Color.Black;
        }

        /// <summary>
        /// Disposes and clears the renderer so that update's null check can build a fresh one
        /// later.
        /// </summary>
        public void hideMenu()
        {
            this.mMenuRenderer.Dispose();
            this.mMenuRenderer = null;
        }

        public override void draw( GraphicsDevice device)
        {
            Vector3 center = new Vector3(-2.0f, 5.76f, 0.0f );
            Vector2 size = new Vector2( 2.8f, 0.70f );

            // The logo is drawn in world space with the scene camera, so the camera goals set in
            // enter and menuClick decide where it appears.
            Matrix viewProj = this.mBase.View * this.mBase.Projection;

            // Standard alpha blending, result = source × sourceAlpha + destination × (1 −
            // sourceAlpha), so the logo's transparent pixels let the scene show through.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaBlendOperation = BlendFunction.Add;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            device.RenderState.SeparateAlphaBlendEnabled = false;
            SimpleQuad.draw(device, ref viewProj, mLogo, ref center, ref size );
        }
        #endregion

        #region Accessors

        public Screen_Base Base
        {
            set { mBase = value; }
            get { return mBase; }
        }

        #endregion

        #region Menu handling code
 

        /// <summary>
        /// Callback for each navigation event on the menu: m is the item acted on and nav the
        /// input. Most items act only on OK. The switch handles fixed IDs, and the two range checks
        /// after it handle tutorial IDs 20 to 29 and language IDs 30 to 39.
        /// </summary>
        public void menuClick(Menu m, Menu.Navigation nav)
        {
            //if we move up or down, play the switch sound.
            if (nav == Menu.Navigation.Up || nav == Menu.Navigation.Down)
                SoundManager.Play("SWITCH");
            
            //ok, what'd we click?
            switch (m.MenuID)
            {
                case 0: //the main menu! don't do anything, but play a sound if we did select.
                    if (nav == Menu.Navigation.OK)
                        SoundManager.Play("CLICK");
                    break;
                case 1: //circus mode
                    if ( nav == Menu.Navigation.OK ) //only do this stuff if we hit a button
                    {
                        GameSettings.setSetting("GameMode", "Circus");
                        GameSettings.setSetting("Multiplayer", false);
                        GameSettings.setSetting("MultiplayerSelect", 0);
                        // Setting exiting and a new camera goal starts the move; update swaps to
                        // character select once the camera is within 0.1 of the goal.
                        exiting = true;
                        mBase.CamGoalPos = new Vector2(-0.5f, 3.5f);
                        mBase.ViewGoalWidth = 5;
                        // The renderer is disposed but the field is not cleared. Because exiting
                        // is now true, update never reaches showMenu again.
                        this.mMenuRenderer.Dispose();
                        SoundManager.Play("CLICK");
                    }
                    break;
                case 8: //twin circus mode
                    if (nav == Menu.Navigation.OK) //only do this stuff if we hit a button
                    {
                        // Twin mode needs more than one input device. Otherwise only the error
                        // sound plays and the menu stays up.
                        if(InputManager.DeviceCount > 1)
                        {
                            GameSettings.setSetting("GameMode", "Circus");
                            GameSettings.setSetting("Multiplayer", true);
                            GameSettings.setSetting("MultiplayerSelect", 0);
                            exiting = true;
                            mBase.CamGoalPos = new Vector2(-0.5f, 3.5f);
                            mBase.ViewGoalWidth = 5;
                            this.mMenuRenderer.Dispose();
                            SoundManager.Play("CLICK");
                        }
                        else
                        {
                            SoundManager.Play("ERR");
                        }
                    }
                    break;
                case 2: //gymnastics mode
                    if (nav == Menu.Navigation.OK) //only do this stuff if we hit a button
                    {
                        GameSettings.setSetting("GameMode", "Gymnastics");
                        GameSettings.setSetting("Multiplayer", false);
                        GameSettings.setSetting("MultiplayerSelect", 0);
                        // Gymnastics mode fixes the level to the bundled gym level file.
                        GameSettings.setSetting( "SelectedLevel", FileFinder.getFullPathTo( "Content/Levels/gym.level" ) );
                        exiting = true;
                        mBase.CamGoalPos = new Vector2(-0.5f, 3.5f);
                        mBase.ViewGoalWidth = 5;
                        this.mMenuRenderer.Dispose();
                        SoundManager.Play("CLICK");
                    }
                    break;
                case 4: //quit game
                    if (nav == Menu.Navigation.OK)
                    {
                        // Quit first asks for confirmation by pushing a yes/no dialog above this
                        // screen, which makes beingStacked hide the menu.
                        Screen_DialogBox.Question = TextManager.getString("QuitConf");
                        Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.YesNo;
                        ScreenManager.pushScreen(Screen_DialogBox.Instance, mBase.Device, mBase.Content);
                        Screen_DialogBox.QuitConfirmation = true;
                        Screen_DialogBox.QuestionScale = 1.3f;
                    }
                    break;
                case 5: //level editor
                    if (nav == Menu.Navigation.OK) //only do this stuff if we hit a button
                    {
                        GameSettings.setSetting("GameMode", "Editor");
                        exiting = true;
                        // The editor uses a different camera goal and a wider view, 8, than the
                        // play modes.
                        mBase.CamGoalPos = new Vector2(0, 0);
                        mBase.ViewGoalWidth = 8;
                        this.mMenuRenderer.Dispose();
                        SoundManager.Play("CLICK");
                    }
                    break;
                case 6: //replay mode
                    if (nav == Menu.Navigation.OK) //only do this stuff if we hit a button
                    {
                        GameSettings.setSetting("GameMode", "Replay");
                        exiting = true;
                        mBase.CamGoalPos = new Vector2(-0.5f, 3.5f);
                        mBase.ViewGoalWidth = 5;
                        this.mMenuRenderer.Dispose();
                        SoundManager.Play("CLICK");
                    }
                    break;
                case 10: //effects volume
                    // Runs for every navigation, not only OK, setting SFX_Vol from the item's
                    // current value each time. Up and Down also play the switch sound above.
                    SoundManager.setGlobalVariable("SFX_Vol", ((Menu_Value)m).Value);
                    SoundManager.Play("CLICK");
                    break;
                case 11: //clear data
                    if (nav == Menu.Navigation.OK)
                    {
                        StorageManager.clearAll();
                        SoundManager.Play("CLICK");
                    }
                    break;
 
                case 13: //Controller Define
                    if (nav == Menu.Navigation.OK)
                    {
                        SoundManager.Play("CLICK");
                        ScreenManager.pushScreen( new Screen_ControllerCheck(), mBase.Device, mBase.Content );
                    }
                    break;
                case 14: //rebuild input devices
                    if (nav == Menu.Navigation.OK)
                    {
                        // rebuildDevices returns the new device count; a count of zero plays the
                        // error sound.
                        int devcount = InputManager.rebuildDevices();
                        if (devcount == 0)
                            SoundManager.Play("ERR");
                        else
                            SoundManager.Play("CLICK");
                    }
                    break;
                case 99: //credits
                    if (nav == Menu.Navigation.OK)
                    {
                        GameSettings.setSetting("GameMode", "Credits");
                        exiting = true;
                        // Credits send the camera far left, to (-16, 2.3), before update swaps
                        // screens.
                        mBase.CamGoalPos = new Vector2(-16, 2.3f);
                        mBase.ViewGoalWidth = 5;
                        this.mMenuRenderer.Dispose();
                        SoundManager.Play("CLICK");
                    }
                    break;
            }

            //and check to see if we clicked on a high bar
            if (m.MenuID >= 20 && m.MenuID < 30)
            {
                if (nav == Menu.Navigation.OK)
                {
                    GameSettings.setSetting("GameMode", "Tutorial");
                    // The item ID maps to the tutorial number by subtracting 19, padded to two
                    // digits. ID 20 gives tutorial 1 and TUTORIAL-01.replay; ID 29 gives tutorial
                    // 10 and TUTORIAL-10.replay.
                    string fname = FileFinder.getFullPathTo("Content/Tutorials/TUTORIAL-" + (m.MenuID - 19).ToString("00") + ".replay");
                    GameSettings.setSetting("SelectedReplay", fname);
                    GameSettings.setSetting("Tutorial", m.MenuID - 19);
                    exiting = true;
                    mBase.CamGoalPos = new Vector2(-0.5f, 3.5f);
                    mBase.ViewGoalWidth = 5;
                    this.mMenuRenderer.Dispose();
                    SoundManager.Play("CLICK");
                }
            }

            //check for language selection clicks
            if (m.MenuID >= 30 && m.MenuID < 40)
            {
                if (nav == Menu.Navigation.OK)
                {
                    //set the global language
                    switch (m.MenuID)
                    {
                        // IDs 30 to 37 pick a language. IDs 38 and 39 keep the current language
                        // but still rebuild the screen below.
                        case 30:
                            TextManager.setLanguage(TextManager.Language.US_English);
                            break;
                        case 31:
                            TextManager.setLanguage(TextManager.Language.Japanese);
                            break;
                        case 32:
                            TextManager.setLanguage(TextManager.Language.Chinese_COMPLEX);
                            break;
                        case 33:
                            TextManager.setLanguage(TextManager.Language.Spanish);
                            break;
                        case 34:
                            TextManager.setLanguage(TextManager.Language.Norwegian);
                            break;
                        case 35:
                            TextManager.setLanguage(TextManager.Language.Romanian);
                            break;
                        case 36:
                            TextManager.setLanguage(TextManager.Language.Dutch);
                            break;
                        case 37:
                            TextManager.setLanguage(TextManager.Language.French);
                            break;
                    }

                    // A fresh title screen is swapped in so that its enter reloads the menu file
                    // and its strings in the new language.
                    Screen_Title newScreen = new Screen_Title();
                    newScreen.Base = mBase;

                    //unload the spritefonts, so we can reload them in the new language
                    SpriteFontManager.unloadAll();

                    ScreenManager.swapScreen(newScreen, mBase.Device, mBase.Content);
                }
            }
        }

        #endregion
    }
}
