/*
 * Renders an animated .x mesh hierarchy in several passes that all use one shader file. A shadow
 * pass is blurred twice, a normal pass is turned into an ambient-occlusion texture and blurred
 * twice, and a final scene pass with overlays goes to the back buffer. Load creates the render
 * targets, loads the hierarchy and walks it once, turning frames whose names mention Light or
 * Camera into entries of the lights and cameras dictionaries. Each scene pass goes through
 * DrawScene and then RecursiveDraw, which draws every mesh subset with the lights and current
 * camera set up for that frame's world matrix. The single Material object is shared by all draws,
 * so its fields are rewritten before each mesh.
 */
using System;
using System.Collections.Generic;
using SlimDX;
using SlimDX.Direct3D9;
using LorneRel.Editor;
using LorneRel.Scene;

namespace LorneRel.Effects
{
    /// <summary>
    /// Properties marked ControlFloatSlider are editor-tunable values; MaxDepth, FilterRadiusUV,
    /// Bias, NearPlane and LightSize are copied into the shader at the start of every Render, so a
    /// change shows on the next frame.
    /// </summary>
    public class SelnevexLogoEffect : DemoEffect
    {
        private Effect meshShader;

        private Texture bananaTexture1;
        private Texture bananaDisplace;

        float displacementAmount = 30f;
        [ControlFloatSlider(-200f, 200f)]
        public float DisplacementAmount
        {
            get { return displacementAmount; }
            set { displacementAmount = value; }
        }

        /// <summary>
        /// The camera sliders change this vector's components in place, which works because Vector3
        /// is a struct stored in a field rather than returned by a property.
        /// </summary>
        Vector3 cameraPosition = new Vector3(10, 10, -500);

        [ControlFloatSlider(-2000f, 1000f)]
        public float CameraX
        {
            get { return cameraPosition.X; }
            set { cameraPosition.X = value; }
        }

        [ControlFloatSlider(-2000f, 1000f)]
        public float CameraY
        {
            get { return cameraPosition.Y; }
            set { cameraPosition.Y = value; }
        }

        [ControlFloatSlider(-2000f, 1000f)]
        public float CameraZ
        {
            get { return cameraPosition.Z; }
            set { cameraPosition.Z = value; }
        }

        float grow = 0;
        [ControlFloatSlider(0f, 0.9580f)]
        public float Grow
        {
            get { return grow; }
            set { grow = value; }
        }

        float filterRadiusUV = 0.003f;
        [ControlFloatSlider(0f, 0.01f)]
        public float FilterRadiusUV
        {
            get { return filterRadiusUV; }
            set { filterRadiusUV = value; }
        }

        float maxDepth = 1000f;
        [ControlFloatSlider(0f, 1000f)]
        public float MaxDepth
        {
            get { return maxDepth; }
            set { maxDepth = value; }
        }

        float bias = 3.165f;
        [ControlFloatSlider(0f, 10f)]
        public float Bias
        {
            get { return bias; }
            set { bias = value; }
        }

        float lightSize = 0.56f;
        [ControlFloatSlider(0f, 10f)]
        public float LightSize
        {
            get { return lightSize; }
            set { lightSize = value; }
        }

        float nearPlane = 1.7f;
        [ControlFloatSlider(0f, 100f)]
        public float NearPlane
        {
            get { return nearPlane; }
            set { nearPlane = value; }
        }

        [ControlFloatSlider(0f, 10f)]
        public float BlurAmount
        {
            get { return blurAmount; }
            set { blurAmount = value; }
        }

        /// <summary>
        /// The render targets match the screen size and use a 16-bit float per channel; tempTexture
        /// is scratch space that each two-step blur passes through.
        /// </summary>
        private Texture colorTexture;
        private Texture shadowTexture;
        private Texture normalTexture;
        private Texture ssaoTexture;
        private Texture noiseTexture;
        private Texture tempTexture;

        private Frame frame;
        private AnimationController animationController;
        private AnimationSet animationSet;

        /// <summary>
        /// Keyed by frame name; target frames are keyed by the part of their name before the first
        /// underscore, so a position frame and its target frame meet in one entry.
        /// </summary>
        private Dictionary<string, Scene.Light> lights;
        private Dictionary<string, Camera> cameras;
        private Scene.Material material;
        /// <summary>
        /// This is the first camera created during the hierarchy walk, and RecursiveDraw calls it
        /// for every mesh, so the loaded file must contain at least one frame whose name includes
        /// Camera.
        /// </summary>
        private Camera currentCamera;

        public SelnevexLogoEffect(Device device) : base(device)
        { }

        public override void Load()
        {
            base.Load();

            meshShader = DemoUtil.LoadEffect(device, "Shaders/SuperShader.fx");
            bananaDisplace = Texture.FromFile(device, "Content/Textures/banana-displacement.png");
            bananaTexture1 = Texture.FromFile(device, "Content/Textures/banana-green.png");

            GetCameraEffectHandles(meshShader);
            shadowTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);

            colorTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            normalTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);

            ssaoTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            tempTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            noiseTexture = Texture.FromFile(device, "Content/Textures/noise.png");

            // The dictionaries must exist before DescribeHeirarchy runs, and meshShader must exist
            // before the material and any default light or camera, because they all take it.
            lights = new Dictionary<string, Scene.Light>();
            cameras = new Dictionary<string, Scene.Camera>();

            material = new Scene.Material(0, meshShader);
            // SlimDX's four-float Color4 takes alpha first, so this is an opaque diffuse of 0.5
            // grey with white specular, gloss 50, 0.1 self-illumination and no displacement.
            material.Set(new Color4(1.0f, 0.5f, 0.5f, 0.5f), new Color4(1.0f, 1.0f, 1.0f, 1.0f), 50f, new Color4(1.0f, 0.1f, 0.1f, 0.1f), 0);

            frame = Frame.LoadHierarchyFromX(device, "Content/Meshes/selnevex-on-ball-2.x", MeshFlags.Managed, new DefaultAllocateHierarchy(), null, out animationController);
            animationSet = animationController.GetAnimationSet(0);

            // The single walk registers lights and cameras, and afterwards currentCamera is the
            // first camera met in depth-first, parent-before-child order.
            DescribeHeirarchy(frame, 0);
        }

        /// <summary>
        /// Builds a camera at (100, 100, 100) looking at the origin, with near 1, far 1000 and a 40
        /// degree field of view, and registers it. Dictionary.Add throws on a duplicate name, so
        /// callers check ContainsKey first.
        /// </summary>
        private Camera CreateDefaultCamera(Effect meshShader, string cameraName)
        {
            Camera result;
            result = new Scene.Camera(meshShader);
            result.Position = new Vector3(100, 100, 100);
            result.Target = Vector3.Zero;
            result.Up = Vector3.UnitY;
            result.Near = 1f;
            result.Far = 1000f;
            result.Aspect = 1.33f;
            result.Fov = Deg2Rad(40f);
            cameras.Add(cameraName, result);

            if (currentCamera == null)
            {
                currentCamera = result;
            }

            return result;
        }

        private Scene.Light CreateDefaultLight(Effect meshShader, string name)
        {
            // The light's index is the count before it is added, so lights are numbered 0, 1, 2 in
            // creation order.
            var result = new Scene.Light(lights.Count, meshShader);
            result.Set(new Vector3(100, -100, 100), Vector3.Zero, new Color4(1, 0.8f, 0.8f, 0.8f), Deg2Rad(55f), 10, 1000);
            // Light 0 stays 0.8 grey, light 1 becomes 0.3, light 2 becomes 0.4, and every light
            // from index 3 on keeps 0.8.
            if (lights.Count == 1)
            {
                result.Color = new Color4(1, 0.3f, 0.3f, 0.3f);
            }
            else if (lights.Count == 2)
            {
                result.Color = new Color4(1, 0.4f, 0.4f, 0.4f);
            }
            lights.Add(name, result);
            return result;
        }

        /// <summary>
        /// Gets one line per visited frame, prefixed by one dash per depth level; nothing here
        /// clears it.
        /// </summary>
        private string heir = "";

        public void DescribeHeirarchy(Frame frame, int indent)
        {
            string tabs = "";
            for (int i = 0; i < indent; i++)
            {
                tabs += "-";
            }
            heir += tabs + " " + frame.Name + Environment.NewLine;

            // Example: Light01 and Light01_Target both map to key Light01. Whichever frame comes
            // first creates the light, and the other only fills in its own link. A name without an
            // underscore keeps its whole text as the key.
            if (frame.Name.Contains("Light"))
            {
                if (frame.Name.Contains("Target"))
                {
                    string name = frame.Name.Split('_')[0];
                    if (lights.ContainsKey(name))
                    {
                        lights[name].FrameTarget = frame;
                    }
                    else
                    {
                        var l = CreateDefaultLight(meshShader, name);
                        l.FrameTarget = frame;
                    }
                }

                else
                {
                    string name = frame.Name;
                    if (lights.ContainsKey(name))
                    {
                        lights[name].FrameLight = frame;
                    }
                    else
                    {
                        var l = CreateDefaultLight(meshShader, name);
                        l.FrameLight = frame;
                    }
                }
            }

            // The camera block is checked independently of the light block, so a name containing
            // both Light and Camera creates or updates an entry in both dictionaries.
            if (frame.Name.Contains("Camera"))
            {
                if (frame.Name.Contains("Target"))
                {
                    string name = frame.Name.Split('_')[0];
                    if (cameras.ContainsKey(name))
                    {
                        cameras[name].FrameTarget = frame;
                    }
                    else
                    {
                        var c = CreateDefaultCamera(meshShader, name);
                        c.FrameTarget = frame;
                    }
                }
                else
                {
                    string name = frame.Name;
                    if (cameras.ContainsKey(name))
                    {
                        cameras[name].FramePosition = frame;
                    }
                    else
                    {
                        var c = CreateDefaultCamera(meshShader, name);
                        c.FramePosition = frame;
                    }
                }
            }

            // Children are visited after the frame itself, through the first-child and sibling
            // links.
            for (var curr = frame.FirstChild; curr != null; curr = curr.Sibling)
            {
                DescribeHeirarchy(curr, indent + 1);
            }
        }

        /// <summary>
        /// Draws children before the frame's own mesh, passing each child its local matrix
        /// multiplied by the parent's transform.
        /// </summary>
        public void RecursiveDraw(Effect effect, Frame frame, Matrix incoming)
        {
            // Local times parent follows Direct3D's row-vector order, so a vertex is moved by its
            // own frame first; at the root, Identity leaves the root's local matrix.
            Matrix transformed = frame.TransformationMatrix * incoming;

            for (Frame child = frame.FirstChild; child != null; child = child.Sibling)
            {
                RecursiveDraw(effect, child, transformed);
            }

            // Frames without mesh data only pass their transform down to their children.
            if (frame.MeshContainer != null && frame.MeshContainer.MeshData != null)//if it has a mesh draw it
            {
                // Overrides what DrawScene set: meshes whose frame name contains Bananer get the
                // banana texture and displacement 5, and all others get no texture and no
                // displacement.
                if (frame.Name.Contains("Bananer"))
                {
                    material.DisplacementAmount = 5f;
                    material.DiffuseTexture = bananaTexture1;
                }
                else
                {
                    material.DisplacementAmount = 0;
                    material.DiffuseTexture = null;
                }

                // Lights and camera receive this frame's world matrix, so their shader values are
                // recomputed for each mesh.
                foreach (var light in lights.Values)
                {
                    light.SetupLight(transformed);
                }
                currentCamera.SetupCamera(transformed);

                var materials = frame.MeshContainer.GetMaterials();
                for (int i = 0; i < materials.Length; i++)
                {
                    // Only the diffuse colour comes from the file's material. SelfIllumination and
                    // Gloss are replaced for every subset, while Specular and the displacement
                    // texture, offset and scale keep DrawScene's values.
                    material.Diffuse = materials[i].MaterialD3D.Diffuse;
                    material.SelfIllumination = new Color4(0.0f, 0.0f, 0.0f, 0.0f);
                    material.Gloss = 10f;

                    // SetupMaterial runs before Begin so its values are in place when the pass
                    // starts, and each subset gets its own Begin/End pair.
                    material.SetupMaterial();
                    effect.Begin();
                    effect.BeginPass(0);
                    frame.MeshContainer.MeshData.Mesh.DrawSubset(i);
                    effect.EndPass();
                    effect.End();
                }
            }
        }

        public override void Render(float demoTime, float effectTime, float elapsedTime)
        {
            meshShader.SetValue<float>("MaxDepth", maxDepth);
            meshShader.SetValue<float>("FilterRadiusUV", filterRadiusUV);
            meshShader.SetValue<float>("Bias", bias);
            meshShader.SetValue<float>("NearPlane", nearPlane);
            meshShader.SetValue<float>("LightSize", lightSize);
            // Advancing before any pass gives every pass the same animation pose, since
            // RecursiveDraw reads each frame's matrix.
            animationController.AdvanceTime(elapsedTime, null);

            // The shadow pass goes into shadowTexture. The two blur calls swap source and target,
            // so the result goes through tempTexture and ends back in shadowTexture.
            screenRenderTarget.BeginScene(shadowTexture.GetSurfaceLevel(0), screenViewPort);
            DrawScene("ShadowTechnique", effectTime);
            screenRenderTarget.EndScene(Filter.None);

            UpdateBlurParameters(false, utilShader);
            ProcessTexture(utilShader, "Texture1", "Blur", shadowTexture, tempTexture, screenViewPort, screenBuffer, screenRenderTarget);
            UpdateBlurParameters(true, utilShader);
            ProcessTexture(utilShader, "Texture1", "Blur", tempTexture, shadowTexture, screenViewPort, screenBuffer, screenRenderTarget);

            screenRenderTarget.BeginScene(normalTexture.GetSurfaceLevel(0), screenViewPort);
            DrawScene("SSAONormalTechnique", effectTime);
            screenRenderTarget.EndScene(Filter.None);

            device.SetRenderState(RenderState.ZEnable, false);

            // The noise texture is bound before the combine step turns normalTexture into
            // ssaoTexture. The blur that follows also gets normalTexture as Texture2 and returns
            // its result to ssaoTexture through tempTexture.
            meshShader.SetTexture("Texture", noiseTexture);
            ProcessTexture(meshShader, "SSAOTexture", "SSAOCombineTechnique", normalTexture, ssaoTexture, screenViewPort, screenBuffer, screenRenderTarget);
            utilShader.SetTexture("Texture2", normalTexture);
            UpdateBlurParameters(false, utilShader);
            ProcessTexture(utilShader, "Texture1", "FulBlur", ssaoTexture, tempTexture, screenViewPort, screenBuffer, screenRenderTarget);
            UpdateBlurParameters(true, utilShader);
            ProcessTexture(utilShader, "Texture1", "FulBlur", tempTexture, ssaoTexture, screenViewPort, screenBuffer, screenRenderTarget);

            device.SetRenderState(RenderState.CullMode, Cull.None);
            device.SetRenderState(RenderState.ZEnable, false);
            device.SetRenderState(RenderState.ZWriteEnable, false);

            // The final pass draws to the back buffer: the scene with SimpleTechnique, then two
            // overlay draws, the first given ssaoTexture.
            device.BeginScene();
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(1.0f, 1, 1, 1), 1.0f, 0);
            DrawScene("SimpleTechnique", effectTime);
            DrawOverlay(ssaoTexture);
            DrawOverlay();
            device.SetRenderState(RenderState.ZEnable, false);

            device.SetRenderState(RenderState.AlphaBlendEnable, true);
            device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
            device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);

            device.EndScene();
            device.Present();
        }

        /// <summary>
        /// Every scene pass clears the current target to white with depth 1 and turns depth test
        /// and depth write on for the mesh. It then fills the material fields that RecursiveDraw
        /// does not replace for each mesh.
        /// </summary>
        private void DrawScene(string technique, float time)
        {
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(1.0f, 1, 1, 1), 1.0f, 0);

            device.SetRenderState(RenderState.CullMode, Cull.None);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);
            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.SetRenderState(RenderState.AlphaTestEnable, false);

            meshShader.Technique = technique;

            material.DiffuseTexture = bananaTexture1;
            material.SelfIllumination = new Color4(1.0f, 0.3f, 0.3f, 0.3f);
            material.DisplacementTexture = bananaDisplace;
            // The offset is 1 - ((time / 10) % 2): time 5 gives 0.5, time 15 gives -0.5 and time
            // 20 gives 1 again. For non-negative time it slides from 1 toward -1 every 20 time
            // units.
            material.DisplacementOffset = new Vector2(1 - time / 10 % 2, 0);
            material.DisplacementScale = new Vector2(-1, 1);
            material.Gloss = 0f;
            material.Specular = new Color4(0, 0, 0, 0);
            material.DisplacementAmount = 10f;

            material.SetupMaterial();
            RecursiveDraw(meshShader, frame, Matrix.Identity);
        }
    }
}
