// Stand-in for SlimDX.Direct3D9: no GPU is used and no pixels are drawn. Effects read their .fx
// file only for its technique names and keep the values set on them by parameter name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SlimDX.Direct3D9
{
    public enum RenderState { ZEnable, ZWriteEnable, AlphaBlendEnable, AlphaTestEnable, SourceBlend, DestinationBlend, CullMode, PointSpriteEnable }
    public enum Blend { Zero, One, SourceColor, SourceAlpha, InverseSourceAlpha }
    public enum Cull { None }
    public enum Format { A16B16G16R16F, A32B32G32R32F, D24X8 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum PrimitiveType { PointList, TriangleList }
    [Flags] public enum Usage { None = 0, WriteOnly = 8, RenderTarget = 1 }
    public enum Pool { Default, Managed, SystemMemory }
    [Flags] public enum LockFlags { None = 0 }
    public enum Filter { None }
    [Flags] public enum VertexFormat { Xyz = 2, PositionRhw = 4, Diffuse = 0x40, Texture1 = 0x100 }
    [Flags] public enum ShaderFlags { None = 0 }
    [Flags] public enum MeshFlags { Dynamic = 0x600, VertexBufferManaged = 0x20, Managed = 0x220 }
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { HardwareVertexProcessing = 0x40 }

    public class Direct3D9Exception : Exception
    {
        public Direct3D9Exception(string message) : base(message) { }
    }

    public class Direct3D
    {
    }

    public class PresentParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
    }

    public struct Material
    {
        public Color4 Diffuse;
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;

        public Viewport(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public struct SurfaceDescription
    {
        public Format Format;
    }

    public class Surface
    {
        public SurfaceDescription Description;
    }

    public class Device
    {
        public Surface DepthStencilSurface = new Surface { Description = new SurfaceDescription { Format = Format.D24X8 } };
        public VertexFormat VertexFormat { get; set; }
        public Material Material { get; set; }

        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
        }

        public void SetRenderState<T>(RenderState state, T value) { }
        public void SetStreamSource(int stream, VertexBuffer vertexBuffer, int offsetInBytes, int stride) { }
        public void DrawPrimitives(PrimitiveType primitiveType, int startIndex, int primitiveCount) { }
        public void Clear(ClearFlags clearFlags, Color4 color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }

        /// <summary>
        /// Copies what Fill wrote into a system-memory texture to a default-pool texture.
        /// </summary>
        public void UpdateTexture(BaseTexture sourceTexture, BaseTexture destinationTexture)
        {
            ((Texture)destinationTexture).Texels = ((Texture)sourceTexture).Texels;
        }
    }

    public class RenderToSurface
    {
        public RenderToSurface(Device device, int width, int height, Format format, Format depthStencilFormat) { }
        public void BeginScene(Surface renderSurface, Viewport viewport) { }
        public void EndScene(Filter mipFilter) { }
    }

    public class BaseTexture : IDisposable
    {
        public void Dispose() { }
    }

    public delegate Color4 Fill2DCallback(Vector2 coordinate, Vector2 texelSize);

    public class Texture : BaseTexture
    {
        int width, height;
        Pool pool;

        /// <summary>
        /// What Fill wrote, row by row, or what UpdateTexture copied; null until then.
        /// </summary>
        public Color4[] Texels { get; internal set; }

        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool)
        {
            this.width = width;
            this.height = height;
            this.pool = pool;
        }

        public static Texture FromFile(Device device, string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Texture not found", fileName);
            return new Texture(device, 0, 0, 1, Usage.None, Format.A16B16G16R16F, Pool.Managed);
        }

        public Surface GetSurfaceLevel(int level)
        {
            return new Surface();
        }

        /// <summary>
        /// Calls the callback once per texel with the texel centre and the texel size. As in
        /// Direct3D 9, a default-pool texture cannot be locked, so it cannot be filled.
        /// </summary>
        public void Fill(Fill2DCallback callback)
        {
            if (pool == Pool.Default)
                throw new Direct3D9Exception("D3DERR_INVALIDCALL: a default-pool texture cannot be locked");
            Vector2 texelSize = new Vector2(1.0f / width, 1.0f / height);
            Texels = new Color4[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    Texels[y * width + x] = callback(new Vector2((x + 0.5f) * texelSize.X, (y + 0.5f) * texelSize.Y), texelSize);
        }
    }

    public class VertexBuffer
    {
        byte[] data;

        public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
        {
            data = new byte[sizeInBytes];
        }

        public DataStream Lock(int offset, int size, LockFlags flags)
        {
            return new DataStream(data);
        }

        public void Unlock() { }
    }

    public struct Macro { }
    public interface Include { }
    public class EffectPool { }

    public class EffectHandle
    {
        public readonly string Name;

        public EffectHandle(string name)
        {
            Name = name;
        }

        public static implicit operator EffectHandle(string name)
        {
            return name == null ? null : new EffectHandle(name);
        }
    }

    public class Effect
    {
        HashSet<string> techniques = new HashSet<string>();
        Dictionary<string, object> values = new Dictionary<string, object>();
        EffectHandle technique;

        public static Effect FromFile(Device device, string fileName, Macro[] preprocessorDefines, Include includeFile, string skipConstants, ShaderFlags flags, EffectPool pool, out string compilationErrors)
        {
            compilationErrors = "";
            Effect effect = new Effect();
            foreach (Match match in Regex.Matches(File.ReadAllText(fileName), @"\btechnique\s+(\w+)"))
                effect.techniques.Add(match.Groups[1].Value);
            return effect;
        }

        /// <summary>
        /// Setting a name that the file does not declare as a technique throws.
        /// </summary>
        public EffectHandle Technique
        {
            get { return technique; }
            set
            {
                if (!techniques.Contains(value.Name))
                    throw new Direct3D9Exception("D3DERR_INVALIDCALL: no technique " + value.Name);
                technique = value;
            }
        }

        public EffectHandle GetParameter(EffectHandle parameter, string name)
        {
            return parameter == null ? name : parameter.Name + "." + name;
        }

        public EffectHandle GetParameterElement(EffectHandle parameter, int index)
        {
            return parameter.Name + "[" + index + "]";
        }

        public void SetValue<T>(EffectHandle parameter, T value) where T : struct
        {
            values[parameter.Name] = value;
        }

        public void SetValue<T>(EffectHandle parameter, T[] values) where T : struct
        {
            this.values[parameter.Name] = values.Clone();
        }

        public void SetTexture(EffectHandle parameter, BaseTexture texture)
        {
            values[parameter.Name] = texture;
        }

        /// <summary>
        /// Reads back what SetValue or SetTexture last kept under the parameter's name.
        /// </summary>
        public T GetValue<T>(EffectHandle parameter)
        {
            return (T)values[parameter.Name];
        }

        public int Begin() { return 1; }
        public void BeginPass(int pass) { }
        public void EndPass() { }
        public void End() { }
    }
}
