/*
 * Supplies the objects Direct3D 9 calls back while it loads an X-file frame hierarchy.
 * CustomAllocateHierarchy returns a CustomFrame for each frame the loader reports and a
 * CustomMeshContainer for each mesh. Each container is initialized at once, so its texture array
 * matches its materials. CustomLoadUserData receives the extra data stored with frames, meshes and
 * the file, and acts only on frames whose names contain "Light".
 */
using System;
using System.Linq;
using System.Text;
using SlimDX;
using SlimDX.Direct3D9;

namespace LorneRel.Effects
{
    public class CustomFrame : Frame
    {
        /// <summary>
        /// Starts as the identity matrix until CustomTransform is set.
        /// </summary>
        protected Matrix customTransform = Matrix.Identity;
        public string Kebab;
        public CustomFrame()
            : base()
        {

        }
        public CustomFrame(string name, string kebab)
            : base()
        {
            this.Name = name;
            Kebab = kebab;
        }

        public Matrix CustomTransform { get { return customTransform; } set { customTransform = value; } }
    }

    public class CustomMeshContainer : MeshContainer
    {
        private string xFilePath;
        /// <summary>
        /// Null until Initialize runs, then one slot per material with every slot left null.
        /// </summary>
        private Texture[] textures;

        public CustomMeshContainer(string xFilePath, string name, MeshData meshData, ExtendedMaterial[] materials, EffectInstance[] effectInstances, int[] adjacency, SkinInfo skinInfo)
        {
            this.Name = name;
            this.MeshData = meshData;
            this.SetMaterials(materials);
            this.SetEffects(effectInstances);
            this.SetAdjacency(adjacency);
            this.SkinInfo = skinInfo;
            this.textures = null;

            this.xFilePath = xFilePath;
        }

        public void Initialize()
        {
            ExtendedMaterial[] materials = this.GetMaterials();

            // Materials are read back from the container, so SetMaterials in the constructor must
            // have run first; an empty material list gives an empty array.
            this.textures = new Texture[materials.Length];
        }

        public Texture[] Textures { get { return this.textures; } }

    }

    public class CustomAllocateHierarchy : IAllocateHierarchy
    {
        private string xFilePath;

        public CustomAllocateHierarchy(string xFilePath)
        {
            this.xFilePath = xFilePath;
        }

        /// <summary>
        /// Explicit interface implementation, so this is reachable only through IAllocateHierarchy;
        /// every frame gets the same fixed Kebab value.
        /// </summary>
        Frame IAllocateHierarchy.CreateFrame(string name)
        {
            return new CustomFrame(name, "KEBABSAK");
        }

        public MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials, EffectInstance[] effectInstances, int[] adjacency, SkinInfo skinInfo)
        {
            CustomMeshContainer mesh = new CustomMeshContainer(this.xFilePath, name, meshData, materials, effectInstances, adjacency, skinInfo);
            mesh.Initialize();
            return mesh;
        }

        /// <summary>
        /// Both destroy callbacks return without releasing anything.
        /// </summary>
        public void DestroyFrame(Frame frame)
        {
        }

        public void DestroyMeshContainer(MeshContainer container)
        {
        }
    }

    public class CustomLoadUserData : ILoadUserData
    {

        public CustomLoadUserData()
        {
            
        }

        
        public void LoadFrameData(Frame frame, XFileData data)
        {
            if (frame.Name.Contains("Light"))
            {
                // The whole data block is copied out while locked, decoded as ASCII and printed,
                // so any byte above 127 shows as a question mark.
                DataStream stream =data.Lock();
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                string text = System.Text.Encoding.ASCII.GetString(bytes);
                Console.WriteLine(text);
                data.Unlock();
            }
        }

        public void LoadMeshData(MeshContainer meshContainer, XFileData data)
        {
            
        }

        public void LoadTopLevelData(XFileData data)
        {
            
        }
    }


}
