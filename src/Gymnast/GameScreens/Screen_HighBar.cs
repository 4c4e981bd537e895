/*
 * Runs one high-bar level. It steps the physics world owned by the Screen_Base in fixed sub-steps,
 * turns each pad's triggers and thumbsticks into grip and joint goal angles for the gymnast at the
 * same index, and tracks play time, releases and slow motion. It also decides when to push the
 * level-end screen. enter picks a live level (resetLevel) or a replay, tutorial or credits run
 * (loadReplay). Both rebuild the world through mBase and register replay objects with
 * ReplayManager, so Base has to be set before enter. Each update moves the camera first and only
 * starts simulating once the camera has settled. It then stores the pad states in mOldPad so the
 * next frame can detect button presses.
 */
using System;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using Dorsalix;
using Soopah.Xna.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Gymnast.GameScreens
{
    class Screen_HighBar : GameScreen
    {
        ///
        /// Sim variables
        ///
        private bool mSimulating = true;
        /// <summary>
        /// Fixed physics step of 1/120 s. Real frame time is scaled by mUpdateSpeed and collected
        /// in mUpdateElapsed. Example at 60 fps and speed 0.4: each frame adds 0.00667 s, so about
        /// four steps run every five frames.
        /// </summary>
        private float mUpdateStep = 1.0f / 120.0f;
        /// <summary>
        /// Caps the sub-steps per frame at 3, that is 0.025 s of simulated time, so a long frame
        /// cannot trigger a long catch-up loop.
        /// </summary>
        private int mMaxUpdates = 3;
        /// <summary>
        /// Current real-to-sim time scale. Slow motion lowers it to slowMoSpeed, and it is set back
        /// to mDefaultUpdateSpeed when the countdown ends and on every reset or replay load.
        /// </summary>
        private float mUpdateSpeed = 0.4f;
        private float mDefaultUpdateSpeed = 0.4f;
        /// <summary>
        /// Softness and bias handed to the Gymnast constructor in _buildGymnast.
        /// </summary>
        private float jointSoftness = 0.4f;
        private float jointBias = 0.1f;
        /// <summary>
        /// Slow motion runs the sim at a tenth of real speed. It lasts slowMoDuration seconds of
        /// real time, because the countdown is reduced by unscaled elapsedSec.
        /// </summary>
        private float slowMoSpeed = 0.1f;
        private float slowMoDuration = 5.0f;

        ///
        /// Score stuff
        /// 
        private TimeSpan playTime = new TimeSpan(0);
        /// <summary>
        /// Number of fixed steps simulated before the goal was reached; playTime is derived from
        /// it.
        /// </summary>
        private int playSteps = 0;

        ///
        /// Display Info
        /// 
        private Screen_Base mBase;
        private SpriteBatch mSpriteBatch;
        /// <summary>
        /// Gate everything draw renders; drawHUD is separate from mBase.DrawHUD.
        /// </summary>
        private bool drawHUD = true;
        private bool drawAnalogs = true;
        /// <summary>
        /// Set from outside through Return. beingStacked clears it, and regainedTop resets the
        /// level when it is Reset.
        /// </summary>
        private ReturnMode mReturnMode;

        public enum ReturnMode
        {
            None, Reset
        }

        /// <summary>
        /// Scaled time not yet consumed by fixed steps, clamped to mMaxUpdates steps.
        /// </summary>
        private float mUpdateElapsed;
        /// <summary>
        /// Real seconds of slow motion left. It also drives the pie chart and the pitch drop.
        /// </summary>
        private float slowMoCountdown;
        /// <summary>
        /// Incremented on every frame and pad with both stick buttons held, not once per
        /// activation. Any nonzero value cancels the no-slow-mo bonus.
        /// </summary>
        private int slowMoCount;
        /// <summary>
        /// Global sound pitch, ramped toward -8 during slow motion and back to 0 afterwards.
        /// </summary>
        private float mPitch;
        /// <summary>
        /// Per-gymnast angle of torso relative to hand from the last frame in which that gymnast
        /// was holding on. resetLevel fills it so the index matches mBase.Gymnasts.
        /// </summary>
        private List<float> mOldRots = new List<float>();

        /// <summary>
        /// Pad states from the previous frame, one per input device, used to act on Start and
        /// shoulder buttons only on the press edge.
        /// </summary>
        private DorsalixPadState[] mOldPad;

        ///
        /// Analog sprites
        /// 
        private AnalogSprite analogSpriteL;
        private AnalogSprite analogSpriteR;

        /// <summary>
        /// Records thumbstick values for replays at one sample every five physics steps;
        /// updateAnalogsFromReplay reads it back.
        /// </summary>
        private ThumbstickReplay analogReplay;

        /// <summary>
        /// Counts releases made before the goal is reached while gymnast 0 is alive; the HUD shows
        /// it with two digits.
        /// </summary>
        private int releaseCount;
        /// <summary>
        /// Timer for the end-of-level phases. A value of exactly 0 marks the first frame of a
        /// phase, so the opening text and the score call happen once.
        /// </summary>
        private float levelEndTimer;

        /// <summary>
        /// Toggled by the shoulder buttons; chooses between following the gymnasts and framing
        /// gymnasts and props together.
        /// </summary>
        private bool mZoomedOut;

        /// <summary>
        /// Records grab, release and whoosh sounds as replay keyframes; resetLevel also hands it to
        /// each gymnast.
        /// </summary>
        private SoundReplay mSoundReplay;

        private PieChart mPieChart;
        private TextDisplay mTextDisplay;

        #region GameScreen Implementation

        /// <summary>
        /// Creates the sprite batch, two thumbstick sprites at fixed normalized screen positions
        /// scaled by ScreenCoord.ResConvertFactor, and the slow-motion pie chart.
        /// </summary>
        public override void loadResources(GraphicsDevice d, ContentManager c)
        {
            mSpriteBatch = new SpriteBatch(d);

            analogSpriteL = new AnalogSprite(ScreenCoord.toScreen(new ScreenCoord(0.6f, 0.73f, 0.0f, 0.0f)), new Vector2(0.5f, 0.5f) * ScreenCoord.ResConvertFactor, c);

            analogSpriteR = new AnalogSprite(ScreenCoord.toScreen(new ScreenCoord(0.73f, 0.73f, 0.0f, 0.0f)), new Vector2(0.5f, 0.5f) * ScreenCoord.ResConvertFactor, c);

            mPieChart = new PieChart(c, "Textures/pie_back", "Textures/pie_piece");
        }

        /// <summary>
        /// Sets the screen up for the current GameMode. Replay and Tutorial load the selected
        /// replay file. Credits loads a fixed replay with no HUD or sticks. Any other mode builds a
        /// live level.
        /// </summary>
        public override void enter(GraphicsDevice d, ContentManager c)
        {
            string mode = (string)GameSettings.getSetting("GameMode").setting;

            if (mode == "Replay" || mode == "Tutorial")
            {
                loadReplay((string)GameSettings.getSetting("SelectedReplay").setting);
            }
            else if (mode == "Credits")
            {
                // The credits replay is located by FileFinder rather than taken from settings.
                loadReplay(FileFinder.getFullPathTo("Content/Credits/CREDITS.replay"));
                mBase.DrawHUD = false;

                drawHUD = false;
                drawAnalogs = false;
            }
            else
            {
                mBase.DrawHUD = true;

                drawAnalogs = false;
                resetLevel();
                // Set after resetLevel, so the gravity applies to whatever world resetLevel leaves
                // in mBase.World.
                mBase.World.Gravity = new Vector2(0.0f, -15.0f);
                // Only this live branch allocates mOldPad, which is why regainedTop checks it for
                // null.
                mOldPad = new DorsalixPadState[InputManager.DeviceCount];

                for (int i = 0; i < InputManager.DeviceCount; i++)
                {
                    mOldPad[i] = InputManager.getPadState(i);
                }
            }

            // In every mode the simulation waits until the camera reaches its goal, and then
            // update shows GO.
            mSimulating = false;

            slowMoCount = 0;
            mTextDisplay = new TextDisplay();
            mBase.playMusic();
        }

        public override void exit()
        {
            mBase.clearAll();
            mSpriteBatch.Dispose();
        }

        /// <summary>
        /// When allowInput is false, only the camera moves and false is returned. Otherwise the
        /// method returns true, including on the early returns that push the pause or level-end
        /// screen.
        /// </summary>
        public override bool update(float elapsedSec, bool allowInput)
        {
            _updateCamera();

            if (allowInput)
            {
                // Pad 0 drives the on-screen stick sprites whatever the number of gymnasts.
                DorsalixPadState padState = InputManager.getPadState(0, GamePadDeadZone.Circular);

                analogSpriteL.Stick = padState.ThumbSticks.Left;
                analogSpriteR.Stick = padState.ThumbSticks.Right;

                mTextDisplay.Update(elapsedSec);

                if (mSimulating)
                {
                    // Example at speed 0.4: a 0.1 s hitch adds 0.04 s, which is clamped to 3 ×
                    // 1/120 = 0.025 s, so at most three steps run and the rest of the time is
                    // dropped.
                    mUpdateElapsed += elapsedSec * mUpdateSpeed;
                    if (mUpdateElapsed > mUpdateStep * mMaxUpdates)
                    {
                        mUpdateElapsed = mUpdateStep * mMaxUpdates;
                    }

                    while (mUpdateElapsed >= mUpdateStep)
                    {
                        // Each step advances the world first, then every gymnast and every prop by
                        // the same fixed step.
                        mBase.World.Update(mUpdateStep);

                        foreach (Gymnast g in mBase.Gymnasts)
                        {
                            g.update(mUpdateStep);
                        }

                        foreach (PhysicsProp prop in mBase.Props)
                        {
                            prop.update(mUpdateStep);
                        }

                        // Time and scoring stop once the goal is reached, but the physics keeps
                        // running.
                        if (!mBase.GoalReached)
                        {
                            // The steps are counted, so playTime keeps up with sim time to the
                            // millisecond instead of losing the third of a millisecond in each.
                            playSteps++;
                            // Example: 120 steps give (int)(120 × 1/120 × 1000) = 1000 ms.
                            playTime = new TimeSpan(0, 0, 0, 0, (int)(playSteps * (double)mUpdateStep * 1000.0));
                            mBase.updateScoring(mUpdateStep);
                        }

                        if (ReplayManager.RecordState == ReplayManager.RecordMode.Recording)
                        {
                            // While recording, every fixed step adds keyframes, so the replay is
                            // sampled at sim time rather than frame time.
                            ReplayManager.addKeyframes(mUpdateStep);
                        }

                        mUpdateElapsed -= mUpdateStep;
                    }

                    // sleepCount counts gymnasts at rest or fallen away, deadCount counts dead
                    // ones; each is compared with the gymnast count below.
                    int sleepCount = 0;
                    int deadCount = 0;

                    // Pad i steers gymnast i, so mOldPad needs at least as many entries as there
                    // are gymnasts.
                    for (int i = 0; i < mBase.Gymnasts.Count; i++)
                    {
                        DorsalixPadState pad = InputManager.getPadState(i, GamePadDeadZone.Circular);

                        // Either trigger past 0.8 calls letGo on every frame it is held.
                        if (pad.Triggers.Left > 0.8f || pad.Triggers.Right > 0.8f)
                        {
                            mBase.Gymnasts[i].letGo();
                        }

                        // A deflection of 0.2 or less counts as centred and sends the shoulder
                        // goal back to 0.
                        if (pad.ThumbSticks.Left.Length() > 0.2f)
                        {
                            float angle;

                            Vector2 v = pad.ThumbSticks.Left;

                            // Atan2 gives 0 for a stick pushed right and π/2 for up; subtracting
                            // π/2 makes up 0. Example: right gives -90°, left gives 90° clipped to
                            // 45°, and down gives -180° clipped to -170°.
                            angle = (float)Math.Atan2(v.Y, v.X);

                            angle -= MathHelper.PiOver2;
                            angle = MathHelpers.clipToLimits(angle, MathHelper.ToRadians(-170.0f), MathHelper.ToRadians(45.0f));

                            mBase.Gymnasts[i].ShoulderGoalAngle = angle;
                        }
                        else
                        {
                            mBase.Gymnasts[i].ShoulderGoalAngle = 0.0f;
                        }

                        if (pad.ThumbSticks.Right.Length() > 0.2f)
                        {
                            float hipAngle;
                            Vector2 v = pad.ThumbSticks.Right;

                            // The hip angle is mirrored before the same quarter turn. Examples:
                            // down gives 0, right gives -90° and so a 90° goal, and up gives
                            // -180°, clipped to -150° for a 150° goal.
                            hipAngle = -(float)Math.Atan2(v.Y, v.X);

                            hipAngle -= MathHelper.PiOver2;

                            // Stick directions on the left side come out below -180° (left is
                            // -270°). Flipping the sign sends them past 35°, so they clip to 35°
                            // for a -35° goal instead of landing at the -150° end.
                            if (hipAngle < MathHelper.ToRadians(-180.0f))
                            {
                                hipAngle = -hipAngle;
                            }

                            hipAngle = MathHelpers.clipToLimits(hipAngle, MathHelper.ToRadians(-150.0f), MathHelper.ToRadians(35.0f));

                            mBase.Gymnasts[i].HipGoalAngle = -hipAngle;
                            // The stomach follows the hip at 30 % of its goal angle.
                            mBase.Gymnasts[i].StomachGoalAngle = mBase.Gymnasts[i].HipGoalAngle * 0.3f;

                            // Knee bend comes from stick Y alone. Y = 0.5 gives -81°, and full up
                            // gives -162°, clipped to -150°. Any downward Y gives a positive value
                            // that clips to 0, so the knee stays straight.
                            mBase.Gymnasts[i].KneeGoalAngle = -MathHelper.Pi * pad.ThumbSticks.Right.Y * 0.9f;
                            mBase.Gymnasts[i].KneeGoalAngle = MathHelpers.clipToLimits(mBase.Gymnasts[i].KneeGoalAngle, MathHelper.ToRadians(-150.0f), 0.0f);
                        }
                        else
                        {
                            mBase.Gymnasts[i].StomachGoalAngle = 0.0f;
                            mBase.Gymnasts[i].HipGoalAngle = 0.0f;
                            mBase.Gymnasts[i].KneeGoalAngle = 0.0f;
                        }

                        // Holding both stick buttons restarts the full countdown on every frame
                        // they stay held.
                        if (pad.Buttons.LeftStick == ButtonState.Pressed && pad.Buttons.RightStick == ButtonState.Pressed)
                        {
                            slowMoCountdown = slowMoDuration;
                            mUpdateSpeed = slowMoSpeed;
                            slowMoCount++;
                        }

                        // Shoulder presses toggle the zoom once per press; two pads pressing in
                        // the same frame toggle it twice.
                        if ((pad.Buttons.LeftShoulder == ButtonState.Pressed && mOldPad[i].Buttons.LeftShoulder == ButtonState.Released) || 
                            (pad.Buttons.RightShoulder == ButtonState.Pressed && mOldPad[i].Buttons.RightShoulder == ButtonState.Released))
                        {
                            mZoomedOut = !mZoomedOut;
                        }

                        if (pad.Buttons.Start == ButtonState.Pressed && mOldPad[i].Buttons.Start == ButtonState.Released)
                        {
                            // Returns before mOldPad is refreshed. regainedTop refreshes it when
                            // this screen is on top again, so the held Start button does not count
                            // as a new press.
                            ScreenManager.pushScreen(new Screen_Pause(this), mBase.Device, mBase.Content);
                            return true;
                        }

                        if (mBase.Gymnasts[i].Grabbed)
                        {
                            // The angle is measured from hand to torso, so -90° means the torso
                            // hangs straight below the grip.
                            Vector2 diff = mBase.Gymnasts[i].TorsoBody.Position - mBase.Gymnasts[i].HandBody.Position;
                            float ang = (float)Math.Atan2(diff.Y, diff.X);
                            float dist = diff.Length();

                            // A whoosh plays when the torso swings into the quarter below the bar,
                            // either by falling through -45° from the right or by rising through
                            // -135° from the left. Example: -40° last frame, -50° now, distance
                            // 0.8 gives a whoosh.
                            if ((mOldRots[i] > MathHelper.ToRadians(-45.0f) && ang <= MathHelper.ToRadians(-45.0f)) ||
                                (mOldRots[i] < MathHelper.ToRadians(-135.0f) && ang >= MathHelper.ToRadians(-135.0f)))
                            {
                                // The extra checks need the torso at least 0.5 from the hand and
                                // both angles negative. The old-angle test rules out the jump from
                                // near +180° to near -180°, such as 179° to -179°, which would
                                // otherwise match the -45° crossing.
                                if (dist > 0.5f && ang < 0.0f && mOldRots[i] < 0.0f)
                                {
                                    SoundManager.Play("WHOOSH");
                                    mSoundReplay.addKeyframe("WHOOSH", 100.0f);
                                }
                            }

                            // Updated only while the gymnast holds on, so after a regrab the first
                            // comparison uses the angle from the earlier grip, or 0 after a reset.
                            mOldRots[i] = ang;
                        }

                        // A torso that has fallen below y = -10 counts as at rest, so a gymnast
                        // out of the scene still lets the level end; it is counted once.
                        if (mBase.Gymnasts[i].TorsoBody.Position.Y < -10.0f)
                        {
                            sleepCount++;
                        }
                        else if (mBase.Gymnasts[i].Sleeping && !mBase.Gymnasts[i].TorsoBody.IsStatic)
                        {
                            sleepCount++;
                        }

                        if (mBase.Gymnasts[i].Dead)
                        {
                            deadCount++;
                        }
                    }

                    // All gymnasts are at rest, so either the hold-it phase runs or the level
                    // ends.
                    if (sleepCount == mBase.Gymnasts.Count)
                    {
                        string mode = (string)GameSettings.getSetting("GameMode").setting;

                        // In Gymnastics mode, when gymnast 0 has not touched ground or wall, the
                        // player gets a hold-it phase of up to 5 s of real time before the
                        // level-end screen. Any other mode, or a hit, ends the level at once.
                        if (mode == "Gymnastics" && levelEndTimer < 5.0f && mBase.Gymnasts[0].GroundWallHitCount == 0)
                        {
                            if (levelEndTimer == 0.0f)
                            {
                                TextDisplay.DisplayString d = mTextDisplay.addLimitedTextCentered(TextManager.getString("GameHoldIt"), 1.0f, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.5f)), Vector2.One * 1.4f * ScreenCoord.ResConvertFactor, Color.BlueViolet, TextManager.getString("FontBig"));
                                d.scaleVel = Vector2.One * 2.5f * ScreenCoord.ResConvertFactor;
                                mBase.forceScore(0);
                            }

                            float oldTimer = levelEndTimer;

                            levelEndTimer += elapsedSec;

                            // The no-slow-mo bonus is given once, on the frame the timer crosses 2
                            // s. It is (int)(Score × 1.25), for example 500 for a score of 400,
                            // and is passed to addScore.
                            if (slowMoCount == 0 && oldTimer < 2.0f && levelEndTimer >= 2.0f)
                            {
                                int bonus = (int)(mBase.Score * 1.25f);
                                TextDisplay.DisplayString d = mTextDisplay.addLimitedTextCentered(TextManager.getString("GameNoSloMoBonus") + bonus.ToString(), 1.5f, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.35f)), Vector2.One * 1.8f * ScreenCoord.ResConvertFactor, Color.OrangeRed, TextManager.getString("FontBig"));
                                d.angle = MathHelper.ToRadians(-5.0f);
                                d.omega = MathHelper.ToRadians(2.5f);
                                d.scaleVel = Vector2.One * 0.8f * ScreenCoord.ResConvertFactor;

                                mBase.addScore(bonus);
                            }
                        }
                        else
                        {
                            // Reached after the hold-it phase passes 5 s, or at once when it does
                            // not apply. Success needs a Gymnastics run with no hit and gymnast 0
                            // alive.
                            mBase.hideTrickPreview();
                            Screen_LevelEnd leSc = new Screen_LevelEnd(this);

                            if (mode == "Gymnastics")
                            {
                                mBase.DrawHUD = false;

                                drawHUD = false;

                                if (mBase.Gymnasts[0].GroundWallHitCount == 0 && !mBase.Gymnasts[0].Dead)
                                {
                                    leSc.LevelSuccess = true;
                                }
                            }

                            ScreenManager.pushScreen(leSc, mBase.Device, mBase.Content);
                            return true;
                        }
                    }

                    // The countdown uses real time. The pitch falls at 30 per second to -8, taking
                    // about 0.27 s, and climbs back to 0 at the same rate once slow motion ends.
                    if (slowMoCountdown > 0.0f)
                    {
                        slowMoCountdown -= elapsedSec;

                        if (slowMoCountdown <= 0.0f)
                        {
                            mUpdateSpeed = mDefaultUpdateSpeed;
                        }

                        if (mPitch > -8.0f)
                        {
                            mPitch -= elapsedSec * 30.0f;
                            if (mPitch < -8.0f)
                            {
                                mPitch = -8.0f;
                            }
                        }
                    }
                    else if (mPitch < 0.0f)
                    {
                        mPitch += elapsedSec * 30.0f;
                        if (mPitch > 0.0f)
                        {
                            mPitch = 0.0f;
                        }
                    }

                    SoundManager.setGlobalVariable("GlobalPitch", mPitch);

                    // A ground or wall hit by gymnast 0 in Gymnastics mode counts as a death.
                    // Setting deadCount to 1 matches the gymnast count only when there is one
                    // gymnast.
                    if ((string)GameSettings.getSetting("GameMode").setting == "Gymnastics" && mBase.Gymnasts[0].GroundWallHitCount > 0)
                    {
                        deadCount = 1;
                    }

                    bool goalReached = (mBase.GoalReached) || (deadCount == mBase.Gymnasts.Count);

                    if (goalReached)
                    {
                        // The goal text is shown only on the first frame of the phase, and only
                        // for a real goal, not for a death.
                        if (mBase.GoalReached && levelEndTimer == 0.0f)
                        {
                            TextDisplay.DisplayString d = mTextDisplay.addLimitedTextCentered(TextManager.getString("GameGoal"), 3.0f, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.5f)), Vector2.One * 3.0f * ScreenCoord.ResConvertFactor, Color.Firebrick, TextManager.getString("FontBig"));
                            d.scaleVel = Vector2.One * 0.2f;
                            d.fadeOutFrom = 0.6f;
                        }

                        float oldTimer = levelEndTimer;

                        // This timer runs at twice the sim speed. At the default 0.4 it advances
                        // 0.8 per real second and reaches 5 after 6.25 s; in slow motion it takes
                        // 25 s. It shares levelEndTimer with the hold-it phase above.
                        levelEndTimer += elapsedSec * mUpdateSpeed * 2.0f;

                        // Same bonus rule as the hold-it phase, but only after an actual goal.
                        if (mBase.GoalReached && slowMoCount == 0 && oldTimer < 2.0f && levelEndTimer >= 2.0f)
                        {
                            int bonus = (int)(mBase.Score * 1.25f);
                            TextDisplay.DisplayString d = mTextDisplay.addLimitedTextCentered(TextManager.getString("GameNoSloMoBonus") + bonus.ToString(), 2.0f, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.35f)), Vector2.One * 1.2f * ScreenCoord.ResConvertFactor, Color.OrangeRed, TextManager.getString("FontBig"));
                            d.angle = MathHelper.ToRadians(-5.0f);
                            d.omega = MathHelper.ToRadians(2.5f);
                            d.scaleVel = Vector2.One * 0.8f * ScreenCoord.ResConvertFactor;

                            mBase.addScore(bonus);
                        }

                        // Success is set only when the goal was reached; a death or hit ends the
                        // level as a failure.
                        if (levelEndTimer >= 5.0f)
                        {
                            mBase.hideTrickPreview();
                            mBase.DrawHUD = false;

                            drawHUD = false;

                            Screen_LevelEnd leSc = new Screen_LevelEnd(this);

                            if (mBase.GoalReached)
                            {
                                leSc.LevelSuccess = true;
                            }

                            ScreenManager.pushScreen(leSc, mBase.Device, mBase.Content);
                            return true;
                        }
                    }
                }
                else
                {
                    // Before the simulation starts, the method waits until the camera is within
                    // 0.1 of its goal. It then switches simulating on and shows GO.
                    if (Vector2.Distance(mBase.CamPos, mBase.CamGoalPos) < 0.1f)
                    {
                        mSimulating = true;
                        TextDisplay.DisplayString d = mTextDisplay.addLimitedTextCentered(TextManager.getString("GameGO"), 0.8f, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.4f)), Vector2.One * 2.0f * ScreenCoord.ResConvertFactor, Color.Blue, TextManager.getString("FontBig"));
                        d.scaleVel = Vector2.One * 3.0f * ScreenCoord.ResConvertFactor;
                        d.fadeOutFrom = 0.4f;
                    }
                }

                for (int i = 0; i < InputManager.DeviceCount; i++)
                {
                    // Stored with the same circular dead zone as the frame's reads, so that next
                    // frame's press-edge tests compare like with like.
                    mOldPad[i] = InputManager.getPadState(i, GamePadDeadZone.Circular);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the camera's goal position and view width, not the camera itself. With one gymnast
        /// and no zoom, it follows the torso at width 7. Otherwise it centres on a box around the
        /// gymnasts' hit zones, and also the props' when zoomed out.
        /// </summary>
        private void _updateCamera()
        {
            if (!mZoomedOut)
            {
                // The single-gymnast branch reads Gymnasts[0], so at least one gymnast must exist.
                if (mBase.Gymnasts.Count > 1)
                {
                    // The box starts at zero size at the origin, so the origin always lies inside
                    // the framed area.
                    Vector2 min = Vector2.Zero;
                    Vector2 max = Vector2.Zero;

                    foreach (Gymnast g in mBase.Gymnasts)
                    {
                        AABB area = g.getHitZone();

                        expandToInclude(ref min, ref max, ref area);
                    }

                    // The box gets 20 % margin and a width of at least 3, and its height is
                    // converted to a width through the aspect ratio. Example: a 4 × 2 box gives w
                    // = 4.8 and h = 2.4 × AspectRatio, and the larger becomes the view width.
                    float w = Math.Max((max.X - min.X) * 1.2f, 3.0f);
                    float h = (max.Y - min.Y) * 1.2f * ScreenCoord.AspectRatio;

                    mBase.ViewGoalWidth = Math.Max(w, h);
                    mBase.CamGoalPos = min + (max - min) / 2.0f;
                }
                else
                {
                    mBase.CamGoalPos = mBase.Gymnasts[0].TorsoBody.Position;
                    mBase.ViewGoalWidth = 7.0f;
                }
            }
            else
            {
                Vector2 min = Vector2.Zero;
                Vector2 max = Vector2.Zero;

                foreach (Gymnast g in mBase.Gymnasts)
                {
                    AABB area = g.getHitZone();

                    expandToInclude(ref min, ref max, ref area);
                }

                foreach (PhysicsProp prop in mBase.Props)
                {
                    List<AABB> hitZones = prop.getHitZones();

                    for (int i = 0; i < hitZones.Count; i++)
                    {
                        AABB area = hitZones[i];

                        expandToInclude(ref min, ref max, ref area);
                    }
                }

                float w = Math.Max((max.X - min.X) * 1.2f, 3.0f);
                float h = (max.Y - min.Y) * 1.2f * ScreenCoord.AspectRatio;

                mBase.ViewGoalWidth = Math.Max(w, h);
                mBase.CamGoalPos = min + (max - min) / 2.0f;
            }
        }

        /// <summary>
        /// Grows the min/max box in place so it also covers the given AABB.
        /// </summary>
        private void expandToInclude(ref Vector2 currentMin, ref Vector2 currentMax, ref AABB other)
        {
            currentMin = new Vector2(Math.Min(currentMin.X, other.Min.X), Math.Min(currentMin.Y, other.Min.Y));
            currentMax = new Vector2(Math.Max(currentMax.X, other.Max.X), Math.Max(currentMax.Y, other.Max.Y));
        }

        /// <summary>
        /// Begin and End are called under the same condition, so the batch is opened only when the
        /// HUD or the stick sprites are drawn.
        /// </summary>
        public override void draw(GraphicsDevice device)
        {
            if (drawHUD || drawAnalogs)
            {
                mSpriteBatch.Begin();
            }

            if (drawHUD)
            {
                mTextDisplay.draw(mSpriteBatch);

                SpriteFont font = SpriteFontManager.getFont(TextManager.getString("FontBig"));
                string text = MathHelpers.timeSpanToString(playTime);

                mSpriteBatch.DrawString(font, text, ScreenCoord.toScreen(new ScreenCoord(0.75f, 0.15f)), Color.Red, 0.0f, Vector2.Zero, Vector2.One * 1.2f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1.0f);
                // The release count is drawn with two digits and right-aligned, by using its
                // measured width as the origin.
                text = releaseCount.ToString("00");
                mSpriteBatch.DrawString(font, text, ScreenCoord.toScreen(new ScreenCoord(0.85f, 0.20f)), Color.DarkBlue, 0.0f, new Vector2(font.MeasureString(text).X, 0.0f), Vector2.One * 1.2f * ScreenCoord.ResConvertFactor, SpriteEffects.None, 1.0f);

                if (slowMoCountdown > 0.0f)
                {
                    // The pie shows the fraction of slow motion left, going from 1 to 0 over
                    // slowMoDuration.
                    mPieChart.draw(mSpriteBatch, ScreenCoord.toScreen(new ScreenCoord(0.83f, 0.3f)), Vector2.One * 0.92f * ScreenCoord.ResConvertFactor, new Color(0, 0, 0, 96), new Color(0, 230, 16), slowMoCountdown / slowMoDuration);
                }
            }

            if (drawAnalogs)
            {
                analogSpriteL.draw(mSpriteBatch);
                analogSpriteR.draw(mSpriteBatch);
            }

            if (drawAnalogs || drawHUD)
            {
                mSpriteBatch.End();
            }
        }

        /// <summary>
        /// Called when another screen is pushed on top. Clearing mReturnMode means the level resets
        /// only if the covering screen sets Return to Reset before it goes away.
        /// </summary>
        public override void beingStacked()
        {
            mReturnMode = ReturnMode.None;

            mBase.DrawHUD = false;
        }

        /// <summary>
        /// Called when this screen is on top again. It resets the level if Return asked for it, and
        /// refreshes the pad history so a button still held from the screen above does not count as
        /// a fresh press here.
        /// </summary>
        public override void regainedTop()
        {
            if (mReturnMode == ReturnMode.Reset)
            {
                resetLevel();

                drawAnalogs = false;
            }

            mBase.DrawHUD = true;

            if (mOldPad != null)
            {
                for (int i = 0; i < InputManager.DeviceCount; i++)
                {
                    mOldPad[i] = InputManager.getPadState(i);
                }
            }
        }

        /// <summary>
        /// Rebuilds the selected level and starts a new recording. ReplayManager is reset and
        /// emptied before new replay objects are added, so the stick and sound tracks belong to
        /// this recording only. The keyframe at time 0 stores the starting state before any step.
        /// </summary>
        public void resetLevel()
        {
            ReplayManager.reset();
            mBase.clearAll();
            mBase.initWorld();

            mBase.loadLevel((string)GameSettings.getSetting("SelectedLevel").setting);

            mOldRots.Clear();

            foreach (Gymnast g in mBase.Gymnasts)
            {
                // Handlers are attached to the gymnasts created by loadLevel, and mOldRots gets
                // one entry per gymnast in the same order.
                g.OnGrab += new Gymnast.GrabDelegate(gymnastGrab);
                g.OnRelease += new Gymnast.GrabDelegate(gymnastRelease);
                g.OnDie += new Gymnast.DieDelegate(gymnastDie);
                mOldRots.Add(0.0f);
            }


            ReplayManager.clearKeyframes();
            ReplayManager.RecordState = ReplayManager.RecordMode.Recording;
            mUpdateSpeed = mDefaultUpdateSpeed;
            slowMoCountdown = 0.0f;
            slowMoCount = 0;
            playTime = new TimeSpan(0);
            playSteps = 0;
            releaseCount = 0;

            // One thumbstick sample every five physics steps, or 1/24 s of sim time.
            analogReplay = new ThumbstickReplay(mUpdateStep * 5.0f);
            ReplayManager.addReplayObject(analogReplay);

            mSoundReplay = new SoundReplay();
            ReplayManager.addReplayObject(mSoundReplay);

            foreach (Gymnast g in mBase.Gymnasts)
            {
                g.SoundReplay = mSoundReplay;
            }

            levelEndTimer = 0.0f;

            ReplayManager.addKeyframes(0.0f);

            // As in enter, the simulation waits for the camera and the GO text after a reset.
            mSimulating = false;

            mBase.playMusic();
        }

        /// <summary>
        /// Saves only the binary keyframe data, without the XML copy.
        /// </summary>
        public void saveReplay(string name)
        {
            saveReplay(name, false);
        }

        /// <summary>
        /// Writes two files under StorageManager.Path/Replays. Example for name "run1": run1.replay
        /// holds the gymnast set and the level XML and links to "run1.bin", and run1.bin holds the
        /// keyframes. With xmltoo, run1.xml is also written.
        /// </summary>
        public void saveReplay(string name, bool xmltoo)
        {
            if (!Directory.Exists(StorageManager.Path + "/Replays"))
            {
                Directory.CreateDirectory(StorageManager.Path + "/Replays");
            }

            string filename = StorageManager.Path + "/Replays/" + name + ".replay";
            // Only the file name is stored in the link, so the data file is looked up next to the
            // .replay file when loading.
            string datafile = Path.GetFileNameWithoutExtension(filename) + ".bin";

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Replay");

            XmlElement metaData = doc.CreateElement("MetaData");
            XmlElement gymnastEl = doc.CreateElement("Gymnast");
            gymnastEl.SetAttribute("set", (string)GameSettings.getSetting("SelectedCharacter0").setting);
            metaData.AppendChild(gymnastEl);
            metaData.AppendChild(mBase.saveLevel(doc));

            root.AppendChild(metaData);

            XmlElement rl = doc.CreateElement("ReplayLink");
            rl.SetAttribute("file", datafile);
            root.AppendChild(rl);


            doc.AppendChild(root);
            doc.Save(filename);

            ReplayManager.saveToFileBinary(StorageManager.Path + "/Replays/" + datafile);
            if (xmltoo)
            {
                ReplayManager.saveToFileXML(StorageManager.Path + "/Replays/" + Path.GetFileNameWithoutExtension(datafile) + ".xml");
            }
        }

        /// <summary>
        /// Clears the world and replay state, rebuilds the level and characters from the XML
        /// metadata, and then loads the keyframe file. On a bad root element it returns after the
        /// world has already been cleared.
        /// </summary>
        public void loadReplay(string xmlFile)
        {
            ReplayManager.reset();
            mBase.clearAll();
            mBase.initWorld();
            ReplayManager.clearKeyframes();

            FileStream fileStream = File.Open(xmlFile, FileMode.Open, FileAccess.Read);
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, XmlDocument does not fetch external entities or DTDs while
            // parsing.
            xmlDoc.XmlResolver = null;
            using (fileStream) xmlDoc.Load(fileStream);

            XmlElement root = xmlDoc.DocumentElement;

            if (root == null)
            {
                return;
            }

            if (root.Name != "Replay")
            {
                return;
            }

            XmlNodeList metaDataList = root.GetElementsByTagName("MetaData");

            // Counts Gymnast elements in order, so the nth one sets SelectedCharacter n.
            int i = 0;

            if (metaDataList.Count > 0)
            {
                XmlNode metaData = metaDataList[0];
                XmlNodeList metaList = metaData.ChildNodes;

                foreach (XmlElement el in metaList)
                {
                    switch (el.Name)
                    {
                        case "Gymnast":
                            GameSettings.setSetting("SelectedCharacter" + i.ToString(), el.GetAttribute("set"));
                            i++;
                            break;
                        case "Level":
                            mBase.loadLevel(el);
                            break;
                    }
                }
            }

            analogReplay = new ThumbstickReplay(mUpdateStep * 5.0f);
            ReplayManager.addReplayObject(analogReplay);

            mSoundReplay = new SoundReplay();
            ReplayManager.addReplayObject(mSoundReplay);

            XmlNodeList replayLinkList = root.GetElementsByTagName("ReplayLink");

            // Data lookup order: first a .bin with the replay's own base name beside it, then the
            // file named by ReplayLink, and then the replay's base name with the link's extension.
            // Example: foo.replay linking "run1.xml" with no foo.bin tries run1.xml, then foo.xml.
            string datafile = Path.GetDirectoryName(xmlFile) + "/" + Path.GetFileNameWithoutExtension(xmlFile) + ".bin";

            if (replayLinkList.Count > 0 && !File.Exists(datafile))
            {
                XmlElement replayLinkEl = (XmlElement)replayLinkList[0];

                string fileAttrib = replayLinkEl.GetAttribute("file");

                datafile = Path.GetDirectoryName(xmlFile) + "/" + fileAttrib;

                if (!File.Exists(datafile))
                {
                    datafile = Path.GetDirectoryName(xmlFile) + "/" + Path.GetFileNameWithoutExtension(xmlFile) + Path.GetExtension(fileAttrib);
                }
            }

            // On a missing data file a dialog is shown and the method returns.
            if (!File.Exists(datafile))
            {
                Screen_DialogBox.Question = TextManager.getString("GameErrorNoReplayFile");
                Screen_DialogBox.DiagType = Screen_DialogBox.DialogType.JustOK;
                ScreenManager.pushScreen(Screen_DialogBox.Instance, mBase.Device, mBase.Content);
                Screen_DialogBox.QuitConfirmation = true;
                return;
            }
            else if (Path.GetExtension(datafile) == ".xml")
            {
                ReplayManager.overwriteWithFileDataXML(datafile);
            }
            else
            {
                ReplayManager.overwriteWithFileDataBinary(datafile);
            }

            // Only grab and release are subscribed here, so the death text is not shown during
            // replays.
            foreach (Gymnast g in mBase.Gymnasts)
            {
                g.OnGrab += new Gymnast.GrabDelegate(gymnastGrab);
                g.OnRelease += new Gymnast.GrabDelegate(gymnastRelease);
            }

            mUpdateSpeed = mDefaultUpdateSpeed;

            slowMoCountdown = 0.0f;
            playTime = new TimeSpan(0);
            playSteps = 0;
            releaseCount = 0;

            string mode = (string)GameSettings.getSetting("GameMode").setting;

            if (mode == "Credits")
            {
                Screen_Credits creds = new Screen_Credits(this);
                ScreenManager.pushScreen(creds, mBase.Device, mBase.Content);

                drawAnalogs = false;
                // These set this screen's own flags; mBase.DrawHUD is left as it is.
                DrawHUD = false;
            }
            else
            {
                Screen_Replay rp = new Screen_Replay(this);
                ScreenManager.pushScreen(rp, mBase.Device, mBase.Content);

                if (mode == "Tutorial")
                {
                    DrawHUD = false;

                    // Tutorials play back a replay that the player cannot control.
                    rp.Interactive = false;
                }
            }
        }

        /// <summary>
        /// The grab text appears only after at least one release and not when grabbing the goal
        /// geometry. The sound always plays and is recorded for replays.
        /// </summary>
        private void gymnastGrab(Body b, Geom g)
        {
            if (releaseCount > 0 && !g.Equals(mBase.GoalGeom))
            {
                mTextDisplay.addLimitedTextCentered(TextManager.getString("GameGrab"), 0.5f, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.5f)), Vector2.One, Color.HotPink, TextManager.getString("FontBig"));
            }

            SoundManager.Play("GRAB");
            mSoundReplay.addKeyframe("GRAB", 100.0f);
        }

        private void gymnastRelease(Body b, Geom g)
        {
            // Releases count only before the goal and while gymnast 0 is alive, but the release
            // sound always plays and is recorded.
            if (!mBase.GoalReached && !mBase.Gymnasts[0].Dead)
            {
                ++releaseCount;
                mTextDisplay.addLimitedTextCentered(releaseCount.ToString() + TextManager.getString("GameReleaseCounter"), 0.5f, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.5f)), Vector2.One, Color.Purple, TextManager.getString("FontBig"));
            }

            SoundManager.Play("LETGO");
            mSoundReplay.addKeyframe("LETGO", 100.0f);
        }

        /// <summary>
        /// Subscribed only in resetLevel, so it fires for live play.
        /// </summary>
        private void gymnastDie()
        {
            mTextDisplay.addLimitedTextCentered(TextManager.getString("GameDie"), 0.6f, ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.5f)), Vector2.One, Color.DeepSkyBlue, TextManager.getString("FontBig"));
        }

        /// <summary>
        /// Adds one gymnast at the origin with the selected character's textures and the joint
        /// settings, only when the list is empty.
        /// </summary>
        private void _buildGymnast()
        {
            if (mBase.Gymnasts.Count > 0)
            {
                return;
            }

            GymnastTextureSet set = GymnastTextureSetManager.getSet((string)GameSettings.getSetting("SelectedCharacter0").setting);
            mBase.Gymnasts.Add(new Gymnast(mBase.World, Vector2.Zero, set, jointSoftness, jointBias, mBase.Device, mBase.Content));
        }

        /// <summary>
        /// During replay, the stick sprites show the recorded thumbstick values instead of pad 0.
        /// </summary>
        public void updateAnalogsFromReplay()
        {
            analogSpriteL.Stick = analogReplay.Left;
            analogSpriteR.Stick = analogReplay.Right;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Must be set before enter, since almost every method reads mBase.
        /// </summary>
        public Screen_Base Base
        {
            get { return mBase; }
            set { mBase = value; }
        }

        /// <summary>
        /// Write-only; read back only by regainedTop after a covering screen is removed.
        /// </summary>
        public ReturnMode Return 
        { 
            set { mReturnMode = value; } 
        }

        /// <summary>
        /// Screen-level HUD flag used by draw, separate from mBase.DrawHUD.
        /// </summary>
        public bool DrawHUD
        {
            get { return drawHUD; }
            set { drawHUD = value; }
        }

        public bool DrawAnalogs
        {
            get { return drawAnalogs; }
            set { drawAnalogs = value; }
        }

        public bool ZoomedOut
        {
            get { return mZoomedOut; }
            set { mZoomedOut = value; }
        }

        /// <summary>
        /// Release count as shown on the HUD.
        /// </summary>
        public int Releases
        {
            get { return releaseCount; }
        }

        /// <summary>
        /// Sim time played until the goal, truncated to whole milliseconds.
        /// </summary>
        public TimeSpan PlayTime
        {
            get { return playTime; }
        }
        #endregion
    }
}
