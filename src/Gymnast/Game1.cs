#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Dorsalix;
using Gymnast.GameScreens;
using System.IO;
#endregion

namespace Gymnast
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        int frameCount = 0;

        /// <summary>
        /// Sets up the device manager, content root and a 960x540 back buffer with pixel and vertex
        /// shader profile 1.1 as the minimum. ApplyChanges runs before the device exists, so the
        /// size is taken as the preferred size when the device is created.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // With variable time steps, Update gets one call per frame and the real elapsed time
            // is passed down to the screens.
            IsFixedTimeStep = false;

            // might help.
            graphics.MinimumPixelShaderProfile = Microsoft.Xna.Framework.Graphics.ShaderProfile.PS_1_1;
            graphics.MinimumVertexShaderProfile = Microsoft.Xna.Framework.Graphics.ShaderProfile.VS_1_1;

            graphics.PreferredBackBufferWidth = 960;
            graphics.PreferredBackBufferHeight = 540;
            graphics.ApplyChanges();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Setup order matters: text, fonts, sounds and storage must be ready before the first
            // screens are pushed at the end of this method.
            Logger.writeString("Game::Initialize() TOP");

            Logger.writeString("InputManager - INIT");
            InputManager.init("Content/controller.cfg");
            
            Logger.writeString("Localization Scripts - LOADING");
            // Every *.script file in the folder is loaded into TextManager. An empty folder loads
            // no text, and a missing folder throws from Directory.GetFiles.
            string[] scripts = Directory.GetFiles(FileFinder.getFullPathTo("Content/Scripts"), "*.script");
            foreach(string script in scripts)
            {
                Logger.writeString("  found script: " + script);
                TextManager.loadScript(script);
            }

            Logger.writeString("Gymnast - INIT");
            
            Logger.writeString("INIT - Fonts...");
            SpriteFontManager.addFont("debug", "Fonts/Arial", this.Content);
            SpriteFontManager.addFont("main", "Fonts/MainFont", this.Content);
            SpriteFontManager.addFont("main_big", "Fonts/MainFontBig", this.Content);
            // The JP and CHC fonts sit next to the default ones so that a font name looked up
            // through TextManager can pick a face for the current language.
            SpriteFontManager.addFont("mainJP", "Fonts/MainFontJP", this.Content);
            SpriteFontManager.addFont("main_bigJP", "Fonts/MainFontBigJP", this.Content);
            SpriteFontManager.addFont("mainCHC", "Fonts/MainFontCHC", this.Content);
            SpriteFontManager.addFont("main_bigCHC", "Fonts/MainFontBigCHC", this.Content);
            SpriteFontManager.addFont("buttons", "Textures/xboxControllerSpriteFont", this.Content);
            Logger.writeString("  done.");

            Logger.writeString("INIT - Quad Renderer");
            SimpleQuad.init(this.Content, "Effects/TexturedNoLighting");
            Logger.writeString("  done.");

            Logger.writeString("INIT - Progress Meter");
            ProgressMeter.init(graphics.GraphicsDevice);
            Logger.writeString("  done.");
            
            Logger.writeString("INIT - ScreenCoord class");
            // The viewport gives the real screen size, and 1280x720 is the layout size. At 960x540
            // positions and scales are converted by a factor of 0.75.
            ScreenCoord.ScreenResolution = new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            ScreenCoord.DesignResolution = new Vector2(1280, 720);
            Logger.writeString("  done.");

            Logger.writeString("INIT - TextureSet Manager");
            GymnastTextureSetManager.addFromFile("Content/Gymnasts/TextureSets.xml");
            Logger.writeString("  done.");

            Logger.writeString("INIT - Replay Manager");
            ReplayManager.init(graphics.GraphicsDevice, Content);
            Logger.writeString("  done.");

            Logger.writeString("INIT - Game Settings");
            // Every one of the four character slots starts on the same character and multiplayer
            // starts off. These values are set on every start.
            GameSettings.setSetting("SelectedCharacter0", "Stripes");
            GameSettings.setSetting("SelectedCharacter1", "Stripes");
            GameSettings.setSetting("SelectedCharacter2", "Stripes");
            GameSettings.setSetting("SelectedCharacter3", "Stripes");
            GameSettings.setSetting("Multiplayer", false);
            GameSettings.setSetting("MultiplayerSelect", 0);
            Logger.writeString("  done.");

            Logger.writeString("INIT - Sound Manager");
            SoundManager.Initialize(@"Content/Sounds/Gymnast.xgs",
                                    @"Content/Sounds/Gymnast.xwb",
                                    @"Content/Sounds/Gymnast.xsb");
            Logger.writeString("  done.");

            Logger.writeString("INIT - Storage Manager (Windows)");
            // Storage has to be ready before any screen reads or writes records under
            // StorageManager.Path.
            StorageManager.init("Gymnast");

            Logger.writeString("INIT - loading game language setting...");
            TextManager.Language lang = TextManager.Language.US_English;

            // Only the two-letter language code is checked. Every code not listed, English
            // included, falls back to US English. Each test assigns on its own, so at most one of
            // them can match.
            string languageCode = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            if (languageCode == "ja") { lang = TextManager.Language.Japanese; }
            if (languageCode == "zh") { lang = TextManager.Language.Chinese_COMPLEX; }
            if (languageCode == "nl") { lang = TextManager.Language.Dutch; }
            if (languageCode == "no") { lang = TextManager.Language.Norwegian; }
            if (languageCode == "ro") { lang = TextManager.Language.Romanian; }
            if (languageCode == "es") { lang = TextManager.Language.Spanish; }

            Logger.writeString("  language set to: "+TextManager.languageToString(lang));
            TextManager.setLanguage(lang);

            Logger.writeString("STARTING GAME... ");
            // Screens reach the game through this static, so it is set before any screen is
            // pushed.
            ScreenManager.Game = this;

            // The base screen goes on first and stays under the title. The title keeps a reference
            // to it as Base.
            Screen_Base baseScreen = new Screen_Base();
            ScreenManager.pushScreen(baseScreen, graphics.GraphicsDevice, Content);
            Screen_Title title = new Screen_Title();
            title.Base = baseScreen;
            ScreenManager.pushScreen(title, graphics.GraphicsDevice, Content);
            
            base.Initialize();

            Logger.writeString("Game::Initialize() BOTTOM");
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            Logger.writeString("Game::LoadContent() TOP");

            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            Logger.writeString("Game::LoadContent() BOTTOM");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The counter stops at 1000 so it cannot overflow. Nothing shown reads it.
            if (frameCount < 1000) { frameCount++; }

            // Real elapsed time, in seconds, drives every screen update.
            ScreenManager.update((float)gameTime.ElapsedRealTime.TotalSeconds);
            SoundManager.Update();

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            ScreenManager.draw(graphics.GraphicsDevice);

            base.Draw(gameTime);
        }
    }
}
