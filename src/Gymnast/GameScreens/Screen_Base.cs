/*
 * Runs a gymnastics level screen: it owns the physics world, the gymnasts and the props, eases a
 * 2D camera and zoom toward goal values, and draws the scene with a score HUD. Props and gymnasts
 * are built into mWorld, so initWorld has to create it before loadLevel adds anything.
 * loadResources and enter create the effects and the score text that draw, clearAll and the
 * scoring methods use. updateScoring watches each awake gymnast leave and regrab a bar, turning
 * air time and torso rotation into points scaled by a combo multiplier. One grabbable geom of one
 * prop serves as the level goal, and levels round-trip through XML.
 */
namespace Gymnast.GameScreens
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using FarseerGames.FarseerPhysics;
    using FarseerGames.FarseerPhysics.Collisions;
    using FarseerGames.FarseerPhysics.Dynamics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Dorsalix;

    internal class Screen_Base : GameScreen
    {
        /// <summary>
        /// Camera position in world units; update moves it a bounded step toward mCamGoal on every
        /// call.
        /// </summary>
        private Vector2 mCamPos = Vector2.Zero;

        private Vector2 mCamGoal = Vector2.Zero;

        /// <summary>
        /// Divisor for the camera step: each update covers 1/20 of the remaining distance, capped
        /// at mCamMaxSpeed world units.
        /// </summary>
        private float mCamSpeed = 20f;

        private float mCamMaxSpeed = 0.5f;

        private GraphicsDevice mDevice;

        private ContentManager mContent;

        private SpriteBatch mSpriteBatch;

        /// <summary>
        /// Gymnasts and props are drawn and cleared in list order; loadLevel and addProp append to
        /// these lists.
        /// </summary>
        private List<Gymnast> mGymnasts = new List<Gymnast>();

        private List<PhysicsProp> mProps = new List<PhysicsProp>();

        private Matrix mView;

        private Matrix mProjection;

        private Grid mGrid;

        private BasicEffect mDebugEffect;

        private Effect mFlatEffect;

        private PhysicsSimulator mWorld;

        private Body mGround;

        /// <summary>
        /// Width and height of the static ground box that initWorld builds and draw outlines.
        /// </summary>
        private Vector2 mGroundSize = new Vector2(50f, 2f);

        private Geom mGoalGeom;

        private PhysicsProp mGoalProp;

        /// <summary>
        /// Index handed to the goal prop's getGrabbableGeom; it is written to and read from level
        /// XML as a byte.
        /// </summary>
        private int mGoalGeomID;

        private Texture2D mGoalTex;

        /// <summary>
        /// Angle in radians that drives the goal marker's pulse; it advances 4 radians per second
        /// of update time.
        /// </summary>
        private float mGoalPhase;

        private Vector2 mScreenSize;

        /// <summary>
        /// Visible world extent; update recomputes the height from the width and the screen aspect
        /// ratio.
        /// </summary>
        private Vector2 mViewSize = new Vector2(7f, 5.4f);

        private float mViewWidth = 7f;

        private float mViewWidthGoal = 7f;

        /// <summary>
        /// Same easing scheme as the camera, applied to the view width.
        /// </summary>
        private float mViewSpeed = 20f;

        private float mViewMaxSpeed = 0.5f;

        private int mScore;

        /// <summary>
        /// Factor applied to every trick score; it grows by 0.5 per scored trick and drops back to
        /// 1 when the combo timer runs out.
        /// </summary>
        private float mMultiplier = 1f;

        /// <summary>
        /// Seconds left before the multiplier resets; it counts down only while no awake gymnast is
        /// airborne.
        /// </summary>
        private float mComboCounterLeft;

        private float mComboCounterDur = 3f;

        /// <summary>
        /// Points per second of air time in scoreTrick.
        /// </summary>
        private int mFlyTimeMultiplier = 20;

        /// <summary>
        /// Points per radian of net torso rotation in scoreTrick.
        /// </summary>
        private int mRotationMultiplier = 5;

        /// <summary>
        /// A trick must last longer than this many seconds to score or show a preview.
        /// </summary>
        private float mMinFlyTime = 0.08f;

        /// <summary>
        /// One tracker per gymnast, matched by list index; updateScoring grows this list to the
        /// size of mGymnasts.
        /// </summary>
        private List<GymnastScoreTracker> mGymnastScoreTrackers = new List<GymnastScoreTracker>();

        private bool mGoalHit;

        private bool mDrawHUD;

        /// <summary>
        /// Level goal defaults; loadLevel restores these same values before it reads a Goals
        /// element.
        /// </summary>
        private TimeSpan mGoalTime = new TimeSpan(0, 2, 0);

        private int mGoalReleases = 5;

        private int mGoalScore = 1000;

        private TextDisplay mTextDisplay;

        private TextDisplay.DisplayString mScoreDisp;

        private TextDisplay.DisplayString mTrickWIPDisp;

        private TextDisplay.DisplayString mTrickScorePreview;

        private ScoreTracker mScoreTracker;

        private Cue music;

        public Cue Music
        {
            get
            {
                return this.music;
            }
        }

        public GraphicsDevice Device
        {
            get
            {
                return this.mDevice;
            }
        }

        public ContentManager Content
        {
            get
            {
                return this.mContent;
            }
        }

        public PhysicsSimulator World
        {
            get
            {
                return this.mWorld;
            }
        }

        public List<Gymnast> Gymnasts
        {
            get
            {
                return this.mGymnasts;
            }
        }

        public List<PhysicsProp> Props
        {
            get
            {
                return this.mProps;
            }
        }

        public BasicEffect DebugEffect
        {
            get
            {
                return this.mDebugEffect;
            }
        }

        public Vector2 ScreenSize
        {
            get
            {
                return this.mScreenSize;
            }
        }

        public Vector2 ViewSize
        {
            get
            {
                return this.mViewSize;
            }
        }

        public Vector2 CamGoalPos
        {
            get
            {
                return this.mCamGoal;
            }

            set
            {
                this.mCamGoal = value;
            }
        }

        public Vector2 CamPos
        {
            get
            {
                return this.mCamPos;
            }

            set
            {
                this.mCamPos = value;
            }
        }

        public float ViewGoalWidth
        {
            get
            {
                return this.mViewWidthGoal;
            }

            set
            {
                this.mViewWidthGoal = value;
            }
        }

        public Matrix View
        {
            get
            {
                return this.mView;
            }
        }

        public Matrix Projection
        {
            get
            {
                return this.mProjection;
            }
        }

        public bool DrawHUD
        {
            get
            {
                return this.mDrawHUD;
            }

            set
            {
                this.mDrawHUD = value;
                // The setter also shows or hides the score text, so it relies on mScoreDisp
                // created in enter.
                this.mScoreDisp.enabled = this.mDrawHUD;
                Console.WriteLine("base:drawhud:" + value.ToString());
            }
        }

        public int Score
        {
            get
            {
                return this.mScore;
            }
        }

        public Geom GoalGeom
        {
            get
            {
                return this.mGoalGeom;
            }
        }

        public bool GoalReached
        {
            get
            {
                return this.mGoalHit;
            }
        }

        public TimeSpan GoalTime
        {
            get
            {
                return this.mGoalTime;
            }

            set
            {
                this.mGoalTime = value;
            }
        }

        public int GoalScore
        {
            get
            {
                return this.mGoalScore;
            }

            set
            {
                this.mGoalScore = value;
            }
        }

        public int GoalReleases
        {
            get
            {
                return this.mGoalReleases;
            }

            set
            {
                this.mGoalReleases = value;
            }
        }

        public TextDisplay TextDisp
        {
            get
            {
                return this.mTextDisplay;
            }
        }

        #region "save&load"

        public void saveLevel(string filename)
        {
            XmlDocument doc = new XmlDocument();
            // The overload below builds the Level element, which becomes the document element.
            doc.AppendChild(this.saveLevel(doc));

            doc.Save(filename);
        }

        public XmlElement saveLevel(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("Level");
            
            // save goals
            XmlElement goals = doc.CreateElement("Goals");
            // The Goals element carries the time, score and release targets of the level.
            Dorsalix.XmlValueParser.insert(goals, mGoalTime, "time");
            Dorsalix.XmlValueParser.insert(goals, mGoalScore, "score");
            Dorsalix.XmlValueParser.insert(goals, mGoalReleases, "releases");
            root.AppendChild(goals);
            
            // save gymnasts
            XmlElement gym;
            foreach (Gymnast g in mGymnasts)
            {
                gym = doc.CreateElement("Gymnast");
                // Only the torso position is stored; loadLevel rebuilds each gymnast from it using
                // the current character selection.
                XmlValueParser.insert(gym, g.TorsoBody.Position, "pos");
                root.AppendChild(gym);
            }
            
            // save props - add a goal element if it is a goal
            XmlElement prop, subelem;
            foreach (PhysicsProp p in mProps)
	        {
                prop = p.serializeToXml(doc);
                // The goal marker is nested inside the goal prop's own element, so addProp can
                // reattach it once that prop exists.
                if (p.Equals(mGoalProp))
                {
                    subelem = doc.CreateElement("Goal");
                    // Stored as a byte to match the parseByte call in addProp.
                    XmlValueParser.insert(subelem, (byte)mGoalGeomID, "id");
                    prop.AppendChild(subelem);
                }
                root.AppendChild(prop);
	        }

            return root;
        }


        public void loadLevel(string filename)
        {
            FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read);
            XmlDocument doc = new XmlDocument();
            // With no resolver set, loading does not fetch external resources that the document
            // refers to.
            doc.XmlResolver = null;
            using (fs) doc.Load(fs);

            XmlElement root = doc.DocumentElement;
            // A document without a root element leaves the level as it was.
            if (root == null)
            {
                return;
            }
            loadLevel(root);
        }

        public void loadLevel(XmlElement root)
        {
            // Any element not named Level is ignored.
            if (root.Name != "Level")
            {
                return;
            }

            // Goals go back to their defaults first, so a level with no Goals element gets those
            // defaults instead of the previous level's targets.
            mGoalReleases = 5;
            mGoalScore = 1000;
            mGoalTime = new TimeSpan(0, 2, 0);
            // New gymnasts and props are appended to the current lists; nothing is cleared here,
            // and mWorld must already exist.
            XmlNodeList children = root.ChildNodes;
            int playerNum = 0;
            GymnastTextureSet gTexSet;
            Gymnast newG;

            foreach (XmlElement elem in children)
            {
                // check the element type
                switch (elem.Name)
                {
                    case "Goals":
                        mGoalTime = XmlValueParser.parseTimeSpan(elem, "time", mGoalTime);
                        mGoalScore = XmlValueParser.parseInt(elem, "score", mGoalScore);
                        mGoalReleases = XmlValueParser.parseInt(elem, "releases", mGoalReleases);
                        break;

                    case "PhysicsProp":
                        addProp(elem);
                        break;

                    case "Gymnast":
                        // The nth Gymnast element reads the setting "SelectedCharacter" plus n;
                        // for example, the second gymnast uses SelectedCharacter1.
                        gTexSet =
                            GymnastTextureSetManager.getSet((String)GameSettings.getSetting("SelectedCharacter" + playerNum.ToString()).setting);
                        newG = new Gymnast(
                            this.mWorld, XmlValueParser.parseVector2(elem, "pos"), gTexSet, 0.4f, 0.1f, mDevice, mContent);
                        mGymnasts.Add(newG);
                        playerNum++;
                        break;
                }
            }

        }


        private void addProp(XmlElement elem)
        {
            // get the type of the prop
            string type = elem.GetAttribute("type");
            // The type attribute picks the prop class, and each constructor reads its remaining
            // settings from the element. An unknown type adds no prop.
            switch (type)
            {
                case "Bar":
                    Bar barProp = new Bar(mWorld, elem);
                    mProps.Add(barProp);
                    break;

                case "SliderBar":
                    SliderBar slideBarProp = new SliderBar(mWorld, elem);
                    mProps.Add(slideBarProp);
                    break;

                case "SpringBar":
                    SpringBar springBarProp = new SpringBar(mWorld, elem);
                    mProps.Add(springBarProp);
                    break;

                case "HighBar":
                    HighBar highBarProp = new HighBar(mWorld, elem);
                    mProps.Add(highBarProp);
                    break;

                case "Trapeze":
                    Trapeze trapezeProp = new Trapeze(mWorld, elem);
                    mProps.Add(trapezeProp);
                    break;

                case "FerrisWheel":
                    FerrisWheel wheelProp = new FerrisWheel(mWorld, elem);
                    mProps.Add(wheelProp);
                    break;

                case "Mat":
                    Mat matProp = new Mat(mWorld, elem);
                    mProps.Add(matProp);
                    break;

                case "Wall":
                    Wall wallProp = new Wall(mWorld, elem);
                    mProps.Add(wallProp);
                    break;

                case "BambooBar":
                    BambooBar bambooBarProp = new BambooBar(mWorld, elem);
                    mProps.Add(bambooBarProp);
                    break;
            }

            // check if this is a goal
            XmlNodeList children = elem.ChildNodes;
            // A Goal child marks this prop as the level goal; the prop added just above sits last
            // in mProps.
            foreach (XmlElement e in children)
            {
                if (e.Name == "Goal")
                {
                    PhysicsProp newProp = mProps[mProps.Count - 1];
                    setGoal(newProp, XmlValueParser.parseByte(e, "id"));
                }
            }
        }

        #endregion

        // init busisness handled at beginning world is loaded 
        public override void loadResources(GraphicsDevice d, ContentManager c)
        {
            Logger.writeString("Screen_Base::loadResources() TOP");

            // The device and content manager are kept for drawing and for building gymnasts in
            // loadLevel; the debug effect draws with vertex colors and no lighting.
            this.mDevice = d;
            this.mContent = c;
            this.mGrid = new Grid(new Vector2(75f, 75f), new Vector2(2f, 2f), this.mContent);
            this.mFlatEffect = c.Load<Effect>("Effects/TexturedNoLighting");
            this.mGoalTex = c.Load<Texture2D>("Textures/goal");
            this.mSpriteBatch = new SpriteBatch(d);
            this.mDebugEffect = new BasicEffect(d, null);
            this.mDebugEffect.LightingEnabled = false;
            this.mDebugEffect.VertexColorEnabled = true;

            Logger.writeString("Screen_Base::loadResources() BOTTOM");
        }


        // turn everything onto beginning state
        public override void enter(GraphicsDevice d, ContentManager c)
        {
            Logger.writeString("Screen_Base::enter() TOP");

            // Screen size is taken from the viewport, and a new text display is created that holds
            // the score label.
            mScreenSize = new Vector2(d.Viewport.Width, d.Viewport.Height);
            mTextDisplay = new TextDisplay();

            // For both specified screensize and aspect ratio UI calculation
            mScoreDisp = mTextDisplay.addStaticText("SCORE", 
                                                    ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.19f)),
                                                    Vector2.One * 1.2f * ScreenCoord.ResConvertFactor,
                                                    new Color(220, 0, 0),
                                                    TextManager.getString("FontBig"));

            Logger.writeString("Screen_Base::loadResources() BOTTOM");
        }


        public override void exit()
        {
        }


        public override bool update(float elapsedSec, bool allowInput)
        {
            if (mDrawHUD)
            {
                // Text animations advance only while the HUD is shown.
                mTextDisplay.Update(elapsedSec);
            }

            // Easing example: with the goal 4 units away the step is 0.2; with the goal 40 units
            // away 40/20 = 2 exceeds the cap, so the step is 0.5 along the same direction.
            Vector2 diff = (mCamGoal - mCamPos) / mCamSpeed;
            if (diff.Length() > mCamMaxSpeed)
            {
                diff = Vector2.Normalize(diff) * mCamMaxSpeed;
            }
            mCamPos += diff;

            // Zoom easing example: width 7 with goal 14 gives 7/20 = 0.35, under the 0.5 cap, so
            // the width becomes 7.35.
            float viewdiff = (mViewWidthGoal - mViewWidth) / mViewSpeed;
            if (Math.Abs(viewdiff) > mViewMaxSpeed)
            {
                viewdiff = mViewMaxSpeed * Math.Sign(viewdiff);
            }
            mViewWidth += viewdiff;
            mViewSize = new Vector2(mViewWidth, mViewWidth / ScreenCoord.AspectRatio);

            // The phase is wrapped through normalizeAngle so it stays bounded however long the
            // screen runs.
            mGoalPhase = MathHelpers.normalizeAngle(mGoalPhase + (elapsedSec * 4f));
            return false;
        }


        public override void draw(GraphicsDevice device)
        {
            // The camera sits 5 units in front of the z = 0 plane and looks straight at it, so the
            // orthographic box of mViewSize is centered on mCamPos.
            mView = Matrix.CreateLookAt(new Vector3(mCamPos, 5f), new Vector3(mCamPos, 0f), Vector3.Up);
            mProjection = Matrix.CreateOrthographic(mViewSize.X, mViewSize.Y, 0.1f, 1000f);

            // One combined view-projection matrix is shared by the grid, the gymnast effect and
            // the goal quad.
            Matrix viewPro = mView * mProjection;
            mGrid.draw(ref viewPro, mDevice);

            // Drawing order sets layering: grid, prop backgrounds, gymnasts, props, goal marker,
            // ground, then the HUD on top.
            device.RenderState.AlphaBlendEnable = false;
            for (int i = 0; i < mProps.Count; i++)
            {
                this.mProps[i].drawBG(mDebugEffect, device);
            }

            // Gymnasts use the flat textured effect, which takes the combined matrix; props use
            // the debug effect with view and projection set separately.
            mFlatEffect.Parameters["matViewProjection"].SetValue(viewPro);

            for (int i = 0; i < mGymnasts.Count; i++)
            {
                this.mGymnasts[i].draw(mFlatEffect, device);
            }

            mDebugEffect.View = mView;
            mDebugEffect.Projection = mProjection;

            for (int i = 0; i < this.mProps.Count; i++)
            {
                this.mProps[i].draw(this.mDebugEffect, device);
            }

            if (mGoalGeom != null)
            {
                Vector3 goalP3 = new Vector3(mGoalGeom.Position, 0f);
                // The marker scale oscillates between 0.465 and 0.535 around 0.5.
                Vector2 goalS2 = Vector2.One * (0.5f + ((float)Math.Sin(mGoalPhase) * 0.035f));
                // Blending is on only for the goal texture and is switched off again afterwards,
                // so later draws stay opaque.
                mDevice.RenderState.AlphaBlendEnable = true;
                SimpleQuad.draw(mDevice, ref viewPro, mGoalTex, ref goalP3, ref goalS2);
                mDevice.RenderState.AlphaBlendEnable = false;
            }

            if (mGround != null)
            {
                PrimitiveViewer.drawRect(mDebugEffect, device, mGround.Position, mGround.Rotation, mGroundSize, Color.DarkGray);
            }

            if (mDrawHUD)
            {
                mSpriteBatch.Begin();
                mTextDisplay.draw(mSpriteBatch);

                // A translucent black bar is drawn first and the colored bar over it; both show
                // the fraction of combo time left, for example 1.5 of 3 seconds gives 0.5.
                ProgressMeter.drawHorizontalFillToRight(
                    mSpriteBatch,
                    ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.12f, 1f, 1f)),
                    ScreenCoord.toScreen(new ScreenCoord(0.2f, 0.03f)),
                    (this.mComboCounterLeft / this.mComboCounterDur),
                    10,
                    new Color((byte)0x00, (byte)0x00, (byte)0x00, (byte)64));

                ProgressMeter.drawHorizontalFillToRight(
                    mSpriteBatch,
                    ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.12f)),
                    ScreenCoord.toScreen(new ScreenCoord(0.2f, 0.03f)),
                    (this.mComboCounterLeft / this.mComboCounterDur),
                    10,
                    Color.GreenYellow);

                // The damage meter shows the first gymnast only; its backdrop is always full, and
                // the fill turns red once damage exceeds 1.
                if (mGymnasts.Count > 0)
                {
                    ProgressMeter.drawHorizontalFillToRight(
                        mSpriteBatch,
                        ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.16f, 1f, 1f)),
                        ScreenCoord.toScreen(new ScreenCoord(0.1f, 0.03f)),
                        1f,
                        10,
                        new Color((byte)0x00, (byte)0x00, (byte)0x00, (byte)64));

                    ProgressMeter.drawHorizontalFillToRight(
                        mSpriteBatch,
                        ScreenCoord.toScreen(new ScreenCoord(0.15f, 0.16f)),
                        ScreenCoord.toScreen(new ScreenCoord(0.1f, 0.03f)),
                        mGymnasts[0].DamagePercent,
                        10,
                        (mGymnasts[0].DamagePercent > 1.0f ? Color.Red : Color.Orange));
                }

                mSpriteBatch.End();
            }
        }

        /// <summary>
        /// Clears a level so another can be loaded: bodies are removed, the world reference is
        /// dropped, and scoring returns to zero.
        /// </summary>
        public void clearAll()
        {
            clearGymnasts();
            clearProps();
            if (mGround != null)
            {
                mGround.Dispose();
                mGround = null;
            }
            // initWorld has to run again before the next loadLevel, since props and gymnasts need
            // a world.
            mWorld = null;
            mGoalGeom = null;
            mGoalProp = null;
            mGoalHit = false;

            // reset scoring variables
            mScore = 0;
            mComboCounterLeft = 0;
            mMultiplier = 1;
            // Trackers are reset rather than removed, so updateScoring reuses them by index.
            foreach (GymnastScoreTracker gst in mGymnastScoreTrackers)
            {
                gst.reset();
            }
            this.hideTrickPreview();
            mScoreDisp.text = mScore.ToString();
            if (mScoreTracker != null)
            {
                mScoreTracker = null;
            }
        }

        public void clearGymnasts()
        {
            foreach (Gymnast g in mGymnasts)
            {
                g.kill();
            }
            mGymnasts.Clear();
        }

        public void clearProps()
        {
            foreach (PhysicsProp p in mProps)
            {
                p.kill();
            }
            mProps.Clear();
        }

        /// <summary>
        /// Per-gymnast state machine: leaving the grab starts a flight, and grabbing again scores
        /// it. Touching the ground or a wall stops counting, so only the part before the touch is
        /// scored.
        /// </summary>
        public void updateScoring(float elapsedSec)
        {
            bool combo = true;
            // Newly added gymnasts get a tracker before any indexing below.
            while (mGymnasts.Count > mGymnastScoreTrackers.Count)
            {
                mGymnastScoreTrackers.Add(new GymnastScoreTracker());
            }
            for (int i = 0; i < mGymnasts.Count; i++)
            {
                // A sleeping gymnast keeps its tracker untouched and does not affect the combo
                // flag.
                if (mGymnasts[i].Sleeping)
                {
                    continue;
                }
                GymnastScoreTracker gst = mGymnastScoreTrackers[i];
                if (gst.flying)
                {
                    if (gst.counting)
                    {
                        // Air time and the change in total torso rotation since the last update
                        // accumulate, so a full spin adds about 2π radians.
                        gst.flyTime += elapsedSec;

                        // compute rotationDelta
                        gst.rotationDelta += mGymnasts[i].TorsoBody.TotalRotation - gst.prevRotation;
                        gst.prevRotation = mGymnasts[i].TorsoBody.TotalRotation;
                        this.showTrickPreview();
                        this.updateTrickPreview();
                    }
                    // A grab ends the flight: the trick is scored and, once a combo is under way
                    // (multiplier above 1), the combo timer refills to its full 3 seconds.
                    if (mGymnasts[i].Grabbed)
                    {
                        addScore(gst);
                        gst.flying = false;
                        gst.counting = false;
                        if (mMultiplier > 1f)
                        {
                            mComboCounterLeft = mComboCounterDur;
                        }
                    }
                    else
                    {
                        // Any gymnast still in the air pauses the combo countdown for this update.
                        combo = false;
                    }
                    // A change in the ground or wall hit count since takeoff stops accumulation
                    // and hides the preview, but the flight continues until a grab.
                    if (mGymnasts[i].GroundWallHitCount != gst.prevHitCount)
                    {
                        gst.counting = false;
                        hideTrickPreview();
                    }
                }
                else if (!mGymnasts[i].Grabbed)
                {
                    // Takeoff: start a flight with a zeroed time and baselines for rotation and
                    // hit count taken from the current values.
                    gst.flying = true;
                    gst.counting = true;
                    gst.flyTime = 0f;
                    gst.prevRotation = mGymnasts[i].TorsoBody.TotalRotation;
                    gst.rotationDelta = 0;
                    gst.prevHitCount = mGymnasts[i].GroundWallHitCount;
                }
            }

            // The countdown runs only when no gymnast is airborne; reaching zero or below resets
            // the multiplier to 1.
            if (combo && mComboCounterLeft > 0f)
            {
                mComboCounterLeft -= elapsedSec;
                if (mComboCounterLeft <= 0f)
                {
                    mMultiplier = 1f;
                }
            }
        }

        /// <summary>
        /// Scores the given gymnast's current tracker immediately; that tracker must already exist,
        /// which updateScoring ensures.
        /// </summary>
        public void forceScore(int gymnast)
        {
            addScore(mGymnastScoreTrackers[gymnast]);
        }

        public void addScore(int add)
        {
            mScore += add;
            mScoreDisp.text = mScore.ToString();
        }

        /// <summary>
        /// Sets the score directly, then pops up the gain and bumps the multiplier like a live
        /// trick would.
        /// </summary>
        public void forceReplayScore(int score, float elapsed)
        {
            int prevScore = mScore;
            mScore = score;
            mScoreDisp.text = mScore.ToString();
            if (mScore > prevScore)
            {
                TextDisplay.DisplayString addText =
                    mTextDisplay.addLimitedTextCentered(
                        (mScore - prevScore).ToString(),
                        1f,
                        ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.25f)),
                        Vector2.One * 1.1f * ScreenCoord.ResConvertFactor,
                        Color.Red,
                        TextManager.getString("FontBig"));
                addText.scaleVel = new Vector2(0.5f, 0.5f);
                addText.vel = ScreenCoord.toScreen(new ScreenCoord(0, 0.03f));
                addText.angle = MathHelper.ToRadians(-22.5f);
                addText.omega = MathHelper.ToRadians(22.5f);
                mMultiplier += 0.5f;
            }
            // Combo time left is the full duration minus elapsed, clamped to [0, 3]; for example,
            // elapsed 1 gives 2 and elapsed 5 gives 0.
            mComboCounterLeft =
                MathHelper.Clamp(this.mComboCounterDur - elapsed, 0, mComboCounterDur);
        }

        /// <summary>
        /// Both preview strings are created together on first use; hideTrickPreview removes both,
        /// so a null mTrickWIPDisp means neither exists.
        /// </summary>
        private void showTrickPreview()
        {
            if (mTrickWIPDisp == null)
            {
                mTrickWIPDisp =
                    mTextDisplay.addStaticTextCentered(
                        "",
                        ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.25f)),
                        Vector2.One * 0.6f * ScreenCoord.ResConvertFactor,
                        new Color((byte)0x00, (byte)0x00, (byte)64, (byte)128),
                        TextManager.getString("FontBig"));
                mTrickWIPDisp.scaleVel = new Vector2(0.05f, 0.05f);

                mTrickScorePreview =
                    mTextDisplay.addStaticTextCentered(
                        "",
                        ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.28f)),
                        Vector2.One * 0.8f * ScreenCoord.ResConvertFactor,
                        new Color((byte)0x00, (byte)0x00, (byte)96, (byte)64),
                        TextManager.getString("FontBig"));
                mTrickScorePreview.scaleVel = new Vector2(0.07f, 0.07f);
                mTrickScorePreview.vel = ScreenCoord.toScreen(new ScreenCoord(0, 0.005f));
            }
        }

        public void hideTrickPreview()
        {
            if (mTrickWIPDisp != null)
            {
                mTextDisplay.remove(mTrickWIPDisp);
                mTrickWIPDisp = null;
                mTextDisplay.remove(mTrickScorePreview);
                mTrickScorePreview = null;
            }
        }

        private void updateTrickPreview()
        {
            // The preview always follows the first gymnast's tracker.
            GymnastScoreTracker gst = mGymnastScoreTrackers[0];
            if (gst.flyTime > mMinFlyTime)
            {
                int flyScore = 0;
                int rotScore = 0;
                int trickScore = scoreTrick(gst, out flyScore, out rotScore);
                // For example, 30 fly points, 31 rotation points and multiplier 1.5 show as "30 +
                // 31 x 1.5".
                mTrickWIPDisp.text = flyScore.ToString() + " + " + rotScore.ToString() + " x " + mMultiplier.ToString("#.0");
                // Setting the origin to half the measured text size keeps each string centered on
                // its screen position.
                mTrickWIPDisp.origin = mTrickWIPDisp.font.MeasureString(mTrickWIPDisp.text) / 2;
                mTrickScorePreview.text = trickScore.ToString();
                mTrickScorePreview.origin = mTrickScorePreview.font.MeasureString(mTrickScorePreview.text) / 2;
            }
            else
            {
                mTrickWIPDisp.text = "";
                mTrickScorePreview.text = "";
            }
        }

        /// <summary>
        /// Example: 1.5 seconds of air gives (int)(1.5 * 20) = 30, and 6.28 radians gives
        /// (int)(31.4) = 31; at multiplier 1.5 the total is (int)(61 * 1.5) = 91. Air time of 0.08
        /// seconds or less scores 0.
        /// </summary>
        private int scoreTrick(GymnastScoreTracker gst, out int flyScore, out int rotScore)
        {
            flyScore = rotScore = 0;
            if (gst.flyTime <= mMinFlyTime)
            {
                return 0;
            }
            flyScore = (int)(gst.flyTime * mFlyTimeMultiplier);
            // The absolute net rotation counts spins in either direction equally, but spinning one
            // way and then back cancels out.
            rotScore = (int)(Math.Abs(gst.rotationDelta) * mRotationMultiplier);
            return (int)((flyScore + rotScore) * mMultiplier);
        }

        private void addScore(GymnastScoreTracker gst)
        {
            // The preview is removed before scoring, so only the pop-up gain shows afterwards.
            hideTrickPreview();
            int flyScore = 0;
            int rotScore = 0;
            int trickScore = scoreTrick(gst, out flyScore, out rotScore);
            mScore += trickScore;
            mScoreDisp.text = mScore.ToString();
            // Only a positive trick score shows the pop-up and raises the multiplier, so a short
            // hop does not extend the combo.
            if (trickScore > 0)
            {
                TextDisplay.DisplayString addText =
                    mTextDisplay.addLimitedTextCentered(
                        trickScore.ToString(),
                        1f,
                        ScreenCoord.toScreen(new ScreenCoord(0.5f, 0.25f)),
                        Vector2.One * 1.1f * ScreenCoord.ResConvertFactor,
                        Color.Red,
                        TextManager.getString("FontBig"));
                addText.scaleVel = new Vector2(0.5f, 0.5f);
                addText.vel = ScreenCoord.toScreen(new ScreenCoord(0, 0.03f));
                addText.angle = MathHelper.ToRadians(-22.5f);
                addText.omega = MathHelper.ToRadians(22.5f);
                // Successive scored tricks raise the multiplier 1, 1.5, 2, 2.5 until the combo
                // timer expires.
                mMultiplier += 0.5f;
            }
        }


        public void initWorld()
        {
            // Gravity points down the negative y axis, so positive y is up in world space.
            mWorld = new PhysicsSimulator(new Vector2(0f, -15f));
            mGround = BodyFactory.Instance.CreateRectangleBody(mWorld, mGroundSize.X, mGroundSize.Y, 1.0f);
            mGround.IsStatic = true;
            // A 2-unit-tall box centered at y = -2 puts the ground surface at y = -1.
            mGround.Position = new Vector2(0f, -2f);
            Geom groundGeom = GeomFactory.Instance.CreateRectangleGeom(mWorld, mGround, mGroundSize.X, mGroundSize.Y);
            groundGeom.FrictionCoefficient = 0.8f;
            // The tag lets collision handlers such as goalHit identify bodies by type.
            mGround.Tag = new PhysicsTag((int)PhysicsObjectType.Ground, mGround);

            mScoreTracker = new ScoreTracker(this);
            // The replay manager gets the score tracker each time a world is initialised.
            ReplayManager.addReplayObject(mScoreTracker);
        }


        /// <summary>
        /// The handler is unhooked from any previous goal geom, so only the current goal reports
        /// hits.
        /// </summary>
        public void setGoal(PhysicsProp p, int id)
        {
            if (mGoalGeom != null)
            {
                mGoalGeom.Collision -= this.goalHit;
            }
            mGoalProp = p;
            mGoalGeomID = id;
            mGoalGeom = p.getGrabbableGeom(mGoalGeomID);
            mGoalGeom.Collision += this.goalHit;
        }

        /// <summary>
        /// Fires on contacts with the goal geom; both bodies must carry PhysicsTag tags, and only a
        /// gymnast hand counts.
        /// </summary>
        private bool goalHit(Geom geom1, Geom geom2, ContactList cl)
        {
            PhysicsTag tag1 = (PhysicsTag)geom1.Body.Tag;
            PhysicsTag tag2 = (PhysicsTag)geom2.Body.Tag;
            Gymnast g = null;
            if (tag1.ID == (int)PhysicsObjectType.GymnastHand)
            {
                g = (Gymnast)tag1.Obj;
            }
            else if (tag2.ID == (int)PhysicsObjectType.GymnastHand)
            {
                g = (Gymnast)tag2.Obj;
            }
            // Only the first touch by a living gymnast's hand counts as reaching the goal, and it
            // is scored against the first tracker.
            if (g != null && !g.Dead && !mGoalHit)
            {
                mGoalHit = true;
                this.forceScore(0);
                // Returning false for that contact makes the physics engine skip its collision
                // response; every other contact returns true and collides normally.
                return false;
            }
            return true;
        }

        public void playMusic()
        {
            if (music != null)
            {
                // Any playing cue is stopped and disposed before a new one is fetched, so only one
                // music cue runs.
                music.Stop(AudioStopOptions.Immediate);
                music.Dispose();
            }

            music = global::Dorsalix.SoundManager.getSound("MUSIC");
            music.Play();
        }

        public void PauseMusic()
        {
            if (music != null)
                music.Pause();
        }

        public void ResumeMusic()
        {
            if (music != null)
                music.Resume();
        }

        /// <summary>
        /// Flight bookkeeping for one gymnast, reused across flights and reset by clearAll.
        /// </summary>
        private class GymnastScoreTracker
        {
            /// <summary>
            /// True while air time and rotation still accumulate; cleared when the gymnast touches
            /// the ground or a wall.
            /// </summary>
            public bool counting;

            /// <summary>
            /// True from release until the next grab.
            /// </summary>
            public bool flying;

            public float flyTime;

            public float prevRotation;

            public float rotationDelta;

            /// <summary>
            /// Ground or wall hit count at takeoff, compared each update to detect a touch.
            /// </summary>
            public int prevHitCount;

            public void reset()
            {
                counting = false;
                flying = false;
                flyTime = 0f;
                prevRotation = rotationDelta = 0f;
                prevHitCount = 0;
            }
        }
    }
}
