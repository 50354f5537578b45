// Stand-in for the D3DX .x file part of SlimDX.Direct3D9 (Mesh, Frame, AnimationController,
// XFile): a small reader of the text .x format that keeps frame names and nesting,
// FrameTransformMatrix, a mesh's materials and the AnimationSet blocks. No geometry is kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SlimDX.Direct3D9
{
    /// <summary>
    /// One data object of a text .x file: its template type, its name, its values in order and
    /// the data objects nested in it.
    /// </summary>
    class XNode
    {
        public string Type = "";
        public string Name = "";
        public string Text = "";
        public List<string> Values = new List<string>();
        public List<XNode> Children = new List<XNode>();

        static readonly Regex Tokens = new Regex(@"""[^""]*""|<[^>]*>|[{};,]|[^\s{};,""<]+");

        public static XNode Read(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("X file not found", fileName);
            string text = File.ReadAllText(fileName);
            // Only the text format is read here: a binary or compressed .x file throws
            // InvalidDataException, while D3DX loads those formats too.
            if (!text.StartsWith("xof ") || text.Substring(8, 3) != "txt")
                throw new InvalidDataException(fileName + " is not a text .x file");
            text = Regex.Replace(text.Substring(16), @"(//|#).*", "");
            List<Match> tokens = Tokens.Matches(text).Cast<Match>().ToList();
            int position = 0;
            XNode top = new XNode();
            ReadBody(top, text, tokens, ref position, false);
            return top;
        }

        static void ReadBody(XNode node, string text, List<Match> tokens, ref int position, bool nested)
        {
            int start = position < tokens.Count ? tokens[position].Index : text.Length;
            while (position < tokens.Count && tokens[position].Value != "}")
            {
                string token = tokens[position++].Value;
                if (token == ";" || token == ",")
                    continue;
                if (token == "{")
                {
                    // A reference to a data object declared elsewhere: { Name }.
                    while (tokens[position++].Value != "}") { }
                }
                else if (char.IsLetter(token[0]) || token[0] == '_')
                {
                    XNode child = new XNode { Type = token };
                    if (tokens[position].Value != "{")
                        child.Name = tokens[position++].Value;
                    position++;
                    ReadBody(child, text, tokens, ref position, true);
                    if (child.Type != "template")
                        node.Children.Add(child);
                }
                else
                {
                    node.Values.Add(token.Trim('"'));
                }
            }
            if (nested)
            {
                node.Text = text.Substring(start, tokens[position].Index - start);
                position++;
            }
        }

        public IEnumerable<XNode> All(string type)
        {
            foreach (XNode child in Children)
            {
                if (child.Type == type)
                    yield return child;
                foreach (XNode deeper in child.All(type))
                    yield return deeper;
            }
        }

        public float[] Floats()
        {
            return Values.Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }
    }

    public struct ExtendedMaterial
    {
        public Material MaterialD3D;
        public string TextureFileName;
    }

    public struct EffectInstance { }
    public class SkinInfo { }

    public class Mesh
    {
        ExtendedMaterial[] materials;

        Mesh(ExtendedMaterial[] materials)
        {
            this.materials = materials;
        }

        /// <summary>
        /// This stub ignores device and options and reads no vertices or faces; D3DX builds the
        /// mesh's buffers on the device.
        /// </summary>
        public static Mesh FromFile(Device device, string fileName, MeshFlags options)
        {
            XNode mesh = XNode.Read(fileName).All("Mesh").FirstOrDefault();
            if (mesh == null)
                throw new InvalidDataException(fileName + " holds no Mesh");
            return FromNode(mesh);
        }

        /// <summary>
        /// The mesh's materials: faceColor as Diffuse and TextureFilename as TextureFileName.
        /// </summary>
        internal static Mesh FromNode(XNode mesh)
        {
            List<ExtendedMaterial> materials = new List<ExtendedMaterial>();
            foreach (XNode node in mesh.All("Material"))
            {
                float[] v = node.Floats();
                ExtendedMaterial material = new ExtendedMaterial();
                material.MaterialD3D.Diffuse = new Color4(v[3], v[0], v[1], v[2]);
                XNode texture = node.All("TextureFilename").FirstOrDefault();
                material.TextureFileName = texture == null ? null : texture.Values[0];
                materials.Add(material);
            }
            return new Mesh(materials.ToArray());
        }

        /// <summary>
        /// A one-subset mesh with one white material.
        /// </summary>
        public static Mesh CreateTeapot(Device device)
        {
            // No teapot geometry is made here, unlike D3DX, which builds a teapot mesh.
            ExtendedMaterial material = new ExtendedMaterial();
            material.MaterialD3D.Diffuse = new Color4(1, 1, 1, 1);
            return new Mesh(new ExtendedMaterial[] { material });
        }

        public ExtendedMaterial[] GetMaterials()
        {
            return materials;
        }

        /// <summary>
        /// This stub draws nothing; D3DX draws the subset's faces.
        /// </summary>
        public void DrawSubset(int subset) { }
    }

    public class MeshData
    {
        public Mesh Mesh { get; private set; }

        public MeshData(Mesh mesh)
        {
            Mesh = mesh;
        }
    }

    public class MeshContainer
    {
        ExtendedMaterial[] materials;

        public string Name { get; set; }
        public MeshData MeshData { get; set; }
        public SkinInfo SkinInfo { get; set; }

        public ExtendedMaterial[] GetMaterials() { return materials; }
        public void SetMaterials(ExtendedMaterial[] materials) { this.materials = materials; }
        /// <summary>
        /// These drop effects and adjacency, where SlimDX keeps them in the container.
        /// </summary>
        public void SetEffects(EffectInstance[] effects) { }
        public void SetAdjacency(int[] adjacency) { }
    }

    public interface IAllocateHierarchy
    {
        Frame CreateFrame(string name);
        MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials, EffectInstance[] effectInstances, int[] adjacency, SkinInfo skinInfo);
        void DestroyFrame(Frame frame);
        void DestroyMeshContainer(MeshContainer container);
    }

    public interface ILoadUserData
    {
        void LoadFrameData(Frame frame, XFileData data);
        void LoadMeshData(MeshContainer meshContainer, XFileData data);
        void LoadTopLevelData(XFileData data);
    }

    public class DefaultAllocateHierarchy : IAllocateHierarchy
    {
        public Frame CreateFrame(string name)
        {
            return new Frame { Name = name };
        }

        public MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials, EffectInstance[] effectInstances, int[] adjacency, SkinInfo skinInfo)
        {
            MeshContainer container = new MeshContainer { Name = name, MeshData = meshData, SkinInfo = skinInfo };
            container.SetMaterials(materials);
            return container;
        }

        public void DestroyFrame(Frame frame) { }
        public void DestroyMeshContainer(MeshContainer container) { }
    }

    public class Frame
    {
        public string Name { get; set; }
        public Matrix TransformationMatrix { get; set; }
        public Frame FirstChild { get; set; }
        public Frame Sibling { get; set; }
        public MeshContainer MeshContainer { get; set; }

        public Frame()
        {
            TransformationMatrix = Matrix.Identity;
        }

        /// <summary>
        /// Builds the frames of the file through the allocator; the top-level frames after the
        /// first become its siblings. A file with no AnimationSet gives no controller.
        /// </summary>
        public static Frame LoadHierarchyFromX(Device device, string fileName, MeshFlags options, IAllocateHierarchy allocator, ILoadUserData userDataLoader, out AnimationController animationController)
        {
            XNode top = XNode.Read(fileName);
            List<XNode> sets = top.Children.Where(c => c.Type == "AnimationSet").ToList();
            // Here the sets keep only their names; D3DX also loads their animation keys.
            animationController = sets.Count == 0 ? null : new AnimationController(sets.Select(s => new AnimationSet { Name = s.Name }).ToList());
            return Build(top.Children.Where(c => c.Type == "Frame").ToList(), allocator, userDataLoader);
        }

        static Frame Build(List<XNode> nodes, IAllocateHierarchy allocator, ILoadUserData userDataLoader)
        {
            Frame first = null, last = null;
            foreach (XNode node in nodes)
            {
                Frame frame = allocator.CreateFrame(node.Name);
                foreach (XNode child in node.Children)
                {
                    if (child.Type == "FrameTransformMatrix")
                    {
                        float[] m = child.Floats();
                        frame.TransformationMatrix = new Matrix
                        {
                            M11 = m[0], M12 = m[1], M13 = m[2], M14 = m[3],
                            M21 = m[4], M22 = m[5], M23 = m[6], M24 = m[7],
                            M31 = m[8], M32 = m[9], M33 = m[10], M34 = m[11],
                            M41 = m[12], M42 = m[13], M43 = m[14], M44 = m[15]
                        };
                    }
                    else if (child.Type == "Mesh")
                    {
                        Mesh mesh = Mesh.FromNode(child);
                        // Effects, adjacency and skin info go in as null, and LoadMeshData and
                        // LoadTopLevelData are never called; D3DX passes what the file holds.
                        frame.MeshContainer = allocator.CreateMeshContainer(child.Name, new MeshData(mesh), mesh.GetMaterials(), null, null, null);
                    }
                }
                if (userDataLoader != null)
                    userDataLoader.LoadFrameData(frame, new XFileData(node));
                frame.FirstChild = Build(node.Children.Where(c => c.Type == "Frame").ToList(), allocator, userDataLoader);
                if (first == null)
                    first = frame;
                else
                    last.Sibling = frame;
                last = frame;
            }
            return first;
        }
    }

    public class AnimationSet
    {
        public string Name { get; set; }
    }

    public interface AnimationCallback { }

    /// <summary>
    /// Keeps the animation time only; no keys are played.
    /// </summary>
    public class AnimationController
    {
        List<AnimationSet> sets;

        public double Time { get; private set; }

        internal AnimationController(List<AnimationSet> sets)
        {
            this.sets = sets;
        }

        public AnimationSet GetAnimationSet(int index)
        {
            return sets[index];
        }

        /// <summary>
        /// This stub only adds to Time and ignores the handler, whereas D3DX also moves the
        /// animated frames' matrices to the new time.
        /// </summary>
        public void AdvanceTime(double time, AnimationCallback handler)
        {
            Time += time;
        }
    }

    public class XFileData : IDisposable
    {
        XNode node;

        internal XFileData(XNode node)
        {
            this.node = node;
        }

        public long ChildCount { get { return node.Children.Count; } }

        public XFileData GetChild(int id)
        {
            return new XFileData(node.Children[id]);
        }

        /// <summary>
        /// The data object's own text between its braces.
        /// </summary>
        public DataStream Lock()
        {
            // This stub gives the text as ASCII bytes; D3DX gives the data object in the binary
            // layout of its template.
            return new DataStream(Encoding.ASCII.GetBytes(node.Text));
        }

        public void Unlock() { }
        public void Dispose() { }
    }

    public class XFileEnumerationObject : XFileData
    {
        internal XFileEnumerationObject(XNode node) : base(node) { }
    }

    public class XFile : IDisposable
    {
        /// <summary>
        /// These are empty here; in SlimDX they hold the D3DX template definitions.
        /// </summary>
        public static readonly byte[] DefaultTemplates = new byte[0];
        public static readonly byte[] ExtensionTemplates = new byte[0];

        public void RegisterTemplates(byte[] templates) { }

        public XFileEnumerationObject CreateEnumerationObject(string fileName, CharSet charSet)
        {
            // charSet is ignored in this stub.
            return new XFileEnumerationObject(XNode.Read(fileName));
        }

        public void Dispose() { }
    }
}
