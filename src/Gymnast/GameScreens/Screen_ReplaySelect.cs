/*
 * Builds a menu of replay files from two folders, the bundled Content/Replays folder and the
 * user's storage Replays folder, and preselects the entry whose file name matches the
 * "SelectedReplay" setting. Picking an entry writes its full path back to that setting and swaps
 * to Screen_HighBar; cancel swaps to Screen_Title. Entries from the storage folder can be deleted:
 * the left shoulder pushes a yes/no dialog, and regainedTop acts on its answer once this screen is
 * back on top. The menu renderer is disposed when another screen is stacked above and rebuilt by
 * showMenu when this one regains the top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Dorsalix;
using Dorsalix.MenuSystem;


namespace Gymnast.GameScreens
{
    class Screen_ReplaySelect : GameScreen
    {
        /// <summary>
        /// Must be assigned through Base before enter runs, since enter, showMenu and the
        /// navigation handlers all dereference it.
        /// </summary>
        private Screen_Base mBase;
        private SpriteBatch mSpriteBatch;
        private Menu mMenu;
        private DefaultMenuRenderer mMenuRenderer;
        /// <summary>
        /// The entry treated as selected; update keeps it in step with the renderer's selection,
        /// and regainedTop deletes its files.
        /// </summary>
        private Menu mReplay;
        /// <summary>
        /// Pad state from the previous update, kept so the left shoulder triggers once per press
        /// rather than on every frame it is held.
        /// </summary>
        private DorsalixPadState mOldPad;
        private bool mOnTop = true;

        /// <summary>
        /// True between pushing the delete dialog and handling its answer in regainedTop; mDeleteOK
        /// is true while the selected entry has an ID of 500 or more.
        /// </summary>
        private bool mDeleting = false;
        private bool mDeleteOK = false;        
        
        public override void enter(GraphicsDevice d, Microsoft.Xna.Framework.Content.ContentManager c)
        {
            mSpriteBatch = new SpriteBatch(d);

            mReplay = null;
            // Only the file name is compared, so when both folders hold a file with that name, the
            // storage loop runs second and its entry wins.
            string replay = Path.GetFileName((string)GameSettings.getSetting("SelectedReplay").setting);

            mMenu = new Dorsalix.MenuSystem.Menu("Replay Select");

            DirectoryInfo dir = new DirectoryInfo(FileFinder.getFullPathTo("Content/Replays"));
            FileInfo[] files = dir.GetFiles("*.replay");

            // Bundled entries get IDs from 100 upward and storage entries from 500 upward;
            // menuClick and the delete checks tell the two folders apart by the 500 boundary.
            int i = 100;
            foreach (FileInfo file in files)
            {
                Menu m = new Menu(Path.GetFileNameWithoutExtension(file.Name), mMenu, i);
                ++i;
                m.Tooltip = TextManager.getString("ReplaySelectModifiedOn") + file.LastWriteTime.ToShortDateString();
                m.addEvent(new Menu.MenuEvent(menuClick), Menu.Navigation.OK);
                m.addEvent(new Menu.MenuEvent(menuBack), Menu.Navigation.Cancel);
                m.addEvent(new Menu.MenuEvent(menuMove), Menu.Navigation.Up);
                m.addEvent(new Menu.MenuEvent(menuMove), Menu.Navigation.Down);

                if (replay == file.Name)
                {
                    mReplay = m;
                }
            }

            // Creating the folder first keeps GetFiles from throwing on a fresh install.
            if (!Directory.Exists(StorageManager.Path + "/Replays"))
            {
                Directory.CreateDirectory(StorageManager.Path + "/Replays");
            }
            dir = new DirectoryInfo(StorageManager.Path + "/Replays");
            files = dir.GetFiles("*.replay");

            i = 500;
            foreach (FileInfo file in files)
            {
                Menu m = new Menu(Path.GetFileNameWithoutExtension(file.Name), mMenu, i);
                ++i;
                m.Tooltip = TextManager.getString("ReplaySelectModifiedOn") + file.LastWriteTime.ToShortDateString();
                m.addEvent(new Menu.MenuEvent(menuClick), Menu.Navigation.OK);
                m.addEvent(new Menu.MenuEvent(menuBack), Menu.Navigation.Cancel);
                m.addEvent(new Menu.MenuEvent(menuMove), Menu.Navigation.Up);
                m.addEvent(new Menu.MenuEvent(menuMove), Menu.Navigation.Down);

                if (replay == file.Name)
                {
                    mReplay = m;
                }
            }

            // With no setting match, the first entry is selected.
            if (mReplay == null)
            {
                mReplay = mMenu.getChildAt(0);
            }
            showMenu(mReplay);
            
            // For example, a storage entry with ID 502 allows deletion, while bundled entry 101
            // does not.
            mDeleteOK = mReplay.MenuID >= 500;

            // Positions the shared camera and hides the HUD behind the menu.
            mBase.CamGoalPos = new Vector2(-0.5f, 3.5f);
            mBase.ViewGoalWidth = 5f;
            mBase.DrawHUD = false;
        }

        /// <summary>
        /// Creates a fresh renderer on each call because beingStacked disposes the old one; m
        /// becomes the highlighted entry.
        /// </summary>
        private void showMenu(Menu m)
        {
            mMenuRenderer = new DefaultMenuRenderer(ScreenManager.Game, mBase.Device);
            mMenuRenderer.MyMenu = mMenu;
            mMenuRenderer.setSelectedMenu(m);
            mMenuRenderer.Font = SpriteFontManager.getFont(TextManager.getString("Font"));
            mMenuRenderer.ColorTitleBG = Color.Black;
            mMenuRenderer.ColorTitleText = new Color(0, 230, 16);
            mMenuRenderer.ColorUnselectedBG = new Color(220, 240, 220);
            mMenuRenderer.ColorUnselectedText = new Color(3, 126, 12);
            mMenuRenderer.ColorSelectedBG = new Color(0, 230, 16);
            mMenuRenderer.ColorSelectedText = Color.Black;
            mMenuRenderer.UpperLeft = ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.30f));
        }

        public override void exit()
        {
            // Releases this screen's drawing objects when it is swapped out.
            mMenuRenderer.Dispose();
            mMenuRenderer = null;
            mMenu = null;
            mSpriteBatch.Dispose();
        }

        public override void beingStacked()
        {
            // Dropping the renderer while covered pairs with showMenu in regainedTop; clearing
            // mOnTop hides the delete prompt in draw.
            mMenuRenderer.Dispose();
            mMenuRenderer = null;
            mOnTop = false;
        }

        public override void regainedTop()
        {
            if (mDeleting)
            {
                // Screen_DialogBox responded.
                if (Screen_DialogBox.Result == Screen_DialogBox.DialogResult.Yes)
                {
                    // Both the .replay file and a .bin file with the same base name are removed
                    // from the storage folder, each only if present.
                    string path = StorageManager.Path + "/Replays/" + mReplay.Name + ".replay";
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }

                    path = StorageManager.Path + "/Replays/" + mReplay.Name + ".bin";
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }

                    // After removal the selection falls back to the first entry, and mDeleteOK is
                    // recomputed for it.
                    mMenu.removeChild(mReplay);
                    mReplay = mMenu.getChildAt(0);
                    mDeleteOK = mReplay.MenuID >= 500;
                }

                // Cleared on either answer so a later return to the top from another screen does
                // not re-read the dialog result.
                mDeleting = false;
            }
            // The renderer is rebuilt whether or not anything was deleted.
            showMenu(mReplay);
            mOnTop = true;
        }

        public override void loadResources(GraphicsDevice d, Microsoft.Xna.Framework.Content.ContentManager c)
        {
        }

        public override bool update(float elapsedSec, bool allowInput)
        {
            if (allowInput)
            {
                DorsalixPadState pad = InputManager.getPadState(PlayerIndex.One);

                // Update delete state
                if (mMenuRenderer.CurrentSelection != mReplay)
                {
                    mReplay = mMenuRenderer.CurrentSelection;
                    mDeleteOK = mReplay.MenuID >= 500;
                }

                // True only on the frame the button goes from up to down, and only for storage
                // entries.
                if (pad.Buttons.LeftShoulder == ButtonState.Pressed &&
                    mOldPad.Buttons.LeftShoulder != ButtonState.Pressed && mDeleteOK)
                {
                    // Delete LB option
                    Screen_DialogBox.Question = TextManager.getString("ReplaySelectDeleteConf");
                    // Preset to No so nothing is deleted unless the dialog sets Yes.
                    Screen_DialogBox.Result = Screen_DialogBox.DialogResult.No;
                    Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.YesNo;
                    ScreenManager.pushScreen(Screen_DialogBox.Instance, mBase.Device, mBase.Content);
                    mDeleting = true;
                }

                mOldPad = pad;
                return true;
            }
            else
            {
                // With input blocked nothing is read, and mOldPad keeps its last value.
                return false;
            }
        }

        public override void draw(GraphicsDevice device)
        {
            mSpriteBatch.Begin();

            // The prompt is drawn only for storage entries while no other screen covers this one.
            if (mDeleteOK && mOnTop)
            {
                SpriteFont f = SpriteFontManager.getFont(TextManager.getString("Font"));
                // Delete button
                SpriteFont buttonFont = SpriteFontManager.getFont("buttons");
                // Draws "*" in the "buttons" font at quarter scale, with the label just to its
                // right at full scale, both scaled by ResConvertFactor.
                mSpriteBatch.DrawString(buttonFont, "*", ScreenCoord.toScreen(new ScreenCoord(.75f, .8f)),
                    Color.White, 0f, Vector2.Zero, 0.25f * ScreenCoord.ResConvertFactor,
                    SpriteEffects.None, 0f);
                mSpriteBatch.DrawString(f, TextManager.getString("ReplaySelectDeleteReplay"),
                    ScreenCoord.toScreen(new ScreenCoord(.8f, .8f)), Color.Black, 0f, Vector2.Zero,
                    1f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
            }

            mSpriteBatch.End();
        }

        public void menuClick(Menu m, Menu.Navigation nav)
        {
            string path;
            // IDs below 500 resolve into the bundled content folder, all others into the storage
            // folder, matching how enter numbered them.
            if (m.MenuID < 500)
            {
                path = FileFinder.getFullPathTo("Content/Replays/" + m.Name + ".replay");
            }
            else
            {
                path = StorageManager.Path + "/Replays/" + m.Name + ".replay";
            }
            GameSettings.setSetting("SelectedReplay", path);

            Screen_HighBar scr = new Screen_HighBar();
            scr.Base = mBase;
            // swapScreen replaces this screen, so its exit runs rather than beingStacked.
            ScreenManager.swapScreen(scr, mBase.Device, mBase.Content);
        }

        public void menuBack(Menu m, Menu.Navigation nav)
        {
            Screen_Title t = new Screen_Title();
            t.Base = mBase;
            ScreenManager.swapScreen(t, mBase.Device, mBase.Content);
        }

        public void menuMove(Menu m, Menu.Navigation nav)
        {
            // Bound to both Up and Down, so each cursor step plays the same sound.
            SoundManager.Play("SWITCH");
        }

        public Screen_Base Base
        {
            get { return mBase; }
            set { mBase = value; }
        }
    }
}
