/*
 * Defines a vertex made of a position, a packed color and a normal, with a matching element table
 * so the graphics device can read an array of these structs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Dorsalix
{
        internal struct VertexPositionColorNormal
        {
            private Vector3 position;
            private Color color;
            private Vector3 normal;

            /// <summary>
            /// Offsets follow the field order: the position fills bytes 0 to 11, the 4-byte color
            /// starts at 12, and the normal starts at 16.
            /// </summary>
            public static readonly VertexElement[] VertexElements = new VertexElement[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
                new VertexElement(0, 16, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            };

            /// <summary>
            /// 12 + 4 + 12 = 28 bytes, the stride that must agree with the offsets above.
            /// </summary>
            public static int SizeInBytes { get { return sizeof(float) * 3 + 4 + sizeof(float) * 3; } }

            public VertexPositionColorNormal(Vector3 pos, Color col, Vector3 norm)
            {
                position = pos;
                color = col;
                normal = norm;
            }

            public Vector3 Position { get { return position; } set { position = value; } }
            public Color Color { get { return color; } set { color = value; } }
            public Vector3 Normal { get { return normal; } set { normal = value; } }
        }
}
