using SlimDX;
using System.Runtime.InteropServices;
using SlimDX.Direct3D9;

namespace LorneRel
{
    /// <summary>
    /// Pretransformed vertex in screen pixels with a diffuse colour and one texture coordinate.
    /// </summary>
    public struct TransformedColoredTexturedVertex
    {
        public Vector4 Position;
        public int Color;
        public Vector2 TextureCoordinate;

        public TransformedColoredTexturedVertex(Vector4 position, int color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }

        public static VertexFormat Format { get { return VertexFormat.PositionRhw | VertexFormat.Diffuse | VertexFormat.Texture1; } }
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(TransformedColoredTexturedVertex)); } }
    }
}
