// A stand-in for the vertex declarations and vertex types of XNA Framework 3.1.

namespace Microsoft.Xna.Framework.Graphics
{
    public enum VertexElementFormat { Vector2, Vector3, Color }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Color, Normal, TextureCoordinate }

    /// <summary>
    /// One element of a vertex layout.
    /// </summary>
    public struct VertexElement
    {
        public short Stream;
        public short Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }
    }

    /// <summary>
    /// A vertex layout bound to a device.
    /// </summary>
    public class VertexDeclaration
    {
        private VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            // The device argument is ignored and nothing is created on it; the stub only keeps a
            // copy of the elements, whereas XNA's VertexDeclaration is a graphics resource created
            // on that device.
            this.elements = (VertexElement[])elements.Clone();
        }
    }

    /// <summary>
    /// A vertex with position and colour.
    /// </summary>
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
        };

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }
    }

    /// <summary>
    /// A vertex with position and texture coordinate.
    /// </summary>
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }
    }
}
