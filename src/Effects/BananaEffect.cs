/*
 * Renders an animated, shadow-mapped scene loaded from an .X frame hierarchy. Load reads meshes,
 * textures and the hierarchy, then walks the hierarchy once, creating a Light or Camera for each
 * frame whose name contains Light or Camera and attaching target frames by the name prefix before
 * the first underscore. Each Render advances the animation, draws the scene into a shadow texture
 * with one technique, draws it again into a color texture that samples that shadow map, then
 * copies the color texture to the screen. Slider-attributed properties expose camera, displacement
 * and shadow-filter values with their ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;
using SlimDX.Direct3D9;
using LorneRel.Editor;
using LorneRel.Scene;
using Material = LorneRel.Scene.Material;
using SlimDX.Windows;

namespace LorneRel.Effects
{
    public class BananaEffect : DemoEffect
    {
        private Effect meshShader;
        private Mesh bananas;
        private Mesh zinklogo;

        private Texture bananaTexture1;
        private Texture bananaDisplace;

        /// <summary>
        /// CameraX, CameraY and CameraZ read and write the components of cameraPosition directly;
        /// each slider ranges from -2000 to 1000.
        /// </summary>
        [ControlFloatSlider(-2000f, 1000f)]
        public float CameraX { get { return cameraPosition.X; } set { cameraPosition.X = value; } }
        [ControlFloatSlider(-2000f, 1000f)]
        public float CameraY { get { return cameraPosition.Y; } set { cameraPosition.Y = value; } }
        [ControlFloatSlider(-2000f, 1000f)]
        public float CameraZ { get { return cameraPosition.Z; } set { cameraPosition.Z = value; } }

        private float displacementAmount = 30;
        [ControlFloatSlider(-200f, 200f)]
        public float DisplacementAmount { get { return displacementAmount; } set { displacementAmount = value; } }

        /// <summary>
        /// Backing store for the three camera properties; as a Vector3 struct field, the setters
        /// change its components in place.
        /// </summary>
        private Vector3 cameraPosition = new Vector3(10, 10, -500);

        private float grow = 0;
        [ControlFloatSlider(0, 0.958f)]
        public float Grow { get { return grow; } set {grow = value; } }

        /// <summary>
        /// Both are A32B32G32R32F render targets created in Load: shadowTexture receives the shadow
        /// pass, and colorTexture receives the lit pass that is then drawn to the screen.
        /// </summary>
        private Texture colorTexture;
        private Texture shadowTexture;

        /// <summary>
        /// Root of the loaded hierarchy; RecursiveDraw walks it from here and Render advances its
        /// animation controller each frame.
        /// </summary>
        private Frame frame;
        private AnimationController animationController;
        private AnimationSet animationSet;

        /// <summary>
        /// Keyed by frame name, or for target frames by the prefix before the first underscore, so
        /// a frame and its target share one entry.
        /// </summary>
        private Dictionary<string, Light> lights;
        private Dictionary<string, Camera> cameras;
       
        private float filterRadiusUV = 0.003f;
        [ControlFloatSlider(0, 0.010f)]
        public float FilterRadiusUV { get { return filterRadiusUV; } set { filterRadiusUV = value; } }

        private float maxDepth = 1f;
        [ControlFloatSlider(1f, 10000f)]
        public float MaxDepth { get { return maxDepth; } set { maxDepth = value; } }


        private float bias = 3.5f;
        [ControlFloatSlider(0, 10f)]
        public float Bias { get { return bias; } set { bias = value; } }

        private Material material;
        private Camera currentCamera;

        /// <summary>
        /// Accumulates an indented text listing of every frame name that DescribeHeirarchy visits;
        /// it is only ever appended to.
        /// </summary>
        private string heir = "";

        public BananaEffect(Device device)
            : base(device)
        {
            
        }

        /// <summary>
        /// Order matters: meshShader must load first because the material and every light and
        /// camera bind to it, and both dictionaries must exist before DescribeHeirarchy adds to
        /// them.
        /// </summary>
        public override void Load() {
            base.Load();
            // shaders
            this.meshShader = DemoUtil.LoadEffect(device, "Shaders/SuperShader.fx");


            // load the banana and banana textures.
            this.bananas = Mesh.FromFile(device, "Content/Meshes/bananas1.X", MeshFlags.VertexBufferManaged);
            this.zinklogo = Mesh.FromFile(device, "Content/Meshes/selnevex-on-ball.X", MeshFlags.VertexBufferManaged);
            this.bananaDisplace = Texture.FromFile(device, "Content/Textures/banana-displacement.png");
            this.bananaTexture1 = Texture.FromFile(device, "Content/Textures/banana-green.png");

            GetCameraEffectHandles(meshShader);

            // Sized by the inherited width and height; Direct3D 9 requires render-target textures
            // to live in Pool.Default.
            shadowTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A32B32G32R32F, Pool.Default);
            colorTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A32B32G32R32F, Pool.Default);

            lights = new Dictionary<string, Light>();
            cameras = new Dictionary<string, Camera>();

            material = new Material(0, meshShader);
            material.Set(new Color4(1, 0.5f, 0.5f, 0.5f), new Color4(1.0f, 1, 1, 1), 50f,
                          new Color4(1, 0.1f, 0.1f, 0.1f), 0);

            // load the animation stuff
            frame = Frame.LoadHierarchyFromX(device, "Content/Meshes/selnevex-on-ball-2.x", MeshFlags.Managed, new DefaultAllocateHierarchy(), null, out animationController);
            animationSet = animationController.GetAnimationSet(0);


            // setup the frame hierarchy stuff
            DescribeHeirarchy(this.frame, 0);

        }

        /// <summary>
        /// Registers a camera with fixed defaults under cameraName; the first camera created
        /// becomes currentCamera, the one RecursiveDraw uses. Dictionary.Add throws on a duplicate
        /// name, so callers check ContainsKey first.
        /// </summary>
        private Camera CreateDefaultCamera(Effect meshShader, string cameraName) {
            Camera newCamera = new Camera(meshShader);
            newCamera.Position = new Vector3(100, 100, 100);
            newCamera.Target = Vector3.Zero;
            newCamera.Up = Vector3.UnitY;
            newCamera.Near = 500;
            newCamera.Far = 5000;
            newCamera.Aspect = 1.33f;
            newCamera.Fov = Deg2Rad(40);
            cameras.Add(cameraName, newCamera);
            if (currentCamera == null)
            {
                currentCamera = newCamera;
            }
            return newCamera;
        }

        private Light CreateDefaultLight(Effect meshShader, string name) {
            // The light's index is the count before it is added, so lights are numbered 0, 1, 2 in
            // creation order; the second and third get tinted colors and the others stay white.
            Light pointLight = new Light(lights.Count, meshShader);
            pointLight.Set(new Vector3(100, -100, 100), Vector3.Zero,new Color4(1, 1, 1, 1), Deg2Rad(55), 10, 2000);
            if (lights.Count == 1)
            {
                pointLight.Color = new Color4(1, 0.5f, 0.6f, 0.2f);
            }
            else if (lights.Count == 2)
            {
                pointLight.Color = new Color4(1, 1f, 0.4f, 0.2f);
            }
            lights.Add(name, pointLight);
            return pointLight;
        }

        /// <summary>
        /// Depth-first walk that appends each frame name to heir with one dash per depth level,
        /// links Light and Camera frames, then recurses into the children through FirstChild and
        /// Sibling. Example: a frame Light01_Target at depth 2 appends "-- Light01_Target" and sets
        /// FrameTarget on entry Light01, creating that entry if the Light01 frame has not been
        /// visited yet.
        /// </summary>
        public void DescribeHeirarchy(Frame frame, int indent) {
            string name = "";
            for (int i = 0; i < indent; i++) {
                name += "-";
            }
            heir += name + " " + frame.Name + Environment.NewLine;

            // Whichever of a light frame or its target is visited first creates the Light; the
            // other only attaches to that entry.
            if (frame.Name.Contains("Light"))
            {
                if (frame.Name.Contains("Target"))
                {
                    // A target name without an underscore is not split, so the whole name becomes
                    // the key.
                    string key = frame.Name.Split('_')[0];
                    if (lights.ContainsKey(key))
                    {
                        lights[key].FrameTarget = frame;
                    }
                    else {
                        Light light = CreateDefaultLight(meshShader, key);
                        light.FrameTarget = frame;
                    }
                }
                else
                {
                    string key = frame.Name;
                    if (lights.ContainsKey(key))
                    {
                        lights[key].FrameLight = frame;
                    }
                    else
                    {
                        Light light = CreateDefaultLight(meshShader, key);
                        light.FrameLight = frame;
                    }
                }
            }

            // Cameras use the same pairing scheme as lights; a name containing both words is
            // handled by both blocks.
            if (frame.Name.Contains("Camera"))
            {
                if (frame.Name.Contains("Target"))
                {

                    string key = frame.Name.Split('_')[0];
                    if (cameras.ContainsKey(key))
                    {
                        cameras[key].FrameTarget = frame;
                    }
                    else
                    {
                        Camera camera = CreateDefaultCamera(meshShader, key);
                        camera.FrameTarget = frame;
                    }
                }
                else
                {
                    string key = frame.Name;
                    if (cameras.ContainsKey(key))
                    {

                        cameras[key].FramePosition = frame;
                    }
                    else
                    {
                        Camera camera = CreateDefaultCamera(meshShader, key);
                        camera.FramePosition = frame;
                    }
                }
            }
            for (Frame next = frame.FirstChild; next != null; next = next.Sibling)
            {
                DescribeHeirarchy(next, indent + 1);
            }
        }

        /// <summary>
        /// Draws the children before the frame itself, each with the accumulated world matrix. For
        /// a mesh frame, lights and the current camera are set up with that matrix, then each
        /// subset is drawn inside its own Begin, BeginPass(0), EndPass and End on the effect's
        /// current technique.
        /// </summary>
        public void RecursiveDraw(Effect effect, Frame frame, Matrix incoming) {
             
            
            // This frame's local matrix is multiplied by the parent's accumulated transform and
            // handed down, so every node is drawn in world space.
            Matrix m = frame.TransformationMatrix * incoming;
            for (Frame next = frame.FirstChild; next != null; next = next.Sibling)
            {
                RecursiveDraw(effect, next, m);
            }
            // Only frames that carry mesh data are drawn; currentCamera must already be set here,
            // so the hierarchy needs at least one Camera frame.
            if (frame.MeshContainer != null && frame.MeshContainer.MeshData != null) {
                // Frames whose names contain Bananer get displacement 50 and all others get none;
                // this overrides the value DrawScene set, separately for each frame.
                if (frame.Name.Contains("Bananer"))
                {
                    material.DisplacementAmount = 50f;
                }
                else
                {
                    material.DisplacementAmount = 0;
                }
                material.SetupMaterial();
                foreach (Light light in lights.Values)
                {
                    light.SetupLight(m);
                }

                currentCamera.SetupCamera(m);
                // The subset count is the number of materials in the container, with one
                // DrawSubset per index.
                ExtendedMaterial[] mats = frame.MeshContainer.GetMaterials();
                for (int j = 0; j < mats.Length; j++)
                {
                    effect.Begin();
                    effect.BeginPass(0);
                    frame.MeshContainer.MeshData.Mesh.DrawSubset(j);
                    effect.EndPass();
                    effect.End();
                }
            }
        }

        //
        // Called once per frame, this effect has to re-render the shadow map
        // and then the shadowned scene.
        //
        public override void Render(float demoTime, float effectTime, float elapsedTime)
        {
            // setup screen-level shader properties
            meshShader.SetValue("MaxDepth", maxDepth);
            // These and MaxDepth are set once before both passes, so the shadow and lit passes use
            // the same values.
            meshShader.SetValue("FilterRadiusUV", filterRadiusUV);
            meshShader.SetValue("Bias", bias);
            
            // advance time
            animationController.AdvanceTime(elapsedTime, null);

            // render the shadow map to a texture
            screenRenderTarget.BeginScene(shadowTexture.GetSurfaceLevel(0), screenViewPort);
            // Shadow pass: the whole hierarchy is drawn with ShadowTechnique into the top surface
            // of shadowTexture.
            DrawScene("ShadowTechnique", effectTime);
            screenRenderTarget.EndScene(Filter.None);

            // render the region with a shadow texture 
            screenRenderTarget.BeginScene(colorTexture.GetSurfaceLevel(0), screenViewPort);
            // Bound only after the shadow pass has ended, because until then that texture was the
            // render target.
            meshShader.SetTexture("ShadowMapTexture", shadowTexture);
            DrawScene("SimpleWShadowTechnique", effectTime);
            screenRenderTarget.EndScene(Filter.None);

            // Final composite: depth test and depth writes are off because only colorTexture is
            // drawn into the screen buffer, through the inherited DrawTextureToScreen.
            device.SetRenderState(RenderState.CullMode, Cull.None);
            device.SetRenderState(RenderState.ZEnable, false);
            device.SetRenderState(RenderState.ZWriteEnable, false);
            device.BeginScene();
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(1f, 1, 1, 1), 1.0f, 0);
            DrawTextureToScreen(utilShader, "TwoDee", colorTexture, screenBuffer, false);
            device.EndScene();
            device.Present();


        }


        /// <summary>
        /// Clears the bound target and resets depth, culling and blending state on every call, so
        /// both passes start the same way. The displacement offset scrolls with time: time 5 gives
        /// x offset 0.5, and time 10 gives 0.
        /// </summary>
        private void DrawScene(string technique, float time)
        {
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(1, 0.05f, 0.2f, 0), 1.0f, 0);
            device.SetRenderState(RenderState.CullMode, Cull.None);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);
            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.SetRenderState(RenderState.AlphaTestEnable, false);
            meshShader.Technique = technique;
            material.DiffuseTexture = bananaTexture1;
            material.SelfIllumination = new Color4(1f, 0.3f, 0.3f, 0.3f);
            material.DisplacementTexture = bananaDisplace;
            material.DisplacementOffset = new Vector2(1 - time / 10f, 0);
            material.DisplacementScale = new Vector2(-0.9f, 1);
            material.DisplacementAmount = 50f;
            material.SetupMaterial();
            // banana #1
            RecursiveDraw(meshShader, frame, Matrix.Identity);

        }

       
    }
}
