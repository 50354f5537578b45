/*
 * Renders an animated X-file scene with blurred shadows, timed to the music beat. Load reads the
 * shader and textures, creates the render targets and loads the frame hierarchy with its
 * animation. It then walks the hierarchy once with DescribeHeirarchy to build lights and cameras
 * from frame names. Each Render pushes the tuning values to the shader, picks a camera by beat and
 * advances the animation. It then draws the scene into shadowTexture, blurs that map twice through
 * tempTexture and draws the scene to the screen sampling it. DrawScene and RecursiveDraw share the
 * material, lights and currentCamera fields, so Load must finish before the first Render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;
using SlimDX.Direct3D9;
using LorneRel.Scene;
using Material = LorneRel.Scene.Material;
using LorneRel.Editor;

namespace LorneRel.Effects
{
    public class RainbowFieldEffect : DemoEffect
    {
        Effect meshShader;
        Texture bananaTexture1;
        Texture bananaDisplace;


        public RainbowFieldEffect(Device device)
            : base(device)
        {
        }

        public override void Load()
        {
            base.Load();
          
            // meshShader must exist before DescribeHeirarchy runs, because every light and camera
            // created there is bound to it.
            this.meshShader = DemoUtil.LoadEffect(this.device, "Shaders/SuperShader.fx");
            this.bananaDisplace = Texture.FromFile(device, "Content/Textures/banana-displacement.png");
            this.bananaTexture1 = Texture.FromFile(device, "Content/Textures/banana-green.png");

            this.GetCameraEffectHandles(this.meshShader);

            // All five targets share the base class width and height and a 16-bit float format;
            // render targets have to live in Pool.Default.
            shadowTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            colorTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            normalTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            ssaoTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            tempTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            noiseTexture = Texture.FromFile(device, "Content/Textures/noise.png");
          

            // Both dictionaries must exist before DescribeHeirarchy, which fills them.
            this.lights = new Dictionary<string, Light>();
            this.cameras = new Dictionary<string, Camera>();

            this.material = new Material(0, this.meshShader);
            this.material.Set(new Color4(1.0f, 0.5f, 0.5f, 0.5f), new Color4(1,1,1,1), 50.0f,
                    new Color4(1.0f, 0.1f, 0.1f, 0.1f), 0.0f);

            // The hierarchy comes with its animation controller; only the first animation set is
            // fetched, and AdvanceTime in Render drives the controller.
            this.frame = Frame.LoadHierarchyFromX(this.device, "Content/Meshes/rainbows1-kw.x", MeshFlags.Managed, new DefaultAllocateHierarchy(), null, out this.animationController);
            this.animationSet = this.animationController.GetAnimationSet(0);
            DescribeHeirarchy(this.frame, 0);
            // Set after base.Load, so it replaces any value assigned there.
            blurAmount = 4.135f;
        }

        /// <summary>
        /// Setting X changes the cameraPosition field in place; this works because cameraPosition
        /// is a field, not a property that would return a copy of the struct.
        /// </summary>
        [ControlFloatSlider(-2000, 1000)]
        public float CameraX
        {
            get
            {
                return this.cameraPosition.X;
            }
            set
            {
                this.cameraPosition.X = value;
            }
        }

        [ControlFloatSlider(-2000, 1000)]
        public float CameraY
        {
            get
            {
                return this.cameraPosition.Y;
            }
            set
            {
                this.cameraPosition.Y = value;
            }
        }
        [ControlFloatSlider(-2000, 1000)]
        public float CameraZ
        {
            get
            {
                return this.cameraPosition.Z;
            }
            set
            {
                this.cameraPosition.Z = value;
            }
        }

        [ControlFloatSlider(-200, 200)]
        public float DisplacementAmount
        {
            get
            {
                return this.displacementAmount;
            }
            set
            {
                this.displacementAmount = value;
            }
        }

        float displacementAmount = 30.0f;
        Vector3 cameraPosition = new Vector3(10.0f, 10.0f, -500.0f);

        //SSAO variables
        float grow;
        [ControlFloatSlider(0, 0.958f)]
        public float Grow
        {
            get
            {
                return this.grow;
            }
            set
            {
                this.grow = value;
            }
        }
        Texture colorTexture, shadowTexture, normalTexture, ssaoTexture, noiseTexture, tempTexture;

        float filterRadiusUV = 0.003f;

        [ControlFloatSlider(0, 0.01f)]
        public float FilterRadiusUV
        {
            get
            {
                return this.filterRadiusUV;
            }
            set
            {
                this.filterRadiusUV = value;
            }
        }

        /// <summary>
        /// MaxDepth, FilterRadiusUV, Bias, NearPlane and LightSize are written to the shader under
        /// those names at the start of every Render, so a changed value applies on the next frame.
        /// </summary>
        float maxDepth = 1000.0f;
        [ControlFloatSlider(0, 1000)]
        public float MaxDepth
        {
            get
            {
                return this.maxDepth;
            }
            set
            {
                this.maxDepth = value;
            }
        }

        float bias = 3.1f;
        [ControlFloatSlider(0, 10.0f)]
        public float Bias
        {
            get
            {
                return this.bias;
            }
            set
            {
                this.bias = value;
            }
        }

        float lightSize = 0.506f;
        [ControlFloatSlider(0, 10.1f)]
        public float LightSize
        {
            get
            {
                return this.lightSize;
            }
            set
            {
                this.lightSize = value;
            }
        }

        float nearPlane = 9.874f;
        [ControlFloatSlider(0, 20.0f)]
        public float NearPlane
        {
            get
            {
                return this.nearPlane;
            }
            set
            {
                this.nearPlane = value;
            }
        }

        [ControlFloatSlider(0, 10.0f)]
        public float BlurAmount
        {
            get
            {
                return this.blurAmount;
            }
            set
            {
                this.blurAmount = value;
            }
        }

        AnimationController animationController;
        AnimationSet animationSet;
        Dictionary<string, Light> lights;
        Dictionary<string, Camera> cameras;
        Material material;
        Camera currentCamera;
        Frame frame;

        /// <summary>
        /// Each camera starts at (100, 100, 100) looking at the origin with a 40 degree field of
        /// view, and frames later set FrameTarget or FramePosition. The first camera created
        /// becomes currentCamera. Add throws on a duplicate name, so callers check ContainsKey
        /// first.
        /// </summary>
        private Camera CreateDefaultCamera(Effect meshShader, string cameraName)
        {
            Camera c;
            c = new Camera(meshShader);
            c.Position = new Vector3(100.0f, 100, 100);
            c.Target = Vector3.Zero;
            c.Up = Vector3.UnitY;
            c.Near  = 1.0f;
            c.Far   = 500.0f;
            c.Aspect = 1.33f;
            c.Fov= Deg2Rad(40.0f);

            this.cameras.Add(cameraName, c);

            if (this.currentCamera == null)
            {
                this.currentCamera = c;
            }
            return c;
        }

        private Light CreateDefaultLight(Effect meshShader, string name)
        {
            Light l;
            // The light's index is the count before adding, so lights are numbered 0, 1, 2 in
            // creation order; the second and third created get the color (1, 0.5, 0.5, 0.5)
            // instead of white.
            l = new Light(this.lights.Count, meshShader);
            l.Set(new Vector3(100, -100, 100), Vector3.Zero,
                new Color4(1.0f, 1.0f, 1.0f, 1.0f), Deg2Rad(55.0f), 5.0f, 500.0f);
            if (this.lights.Count == 1)
            {
                l.Color = new Color4(1.0f, 0.5f, 0.5f, 0.5f);
            }
            else if (this.lights.Count == 2)
            {
                l.Color = new Color4(1.0f, 0.5f, 0.5f, 0.5f);
            }
            this.lights.Add(name, l);
            return l;
        }

        /// <summary>
        /// Gains one line per visited frame and is never cleared, so a second DescribeHeirarchy
        /// call appends a second listing.
        /// </summary>
        string heir = "";
        public void DescribeHeirarchy(Frame frame, int indent)
        {
            string str = "";
            // Depth is shown as that many dashes, e.g. indent 2 gives "-- Name" and the root gives
            // " Name".
            for (int n = 0; n < indent; n++)
            {
                str += "-";
            }
            heir += str + " " + frame.Name + System.Environment.NewLine;
            // A name that also contains Target makes the frame the light's target; any other Light
            // name places the light at that frame. Either branch creates the light when its key is
            // missing, so a target frame may come before its light frame.
            if (frame.Name.Contains("Light"))
            {
                if (frame.Name.Contains("Target"))
                {
                    // The key is the text before the first underscore, e.g. "Light01_Target" gives
                    // "Light01", which has to equal the light frame's full name for both frames to
                    // share one light.
                    string name = frame.Name.Split('_')[0];
                    if (lights.ContainsKey(name))
                    {
                        lights[name].FrameTarget = frame;
                    }
                    else
                    {
                        Light l;
                        l = CreateDefaultLight(meshShader, name); 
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
                        Light l;
                        l = CreateDefaultLight(meshShader, name);
                        l.FrameLight = frame;
                    }
                }
            }

            // Cameras follow the same scheme; a name containing both Light and Camera goes through
            // both blocks.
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
                        Camera c;
                        c = CreateDefaultCamera(meshShader, name);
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
                        Camera c;
                        c = CreateDefaultCamera(meshShader, name);
                        c.FramePosition = frame;
                    }
                }
            }

            // Depth-first: each child is visited with one more dash, then its siblings in list
            // order.
            Frame child = frame.FirstChild;
            while (child != null)
            {
                DescribeHeirarchy(child, (indent + 1));
                child = child.Sibling;
            }
        }

        
        

        public void RecursiveDraw(Effect effect, Frame frame, Matrix incoming)
        {
            // Local transform first, then the parent's, so a frame three levels down gets its own
            // * parent * grandparent * root, the row-vector order Direct3D uses.
            Matrix combined = frame.TransformationMatrix * incoming;
            // Children are drawn before this frame's own mesh.
            Frame child = frame.FirstChild;
            while (child != null)
            {
                RecursiveDraw(effect, child, combined);
                child = child.Sibling;
            }

            // Frames without a container, or with a container lacking mesh data, only pass their
            // transform on.
            if (frame.MeshContainer != null && frame.MeshContainer.MeshData != null)
            {
                // Frames named as lines are drawn displaced and textured, the others plain.
                if (frame.Name.Contains("Line"))
                {
                    // These values replace the ones DrawScene set, for every mesh drawn.
                    material.DisplacementAmount = 5;
                    material.DiffuseTexture = bananaTexture1;
                }
                else
                {
                    material.DisplacementAmount = 0;
                    material.DiffuseTexture = null;
                }
                // Lights and camera get this frame's combined matrix, so each mesh is drawn with
                // its own world transform.
                foreach (Light light in lights.Values)
                {
                    light.SetupLight(combined);
                }
                currentCamera.SetupCamera(combined);
                ExtendedMaterial[] materials = frame.MeshContainer.GetMaterials();
                for (int i = 0; i < materials.Length; i++)
                {
                    // Each subset takes its diffuse color from its X-file material with self
                    // illumination cleared, and SetupMaterial runs before Begin so the values are
                    // in place when the pass starts.
                    this.material.Diffuse = materials[i].MaterialD3D.Diffuse;
                    this.material.SelfIllumination = new Color4(0, 0, 0, 0);
                    this.material.SetupMaterial();
                    effect.Begin();
                    effect.BeginPass(0);
                    // Subset i matches material i, with one Begin/End pair per subset.
                    frame.MeshContainer.MeshData.Mesh.DrawSubset(i);
                    effect.EndPass();
                    effect.End();
                }
            }
        }

        public override void Render(float demoTime, float effectTime, float elapsedTime)
        {
            this.meshShader.SetValue("MaxDepth", this.maxDepth);
            this.meshShader.SetValue("FilterRadiusUV", this.filterRadiusUV);
            this.meshShader.SetValue("Bias", this.bias);
            this.meshShader.SetValue("NearPlane", this.nearPlane);
            this.meshShader.SetValue("LightSize", this.lightSize);

            
            float beat = GetBeat(effectTime);

            // The camera switches every four beats. Beat 13 gives remainder 5, above 4, so
            // Camera01; beat 11 (remainder 3) or 12 (remainder 4) gives Camera02. Both names must
            // exist as frames in the X file, or the lookup throws KeyNotFoundException.
            if ((beat % 8) > 4)
            {
                this.currentCamera = this.cameras["Camera01"];
            }
            else
            {
                  this.currentCamera = this.cameras["Camera02"];
            }
            // The animation runs at 1.66 times the real elapsed time.
            this.animationController.AdvanceTime(elapsedTime * 1.66f, null);

            //Szene in die shadow map Texture malen
            screenRenderTarget.BeginScene(shadowTexture.GetSurfaceLevel(0), screenViewPort);
            // DrawScene clears the bound target itself, so the shadow map starts fresh each frame.
            DrawScene("ShadowTechnique", effectTime, elapsedTime);
            screenRenderTarget.EndScene(SlimDX.Direct3D9.Filter.None);

            //ShadowMap Texture nach tempTexture weichzeichnen
            UpdateBlurParameters(false, utilShader);
            // Ping-pong blur: shadowTexture into tempTexture, then back, so the twice-blurred map
            // ends in shadowTexture, which the final pass binds.
            ProcessTexture(utilShader, "Texture1", "Blur", shadowTexture, tempTexture, screenViewPort, screenBuffer, screenRenderTarget);

            //ShadowMapTextureblur nochmals weichzeichnen
            UpdateBlurParameters(true, utilShader);
            ProcessTexture(utilShader, "Texture1", "Blur", tempTexture, shadowTexture, screenViewPort, screenBuffer, screenRenderTarget);


            //Szene zeichnen
            device.SetRenderState(RenderState.CullMode, Cull.None);
            // DrawScene turns depth testing and writing back on before it draws, so these settings
            // do not reach the meshes.
            device.SetRenderState(RenderState.ZEnable, false);
            device.SetRenderState(RenderState.ZWriteEnable, false);

            device.BeginScene();
            // Clears the back buffer to white; DrawScene then clears the same target again.
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(1.0f, 1.0f, 1.0f, 1.0f), 1.0f, 0);
            // The blurred shadow map has to be bound before the lit pass draws.
            meshShader.SetTexture("ShadowMapTexture", shadowTexture);
            DrawScene("SimpleWShadowTechnique", effectTime, elapsedTime);

            DrawOverlay();
            device.EndScene();
            device.Present();
        }

        

        private void DrawScene(string technique, float time, float elapsedTime)
        {
            // Every call clears colour and depth to white and resets the same render states, so
            // the shadow and screen passes start alike.
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(1.0f, 1.0f, 1.0f, 1.0f), 1.0f, 0);

            device.SetRenderState(RenderState.CullMode, Cull.None);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);

            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.SetRenderState(RenderState.AlphaTestEnable, false);

            // technique selects the shadow pass or the final pass; the material setup below is
            // shared by both.
            meshShader.Technique = technique;
            material.DiffuseTexture = bananaTexture1;
            material.SelfIllumination = new SlimDX.Color4(1.0f, 0.3f, 0.3f, 0.3f);
            material.DisplacementTexture = bananaDisplace;
            // Scrolls the displacement map over time: time 5 gives 1 - 0.5 = 0.5 and time 15 gives
            // 1 - 1.5 = -0.5. At time 25 the modulo wraps it back to 0.5, so for positive time X
            // stays in (-1, 1].
            material.DisplacementOffset = new Vector2((1-(time/10.0f)%2.0f), 0);
            material.DisplacementScale = new Vector2(-0.9f, 1);
            material.Gloss = 0.0f;
            material.Specular = new Color4(0, 0, 0, 0);
            // RecursiveDraw sets DisplacementAmount, DiffuseTexture and SelfIllumination again for
            // each mesh, so these three values here are replaced before any subset is drawn.
            material.DisplacementAmount = 10;

            this.material.SetupMaterial();

            // Drawing starts at the root with the identity matrix, so the root's transform becomes
            // the world transform.
            this.RecursiveDraw(meshShader, frame, Matrix.Identity);
        }
    }
}
