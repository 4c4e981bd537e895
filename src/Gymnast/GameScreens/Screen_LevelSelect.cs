/*
 * Shows a level-select menu with a live preview of the highlighted level, loaded into the shared
 * Screen_Base world and framed by the camera. enter lists built-in levels in list-file order, then
 * every .lvl file in the user storage folder. Built-in items get ids from 100 and user items from
 * 500, and that split decides which folder a level loads from and whether it may be deleted.
 * update reloads the preview once the selection rests and pushes a yes/no dialog for deletion,
 * whose answer regainedTop applies. Choosing a level stores its path and swaps screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics.Collisions;
using Dorsalix;
using Dorsalix.MenuSystem;
using System.IO;

namespace Gymnast.GameScreens
{
    class Screen_LevelSelect : GameScreen
    {
        Screen_Base mBase;
        SpriteBatch mSpriteBatch;

        Texture2D mThumbsUp;

        /// <summary>
        /// False while another screen is stacked over this one; draw then hides the goal lines.
        /// </summary>
        bool mOnTop = true;
        /// <summary>
        /// Makes the next update reload the preview even when the selection has not changed. It is
        /// true on entry and after returning to the top.
        /// </summary>
        bool mForceLoad = true;

        Menu mMenu;
        DefaultMenuRenderer mMenuRenderer;

        /// <summary>
        /// Menu item whose level the preview shows, and the item that a confirmed delete removes.
        /// </summary>
        Menu mCurrentLevel;
        /// <summary>
        /// Completion record of the previewed level, or null when it has none; draw bases every
        /// thumbs-up badge on it.
        /// </summary>
        LevelRecord mLevelRecord = null;

        /// <summary>
        /// True when the selection is a user level (id 500 or more), which enables the delete
        /// button and its hint.
        /// </summary>
        bool mDeleteOK = false;

        /// <summary>
        /// Pad state from the last input frame, so a press counts only on the frame the button goes
        /// down.
        /// </summary>
        DorsalixPadState mOldPad;

        /// <summary>
        /// Set while the delete dialog is open, so regainedTop knows to read its result.
        /// </summary>
        bool mDeleting = false;

        /// <summary>
        /// Seconds the selection has rested since the last Up/Down move; the preview loads once
        /// this reaches 0.5.
        /// </summary>
        float mLoadDelay = 0;

        /// <summary>
        /// Chooses between the single-player and multiplayer folders and list file.
        /// </summary>
        bool mMultiplayer = false;

        public Screen_Base Base
        {
            get { return mBase; }
            set { mBase = value; }
        }
        
        /// <summary>
        /// The world is reset before any item is built. The renderer is created only after every
        /// item exists, and it selects the previously chosen level when its file name matches an
        /// item, else the first item.
        /// </summary>
        public override void enter(GraphicsDevice d, ContentManager c)
        {
            mBase.initWorld();
            mBase.DrawHUD = false;
            mSpriteBatch = new SpriteBatch(d);

            mMenu = new Menu(TextManager.getString("Menus-LevelSelect"));
            mCurrentLevel = null;

            // SelectedLevel holds a full path, as menuClick stores it, so only the file name is
            // compared with item names.
            string currentLevel = Path.GetFileName((string)GameSettings.getSetting("SelectedLevel").setting);

            mMultiplayer = (bool)GameSettings.getSetting("Multiplayer").setting;

            // get the main list of un-locked levels first
            List<string> levels = new List<string>();
            // Each non-empty line names a built-in level without its extension.
            string levelListfile = (mMultiplayer) ?
                "Content/Levels/Multiplayer/multi.list" :
                "Content/Levels/level.list";
            if (File.Exists(FileFinder.getFullPathTo(levelListfile)))
            {
                FileStream s = File.Open(FileFinder.getFullPathTo(levelListfile), FileMode.Open, FileAccess.Read);
                StreamReader r = new StreamReader(s);
                do
                {
                    string line = r.ReadLine();
                    if(line.Length > 0)
                        levels.Add(line);
                }while(!r.EndOfStream);
                r.Dispose();
                s.Dispose();
            }

            // first, load up the files in the main levels directory
            DirectoryInfo dir = new DirectoryInfo(FileFinder.getFullPathTo((mMultiplayer) ? "Content/Levels/Multiplayer" : "Content/Levels"));
            FileInfo[] info = dir.GetFiles("*.lvl");
            // Built-in items are numbered from 100; update and menuClick treat every id below 500
            // as built-in.
            int menuID = 100;
            // Menu order follows the list file. A .lvl file that the list does not name is not
            // shown, and a named level with no file is skipped.
            foreach (string l in levels)
            {
                foreach (FileInfo fi in info)
                {
                    if (Path.GetFileNameWithoutExtension(fi.Name) == l)
                    {
                        Menu m = new Menu(fi.Name, mMenu, menuID++);

                        // check if we've successfully completed this level
                        if (LevelRecords.Records.ContainsKey(l))
                        {
                            // The tooltip shows the record's best finish time, best score and
                            // fewest releases. HasCustomColor is set only for levels that have a
                            // record.
                            LevelRecord lr = LevelRecords.Records[l];
                            m.Tooltip = TextManager.getString("Menus-LevelSelectDetails_pt1") +
                                        MathHelpers.timeSpanToString(lr.mFinishTime) + TextManager.getString("Menus-LevelSelectDetails_pt2") +
                                        lr.mBestScore + TextManager.getString("Menus-LevelSelectDetails_pt3") +
                                        lr.mMinReleases;
                            m.HasCustomColor = true;
                        }
                        else
                        {
                            m.Tooltip = TextManager.getString("Menus-LevelSelectNoDetails");
                        }

                        // OK and Cancel both go to menuClick, which tells them apart by the
                        // navigation value; Up and Down reset the preview delay.
                        m.addEvent(menuClick, Menu.Navigation.OK);
                        m.addEvent(menuClick, Menu.Navigation.Cancel);
                        m.addEvent(menuMove, Menu.Navigation.Up);
                        m.addEvent(menuMove, Menu.Navigation.Down);

                        m.CustomColor = new Color(0, 0, 128);

                        if (currentLevel == fi.Name)
                        {
                            mCurrentLevel = m;
                        }
                        // Stops at the first file that matches this list line.
                        break;
                    }
                }
            }

            // now check user-directory for more levels.
            {
                // The folder is created when missing, so the listing below always has a directory
                // to read.
                string extra = (mMultiplayer) ? "/Levels/Multiplayer" : "/Levels";
                if (!Directory.Exists(StorageManager.Path + extra))
                    Directory.CreateDirectory(StorageManager.Path + extra);

                dir = new DirectoryInfo(StorageManager.Path + extra);
                info = dir.GetFiles("*.lvl", SearchOption.TopDirectoryOnly);
                // User items start at 500, which makes them deletable and makes them load from
                // storage.
                menuID = 500;
                foreach (FileInfo fi in info)
                {
                    Menu m = new Menu(fi.Name, mMenu, menuID++);

                    // check if we've successfully completed this level
                    string levelName = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
                    // Records are keyed by file name without extension, the same key that list
                    // lines give built-in levels.
                    if (LevelRecords.Records.ContainsKey(levelName))
                    {
                        LevelRecord lr = LevelRecords.Records[levelName];
                        m.Tooltip = TextManager.getString("Menus-LevelSelectDetails_pt1") +
                                    MathHelpers.timeSpanToString(lr.mFinishTime) + TextManager.getString("Menus-LevelSelectDetails_pt2") +
                                    lr.mBestScore + TextManager.getString("Menus-LevelSelectDetails_pt3") +
                                    lr.mMinReleases;
                        m.HasCustomColor = true;
                    }
                    else
                    {
                        m.Tooltip = TextManager.getString("Menus-LevelSelectNoDetails");
                    }

                    m.addEvent(menuClick, Menu.Navigation.OK);
                    m.addEvent(menuClick, Menu.Navigation.Cancel);
                    m.addEvent(menuMove, Menu.Navigation.Up);
                    m.addEvent(menuMove, Menu.Navigation.Down);

                    m.CustomColor = new Color(0, 0, 128);

                    if (currentLevel == fi.Name)
                    {
                        mCurrentLevel = m;
                    }
                }
            }

            // No item matched the stored level, so the first item is previewed.
            if (mCurrentLevel == null)
            {
                mCurrentLevel = mMenu.getChildAt(0);
            }

            showMenu(mCurrentLevel);

            // Camera goal until the first preview load reframes it.
            mBase.CamGoalPos = Vector2.Zero;
            mBase.ViewGoalWidth = 8f;
            // Seeding the previous pad state keeps a shoulder button already held on entry from
            // counting as a new press.
            mOldPad = InputManager.getPadState(PlayerIndex.One);
        }

        /// <summary>
        /// Builds a new renderer on every call, because beingStacked disposes the old one;
        /// regainedTop calls this again to restore the menu with the given item selected.
        /// </summary>
        private void showMenu(Menu menu)
        {
            //create our menu renderer.
            mMenuRenderer = new DefaultMenuRenderer(ScreenManager.Game, mBase.Device);
            mMenuRenderer.MyMenu = mMenu;

            mMenuRenderer.setSelectedMenu(menu);

            mMenuRenderer.Font = SpriteFontManager.getFont(TextManager.getString("Font"));
            mMenuRenderer.ColorTitleBG = Color.Black;
            mMenuRenderer.ColorTitleText = new Color(0, 230, 16);
            mMenuRenderer.ColorUnselectedBG = new Color(220, 240, 220);
            mMenuRenderer.ColorUnselectedText = new Color(3, 126, 12);
            mMenuRenderer.ColorSelectedBG = new Color(0, 230, 16);
            mMenuRenderer.ColorSelectedText = Color.Black;
            mMenuRenderer.UpperLeft = (new ScreenCoord(0.15f, 0.2f)).toScreen();
        }

        /// <summary>
        /// Clears the preview world and releases the renderer and sprite batch.
        /// </summary>
        public override void exit()
        {
            mBase.clearAll();

            mMenuRenderer.Dispose();
            mMenuRenderer = null;

            mMenu = null;
            mSpriteBatch.Dispose();
        }

        public override void loadResources(GraphicsDevice d, ContentManager c)
        {
            mThumbsUp = c.Load<Texture2D>("Textures/thumbsup");
        }

        /// <summary>
        /// The renderer is disposed while this screen is covered, and regainedTop rebuilds it.
        /// </summary>
        public override void beingStacked()
        {
            mOnTop = false;
            mMenuRenderer.Dispose();
            mMenuRenderer = null;
        }

        /// <summary>
        /// Whatever the dialog answer, the preview is forced to reload and the renderer is
        /// recreated with mCurrentLevel selected.
        /// </summary>
        public override void regainedTop()
        {
            // we're on top again, so we probably just came back from a delete prompt.
            if (mDeleting)
            {
                // Only a Yes answer deletes, and only while the file still exists; otherwise the
                // menu item stays.
                if (Screen_DialogBox.Result == Screen_DialogBox.DialogResult.Yes)
                {
                    // Only the user folder is used, since only items with id 500 or more can open
                    // the dialog.
                    string fileToDelete = StorageManager.Path + ((mMultiplayer) ? "/Levels/Multiplayer/" : "/Levels/") + mCurrentLevel.Name;
                    if (File.Exists(fileToDelete))
                    {
                        File.Delete(fileToDelete);
                        mMenu.removeChild(mCurrentLevel);
                        // After removal the first item becomes the selection, and the forced
                        // reload below previews it.
                        mCurrentLevel = mMenu.getChildAt(0);
                    }
                }

                mDeleting = false;
            }

            mOnTop = true;
            mForceLoad = true;
            showMenu(mCurrentLevel);
        }

        /// <summary>
        /// With input allowed, this keeps the preview in step with the selection and watches for
        /// the delete button. With input blocked, nothing is updated.
        /// </summary>
        public override bool update(float elapsedSec, bool allowInput)
        {
            if (allowInput)
            {
                // see if we're currently looking at the correct level!
                if (mCurrentLevel != mMenuRenderer.CurrentSelection || mForceLoad)
                {
                    // nope?  do a bit of delay to allow the user to fly through the menus without a pause on each one..
                    if (mForceLoad == false && mLoadDelay < 0.5f)
                    {
                        mLoadDelay += elapsedSec;
                    }
                    else
                    {
                        // The world is cleared and rebuilt before the new level file is read into
                        // it.
                        mForceLoad = false;
                        mCurrentLevel = mMenuRenderer.CurrentSelection;
                        mBase.clearAll();
                        mBase.initWorld();

                        // if this is NOT a custom level, then it's located in the BUILT-IN levels folder.
                        string fullPath;
                        // Example: an item with id 103 loads from the built-in Content folder, and
                        // one with id 501 loads from the user storage folder.
                        if (mMenuRenderer.CurrentSelection.MenuID < 500)
                        {
                            fullPath = FileFinder.getFullPathTo((mMultiplayer ? "Content/Levels/Multiplayer/" : "Content/Levels/") + mCurrentLevel.Name);
                        }
                        else
                        {
                            // custom level.  find in user dir.
                            fullPath = StorageManager.Path + ((mMultiplayer) ? "/Levels/Multiplayer/" : "/Levels/") + mCurrentLevel.Name;
                        }

                        mBase.loadLevel(fullPath);

                        // The box starts at the origin, so the framed area always includes (0,0)
                        // as well as each gymnast's hit zone and every prop hit zone.
                        Vector2 min = Vector2.Zero;
                        Vector2 max = Vector2.Zero;
                        foreach (Gymnast g in mBase.Gymnasts)
                        {
                            AABB zone = g.getHitZone();
                            expandToInclude(ref min, ref max, ref zone);
                        }

                        foreach (PhysicsProp p in mBase.Props)
                        {
                            List<AABB> zones = p.getHitZones();
                            for (int i = 0; i < zones.Count; i++)
                            {
                                AABB zone = zones[i];

                                expandToInclude(ref min, ref max, ref zone);
                            }
                        }

                        // Example: zones spanning x from -2 to 6 and y from -1 to 3 give a width
                        // of 8 * 1.2 = 9.6 and a height of 4 * 1.2 = 4.8 times AspectRatio. The
                        // view takes the larger of the two, and the width never drops below 3.
                        float width = Math.Max((max.X - min.X) * 1.2f, 3f);
                        float height = (max.Y - min.Y) * 1.2f * ScreenCoord.AspectRatio;

                        mBase.ViewGoalWidth = Math.Max(width, height);
                        // Centre of that box, (2, 1) in the example.
                        mBase.CamGoalPos = min + ((max - min) / 2.0f);

                        string levelName = System.IO.Path.GetFileNameWithoutExtension(mCurrentLevel.Name);
                        // A level with no record clears the badge data left by the previous
                        // preview.
                        if (levelName != null && LevelRecords.Records.ContainsKey(levelName))
                        {
                            mLevelRecord = LevelRecords.Records[levelName];
                        }
                        else
                        {
                            mLevelRecord = null;
                        }
                    }

                    // This is updated on every frame the selection differs, even while the load is
                    // still delayed, so the delete hint follows the highlight at once.
                    mDeleteOK = (mMenuRenderer.CurrentSelection.MenuID >= 500);
                }

                DorsalixPadState pad = InputManager.getPadState(PlayerIndex.One);
                // Edge detection: the button is pressed now and was released on the previous input
                // frame.
                if (pad.Buttons.LeftShoulder == ButtonState.Pressed && mOldPad.Buttons.LeftShoulder == ButtonState.Released && mDeleteOK)
                {
                    // The level asked about is the one regainedTop deletes, even when its preview
                    // has not loaded yet.
                    mCurrentLevel = mMenuRenderer.CurrentSelection;
                    Screen_DialogBox.Question = TextManager.getString("Menus-LevelSelectDeleteConfirmation");
                    // Preset to No, so a dialog closed without a Yes changes nothing.
                    Screen_DialogBox.Result = Screen_DialogBox.DialogResult.No;
                    Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.YesNo;
                    ScreenManager.pushScreen(Screen_DialogBox.Instance, mBase.Device, mBase.Content);
                    // regainedTop reads this once the dialog screen is removed.
                    mDeleting = true;
                }

                // Stored on every input frame so the next frame can detect a fresh press.
                mOldPad = pad;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Grows the box component-wise to cover the other box; it never shrinks.
        /// </summary>
        private void expandToInclude(ref Vector2 currentMin, ref Vector2 currentMax, ref AABB other)
        {
            currentMin = new Vector2(Math.Min(currentMin.X, other.Min.X), Math.Min(currentMin.Y, other.Min.Y));
            currentMax = new Vector2(Math.Max(currentMax.X, other.Max.X), Math.Max(currentMax.Y, other.Max.Y));
        }

        /// <summary>
        /// Draws the overlay on top of the preview: completion status always, goal lines only while
        /// on top, and the delete hint for user levels.
        /// </summary>
        public override void draw(GraphicsDevice device)
        {
            mSpriteBatch.Begin();

            SpriteFont letterFont = SpriteFontManager.getFont(TextManager.getString("Font"));

            // A record gives the complete text in goldenrod and a large thumbs-up; without one,
            // the incomplete text is drawn in black.
            mSpriteBatch.DrawString(letterFont, TextManager.getString((mLevelRecord != null) ? "Menus-LevelSelectComplete" : "Menus-LevelSelectIncomplete"),
                (new ScreenCoord(0.65f, 0.15f)).toScreen(), (mLevelRecord != null) ? Color.Goldenrod : Color.Black, 0f, Vector2.Zero,
                ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);

            if(mLevelRecord != null)
            {
                mSpriteBatch.Draw(mThumbsUp, (new ScreenCoord(0.78f, 0.13f)).toScreen(), null, Color.White, 0f, Vector2.Zero, 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);    
            }

            // Each goal gets a small thumbs-up when the record meets it: a finish time at or under
            // the goal time, a best score at or over the goal score, and releases at or under the
            // goal.
            if (mOnTop)
            {
                mSpriteBatch.DrawString(letterFont, TextManager.getString("Menus-LevelSelectGoalTime"), (new ScreenCoord(0.65f, 0.22f)).toScreen(), Color.Black, 0f, Vector2.Zero, 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
                mSpriteBatch.DrawString(letterFont, MathHelpers.timeSpanToString(mBase.GoalTime), (new ScreenCoord(0.7f, 0.25f)).toScreen(), Color.Red, 0f, Vector2.Zero, 1f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
                if (mLevelRecord != null && mLevelRecord.mFinishTime <= mBase.GoalTime)
                {
                    mSpriteBatch.Draw(mThumbsUp, (new ScreenCoord(0.78f, 0.25f)).toScreen(), null, Color.White, 0f, Vector2.Zero, 0.5f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);    
                }

                mSpriteBatch.DrawString(letterFont, TextManager.getString("Menus-LevelSelectGoalScore"), (new ScreenCoord(0.65f, 0.3f)).toScreen(), Color.Black, 0f, Vector2.Zero, 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
                mSpriteBatch.DrawString(letterFont, mBase.GoalScore.ToString(), (new ScreenCoord(0.71f, 0.33f)).toScreen(), Color.Red, 0f, Vector2.Zero, 1f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
                if (mLevelRecord != null && mLevelRecord.mBestScore >= mBase.GoalScore)
                {
                    mSpriteBatch.Draw(mThumbsUp, (new ScreenCoord(0.78f, 0.33f)).toScreen(), null, Color.White, 0f, Vector2.Zero, 0.5f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
                }

                mSpriteBatch.DrawString(letterFont, TextManager.getString("Menus-LevelSelectGoalReleases"), (new ScreenCoord(0.65f, 0.38f)).toScreen(), Color.Black, 0f, Vector2.Zero, 0.8f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
                mSpriteBatch.DrawString(letterFont, mBase.GoalReleases.ToString(), (new ScreenCoord(0.74f, 0.41f)).toScreen(), Color.Red, 0f, Vector2.Zero, 1f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
                // Example: a goal of 3 releases and a record of 2 earns the badge, while a record
                // of 4 does not.
                if (mLevelRecord != null && mLevelRecord.mMinReleases <= mBase.GoalReleases)
                {
                    mSpriteBatch.Draw(mThumbsUp, (new ScreenCoord(0.78f, 0.41f)).toScreen(), null, Color.White, 0f, Vector2.Zero, 0.5f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
                }
            }

            if (mDeleteOK)
            {
                // draw the "left-shoulder delete"?
                SpriteFont buttonFont = SpriteFontManager.getFont("buttons");
                mSpriteBatch.DrawString(buttonFont, "*", (new ScreenCoord(0.75f, 0.8f, 0f, -5f)).toScreen(), Color.White, 0f, Vector2.Zero, 0.25f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
                mSpriteBatch.DrawString(letterFont, TextManager.getString("Menus-LevelSelectDeleteLevel"), (new ScreenCoord(0.8f, 0.8f)).toScreen(), Color.Black, 0f, Vector2.Zero, 1f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 0f);
            }

            mSpriteBatch.End();
        }

        /// <summary>
        /// Cancel returns to character select. OK stores the chosen level's full path in
        /// SelectedLevel and moves on. Both pass along the same Screen_Base.
        /// </summary>
        private void menuClick(Menu m, Menu.Navigation nav)
        {
            SoundManager.Play("CLICK");
            if (nav == Menu.Navigation.Cancel)
            {
                Screen_CharacterSelect chSel = new Screen_CharacterSelect();
                chSel.Base = mBase;
                ScreenManager.swapScreen(chSel, mBase.Device, mBase.Content);
            }
            else if (nav == Menu.Navigation.OK)
            {
                // if this is NOT a custom level, then it's located in the BUILT-IN levels folder.
                string fullPath;
                // The folder is chosen from the renderer's current selection id, while the file
                // name comes from the clicked item m.
                if (mMenuRenderer.CurrentSelection.MenuID < 500)
                {
                    fullPath = FileFinder.getFullPathTo((mMultiplayer ? "Content/Levels/Multiplayer/" : "Content/Levels/") + m.Name);
                }
                else
                {
                    // custom level.  find in user dir.
                    fullPath = StorageManager.Path + ((mMultiplayer) ? "/Levels/Multiplayer/" : "/Levels/") + m.Name;
                }

                // A full path is stored here, and enter reduces it to a file name when matching
                // items on a later visit.
                GameSettings.setSetting("SelectedLevel", fullPath);

                // go to the highscore screen, which has our In Game menu on top.
                Screen_HighBar hb = new Screen_HighBar();
                hb.Base = mBase;
                ScreenManager.swapScreen(hb, mBase.Device, mBase.Content);
            }
        }

        /// <summary>
        /// Resetting the delay makes the preview wait another 0.5 s after each move, so scrolling
        /// past items does not load each one.
        /// </summary>
        private void menuMove(Menu m, Menu.Navigation nav)
        {
            SoundManager.Play("SWITCH");
            mLoadDelay = 0f;
        }
    }
}
