/*
 * Renders a ring of twenty copies of an animated mesh hierarchy through a shadow pass, a colour
 * pass and a final full-screen copy. Load creates the shader, textures and float render targets,
 * then loads the X-file hierarchy with its animation controller. It then walks the frames, so
 * those named with Light or Camera become light and camera objects keyed by name. Render advances
 * the animation and draws the scene twice through DrawScene, binding the first pass's result as
 * ShadowMapTexture for the second, then copies the colour target to the screen. DrawScene and
 * RecursiveDraw share the material, the lights dictionary and currentCamera.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;
using LorneRel.Scene;
using LorneRel.Editor;

using Math = System.Math;
using Color = SlimDX.Color4;
using Light = LorneRel.Scene.Light;
using Material = LorneRel.Scene.Material;

namespace LorneRel.Effects {
	public class KaleidoEffect : DemoEffect {
        private float displacementAmount = 30f;
        [ControlFloatSlider(-2000, 1000)]
        public float CameraX { get { return cameraPosition.X; }  set { cameraPosition.X = value; } }
		[ControlFloatSlider(-2000, 1000)]
        public float CameraY { get { return cameraPosition.Y; }  set { cameraPosition.Y = value; } }
		[ControlFloatSlider(-2000, 1000)]
        public float CameraZ { get { return cameraPosition.Z; }  set { cameraPosition.Z = value; } }
		[ControlFloatSlider(-200, 200)]
        public float DisplacementAmount { get { return displacementAmount; }  set { displacementAmount = value; } }
		[ControlFloatSlider(0, 0.958f)]
        public float Grow { get { return grow; }  set { grow = value; } }
		
        private Vector3 cameraPosition = new Vector3(10f, 10f, -500f);

		/// <summary>
		/// Gets one line per frame visited by DescribeHeirarchy, prefixed by one dash per depth
		/// level; it is only appended to, so a second walk repeats the listing.
		/// </summary>
		private string heir = "";

		private Effect meshShader;
		private Texture bananaTexture1;
        private Texture bananaDisplace;
        private float grow;

		[ControlFloatSlider(0, .01f)]
        public float FilterRadiusUV { get { return filterRadiusUV; }  set { filterRadiusUV = value; } }

        private float filterRadiusUV = 0.003f;

		[ControlFloatSlider(0, 10000)]
        public float MaxDepth { get { return maxDepth; }  set { maxDepth = value; } }
		
		[ControlFloatSlider(0, 10)]
        public float Bias { get { return bias; }  set { bias = value; } }

        private float maxDepth = 1f;
        private float bias = 3.5f;

        private Texture colorTexture;
        private Texture shadowTexture;
		
		private Frame frame;
		private AnimationController animationController;
		private AnimationSet animationSet;
		
		Dictionary<string, Light> lights;
		Dictionary<string, Camera> cameras;
		Material material;
		/// <summary>
		/// Set to the first camera created and not changed afterwards, so a camera found in the
		/// hierarchy wins over the later default "kam".
		/// </summary>
		Scene.Camera currentCamera;
		
		public KaleidoEffect(Device device) : base(device) {
		}
		
		#region DemoEffect implementation
		
		public override void Load() {
			base.Load();
			
			meshShader = DemoUtil.LoadEffect(device, "Shaders/SuperShader.fx");

			bananaDisplace = Texture.FromFile(device, "Content/Textures/banana-displacement.png");
			bananaTexture1 = Texture.FromFile(device, "Content/Textures/banana-green.png");
			
			GetCameraEffectHandles(meshShader);

			// Both targets use the base width and height with four 32-bit float channels; the
			// shadow pass writes shadowTexture and the colour pass colorTexture.
			shadowTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A32B32G32R32F, Pool.Default);
			colorTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A32B32G32R32F, Pool.Default);
			// The dictionaries must exist before DescribeHeirarchy and the CreateDefault calls
			// below, which insert into them.
			lights = new Dictionary<string, Light>();
			cameras = new Dictionary<string, Camera>();
			
			material = new Material(0, meshShader);
			material.Set(
				new Color(1.0f, 0.5f, 0.5f, 0.5f), 
				new Color(1.0f, 1.0f, 1.0f, 1.0f), 
				50f, 
				new Color(1.0f, 0.1f, 0.1f, 0.1f), 0);
			
			frame = Frame.LoadHierarchyFromX(device, 
			                                 "Content/Meshes/candies-kaleido.x", MeshFlags.Managed,
											 new DefaultAllocateHierarchy(), null, out animationController);
			animationSet = animationController.GetAnimationSet(0);

			// The walk runs before the defaults are added, so hierarchy lights take the lowest
			// Identifier slots and the first camera frame, if any, becomes currentCamera.
			// Dictionary.Add throws on a duplicate key, so a frame named like one of the defaults
			// below makes Load fail.
			DescribeHeirarchy(frame, 0);
						
			CreateDefaultCamera(meshShader, "kam");
			CreateDefaultLight(meshShader, "defaultLight1");
			CreateDefaultLight(meshShader, "defaultLight2");
			CreateDefaultLight(meshShader, "defaultLight3");
		}
		
		/// <summary>
		/// Builds a camera with fixed defaults (40° field of view, near 20, far 10000, aspect
		/// 1.33), registers it under cameraName and makes it current only if none is yet.
		/// </summary>
		private Camera CreateDefaultCamera(Effect meshShader, string cameraName) {
			Camera ret = new Camera(meshShader);
			ret.Position = new Vector3(100f, -1000f, 100f);
			ret.Target = Vector3.Zero;
			ret.Up = Vector3.UnitY;
			ret.Near = 20;
			ret.Far = 10000;
			ret.Aspect = 1.33f;
			ret.Fov = Deg2Rad(40);
			
			cameras.Add(cameraName, ret);
			if (currentCamera == null) {
				currentCamera = ret;
			}
			return ret;
		}
		
		/// <summary>
		/// The Identifier is the current count, so the first light created is element 0 of the
		/// shader's Lights array, the next element 1, and so on.
		/// </summary>
		private Light CreateDefaultLight(Effect meshShader, string name) {
			Light ret = new Light(lights.Count, meshShader);
			ret.Set(new Vector3(100f, -100f, 100f), Vector3.Zero, 
			        new Color(1f,0.4f,0.4f,0.4f), 
			        Deg2Rad(55), 
			        1f,
			        500);
			// Color4 takes alpha first, so the light at count 0 keeps grey 0.4, the ones at counts
			// 1 and 2 get a dimmer 0.1, 0.2, 0.2, and later lights keep the grey.
			if (lights.Count == 1) {
				ret.Color = new Color(1f, 0.1f, 0.2f, 0.2f);
			} else if (lights.Count == 2) {
				ret.Color = new Color(1f, 0.1f, 0.2f, 0.2f);
			}
			lights.Add(name, ret);
			return ret;
		}
		
		/// <summary>
		/// Depth-first, parent before children. A name containing Target binds as the aim frame of
		/// the object named by the text before the first underscore, e.g. Light01_Target fills
		/// FrameTarget of key Light01; other matching names bind as the object's own frame. A
		/// missing key creates a default object first, so target and position frames may come in
		/// either order.
		/// </summary>
		public void DescribeHeirarchy(Frame frame, int indent) {
			string ind = "";
			for (int i = 0; i < indent; i++) {
				ind += "-";
			}
			heir += ind + " " + frame.Name + Environment.NewLine;
			
			if (frame.Name.Contains("Light")) {
				if (frame.Name.Contains("Target")) {
					string key = frame.Name.Split('_')[0];
					if (lights.ContainsKey(key)) {
						lights[key].FrameTarget = frame;
					} else {
						Light l = CreateDefaultLight(meshShader, key);
						l.FrameTarget = frame;
					}
				} else {
					string key = frame.Name;
					if (lights.ContainsKey(key)) {
						lights[key].FrameLight = frame;
					} else {
						Light l = CreateDefaultLight(meshShader, key);
						l.FrameLight = frame;
					}
				}
			}
			// Tested independently of the Light check, so a name containing both words registers
			// as both a light and a camera.
			if (frame.Name.Contains("Camera")) {
				if (frame.Name.Contains("Target")) {
					string key = frame.Name.Split('_')[0];
					if (cameras.ContainsKey(key)) {
						cameras[key].FrameTarget = frame;
					} else {
						Camera c = CreateDefaultCamera(meshShader, key);
						c.FrameTarget = frame;
					}
				} else {
					string key = frame.Name;
					if (cameras.ContainsKey(key)) {
						cameras[key].FramePosition = frame;
					} else {
						Camera c = CreateDefaultCamera(meshShader, key);
						c.FramePosition = frame;
					}
				}	
			}
			for (Frame child = frame.FirstChild; child != null; child = child.Sibling) {
				DescribeHeirarchy(child, indent+1);
			}
		}
		
		/// <summary>
		/// Composes each frame's local matrix with its parent's (frame first, then incoming) and
		/// draws children before this frame's own mesh. For a mesh frame it uploads every light and
		/// the camera with that world matrix, so the shader's WVP values match the mesh being
		/// drawn.
		/// </summary>
		public void RecursiveDraw(Effect effect, Frame frame, Matrix incoming) {
			Matrix mat = frame.TransformationMatrix * incoming;
			
			for (Frame child = frame.FirstChild; child != null; child = child.Sibling) {	
				RecursiveDraw(effect, child, mat);
			}
			
			if (frame.MeshContainer != null && frame.MeshContainer.MeshData != null) {

				foreach (Light light in lights.Values) {
					light.SetupLight(mat);
				}
				
				currentCamera.SetupCamera(mat);
				
				// Each subset is drawn with its X-file diffuse colour, no self-illumination and no
				// diffuse texture; the displacement fields set in DrawScene are not touched and
				// carry over.
				ExtendedMaterial[] materials = frame.MeshContainer.GetMaterials();
				for (int j = 0; j < materials.Length; j++) {
					material.Diffuse = materials[j].MaterialD3D.Diffuse;
					material.SelfIllumination = new Color(0,0,0,0);
					material.DiffuseTexture = null;
					material.SetupMaterial();
					
					effect.Begin();
					effect.BeginPass(0);
					
					frame.MeshContainer.MeshData.Mesh.DrawSubset(j);
					
					effect.EndPass();
					effect.End();
				}
			}
		}

		
		public override void Render(float demoTime, float effectTime, float elapsedTime) {
			// The fractional part of GetBeat's result is taken from one and scaled by a fast sine;
			// e.g. a beat value of 3.25 gives 0.75 × sin(demoTime × 50), so the swing is largest
			// right after each beat and fades to zero before the next.
			float glow = Math.Max(1.0f-GetBeat(demoTime) % 1.0f, 0f) * (float)Math.Sin(demoTime*50f);
			
            meshShader.SetValue<float>("MaxDepth", maxDepth);
            meshShader.SetValue<float>("FilterRadiusUV", filterRadiusUV);
            meshShader.SetValue<float>("Bias", bias);

            // Advanced once per frame, so the shadow and colour passes draw the same pose.
            animationController.AdvanceTime(elapsedTime, null);

            // Shadow pass: the scene is drawn with ShadowTechnique into shadowTexture, which must
            // be finished before the colour pass below samples it.
            screenRenderTarget.BeginScene(shadowTexture.GetSurfaceLevel(0), screenViewPort);

            DrawScene("ShadowTechnique", effectTime, elapsedTime, glow);

            screenRenderTarget.EndScene(Filter.None);

            screenRenderTarget.BeginScene(colorTexture.GetSurfaceLevel(0), screenViewPort);

            meshShader.SetTexture("ShadowMapTexture", shadowTexture);

            DrawScene("SimpleTechnique", effectTime, elapsedTime, glow);

            screenRenderTarget.EndScene(Filter.None);

            // Depth is off for the full-screen copy; DrawScene turns it back on in the next frame.
            device.SetRenderState(RenderState.CullMode, Cull.None);
            device.SetRenderState(RenderState.ZEnable, false);
            device.SetRenderState(RenderState.ZWriteEnable, false);

            device.BeginScene();

            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color(1.0f, 1.0f, 1.0f, 1.0f), 1.0f, 0);
			DrawTextureToScreen(utilShader, "TwoDee", colorTexture, screenBuffer, false);
			DrawOverlay();
			
            device.EndScene();

            device.Present();
			
        }
		
		/// <summary>
		/// Clears the current target to white with depth 1 and enables depth, then moves the camera
		/// and sets the banana material before drawing the copies.
		/// </summary>
		private void DrawScene(string technique, float time, float elapsedTime, float distort) {

            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color(1.0f, 1.0f, 1.0f, 1.0f), 1.0f, 0);

            device.SetRenderState(RenderState.CullMode, Cull.None);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);
            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.SetRenderState(RenderState.AlphaTestEnable, false);

            meshShader.Technique = technique;
			
			// The camera circles with radius 500, X and Y at different rates (1 and 1.3 per unit
			// of time).
			currentCamera.Position.X = (float)Math.Sin(time) * 500f;
			currentCamera.Position.Y = (float)Math.Cos(time*1.3f) * 500f;
			
			material.DiffuseTexture = bananaTexture1;
			material.SelfIllumination = new Color(1f, 0.3f,0.3f, 0.3f);
			material.DisplacementTexture = bananaDisplace;
			// The offset is 1 minus (time/10 modulo 2); e.g. time 25 gives 2.5 % 2 = 0.5, so 0.5.
			// For non-negative time it scrolls from 1 toward -1 and jumps back every 20 units.
			material.DisplacementOffset = new Vector2(1-time/10f%2, 0);
			material.DisplacementScale = new Vector2(-0.9f, 1f);
			material.DisplacementAmount = 1 + distort;
			material.SetupMaterial();
			
			int n = 20; //number of banana circles
			
			for (int i = 0; i < n; i++) {
				// The step is 2π/20, i.e. 18°, so copy i is turned i × 18° about Y and the twenty
				// copies close a full circle.
				Matrix rot = Matrix.RotationY((float)(Math.PI*2f)/n*i);
				RecursiveDraw(meshShader, frame, rot);
			}
		}
		
		#endregion
	}
}
