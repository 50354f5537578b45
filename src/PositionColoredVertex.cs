using SlimDX;
using System.Runtime.InteropServices;
using SlimDX.Direct3D9;

namespace LorneRel
{
    public struct PositionColoredVertex
    {
        public Vector3 Position;
        public int Color;

        public PositionColoredVertex(Vector3 position, int color)
        {
            Position = position;
            Color = color;
        }

        public static VertexFormat Format { get { return VertexFormat.Xyz | VertexFormat.Diffuse; } }
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(PositionColoredVertex)); } }
    }
}
