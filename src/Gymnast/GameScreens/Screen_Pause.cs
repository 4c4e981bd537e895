/*
 * Pause menu pushed over a running high bar screen. enter loads the menu from
 * Content/Menus/Pause.menu with menuClick as its handler, hides the high bar's HUD and pauses its
 * music, and exit undoes both. While another screen covers this one, the menu renderer is
 * disposed, and a new one is built when this screen is back on top. update treats a fresh Start
 * press as unpause, and menuClick maps the chosen menu ID to continuing, resetting the level,
 * leaving to a screen picked by the GameMode setting, or asking to quit.
 */
using System.Linq;
using Dorsalix;
using Dorsalix.MenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Gymnast.GameScreens
{
    class Screen_Pause : GameScreen
    {
        //local vars.
        private GraphicsDevice mDevice;
        private ContentManager mContent;
        /// <summary>
        /// The paused gameplay screen: it supplies the HUD flag, the music control and the level
        /// reset, plus the Base, Device and Content handed to every screen opened from here.
        /// </summary>
        private Screen_HighBar mHighBar;

        //Menu.
        private Menu mMenu;
        private DefaultMenuRenderer mMenuRenderer;
        /// <summary>
        /// Pad state from the previous update, seeded in enter, so Start acts only on a
        /// released-to-pressed change; a Start button already held when the screen is entered does
        /// not unpause it.
        /// </summary>
        private DorsalixPadState mOldPad;

        //Constructor.
        public Screen_Pause(Screen_HighBar hb)
        {
            mHighBar = hb;
        }

        //Enter.
        public override void enter(GraphicsDevice d, ContentManager c)
        {
            //set local vars.
            mDevice = d;
            mContent = c;

            //Load menu
            mMenu = XMLMenuLoader.loadFromXML(FileFinder.getFullPathTo("Content/Menus/Pause.menu"), menuClick, new Menu.Navigation[] { Menu.Navigation.OK, Menu.Navigation.Left, Menu.Navigation.Down });

            //Show menu.
            showMenu();

            //Set pad.
            mOldPad = InputManager.getPadState(PlayerIndex.One);

            //Hide HUD.
            mHighBar.DrawHUD = false;

            //Stop TH music.
            mHighBar.Base.PauseMusic();
        }

        /// <summary>
        /// Nothing to load: the menu is read in enter and the renderer is built in showMenu.
        /// </summary>
        public override void loadResources(GraphicsDevice d, ContentManager c)
        {
            //nothing here.

        }

        //Off to the side for a bit.
        public override void beingStacked()
        {
            // mMenu is kept while the renderer is disposed, so regainedTop can show the same menu
            // again.
            hideMenu();
        }

        //Back on top... like the bass in Dubstep.
        public override void regainedTop()
        {
            // A new renderer is needed here because beingStacked disposed the old one.
            showMenu();
        }

        //Show menu.
        public void showMenu()
        {
            //setup menu renderer.
            mMenuRenderer = new DefaultMenuRenderer(ScreenManager.Game, mDevice);

            //Set menu.
            mMenuRenderer.MyMenu = mMenu;

            //Default font.
            mMenuRenderer.Font = SpriteFontManager.getFont(TextManager.getString("Font"));

            //Draw position
            mMenuRenderer.UpperLeft = ScreenCoord.toScreen(new ScreenCoord(0.42f, 0.55f));

            //Colors.
            mMenuRenderer.ColorTitleBG = Color.Black;
            mMenuRenderer.ColorTitleText = new Color(0, 230, 16);

            mMenuRenderer.ColorUnselectedBG = new Color(220, 240, 220);
            mMenuRenderer.ColorUnselectedText = new Color(3, 126, 12);

            mMenuRenderer.ColorSelectedBG = new Color(0, 230, 16);
            mMenuRenderer.ColorSelectedText = Color.Black;

        }

        //Hide menu.
        public void hideMenu()
        {
            // Nulling the field after Dispose leaves no disposed renderer reachable; showMenu
            // always builds a fresh one.
            mMenuRenderer.Dispose();
            mMenuRenderer = null;
        }

        //Exit.
        public override void exit()
        {
            mMenuRenderer.Dispose();
            mMenuRenderer = null;

            // Dropping the menu is matched by enter, which loads it again on every entry.
            mMenu = null;

            //Hud again.
            mHighBar.DrawHUD = true;

            //Resume music.
            mHighBar.Base.ResumeMusic();
        }

        //Update.
        public override bool update(float elapsedSec, bool allowInput)
        {
            // When input is not allowed, the pad is not read and mOldPad keeps its older value.
            if (allowInput)
            {
                //Override the menus.
                DorsalixPadState pad = InputManager.getPadState(PlayerIndex.One);
                if ((pad.Buttons.Start == ButtonState.Pressed) && mOldPad.Buttons.Start == ButtonState.Released)
                {
                    //Unpause.
                    ScreenManager.popScreen();

                }

                //Resave.
                mOldPad = pad;

                //Don't go below us.
                return true;

            }
            else
                return false;

        }

        //Draw.
        public override void draw(GraphicsDevice device)
        {
            //Nothing.
        }

        //Menu click.
        public void menuClick(Menu m, Menu.Navigation nav)
        {
            //sounds.

            if (nav == Menu.Navigation.OK)
                SoundManager.Play("CLICK");
            else if (nav == Menu.Navigation.Left || nav == Menu.Navigation.Down)
            {
                // Left and Down play only the switch sound and return, so only OK runs the menu ID
                // switch; any other navigation value reaches the switch without a sound.
                SoundManager.Play("SWITCH");
                return;
            }

            //which menu?
            switch (m.MenuID)
            {
                //continue.
                case 1:
                    //remove from screen.
                    ScreenManager.popScreen();
                    break;

                //reset.
                case 2:
                    //remove from screen.
                    ScreenManager.popScreen();

                    //reset
                    mHighBar.resetLevel();
                    break;

                //leave.
                case 3:
                    {
                        //what game mode are we in?
                        string gm = (string)GameSettings.getSetting("GameMode").setting;

                        //find.
                        switch (gm)
                        {
                            //Editor : back to the editor screen.
                            case "Editor":

                                //back from test mode.
                                GameSettings.setSetting("GameMode", "BackFromTest");

                                //Editor.
                                Screen_Editor se = new Screen_Editor();
                                // Every leave branch gives the new screen the high bar's Base,
                                // pops the pause screen, then swaps in the new screen with the
                                // high bar's device and content.
                                se.Base = mHighBar.Base;

                                //Pop & Swap.
                                ScreenManager.popScreen();
                                ScreenManager.swapScreen(se, mHighBar.Base.Device, mHighBar.Base.Content);

                                break;

                            // Gymnastics mode returns to character select and Circus mode to level
                            // select; any GameMode value not listed goes to the title screen.
                            case "Gymnastics":
                                //char select.
                                Screen_CharacterSelect cs = new Screen_CharacterSelect();
                                cs.Base = mHighBar.Base;

                                //pop off pause.
                                ScreenManager.popScreen();

                                //Swap.
                                ScreenManager.swapScreen(cs, mHighBar.Base.Device, mHighBar.Base.Content);

                                break;

                            case "Circus":

                                //level select.
                                Screen_LevelSelect ls = new Screen_LevelSelect();
                                ls.Base = mHighBar.Base;

                                //pop off pause.
                                ScreenManager.popScreen();

                                //Swap.
                                ScreenManager.swapScreen(ls, mHighBar.Base.Device, mHighBar.Base.Content);
                                break;


                            //Normal/Unknown : back to selection.
                            default:

                                //Title screen.
                                Screen_Title st = new Screen_Title();
                                st.Base = mHighBar.Base;

                                //Pop & Swap.
                                ScreenManager.popScreen();
                                ScreenManager.swapScreen(st, mHighBar.Base.Device, mHighBar.Base.Content);

                                break;
                        }

                    }
                    
                break;

                //quit?
                case 4:

                        //setup dialog box.
                        Screen_DialogBox.Question = TextManager.getString("QuitConf");
                        // The quit dialog is the shared Screen_DialogBox.Instance, set up through
                        // static members: the question text and Yes/No type are set before it is
                        // pushed, the Yes default and 1.3 question scale just after.
                        Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.YesNo;

                        //push on the menu.
                        ScreenManager.pushScreen(Screen_DialogBox.Instance, mHighBar.Base.Device, mHighBar.Base.Content);

                        //default to Yes.
                        Screen_DialogBox.QuitConfirmation = true;

                        //Force the dialog box large.
                        Screen_DialogBox.QuestionScale = 1.3f;

                    break;

            }
        }
    }
}
