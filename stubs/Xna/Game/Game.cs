// A stand-in for Game, GameTime and GameServiceContainer of XNA Framework 3.1: the loop runs one frame
// per line of standard input (see InputText), 1/60 s each, and prints the drawn text on "show".
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Timing values of the current frame.
    /// </summary>
    public class GameTime
    {
        public TimeSpan ElapsedGameTime { get; internal set; }
        public TimeSpan ElapsedRealTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
        public TimeSpan TotalRealTime { get; internal set; }
    }

    /// <summary>
    /// Services of the game, found by type.
    /// </summary>
    public class GameServiceContainer : IServiceProvider
    {
        private Dictionary<Type, object> services = new Dictionary<Type, object>();

        internal void AddService(Type type, object provider)
        {
            services[type] = provider;
        }

        public object GetService(Type serviceType)
        {
            object provider;
            services.TryGetValue(serviceType, out provider);
            return provider;
        }
    }

    /// <summary>
    /// The game: sets up the device and components, then runs Update and Draw once per frame.
    /// </summary>
    public class Game : IDisposable
    {
        private GameServiceContainer services = new GameServiceContainer();
        private GameComponentCollection components;
        private bool exitRequested;

        /// <summary>
        /// Components added before base.Initialize wait here; later ones are initialised when added.
        /// </summary>
        internal List<GameComponent> notInitialized = new List<GameComponent>();
        internal bool componentsInitialized;

        public Game()
        {
            components = new GameComponentCollection(this);
            Content = new ContentManager(services);
            IsFixedTimeStep = true;
        }

        public GameComponentCollection Components { get { return components; } }
        public GameServiceContainer Services { get { return services; } }
        public ContentManager Content { get; set; }
        public bool IsFixedTimeStep { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                GraphicsDeviceManager manager = (GraphicsDeviceManager)services.GetService(typeof(GraphicsDeviceManager));
                return manager == null ? null : manager.GraphicsDevice;
            }
        }

        /// <summary>
        /// Runs frames until Exit is called or the input ends.
        /// </summary>
        public void Run()
        {
            GraphicsDeviceManager manager = (GraphicsDeviceManager)services.GetService(typeof(GraphicsDeviceManager));
            if (manager != null)
            {
                manager.createDevice();
            }
            Initialize();

            GameTime time = new GameTime();
            TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            long frame = 0;
            while (!exitRequested && InputText.nextFrame())
            {
                frame++;
                time.ElapsedGameTime = step;
                time.ElapsedRealTime = step;
                time.TotalGameTime = TimeSpan.FromTicks(frame * TimeSpan.TicksPerSecond / 60);
                time.TotalRealTime = time.TotalGameTime;

                Update(time);
                if (exitRequested)
                {
                    break;
                }
                SpriteBatch.DrawnText.Clear();
                Draw(time);
                if (InputText.Show)
                {
                    foreach (string line in SpriteBatch.DrawnText)
                    {
                        Console.Out.WriteLine(line);
                    }
                }
            }
            UnloadContent();
        }

        public void Exit()
        {
            exitRequested = true;
        }

        /// <summary>
        /// Initialises the components, then loads content.
        /// </summary>
        protected virtual void Initialize()
        {
            while (notInitialized.Count > 0)
            {
                GameComponent component = notInitialized[0];
                notInitialized.RemoveAt(0);
                component.Initialize();
            }
            componentsInitialized = true;
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Updates the enabled components in the order they were added.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in new List<GameComponent>(components))
            {
                if (component.Enabled)
                {
                    component.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Draws the visible drawable components in the order they were added.
        /// </summary>
        protected virtual void Draw(GameTime gameTime)
        {
            foreach (GameComponent component in new List<GameComponent>(components))
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null && drawable.Visible)
                {
                    drawable.Draw(gameTime);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the components.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (GameComponent component in new List<GameComponent>(components))
                {
                    component.Dispose();
                }
            }
        }
    }
}
