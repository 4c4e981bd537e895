// A stand-in for GraphicsDevice and its states of XNA Framework 3.1: it keeps the values it is
// given and draws nothing.

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat { Color }
    public enum MultiSampleType { None }
    public enum PrimitiveType { LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum CullMode { None }
    public enum Blend { SourceAlpha, InverseSourceAlpha }
    public enum BlendFunction { Add }
    public enum TextureAddressMode { Wrap }

    /// <summary>
    /// The rendering device; draw calls are accepted and discarded.
    /// </summary>
    public class GraphicsDevice
    {
        private PresentationParameters presentationParameters = new PresentationParameters();
        private RenderState renderState = new RenderState();
        private SamplerStateCollection samplerStates = new SamplerStateCollection();
        private RenderTarget2D[] renderTargets = new RenderTarget2D[4];

        internal GraphicsDevice(int backBufferWidth, int backBufferHeight)
        {
            presentationParameters.BackBufferWidth = backBufferWidth;
            presentationParameters.BackBufferHeight = backBufferHeight;
            Viewport = new Viewport { Width = backBufferWidth, Height = backBufferHeight };
        }

        public Viewport Viewport { get; set; }
        public PresentationParameters PresentationParameters { get { return presentationParameters; } }
        public RenderState RenderState { get { return renderState; } }
        public SamplerStateCollection SamplerStates { get { return samplerStates; } }
        public VertexDeclaration VertexDeclaration { get; set; }

        public void Clear(Color color)
        {
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            renderTargets[renderTargetIndex] = renderTarget;
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, int[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
        }
    }

    /// <summary>
    /// The part of the render target the device draws into.
    /// </summary>
    public struct Viewport
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// The back buffer settings of the device.
    /// </summary>
    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    /// <summary>
    /// Blend, depth and cull settings of the device.
    /// </summary>
    public class RenderState
    {
        public CullMode CullMode { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
    }

    /// <summary>
    /// Texture addressing of one sampler.
    /// </summary>
    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    /// <summary>
    /// The device's samplers, by index.
    /// </summary>
    public class SamplerStateCollection
    {
        private SamplerState[] states = new SamplerState[16];

        public SamplerState this[int index]
        {
            get { return states[index] ?? (states[index] = new SamplerState()); }
        }
    }
}
