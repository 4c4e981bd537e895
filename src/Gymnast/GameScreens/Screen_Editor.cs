/*
 * Runs an in-game level editor on top of a shared Screen_Base that holds the physics world, the
 * camera and the level's gymnasts and props. Each update reads pad one and the cursor. A click on
 * empty space opens the add menu, a click on an object selects it and opens the edit menu, and a
 * click while something is selected drops it. Menu callbacks do the actual work: menuClick
 * creates, deletes, moves, rotates, saves, loads and tests, and menuModifyClick edits slider and
 * bamboo bar settings. Base must be set before loadResources and enter, and enter must load the
 * menus before update or any menu call runs. Test saves the scene to a temporary file, and enter
 * reloads that file when the game mode is "BackFromTest".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorsalix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Dorsalix.MenuSystem;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace Gymnast.GameScreens
{
    class Screen_Editor : GameScreen
    {
        /// <summary>
        /// Pairs a scene object with a type tag, so later code knows which cast to use. Gymnast
        /// entries come from mBase.Gymnasts and are cast to Gymnast. Wall entries are cast to Wall
        /// while moving. Every other entry is cast to PhysicsProp.
        /// </summary>
        private class EditableObject
        {
            /// <summary>
            /// objectUnderCursor sets these tags from prop.getName() strings. Gymnast is used only
            /// for entries taken from mBase.Gymnasts.
            /// </summary>
            public enum ObjectType
            {
                Bar,
                HighBar,
                SliderBar,
                SpringBar,
                Mat,
                Trapeze,
                FerrisWheel,
                Wall,
                BambooBar,
                Gymnast,
            }
            public ObjectType objType;
            /// <summary>
            /// Untyped reference to the live object in mBase's lists; objType decides the cast.
            /// </summary>
            public object obj;
            /// <summary>
            /// Set only for walls: the position of the hit zone in the wall's getHitZones() list.
            /// Moving passes it to Wall.setPosition so that part is dragged. A wall added through
            /// menu 29 starts with zone 1.
            /// </summary>
            public int zoneIndex;
        }

        /// <summary>
        /// Shared world, camera and level state; set through the Base property and used by nearly
        /// every method here.
        /// </summary>
        Screen_Base mBase;
        /// <summary>
        /// Created in loadResources; its Position is in screen pixels, and cursorToWorld turns it
        /// into world units.
        /// </summary>
        Cursor mCursor;

        /// <summary>
        /// Root of the tree loaded from Editor.menu. Submenus and value items are fetched from it
        /// by numeric ID.
        /// </summary>
        Menu mMenu;
        Menu mFileMenu;
        Menu mAddMenu;
        Menu mEditMenu;
        /// <summary>
        /// Loaded from their own files. initModifyMenu copies their children under node 35 of the
        /// edit menu for the matching bar type.
        /// </summary>
        Menu mModifySliderMenu;
        Menu mModifyBambooMenu;
        /// <summary>
        /// A new one is built by each showMenu and disposed by hideMenu. Non-null means a menu is
        /// on screen, and update checks this to turn off edge panning.
        /// </summary>
        DefaultMenuRenderer mMenuRenderer;

        /// <summary>
        /// While true, the cursor is not updated and clicks are ignored.
        /// </summary>
        bool mMenuVisible;

        /// <summary>
        /// Toggled by menu 18. When true, placed and moved objects round to the nearest 0.25 world
        /// units.
        /// </summary>
        bool mSnapToGrid = true;

        /// <summary>
        /// The previous frame's pad, used for Start/Y rising-edge detection.
        /// </summary>
        DorsalixPadState mOldPad;
        /// <summary>
        /// The previous click. menuClick and enter set it to true so a press that is still held
        /// does not count as a new click.
        /// </summary>
        bool mOldClick;

        EditableObject mSelectedObject;

        /// <summary>
        /// Whether draw outlines mHilightAABB; only set while nothing is selected.
        /// </summary>
        bool mHilightOn;
        FarseerGames.FarseerPhysics.Collisions.AABB mHilightAABB;

        /// <summary>
        /// Move and rotate modes for mSelectedObject. Both end when the next fresh click clears the
        /// selection.
        /// </summary>
        bool mMoving;
        bool mRotating;
        /// <summary>
        /// Object position minus the unsnapped cursor, taken when a move starts, so the object
        /// keeps its grab point instead of jumping to the cursor.
        /// </summary>
        Vector2 mMoveOffset = Vector2.Zero;

        public Screen_Editor() { }

        // Overloaded functions //
        public override bool update(float elapsedSec, bool allowInput)
        {
            if (allowInput)
            {
                // While moving, the stick is read with independent-axis dead zones; otherwise a
                // circular dead zone is used.
                DorsalixPadState pad = InputManager.getPadState(PlayerIndex.One, mMoving ? GamePadDeadZone.IndependentAxes : GamePadDeadZone.Circular);

                // behold, the mighty if...
                if (((pad.Buttons.Start == ButtonState.Pressed) && (mOldPad.Buttons.Start != ButtonState.Pressed))
                 || ((pad.Buttons.Y == ButtonState.Pressed) && (mOldPad.Buttons.Y != ButtonState.Pressed)))
                {
                    // Start or Y opens the file menu on a fresh press, or closes whatever menu is
                    // open.
                    if (!mMenuVisible)
                    {
                        showMenu(mFileMenu);
                    }
                    else
                    {
                        hideMenu();
                    }
                }

                // Stays false while a menu is open, so menu navigation never reaches the pick
                // logic below.
                bool click = false;
                // Saved so rotate mode can put the cursor back: while rotating, the cursor stays
                // where the rotation began.
                Vector2 oldScreenPos = mCursor.Position;
                if (!mMenuVisible)
                {
                    click = mCursor.update(elapsedSec);
                }
                if (mRotating)
                {
                    mCursor.Position = oldScreenPos;
                }
                // Acts only on the frame the click starts and only with no menu open.
                if (click && !mOldClick && !mMenuVisible)
                {
                    // Any click with a selection drops it and ends move and rotate modes, which
                    // leaves the object where it is.
                    if (mSelectedObject != null)
                    {
                        mSelectedObject = null;
                        mMoving = mRotating = false;
                    }
                    else
                    {
                        // check for an object at the cursor location //
                        EditableObject tempObject = objectUnderCursor();
                        // Empty space opens the add menu; new objects are placed at the cursor by
                        // the menuClick add cases.
                        if (tempObject == null)
                        {
                            showMenu(mAddMenu);
                        }
                        else
                        {
                            // The selection is set before initModifyMenu, which reads its type and
                            // values.
                            mSelectedObject = tempObject;
                            initModifyMenu();
                            showMenu(mEditMenu);
                        }
                    }
                }

                // Runs every frame while moving. Example: cursor (1.1, 2.0) plus offset (0.3, 0)
                // gives (1.4, 2.0), which snaps to (1.5, 2.0). Walls ignore mMoveOffset and follow
                // the cursor directly, snapped, for the stored zone.
                if (mMoving && mSelectedObject != null)
                {
                    if (mSelectedObject.objType == EditableObject.ObjectType.Gymnast)
                    {
                        ((Gymnast)mSelectedObject.obj).reset(worldToWorld(cursorToWorld(false) + mMoveOffset, mSnapToGrid));
                    }
                    else if (mSelectedObject.objType == EditableObject.ObjectType.Wall)
                    {
                        ((Wall)mSelectedObject.obj).setPosition(cursorToWorld(mSnapToGrid), mSelectedObject.zoneIndex);
                    }
                    else
                    {
                        ((PhysicsProp)mSelectedObject.obj).setPosition(worldToWorld(cursorToWorld(false) + mMoveOffset, mSnapToGrid));
                    }
                }
                if (mRotating && (mSelectedObject != null))
                {
                    // Turns the left stick direction into an angle offset by a quarter turn. The
                    // angle is then truncated to a multiple of pi/8 (22.5 degrees). Example: 0.5
                    // rad / 0.3927 = 1.27, cast to 1, giving 0.3927 rad.
                    float angle = (float)Math.Atan2(pad.ThumbSticks.Left.Y, pad.ThumbSticks.Left.X);
                    angle += MathHelper.PiOver2;
                    angle = MathHelpers.normalizeAngle(angle);
                    int i = (int)(angle / (MathHelper.PiOver4 / 2f));
                    angle = i * (MathHelper.PiOver4 / 2f);
                    // The angle is applied only when the stick is pushed past 0.85, so letting it
                    // spring back does not change the angle. Gymnasts and high bars are never
                    // rotated here.
                    if ((mSelectedObject.objType != EditableObject.ObjectType.Gymnast)
                        && (mSelectedObject.objType != EditableObject.ObjectType.HighBar)
                        && (pad.ThumbSticks.Left.Length() > 0.85f))
                    {
                        ((PhysicsProp)mSelectedObject.obj).setAngle(angle);
                    }
                }

                // Hover outline is shown only when nothing is selected. With a selection it is
                // switched off once and stays off.
                if (mSelectedObject == null)
                {
                    if (hilightUnderCursor(ref mHilightAABB))
                    {
                        mHilightOn = true;
                    }
                    else
                    {
                        mHilightOn = false;
                    }
                }
                else
                {
                    if (mHilightOn)
                    {
                        mHilightOn = false;
                    }
                }

                // Left trigger widens the view and right trigger narrows it, by up to 0.5 world
                // units per frame (not scaled by elapsedSec). The width is clamped to 3..30.
                // Example: width 10 with the left trigger fully pulled becomes 10.5.
                float triggerDelta = pad.Triggers.Left - pad.Triggers.Right;
                if (triggerDelta != 0f)
                {
                    mBase.ViewGoalWidth = MathHelpers.clipToLimits(mBase.ViewGoalWidth + (triggerDelta * 0.5f), 3f, 30f);
                }

                // Right stick pans 0.1 units per frame at full tilt; deflections of 0.1 or less
                // count as zero.
                Vector2 camDelta = (pad.ThumbSticks.Right.Length() > 0.1f) ? pad.ThumbSticks.Right * 0.1f : Vector2.Zero;
                // Edge panning runs only with the stick idle, no move or rotate in progress and no
                // menu renderer alive.
                if ((camDelta.Length() < 0.001f) && !mMoving && !mRotating && (mMenuRenderer == null))
                {
                    Vector2 cursorFraction = mCursor.Position / ScreenCoord.ScreenResolution;
                    // Within 10% of an edge, the pan speed grows in a straight line up to 0.05 at
                    // the very edge. Example: cursorFraction.X = 0.05 gives -(1 - 0.5) * 0.05 = -0.025.
                    // Y is flipped because screen Y runs down and world Y runs up.
                    if (cursorFraction.X < 0.1f)
                    {
                        camDelta.X = -(1f - (cursorFraction.X * 10f)) * 0.05f;
                    }
                    if (cursorFraction.X > 0.9f)
                    {
                        camDelta.X = (1f - ((1f - cursorFraction.X) * 10f)) * 0.05f;
                    }
                    // Top edge example: cursorFraction.Y = 0.02 gives (1 - 0.2) * 0.05 = 0.04
                    // upward in world terms.
                    if (cursorFraction.Y < 0.1f)
                    {
                        camDelta.Y = (1f - (cursorFraction.Y * 10f)) * 0.05f;
                    }
                    if (cursorFraction.Y > 0.9f)
                    {
                        camDelta.Y = -(1f - ((1f - cursorFraction.Y) * 10f)) * 0.05f;
                    }
                }
                // The camera goal is clamped to the box from (-50, -20) to (50, 50), so panning
                // stops at those limits.
                if (camDelta.Length() > 0.001f)
                {
                    Vector2 finalPos = mBase.CamGoalPos + camDelta;
                    MathHelpers.clipToLimits(ref finalPos, new Vector2(-50f, -20f), new Vector2(50f, 50f));
                    mBase.CamGoalPos = finalPos;
                }

                // Stored only on frames with input allowed. With input off, the previous values
                // remain for the next allowed frame.
                mOldClick = click;
                mOldPad = pad;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds node 35 of the edit menu for the selected object. Slider bars get the slider
        /// items and bamboo bars get the bamboo items. Any other type leaves node 35 empty. The
        /// value items are then filled from the selected bar, so the menu opens showing its current
        /// settings, and edits return through menuModifyClick.
        /// </summary>
        private void initModifyMenu()
        {
            mMenu.findMenu(35).clearChildren();

            if (mSelectedObject.objType == EditableObject.ObjectType.SliderBar)
            {
                for (int ii = 0; ii < mModifySliderMenu.ChildCount; ii++)
                {
                    mMenu.findMenu(35).addChild(mModifySliderMenu.getChildAt(ii));
                }
                SliderBar bar = (SliderBar)mSelectedObject.obj;
                ((Menu_Value)mModifySliderMenu.findMenu(80)).Value = bar.Period;
                ((Menu_Value)mModifySliderMenu.findMenu(81)).Value = bar.Start;
            }
            else if (mSelectedObject.objType == EditableObject.ObjectType.BambooBar)
            {
                for (int ii = 0; ii < mModifyBambooMenu.ChildCount; ii++)
                {
                    mMenu.findMenu(35).addChild(mModifyBambooMenu.getChildAt(ii));
                }
                BambooBar bar = (BambooBar)mSelectedObject.obj;
                ((Menu_Value)mModifyBambooMenu.findMenu(90)).Value = bar.Stiffness;
            }
        }

        /// <summary>
        /// Draws the hover outline in red around the AABB centre, then the cursor, so the cursor
        /// sits on top.
        /// </summary>
        public override void draw(GraphicsDevice device)
        {
            Matrix viewProj = mBase.View * mBase.Projection;

            if (mHilightOn)
            {
                PrimitiveViewer.drawRectOutline(mBase.DebugEffect, mBase.Device, mHilightAABB.GetCenter(), 0f, new Vector2(mHilightAABB.Width, mHilightAABB.Height), Color.Red);
            }

            mCursor.draw(ref viewProj, mBase.Device);
        }

        /// <summary>
        /// Needs mBase already set, because it loads the cursor texture through mBase.Content.
        /// </summary>
        public override void loadResources(GraphicsDevice d, ContentManager c)
        {
            mCursor = new Cursor("Textures/cursor", mBase.Content);
        }
        /// <summary>
        /// Resets the world, loads the three menu files and seeds input state. When returning from
        /// a test run, it also restores the tested scene.
        /// </summary>
        public override void enter(GraphicsDevice d, ContentManager c)
        {
            mBase.initWorld();

            Menu.Navigation[] nav = new Menu.Navigation[6];
            nav[0] = Menu.Navigation.OK;
            nav[1] = Menu.Navigation.Cancel;
            nav[2] = Menu.Navigation.Left;
            nav[3] = Menu.Navigation.Right;
            nav[5] = Menu.Navigation.Down;
            mMenu = XMLMenuLoader.loadFromXML(FileFinder.getFullPathTo("Content/Menus/Editor.menu"), menuClick, nav);
            // IDs 2, 21 and 32 are the file, add and edit submenus that showMenu selects.
            mFileMenu = mMenu.findMenu(2);
            mAddMenu = mMenu.findMenu(21);
            mEditMenu = mMenu.findMenu(32);
            mModifySliderMenu = XMLMenuLoader.loadFromXML(FileFinder.getFullPathTo("Content/Menus/Modify_Slider.menu"), menuModifyClick, nav);
            mModifyBambooMenu = XMLMenuLoader.loadFromXML(FileFinder.getFullPathTo("Content/Menus/Modify_Bamboo.menu"), menuModifyClick, nav);

            // Seeds the previous pad, so a button held on entry is not read as a fresh press.
            mOldPad = InputManager.getPadState(PlayerIndex.One);

            // check game mode //
            string gameMode = (string)GameSettings.getSetting("GameMode").setting;
            // Restores what Test (case 99) saved: the temporary level, camera goal, view width and
            // save name. The mode is then set back to "Editor", so a later enter skips this
            // restore.
            if (gameMode == "BackFromTest")
            {
                string tempFName = StorageManager.Path + "/Levels/_temp.tmp";
                mBase.loadLevel(tempFName);
                GameSettings.setSetting("GameMode", "Editor");
                mBase.CamGoalPos = (Vector2)GameSettings.getSetting("EditorCamPos").setting;
                mBase.ViewGoalWidth = (float)GameSettings.getSetting("EditorViewWidth").setting;
                ((Menu_TextInput)mMenu.findMenu(12)).Text = (string)GameSettings.getSetting("EditorSaveFile").setting;
            }

            // Treats the cursor as already clicked, so a held press from the previous screen does
            // not open a menu at once.
            mOldClick = true;
            mBase.PauseMusic();
            mBase.DrawHUD = false;
        }
        /// <summary>
        /// Disposes the menu renderer and clears every level object from mBase.
        /// </summary>
        public override void exit()
        {
            mMenuRenderer.Dispose();
            mMenuRenderer = null;
            mBase.clearAll();
        }

        public Screen_Base Base
        {
            get { return mBase; }
            set { mBase = value; }
        }

        /// <summary>
        /// Builds a new renderer for the whole mMenu tree and selects m in it, so every submenu
        /// shares one renderer and colour scheme. Each time any menu opens, the slider period (49)
        /// is reset to 3 and the slider offset (499) to 0.
        /// </summary>
        private void showMenu(Menu m)
        {
            mMenuRenderer = new DefaultMenuRenderer(ScreenManager.Game, mBase.Device);
            mMenuRenderer.MyMenu = mMenu;
            mMenuRenderer.Font = SpriteFontManager.getFont(TextManager.getString("Font"));
            mMenuRenderer.UpperLeft = ScreenCoord.toScreen(new ScreenCoord(0.2f, 0.2f));

            mMenuRenderer.ColorTitleBG = Color.Black;
            mMenuRenderer.ColorTitleText = new Color(0, 230, 16);

            mMenuRenderer.ColorUnselectedBG = new Color(220, 240, 220);
            mMenuRenderer.ColorUnselectedText = new Color(3, 126, 12);

            mMenuRenderer.ColorSelectedBG = new Color(0, 230, 16);
            mMenuRenderer.ColorSelectedText = Color.Black;

            mMenuRenderer.setSelectedMenu(m);

            ((Menu_Value)mMenu.findMenu(49)).Value = 3f;
            ((Menu_Value)mMenu.findMenu(499)).Value = 0f;

            mMenuVisible = true;

            SoundManager.Play("CLICK");
        }
        /// <summary>
        /// Disposes and clears the renderer, so update may edge-pan again and accept clicks.
        /// </summary>
        private void hideMenu()
        {
            mMenuRenderer.Dispose();
            mMenuRenderer = null;
            mMenuVisible = false;
            SoundManager.Play("CLICK");
        }

        /// <summary>
        /// Handles every event from Editor.menu and from the level drop list, switching on the
        /// item's MenuID and the navigation event. Most cases act on OK and close the menu on
        /// Cancel. Drop-list items have IDs of 200 and up. All add cases place at cursorToWorld,
        /// which uses the snap setting.
        /// </summary>
        public void menuClick(Menu m, Menu.Navigation nav)
        {
            if ((nav == Menu.Navigation.Up) || (nav == Menu.Navigation.Down))
            {
                SoundManager.Play("SWITCH");
            }

            switch (m.MenuID)
            {
            case 1:
                if (nav == Menu.Navigation.Cancel)
                {
                    hideMenu();
                }
                break;
            case 2:
                // OK on the file menu rebuilds drop list 3 from scratch, so repeated opens do not
                // duplicate entries. Item IDs start at 200 for built-in levels, 400 for built-in
                // multiplayer levels, 600 for user levels and 800 for user multiplayer levels.
                // Case 4 maps each ID back to its folder by these ranges.
                if (nav == Menu.Navigation.OK)
                {
                    Menu_DropList dl = (Menu_DropList)mMenu.findMenu(3);
                    dl.clearDropItems();

                    DirectoryInfo dir = new DirectoryInfo(FileFinder.getFullPathTo("Content/Levels"));
                    FileInfo[] files = dir.GetFiles("*.lvl");
                    int nextID = 200;
                    foreach (var item in files)
                    {
                        Menu_DropList.DropItem di = new Menu_DropList.DropItem();
                        di.name = item.Name;
                        di.id = nextID++;
                        dl.addDropItem(di, menuClick, Menu.Navigation.OK);
                        dl.getChildAt(dl.ChildCount - 1).Tooltip = "Modified on " + item.LastWriteTime.ToShortDateString();
                        dl.getChildAt(dl.ChildCount - 1).addEvent(menuMove, Menu.Navigation.Up);
                        dl.getChildAt(dl.ChildCount - 1).addEvent(menuMove, Menu.Navigation.Down);
                    }

                    dir = new DirectoryInfo(FileFinder.getFullPathTo("Content/Levels/Multiplayer"));
                    files = dir.GetFiles("*.lvl");
                    nextID = 400;
                    foreach (var item in files)
                    {
                        Menu_DropList.DropItem di = new Menu_DropList.DropItem();
                        di.name = item.Name;
                        di.id = nextID++;
                        dl.addDropItem(di, menuClick, Menu.Navigation.OK);
                        dl.getChildAt(dl.ChildCount - 1).Tooltip = "Modified on " + item.LastWriteTime.ToShortDateString();
                        dl.getChildAt(dl.ChildCount - 1).addEvent(menuMove, Menu.Navigation.Up);
                        dl.getChildAt(dl.ChildCount - 1).addEvent(menuMove, Menu.Navigation.Down);
                    }

                    // The user folders are created when missing, because DirectoryInfo.GetFiles
                    // throws on a missing directory.
                    if (!Directory.Exists(StorageManager.Path + "/Levels"))
                    {
                        Directory.CreateDirectory(StorageManager.Path + "/Levels");
                    }

                    dir = new DirectoryInfo(StorageManager.Path + "/Levels");
                    files = dir.GetFiles("*.lvl");
                    nextID = 600;
                    foreach (var item in files)
                    {
                        Menu_DropList.DropItem di = new Menu_DropList.DropItem();
                        di.name = item.Name;
                        di.id = nextID++;
                        dl.addDropItem(di, menuClick, Menu.Navigation.OK);
                        dl.getChildAt(dl.ChildCount - 1).Tooltip = "Modified on " + item.LastWriteTime.ToShortDateString();
                    }

                    if (!Directory.Exists(StorageManager.Path + "/Levels/Multiplayer"))
                    {
                        Directory.CreateDirectory(StorageManager.Path + "/Levels/Multiplayer");
                    }

                    dir = new DirectoryInfo(StorageManager.Path + "/Levels/Multiplayer");
                    files = dir.GetFiles("*.lvl");
                    nextID = 800;
                    foreach (var item in files)
                    {
                        Menu_DropList.DropItem di = new Menu_DropList.DropItem();
                        di.name = item.Name;
                        di.id = nextID++;
                        dl.addDropItem(di, menuClick, Menu.Navigation.OK);
                        dl.getChildAt(dl.ChildCount - 1).Tooltip = "Modified on " + item.LastWriteTime.ToShortDateString();
                    }
                }
                else if (nav == Menu.Navigation.Cancel)
                {
                    hideMenu();
                }
                break;
            case 4:     // "Accept"
                if (nav == Menu.Navigation.OK)
                {
                    // The scene is cleared before the selection is checked, so an empty or missing
                    // selection plays ERR, leaves an empty world and keeps the menu open.
                    mBase.clearAll();
                    mBase.initWorld();
                    Menu m1 = ((Menu_DropList)mMenu.findMenu(3)).SelectedItem;
                    if (m1 == null)
                    {
                        SoundManager.Play("ERR");
                    }
                    else if (m1.Name.Length <= 0)
                    {
                        SoundManager.Play("ERR");
                    }
                    else
                    {
                        // IDs 200..399 come from Content/Levels, 400..599 from
                        // Content/Levels/Multiplayer and 600..799 from user Levels. Anything else
                        // is read from user Levels/Multiplayer.
                        if (MathHelpers.isInLimits(m1.MenuID, 200, 399))
                        {
                            mBase.loadLevel(FileFinder.getFullPathTo("Content/Levels/" + m1.Name));
                        }
                        else if (MathHelpers.isInLimits(m1.MenuID, 400, 599))
                        {
                            mBase.loadLevel(FileFinder.getFullPathTo("Content/Levels/Multiplayer/" + m1.Name));
                        }
                        else if (MathHelpers.isInLimits(m1.MenuID, 600, 799))
                        {
                            mBase.loadLevel(StorageManager.Path + "/Levels/" + m1.Name);
                        }
                        else
                        {
                            mBase.loadLevel(StorageManager.Path + "/Levels/Multiplayer/" + m1.Name);
                        }
                        ((Menu_TextInput)mMenu.findMenu(12)).Text = Path.GetFileNameWithoutExtension(m1.Name);
                        ((Menu_TimeSpan)mMenu.findMenu(50)).Value = mBase.GoalTime;
                        ((Menu_Value)mMenu.findMenu(51)).Value = mBase.GoalScore;
                        ((Menu_Value)mMenu.findMenu(52)).Value = mBase.GoalReleases;
                        hideMenu();
                    }
                }
                break;
            case 10:     // "Cancel"
                if (nav == Menu.Navigation.Cancel)
                {
                    hideMenu();
                }
                break;
            case 13:    // "Save".
                if (nav == Menu.Navigation.OK)
                {
                    // Saving needs at least one gymnast and a goal bar; each failure shows a
                    // dialog and then closes the menu.
                    if (mBase.Gymnasts.Count == 0)
                    {
                        Screen_DialogBox.Question = "Error! No Gymnast in the scene!";
                        Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.JustOK;
                        ScreenManager.pushScreen(Screen_DialogBox.Instance, mBase.Device, mBase.Content);
                    }
                    else if (mBase.GoalGeom == null)
                    {
                        Screen_DialogBox.Question = "Error! No goal bar set!";
                        Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.JustOK;
                        ScreenManager.pushScreen(Screen_DialogBox.Instance, mBase.Device, mBase.Content);
                    }
                    else
                    {
                        // More than one gymnast makes it a multiplayer level. Example: two
                        // gymnasts and the name "Swing" write StorageManager.Path +
                        // "/Levels/Multiplayer/Swing.lvl".
                        string lvlPath = mBase.Gymnasts.Count > 1 ? "/Levels/Multiplayer" : "/Levels";
                        if (!Directory.Exists(StorageManager.Path + lvlPath))
                        {
                            Directory.CreateDirectory(StorageManager.Path + lvlPath);
                        }
                        string fName = ((Menu_TextInput)mMenu.findMenu(12)).Text;
                        // An empty name plays ERR and breaks out before hideMenu, so the menu
                        // stays open for the name to be typed.
                        if (fName.Length <= 0)
                        {
                            SoundManager.Play("ERR");
                            break;
                        }
                        string fPath = StorageManager.Path + lvlPath + "/" + fName + ".lvl";
                        mBase.saveLevel(fPath);

                        Screen_DialogBox.Question = TextManager.getString("Menus-SaveConfirmed");
                        Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.JustOK;
                        ScreenManager.pushScreen(Screen_DialogBox.Instance, mBase.Device, mBase.Content);
                    }

                    hideMenu();
                }
                break;
            case 14:    // "New"
                if (nav == Menu.Navigation.OK)
                {
                    mBase.clearAll();
                    mBase.initWorld();
                    hideMenu();
                }
                else if (nav == Menu.Navigation.Cancel)
                {
                    hideMenu();
                }
                break;
            case 15:    // "Levels"
                if (nav == Menu.Navigation.OK)
                {
                    // Swaps to the title screen, handing it the same Screen_Base.
                    Screen_Title st = new Screen_Title();
                    st.Base = mBase;
                    ScreenManager.swapScreen(st, mBase.Device, mBase.Content);
                } 
                else if (nav == Menu.Navigation.Cancel)
                {
                    hideMenu();
                }
                break;
            case 16:
                if (nav == Menu.Navigation.OK)
                {
                    // The quit dialog is pushed first, and its QuitConfirmation flag and text
                    // scale are set right after.
                    Screen_DialogBox.Question = TextManager.getString("QuitConf");
                    Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.YesNo;
                    ScreenManager.pushScreen(Screen_DialogBox.Instance, mBase.Device, mBase.Content);
                    Screen_DialogBox.QuitConfirmation = true;
                    Screen_DialogBox.QuestionScale = 1.3f;
                    hideMenu();
                }
                else if (nav == Menu.Navigation.Cancel)
                {
                    hideMenu();
                }
                break;
            case 17:
                if (nav == Menu.Navigation.Cancel)
                {
                    hideMenu();
                }
                break;
            case 18:
                if (nav == Menu.Navigation.OK) 
                {
                    // Reads the toggle's new state from the Menu_Bool that raised the event.
                    mSnapToGrid = ((Menu_Bool)m).Setting;
                    SoundManager.Play("CLICK");
                }
                break;
            case 20:
                if (nav == Menu.Navigation.Cancel)
                {
                    hideMenu();
                }
                break;
            case 21:    // "Add Bar"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    // Each add case builds the object in mBase.World at the cursor, appends it to
                    // mBase.Props and closes the menu.
                    Bar b = new Bar(mBase.World, obPos, 0.05f);
                    mBase.Props.Add(b);
                    hideMenu();
                }
                break;
            case 22:
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    Mat m1 = new Mat(mBase.World, obPos, 0f, new Vector2(0.5f, 0.2f), 4, 0.5f, 0.1f);
                    mBase.Props.Add(m1);
                    hideMenu();
                }
                break;
            case 23:    // "Add Trapeze"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    // The three trapeze cases 23, 41 and 42 differ only in the last argument: 1, 2
                    // or 3.
                    Trapeze t = new Trapeze(mBase.World, obPos, 0f, 0.05f, 1f);
                    mBase.Props.Add(t);
                    hideMenu();
                }
                break;
            case 41:    // "Add Trapeze"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    Trapeze t = new Trapeze(mBase.World, obPos, 0f, 0.05f, 2f);
                    mBase.Props.Add(t);
                    hideMenu();
                }
                break;
            case 42:    // "Add Trapeze"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    Trapeze t = new Trapeze(mBase.World, obPos, 0f, 0.05f, 3f);
                    mBase.Props.Add(t);
                    hideMenu();
                }
                break;
            case 24:    // "Add Gymnast"
                if (nav == Menu.Navigation.OK)
                {
                    // At most four gymnasts. A fifth attempt plays ERR and leaves the menu open.
                    if (mBase.Gymnasts.Count < 4)
                    {
                        Vector2 obPos = cursorToWorld(mSnapToGrid);
                        Gymnast g = new Gymnast(mBase.World, obPos, GymnastTextureSetManager.getSet("Stripes"),
                                                0.4f, 0.1f, mBase.Device, mBase.Content);
                        // New gymnasts get joint bias 0 and softness 1 on every joint.
                        g.setJointBiasAll(0f);
                        g.setJointSoftnessAll(1f);
                        mBase.Gymnasts.Add(g);
                        hideMenu();
                    }
                    else
                    {
                        SoundManager.Play("ERR");
                    }
                }
                break;
            case 25:    // "Add High Bar"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    HighBar h = new HighBar(mBase.World, obPos);
                    mBase.Props.Add(h);
                    hideMenu();
                }
                break;
            case 26:    // "Add Slider Bar"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    float period = ((Menu_Value)mMenu.findMenu(49)).Value;
                    float offset = ((Menu_Value)mMenu.findMenu(499)).Value;
                    // Cases 26, 47 and 48 pass 1, 2 or 3 as the fifth argument. Period and offset
                    // come from items 49 and 499, which showMenu resets to 3 and 0.
                    SliderBar sb = new SliderBar(mBase.World, obPos, 0.05f, 0f, 1f, period, offset);
                    mBase.Props.Add(sb);
                    hideMenu();
                }
                break;
            case 47:    // "Add Slider Bar Slow"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    float period = ((Menu_Value)mMenu.findMenu(49)).Value;
                    float offset = ((Menu_Value)mMenu.findMenu(499)).Value;
                    SliderBar sb = new SliderBar(mBase.World, obPos, 0.05f, 0f, 2f, period, offset);
                    mBase.Props.Add(sb);
                    hideMenu();
                }
                break;
            case 48:    // "Add Slider Bar Fast"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    float period = ((Menu_Value)mMenu.findMenu(49)).Value;
                    float offset = ((Menu_Value)mMenu.findMenu(499)).Value;
                    SliderBar sb = new SliderBar(mBase.World, obPos, 0.05f, 0f, 3f, period, offset);
                    mBase.Props.Add(sb);
                    hideMenu();
                }
                break;
            case 28:    // "Add Ferris Wheel"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    // Cases 28, 43 and 44 differ only in the last argument: 0.5, 1 or 1.5.
                    FerrisWheel w = new FerrisWheel(mBase.World, obPos, 0f, 0.5f);
                    mBase.Props.Add(w);
                    hideMenu();
                }
                break;
            case 43:    // "Add Ferris Wheel Medium"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    FerrisWheel w = new FerrisWheel(mBase.World, obPos, 0f, 1f);
                    mBase.Props.Add(w);
                    hideMenu();
                }
                break;
            case 44:    // "Add Ferris Wheel Large"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    FerrisWheel w = new FerrisWheel(mBase.World, obPos, 0f, 1.5f);
                    mBase.Props.Add(w);
                    hideMenu();
                }
                break;
            case 61:     // "Add Bamboo Bar 6"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    float stiffness = ((Menu_Value)mMenu.findMenu(60)).Value;
                    // Cases 61 and 62 pass 6 or 8 as the fourth argument, with stiffness read from
                    // item 60.
                    BambooBar bar = new BambooBar(mBase.World, obPos, 0.5f, 6, stiffness);
                    mBase.Props.Add(bar);
                    hideMenu();
                }
                break;
            case 62:     // "Add Bamboo Bar 8"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    float stiffness = ((Menu_Value)mMenu.findMenu(60)).Value;
                    BambooBar bar = new BambooBar(mBase.World, obPos, 0.5f, 8, stiffness);
                    mBase.Props.Add(bar);
                    hideMenu();
                }
                break;
            case 29:     // "Mat Wall"
                if (nav == Menu.Navigation.OK)
                {
                    Vector2 obPos = cursorToWorld(mSnapToGrid);
                    Wall m1 = new Wall(mBase.World, obPos, 0.175f);
                    mBase.Props.Add(m1);
                    hideMenu();

                    // move mat wall automatically //
                    mSelectedObject = new EditableObject();
                    mSelectedObject.objType = EditableObject.ObjectType.Wall;
                    mSelectedObject.obj = m1;
                    mSelectedObject.zoneIndex = 1;
                    mMoving = true;
                }
                break;
            case 30:     // "Edit More Cancel"
                if (nav == Menu.Navigation.Cancel)
                {
                    hideMenu();
                }
                break;
            case 31:     // "Delete"
                if (nav == Menu.Navigation.OK)
                {
                    if (mSelectedObject != null)
                    {
                        // The type tag decides which list to remove from. The selection is cleared
                        // afterwards, so no later code touches the removed object.
                        if (mSelectedObject.objType == EditableObject.ObjectType.Gymnast)
                        {
                            mBase.Gymnasts.Remove((Gymnast)mSelectedObject.obj);
                        }
                        else
                        {
                            mBase.Props.Remove((PhysicsProp)mSelectedObject.obj);
                        }
                        mSelectedObject = null;
                        hideMenu();
                    }
                    else
                    {
                        SoundManager.Play("ERR");
                    }
                }
                break;
            case 32:     // "Move" / "Move More"
                if (nav == Menu.Navigation.OK)
                {
                    if (mSelectedObject != null)
                    {
                        mMoving = true;
                        if (mSelectedObject.objType == EditableObject.ObjectType.Gymnast)
                        {
                            // Gymnasts are measured from their torso body and props from
                            // getPosition(). Example: a bar at (2, 1) with the cursor at (1.8,
                            // 1.1) gives an offset of (0.2, -0.1).
                            mMoveOffset = ((Gymnast)mSelectedObject.obj).TorsoBody.Position - cursorToWorld(false);
                        }
                        else
                        {
                            mMoveOffset = ((PhysicsProp)mSelectedObject.obj).getPosition() - cursorToWorld(false);
                        }
                        hideMenu();
                    }
                    else
                    {
                        SoundManager.Play("ERR");
                    }
                }
                break;
            case 33:    // "Rotate"
                if (nav == Menu.Navigation.OK)
                {
                    if (mSelectedObject != null)
                    {
                        // Rotation is then driven by the left stick in update until the next
                        // click.
                        mRotating = true;
                        hideMenu();
                    }
                    else
                    {
                        SoundManager.Play("ERR");
                    }
                }
                break;
            case 34:     // "Point Camera"
                if (nav == Menu.Navigation.OK)
                {
                    // Only props other than mats and walls can become the goal. The geometry under
                    // the cursor is passed to setGoal. For other selections nothing happens and
                    // the menu stays open.
                    if ((mSelectedObject != null) && (mSelectedObject.objType != EditableObject.ObjectType.Gymnast) 
                        && (mSelectedObject.objType != EditableObject.ObjectType.Mat) 
                        && (mSelectedObject.objType != EditableObject.ObjectType.Wall))
                    {
                        PhysicsProp pb = (PhysicsProp)mSelectedObject.obj;
                        mBase.setGoal(pb, pb.getGrabbableGeomIDAt(cursorToWorld(false)));
                        hideMenu();
                    }
                }
                break;
            case 99:     // "Test"
                if (nav == Menu.Navigation.OK)
                {
                    if (mBase.Gymnasts.Count > 0)
                    {
                        // These three settings and the temporary file are what the "BackFromTest"
                        // branch of enter reads back.
                        GameSettings.setSetting("EditorCamPos", mBase.CamGoalPos);
                        GameSettings.setSetting("EditorViewWidth", mBase.ViewGoalWidth);
                        GameSettings.setSetting("EditorSaveFile", ((Menu_TextInput)mMenu.findMenu(12)).Text);

                        string tempFName = StorageManager.Path + "/Levels/_temp.tmp";
                        Directory.CreateDirectory(StorageManager.Path + "/Levels");
                        mBase.saveLevel(tempFName);

                        // The test run uses the "Stripes" character and the temporary level file,
                        // on a Screen_HighBar that shares mBase.
                        GameSettings.setSetting("SelectedCharacter0", "Stripes");
                        GameSettings.setSetting("SelectedLevel", tempFName);
                        Screen_HighBar ss = new Screen_HighBar();
                        ss.Base = mBase;
                        ScreenManager.swapScreen(ss, mBase.Device, mBase.Content);
                    }
                    else
                    {
                        Screen_DialogBox.Question = "Error!  No Gymnast in the scene!";
                        Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.JustOK;
                        ScreenManager.pushScreen(Screen_DialogBox.Instance, mBase.Device, mBase.Content);
                        hideMenu();
                    }
                }
                break;
            case 50:
                // Cases 50 to 52 copy the goal values into mBase on every event from those items,
                // not only on OK.
                mBase.GoalTime = ((Menu_TimeSpan)m).Value;
                break;
            case 51:
                mBase.GoalScore = (int)((Menu_Value)m).Value;
                break;
            case 52:
                mBase.GoalReleases = (int)((Menu_Value)m).Value;
                break;
            default:
                break;
            }

            // Choosing a drop-list level with OK moves the highlight to Accept (item 4), ready to
            // load it.
            if ((m.MenuID >= 200) && (nav == Menu.Navigation.OK))
            {
                mMenuRenderer.setSelectedMenu(mMenu.findMenu(4));
            }

            // Marks the click as already seen, so the press that triggered this menu action does
            // not also count as a scene click in update.
            mOldClick = true;
        }

        /// <summary>
        /// Up/Down handler attached to some drop-list items; it only plays the switch sound.
        /// </summary>
        public void menuMove(Menu m, Menu.Navigation nav)
        {
            SoundManager.Play("SWITCH");
        }

        /// <summary>
        /// Writes an edited value straight into the selected bar. It relies on IDs 80 and 81
        /// existing only in the slider items and 90 only in the bamboo items, which initModifyMenu
        /// adds only for the matching type.
        /// </summary>
        public void menuModifyClick(Menu m, Menu.Navigation nav)
        {
            if ((nav == Menu.Navigation.Left) || (nav == Menu.Navigation.Right))
            {
                SoundManager.Play("SWITCH");
            }
            else if (nav == Menu.Navigation.OK)
            {
                SoundManager.Play("CLICK");
            }

            switch (m.MenuID)
            {
            case 80:
                ((SliderBar)mSelectedObject.obj).Period = ((Menu_Value)m).Value;
                break;
            case 81:
                ((SliderBar)mSelectedObject.obj).Start = ((Menu_Value)m).Value;
                break;
            case 90:
                ((BambooBar)mSelectedObject.obj).Stiffness = ((Menu_Value)m).Value;
                break;
            }
        }

        /// <summary>
        /// Rounds each axis to the nearest 0.25, with halves rounded away from zero, by working on
        /// the absolute value and restoring the sign. Example: -0.3 gives 1.2, floors to 1, stays 1
        /// and returns -0.25; -0.375 gives 1.5, rounds up to 2 and returns -0.5.
        /// </summary>
        private Vector2 worldToWorld(Vector2 pos, bool snapToGrid)
        {
            if (snapToGrid)
            {
                Vector2 sign = new Vector2(Math.Sign(pos.X), Math.Sign(pos.Y));
                Vector2 abs = new Vector2(Math.Abs(pos.X * 4f), Math.Abs(pos.Y * 4f));
                Vector2 floor = new Vector2((float)Math.Floor(abs.X), (float)Math.Floor(abs.Y));
                return new Vector2((abs.X - floor.X >= 0.5f) ? floor.X + 1f : floor.X,
                                    (abs.Y - floor.Y >= 0.5f) ? floor.Y + 1f : floor.Y) * sign / 4f;
            }
            else
            {
                return pos;
            }
        }

        /// <summary>
        /// Maps the cursor pixel's offset from screen centre into world units by scaling with
        /// ViewSize / ScreenSize, flips Y so up is positive, and adds the current CamPos rather
        /// than the goal. Example: screen 1280x720, view 16x9, cursor (960, 360) gives (320, 0) *
        /// 0.0125 = (4, 0) from the camera. Snapping then matches worldToWorld.
        /// </summary>
        private Vector2 cursorToWorld(bool snapToGrid)
        {
            Vector2 newPos = ((mCursor.Position - mBase.ScreenSize / 2f) * (mBase.ViewSize / mBase.ScreenSize));     // screen space offset in world units
            newPos.Y = -newPos.Y;
            newPos = newPos + mBase.CamPos;
            if (snapToGrid)
            {
                Vector2 sign = new Vector2(Math.Sign(newPos.X), Math.Sign(newPos.Y));
                Vector2 abs = new Vector2(Math.Abs(newPos.X * 4f), Math.Abs(newPos.Y * 4f));
                Vector2 floor = new Vector2((float)Math.Floor(abs.X), (float)Math.Floor(abs.Y));
                return new Vector2((abs.X - floor.X >= 0.5f) ? floor.X + 1f : floor.X,
                                    (abs.Y - floor.Y >= 0.5f) ? floor.Y + 1f : floor.Y) * sign / 4f;
            }
            else
            {
                return newPos;
            }
        }

        /// <summary>
        /// Checks gymnasts first, then props in list order, and returns the first zone containing
        /// the cursor. outAABB is left untouched when nothing is hit.
        /// </summary>
        private bool hilightUnderCursor(ref FarseerGames.FarseerPhysics.Collisions.AABB outAABB)
        {
            Vector2 pos = cursorToWorld(false);

            foreach (var gymnast in mBase.Gymnasts)
            {
                if (gymnast.getHitZone().Contains(ref pos))
                {
                    outAABB = gymnast.getHitZone();
                    return true;
                }
            }

            foreach (var prop in mBase.Props)
            {
                List <FarseerGames.FarseerPhysics.Collisions.AABB> zones = prop.getHitZones();
                foreach (var zone in zones)
                {
                    if (zone.Contains(ref pos))
                    {
                        outAABB = zone;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The first zone hit picks the object. For walls, the zone's index is kept as zoneIndex so
        /// moving drags that part.
        /// </summary>
        private EditableObject objectUnderCursor()
        {
            Vector2 pos = cursorToWorld(false);
            EditableObject outObject = null;

            // Gymnasts win over props at the same point, matching hilightUnderCursor's order.
            foreach (var gymnast in mBase.Gymnasts)
            {
                if (gymnast.getHitZone().Contains(ref pos))
                {
                    outObject = new EditableObject();
                    outObject.objType = EditableObject.ObjectType.Gymnast;
                    outObject.obj = gymnast;
                    return outObject;
                }
            }

            foreach (var prop in mBase.Props)
            {
                List<FarseerGames.FarseerPhysics.Collisions.AABB> zones = prop.getHitZones();
                // Counts zones within the current prop, so a wall hit records which of its zones
                // was under the cursor.
                int index = 0;
                foreach (var zone in zones)
                {
                    if (zone.Contains(ref pos))
                    {
                        // Maps the prop's name to a type tag. A hit on a prop whose name matches
                        // none of these returns null at once, without checking later props.
                        if (prop.getName() == "Bar")
                        {
                            outObject = new EditableObject();
                            outObject.objType = EditableObject.ObjectType.Bar;
                            outObject.obj = prop;
                        }
                        else if (prop.getName() == "HighBar")
                        {
                            outObject = new EditableObject();
                            outObject.objType = EditableObject.ObjectType.HighBar;
                            outObject.obj = prop;
                        }
                        else if (prop.getName() == "Trapeze")
                        {
                            outObject = new EditableObject();
                            outObject.objType = EditableObject.ObjectType.Trapeze;
                            outObject.obj = prop;
                        }
                        else if (prop.getName() == "Mat")
                        {
                            outObject = new EditableObject();
                            outObject.objType = EditableObject.ObjectType.Mat;
                            outObject.obj = prop;
                        }
                        else if (prop.getName() == "SliderBar")
                        {
                            outObject = new EditableObject();
                            outObject.objType = EditableObject.ObjectType.SliderBar;
                            outObject.obj = prop;
                        }
                        else if (prop.getName() == "SpringBar")
                        {
                            outObject = new EditableObject();
                            outObject.objType = EditableObject.ObjectType.SpringBar;
                            outObject.obj = prop;
                        }
                        else if (prop.getName() == "FerrisWheel")
                        {
                            outObject = new EditableObject();
                            outObject.objType = EditableObject.ObjectType.FerrisWheel;
                            outObject.obj = prop;
                        }
                        else if (prop.getName() == "Wall")
                        {
                            outObject = new EditableObject();
                            outObject.objType = EditableObject.ObjectType.Wall;
                            outObject.obj = prop;
                            outObject.zoneIndex = index;
                        }
                        else if (prop.getName() == "BambooBar")
                        {
                            outObject = new EditableObject();
                            outObject.objType = EditableObject.ObjectType.BambooBar;
                            outObject.obj = prop;
                        }
                        return outObject;
                    }
                    index++;
                }
            }

            // Reached only when no zone of any gymnast or prop contains the cursor; the result is
            // then null, and update opens the add menu.
            return outObject;
        }
    }
}
