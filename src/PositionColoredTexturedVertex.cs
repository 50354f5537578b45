/*
 * A vertex of a float position and a packed diffuse colour; Format declares exactly those two, and
 * SizeInBytes measures 12 + 4 = 16 bytes.
 */
using SlimDX;
using System.Runtime.InteropServices;
using SlimDX.Direct3D9;

namespace LorneRel
{    
    public struct PositionColoredTexturedVertex
    {
        public Vector3 Position; 
        public int Color;        

        public static VertexFormat Format { get { return VertexFormat.Xyz | VertexFormat.Diffuse; } } 
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(PositionColoredTexturedVertex)); } } 
    }
}
