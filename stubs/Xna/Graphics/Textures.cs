// A stand-in for the textures and render targets of XNA Framework 3.1; pixel data is kept.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum TextureUsage { None }
    public enum SetDataOptions { None }

    /// <summary>
    /// Base of every texture.
    /// </summary>
    public abstract class Texture
    {
        /// <summary>
        /// Releases the texture; the stand-in holds no device memory, so nothing is left to free.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A 2D texture holding width * height pixels.
    /// </summary>
    public class Texture2D : Texture
    {
        private Array pixels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
            : this(width, height)
        {
        }

        internal Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
            pixels = new Color[width * height];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void GetData<T>(T[] data) where T : struct
        {
            Array.Copy(pixels, data, Math.Min(data.Length, pixels.Length));
        }

        public void SetData<T>(T[] data) where T : struct
        {
            SetData(0, null, data, 0, data.Length, SetDataOptions.None);
        }

        public void SetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct
        {
            Rectangle r = rect ?? new Rectangle(0, 0, Width, Height);
            if (!(pixels is T[]))
            {
                pixels = new T[Width * Height];
            }
            for (int i = 0; i < elementCount && i < r.Width * r.Height; i++)
            {
                pixels.SetValue(data[startIndex + i], (r.Y + i / r.Width) * Width + r.X + i % r.Width);
            }
        }
    }

    /// <summary>
    /// A surface that can be drawn into and then read as a texture.
    /// </summary>
    public class RenderTarget2D
    {
        private Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            texture = new Texture2D(width, height);
        }

        public int Width { get { return texture.Width; } }
        public int Height { get { return texture.Height; } }

        public Texture2D GetTexture()
        {
            return texture;
        }
    }
}
