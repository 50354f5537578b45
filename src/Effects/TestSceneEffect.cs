/*
 * Loads an animated frame hierarchy from an .x file, binds its light and camera frames by name,
 * and renders it with a shadow-map pass followed by a lit pass that samples that map. Load walks
 * the hierarchy once through DescribeHeirarchy, which fills the light and camera dictionaries and
 * prints an indented listing of frame names. Each Render advances the animation and calls
 * DrawScene into two render targets in turn. It then copies the colour result to the screen.
 * RecursiveDraw serves both passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;
using SlimDX.Direct3D9;
using LorneRel.Scene;
using Material = LorneRel.Scene.Material;
using Color = SlimDX.Color4;
using Vector3 = SlimDX.Vector3;
using LorneRel.Editor;
using System.Windows.Forms;

namespace LorneRel.Effects
{
    public class TestSceneEffect : DemoEffect
    {
        private Effect meshShader;
        private Dictionary<string, Light> lights;
        private Dictionary<string, Camera> cameras;
        private Material material;
        /// <summary>
        /// This is the first camera created during the walk. The camera sliders and RecursiveDraw
        /// dereference it, so the loaded file needs at least one frame whose name contains Camera.
        /// </summary>
        private Camera currentCamera;
        private Texture colorTexture;
        private Texture shadowTexture;
        private Vector3 cameraPosition = new Vector3(100, 100, 100);
        private Vector3 camPos;
        private Vector3 camTarg;
        private Frame frame;
        /// <summary>
        /// Sent to the shader at the start of every Render, so slider edits take effect on the next
        /// frame.
        /// </summary>
        private float maxDepth = 0.003f;
        private float bias = 3.5f;
        private AnimationController animationController;
        private AnimationSet animationSet;

        [ControlFloatSlider(-2000, 1000)]
        public float CameraX
        {
            get { return currentCamera.Position.X; }
            set { currentCamera.Position.X = value; }
        }
        [ControlFloatSlider(-2000, 1000)]
        public float CameraY
        {
            get { return currentCamera.Position.Y; }
            set { currentCamera.Position.Y = value; }
        }
        [ControlFloatSlider(-2000, 1000)]
        public float CameraZ
        {
            get { return currentCamera.Position.Z; }
            set { currentCamera.Position.Z = value; }
        }

        [ControlFloatSlider(0, 0.01f)]
        public float MaxDepth
        {
            get { return maxDepth; }
            set { maxDepth = value; }
        }

        [ControlFloatSlider(0, 10)]
        public float Bias
        {
            get { return bias; }
            set { bias = value; }
        }

        /// <summary>
        /// Each DescribeHeirarchy call appends one line per visited frame, and nothing here clears
        /// it.
        /// </summary>
        public string heir = "";

        public TestSceneEffect(Device device)
            : base(device)
        {

        }

        /// <summary>
        /// Visits a frame before its children, with indent equal to depth, so the root line has no
        /// dashes and a grandchild line has two. A name containing both Light and Camera passes
        /// through both branches.
        /// </summary>
        public void DescribeHeirarchy(Frame frame, int indent)
        {
            string str = "";
            for(int i = 0; i < indent; i++)
            {
                str += "-";
            }
            heir += str + " " + frame.Name + Environment.NewLine;
            // Example: a frame named Light01_Target gives the key Light01 and becomes that light's
            // target. A frame named Light01 then finds the key and becomes its light frame, and
            // the reverse order works the same way. A Target name without an underscore keeps its
            // whole name as the key.
            if (frame.Name.Contains("Light"))
            {
                if (frame.Name.Contains("Target"))
                {
                    string s = frame.Name.Split('_')[0];
                    if (lights.ContainsKey(s))
                    {
                        lights[s].FrameTarget = frame;
                    }
                    else
                    {
                        Light l = this.CreateDefaultLight(this.meshShader, s);
                        l.FrameTarget = frame;
                    }
                }
                else
                {
                    string s = frame.Name;
                    if (lights.ContainsKey(s))
                    {
                        lights[s].FrameLight = frame;
                    }
                    else
                    {
                        Light l = this.CreateDefaultLight(this.meshShader, s);
                        l.FrameLight = frame;
                    }
                }
            }
            if (frame.Name.Contains("Camera"))
            {
                if (frame.Name.Contains("Target"))
                {
                    string s = frame.Name.Split('_')[0];
                    if (cameras.ContainsKey(s))
                    {
                        cameras[s].FrameTarget = frame;
                    }
                    else
                    {
                        Camera c = this.CreateDefaultCamera(this.meshShader, s);
                        c.FrameTarget = frame;
                    }
                }
                else
                {
                    string s = frame.Name;
                    if (cameras.ContainsKey(s))
                    {
                        cameras[s].FramePosition = frame;
                    }
                    else
                    {
                        Camera c = this.CreateDefaultCamera(this.meshShader, s);
                        c.FramePosition = frame;
                    }
                }
            }
            for (Frame f = frame.FirstChild; f != null; f = f.Sibling)
            {
                DescribeHeirarchy(f, indent + 1);
            }
        }

        /// <summary>
        /// The callers check ContainsKey first, because Dictionary.Add throws on an existing key.
        /// The first camera registered becomes currentCamera, and later ones do not replace it.
        /// </summary>
        private Camera CreateDefaultCamera(Effect meshShader, string cameraName)
        {
            Camera cam = new Camera(meshShader);
            cam.Position = new Vector3(100, 100, 100);
            cam.Target = Vector3.Zero;
            cam.Up = Vector3.UnitY;
            cam.Near = 0.1f;
            cam.Far = 30000f;

            cam.Aspect = 1.33f;
            cam.Fov = Deg2Rad(40.0f);

            cameras.Add(cameraName, cam);

            if (currentCamera == null)
            {
                currentCamera = cam;
            }

            return cam;
        }

        /// <summary>
        /// The light index is the count of lights already present, so lights are numbered 0, 1, 2
        /// in the order the walk meets them. The second and third lights get their own colours,
        /// while the first and any from the fourth on stay white.
        /// </summary>
        private Light CreateDefaultLight(Effect meshShader, string name)
        {
            Light l = new Light(lights.Count, meshShader);
            l.Set(new Vector3(100, -100, 100), Vector3.Zero,
                new Color(1, 1, 1, 1), Deg2Rad(35), 0.1f, 200);
            if (lights.Count == 1)
            {
                l.Color = new Color(1f, 0.5f, 0.6f, 0.2f);
            }
            else if (lights.Count == 2)
            {
                l.Color = new Color(1f, 1f, 0.4f, 0.2f);
            }

            lights.Add(name, l);

            return l;
        }

        public override void Load()
        {
            base.Load();
            lights = new Dictionary<string, Light>();
            cameras = new Dictionary<string, Camera>();
            meshShader = DemoUtil.LoadEffect(device, "Shaders/SuperShader.fx");

            frame = Frame.LoadHierarchyFromX(device, "Content/Meshes/testscene-kw.x",
                    MeshFlags.Managed, new DefaultAllocateHierarchy(), null, out animationController);
            animationSet = animationController.GetAnimationSet(0);

            // The walk must come after the dictionaries are created, since it adds to them.
            DescribeHeirarchy(frame, 0);
            Console.Write(heir);

            this.GetCameraEffectHandles(meshShader);

            shadowTexture = new Texture(device, width, height, 1, Usage.RenderTarget,
                Format.A16B16G16R16F, Pool.Default);
            colorTexture = new Texture(device, width, height, 1, Usage.RenderTarget,
                Format.A16B16G16R16F, Pool.Default);

            material = new Material(0, meshShader);
            material.Set(new Color(1, 0.5f, 0.5f, 0.5f), new Color(1, 1, 1, 1), 50,
                new Color(1, 0.1f, 0.1f, 0.1f), 0);

            camPos = new Vector3(2000, 2000, 2000);
            camTarg = new Vector3(0, 0, 0);
        }

        public override void Render(float demoTime, float effectTime, float elapsedTime)
        {
            meshShader.SetValue("MaxDepth", maxDepth);
            // The animation moves by a fixed 0.01 per frame rather than by elapsedTime, so its
            // speed follows the frame rate.
            animationController.AdvanceTime(0.01f, null);
            // The shadow pass must come first, because the lit pass binds shadowTexture as
            // ShadowMapTexture and reads what this pass wrote.
            screenRenderTarget.BeginScene(shadowTexture.GetSurfaceLevel(0), screenViewPort);
            DrawScene("ShadowTechnique");
            screenRenderTarget.EndScene(Filter.None);

            screenRenderTarget.BeginScene(colorTexture.GetSurfaceLevel(0), screenViewPort);
            meshShader.SetTexture("ShadowMapTexture", shadowTexture);
            DrawScene("SimpleWShadowTechnique");
            screenRenderTarget.EndScene(Filter.None);

            // Depth is switched off for the full-screen copy; DrawScene switches it back on for
            // each pass.
            device.SetRenderState(RenderState.CullMode, Cull.None);
            device.SetRenderState(RenderState.ZEnable, false);
            device.SetRenderState(RenderState.ZWriteEnable, false);

            device.BeginScene();
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color(1f, 1f, 1f, 1), 1.0f, 0);
            DrawTextureToScreen(utilShader, "TwoDee", colorTexture, screenBuffer, false);
            device.EndScene();
            device.Present();
        }

        /// <summary>
        /// Children are drawn before the frame's own mesh. The accumulated matrix is the local
        /// transform times incoming, so a frame's own transform applies before its parent's.
        /// </summary>
        public void RecursiveDraw(Effect effect, Frame frame, Matrix incoming)
        {
            // Example: a child translation T under a root rotation R gets the total T * R.
            Matrix total = frame.TransformationMatrix * incoming;
            for (Frame child = frame.FirstChild; child != null; child = child.Sibling)
            {
                this.RecursiveDraw(effect, child, total);
            }
            // Frames without a mesh only pass transforms down. Lights and the camera are set from
            // this frame's total just before its draw, because the next mesh overwrites those
            // shader values.
            if (frame.MeshContainer != null && frame.MeshContainer.MeshData != null)
            {
                foreach (Light light in lights.Values)
                {
                    light.SetupLight(total);
                }

                currentCamera.SetupCamera(total);

                ExtendedMaterial[] materials = frame.MeshContainer.GetMaterials();
                // No per-subset material is set, so every subset uses the material from DrawScene.
                for (int i = 0; i < materials.Length; i++)
                {
                    effect.Begin();
                    effect.BeginPass(0);
                    frame.MeshContainer.MeshData.Mesh.DrawSubset(i);
                    effect.EndPass();
                    effect.End();
                }
            }
        }

        /// <summary>
        /// Clears the currently bound target, turns depth on, selects the technique, sends Bias and
        /// the material, and draws the hierarchy from identity. It must run between a render
        /// target's BeginScene and EndScene, as Render does.
        /// </summary>
        private void DrawScene(String technique)
        {
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color(1, 0.05f, 0.2f, 0), 1.0f, 0);
            device.SetRenderState(RenderState.CullMode, Cull.None);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);

            meshShader.Technique = technique;
            meshShader.SetValue("Bias", bias);

            material.DisplacementAmount = 0;
            material.SetupMaterial();

            RecursiveDraw(meshShader, frame, Matrix.Identity);
        }
    }
}
