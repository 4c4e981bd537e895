// A stand-in for GameComponent, DrawableGameComponent and GameComponentCollection of XNA Framework 3.1.
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A part of the game that Game.Update updates while Enabled.
    /// </summary>
    public class GameComponent : IDisposable
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// A component that Game.Draw also draws while Visible; it loads its content when initialised.
    /// </summary>
    public class DrawableGameComponent : GameComponent
    {
        private bool contentLoaded;

        public DrawableGameComponent(Game game) : base(game)
        {
            Visible = true;
        }

        public bool Visible { get; set; }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public override void Initialize()
        {
            base.Initialize();
            if (!contentLoaded)
            {
                contentLoaded = true;
                LoadContent();
            }
        }

        protected virtual void LoadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }

    /// <summary>
    /// The game's components in the order they were added. A component added after the game has
    /// initialised its components is initialised at once.
    /// </summary>
    public class GameComponentCollection : Collection<GameComponent>
    {
        private Game game;

        internal GameComponentCollection(Game game)
        {
            this.game = game;
        }

        protected override void InsertItem(int index, GameComponent item)
        {
            base.InsertItem(index, item);
            if (game.componentsInitialized)
            {
                item.Initialize();
            }
            else
            {
                game.notInitialized.Add(item);
            }
        }

        protected override void RemoveItem(int index)
        {
            game.notInitialized.Remove(this[index]);
            base.RemoveItem(index);
        }
    }
}
