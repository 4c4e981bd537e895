// A stand-in for GraphicsDeviceManager (and the ShaderProfile values it takes) of XNA Framework 3.1.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum ShaderProfile
    {
        PS_1_1,
        VS_1_1,
    }
}

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Holds the device settings of a game; Game.Run creates the device with the preferred size.
    /// </summary>
    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.Services.AddService(typeof(GraphicsDeviceManager), this);
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public ShaderProfile MinimumPixelShaderProfile { get; set; }
        public ShaderProfile MinimumVertexShaderProfile { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// Game.Run creates the device with the preferred size; changes after that are not applied.
        /// </summary>
        public void ApplyChanges()
        {
        }

        internal void createDevice()
        {
            GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }
}
