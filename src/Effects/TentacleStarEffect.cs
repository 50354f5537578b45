/*
 * Renders a textured mesh through a chain of off-screen passes and then composites the results on
 * screen. The passes are a depth pass, a colour pass, an SSAO pass over depth that is blurred and
 * multiplied into the colour image, a colour overlay, and a volumetric light pass. Load must run
 * before Render, because it creates the mesh, the shader, the textures and the targets that Render
 * reuses each frame. The public float properties are copied into shader parameters every frame.
 */
namespace LorneRel.Effects
{
	using System;
	using SlimDX;
	using SlimDX.Direct3D9;
	using LorneRel.Editor;

	public class TentacleStarEffect : DemoEffect
	{
		private Mesh ranks;
		private Effect effect;

		private Texture depthTex;
		private Texture ssaoTex;
		private Texture tempTex;
		private Texture screenTex;
		private Texture noiseTex;
		private Texture ranksTex;
		private Texture colorOverlayTex;
		private Texture volLightTex;

		private VertexBuffer quadBuffer1;
		private VertexBuffer quadBuffer2;
		private VertexBuffer quadBuffer3;
		private VertexBuffer quadBuffer4;

		/// <summary>
		/// When true, Render shows depthTex, ssaoTex, tempTex and screenTex in four quadrants
		/// instead of the composited image.
		/// </summary>
		public bool DrawDebug;
		private float thickness = 4;
		[ControlFloatSlider(0.1f, 20f)]
		public float Thickness {
			get { return thickness; }
			set { thickness = value; }
		}

		private float density = 0.04f;
		[ControlFloatSlider(0.001f, 2f)]
		public float Density
		{
			get { return density; }
			set { density = value; }
		}

		private float weight = 1.0f;
		[ControlFloatSlider(0.001f, 2f)]
		public float Weight
		{
			get { return weight; }
			set { weight = value; }
		}

		private float decay = 1.0f;
		[ControlFloatSlider(0.001f, 2f)]
		public float Decay
		{
			get { return decay; }
			set { decay = value; }
		}

		private float exposure = 1.0f;
		[ControlFloatSlider(0.001f, 2f)]
		public float Exposure
		{
			get { return exposure; }
			set { exposure = value; }
		}

		private float sunPosX = 1.0f;
		[ControlFloatSlider(-2f, 2f)]
		public float SunPosX
		{
			get { return sunPosX; }
			set { sunPosX = value; }
		}

		private float sunPosY = 1.0f;
		[ControlFloatSlider(-2f, 2f)]
		public float SunPosY
		{
			get { return sunPosY; }
			set { sunPosY = value; }
		}

		public TentacleStarEffect(Device device) : base(device)
		{
			
		}		

		public override void Load()
		{
			base.Load();
			
			ranks = Mesh.FromFile(device, "Content/Meshes/Ranks.x", MeshFlags.Managed);
			effect = DemoUtil.LoadEffect(device, "Shaders/Ranks.fx");

			noiseTex = Texture.FromFile(device, "Content/Textures/noise.png");
			ranksTex = Texture.FromFile(device, "Content/Textures/golemtexture.png");
			colorOverlayTex = Texture.FromFile(device, "Content/Textures/coloroverlay.png");

			// Every off-screen target shares one size and the half-float A16B16G16R16F format, and
			// the RenderToSurface uses the device's depth format for its own depth buffer.
			renderTarget = new RenderToSurface(device, textureWidth, textureHeight, Format.A16B16G16R16F, device.DepthStencilSurface.Description.Format);

			depthTex = new Texture(device, textureWidth, textureHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			ssaoTex = new Texture(device, textureWidth, textureHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			tempTex = new Texture(device, textureWidth, textureHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			screenTex = new Texture(device, textureWidth, textureHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			volLightTex = new Texture(device, textureWidth, textureHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			viewPort = new Viewport(0, 0, textureWidth, textureHeight);
			
			// quadBuffer matches the off-screen texture size and is used by every post-processing
			// pass.
			BuildQuadBuffer(out this.quadBuffer, 0, 0, textureWidth, textureHeight);
			// Each debug quad is height/2 on a side, and together they tile a square 2x2 grid at
			// the top left; on a 1280x720 screen each quad is 360x360 and the grid covers 720x720.
			BuildQuadBuffer(out this.quadBuffer1, 0, 0, height / 2, height / 2);
			BuildQuadBuffer(out this.quadBuffer2, height / 2, 0, height / 2, height / 2);
			BuildQuadBuffer(out this.quadBuffer3, 0, height / 2, height / 2, height / 2);
			BuildQuadBuffer(out this.quadBuffer4, height / 2, height / 2, height/2, height/2);
			BuildQuadBuffer(out this.screenBuffer, 0, 0, width, height);
		}

		/// <summary>
		/// Both outer factors are sines, so their product lies in [-1, 1] and the result in [0, 1];
		/// at time 0 the result is 0.5. The fast inner terms make the value jitter within the slow
		/// sin(time) envelope.
		/// </summary>
		public float Flicker(float time)
		{
			return (float)(Math.Sin(time) * Math.Sin(Math.Sin(time * 13.0f) * Math.Sin(time * 13.0f + 2.123f) * 9.0f + Math.Sin(time * 140.0f + 13.0f) * 5.0f)) * 0.5f + 0.5f;
		}

		public override void Render(float demoTime, float effectTime, float elapsedTime)
		{
			device.SetRenderState(RenderState.AlphaBlendEnable, false);			
			device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);
			device.SetRenderState(RenderState.AlphaBlendEnable, false);

			// demoTime arrives in seconds, so the shader's Time advances at one tenth of real
			// time.
			float time = demoTime / 10;
			
			Vector3 camPos = new Vector3(50.0f, 200, 110);

			SetupCamera(effect, camPos, new Vector3(0.0f, 0.0f, 0.0f), Vector3.UnitY, 35.0f, (float)width / height);
			
			SetupLight(effect, 1, 0.2f, new Vector3(150, 300, 300), new Vector3(0, 0, 0), new Color4(1.0f, 1.0f, 1.0f, 0.5f), 0.1f, new Color4(1.0f, 1.0f, 1.0f, 1.0f), 10);
			// Flicker plus 0.5 keeps this light's second argument between 0.5 and 1.5.
			SetupLight(effect, 2, Flicker(time * 0.7f) + 0.5f, new Vector3(0, -300, 0), new Vector3(0, 0, 0), new Color4(1.0f, 0.4f, 1.0f, 0.1f), 1.0f, new Color4(1.0f, 0.5f, 1.0f, 0.5f), 50);
						
			effect.SetValue("Grow", (float)Math.Sin(time * 3) * 0.5f + 0.5f);
			effect.SetValue("Grow", 1);
			effect.SetValue("Time", time);
			effect.SetValue("Thickness", thickness);
			effect.SetTexture("Noise", noiseTex);
			effect.SetValue("Ambient", new Vector3(0.1f, 0.1f, 0.0f));
			effect.SetValue("Decay", decay);
			effect.SetValue("Weight", weight);
			effect.SetValue("Exposure", exposure);
			effect.SetValue("Density", density);
			Vector3 sunPos = new Vector3(sunPosX, sunPosY, 0);
			effect.SetValue("SunPosition", sunPos);
			
			// The first pass draws the mesh with the Z technique into depthTex, which the SSAO
			// pass reads; the second pass draws it textured into tempTex.
			renderTarget.BeginScene(depthTex.GetSurfaceLevel(0), viewPort);
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(0.0f, 0.0f, 0.0f, 0.0f), 1.0f, 0);
			effect.Technique = "BasicShaderRanksZ";
			effect.Begin();
			effect.BeginPass(0);
			DrawMesh(ranks);
			effect.EndPass();
			effect.End();
			renderTarget.EndScene(Filter.None);

			device.SetRenderState(RenderState.ZEnable, true);
			renderTarget.BeginScene(tempTex.GetSurfaceLevel(0), viewPort);
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(0.0f, 0.0f, 0.0f, 0.0f), 1.0f, 0);
			effect.Technique = "BasicShaderRanks";
			effect.SetTexture("Texture", ranksTex);
			effect.Begin();
			effect.BeginPass(0);
			DrawMesh(ranks);
			effect.EndPass();
			effect.End();
			renderTarget.EndScene(Filter.None);
			// Depth testing is off for the full-screen 2D passes that follow.
			device.SetRenderState(RenderState.ZEnable, false);

			// Each call reads its first texture and writes its second, so the order forms a chain:
			// SSAO from depth, two blurs, then the result multiplied with tempTex into screenTex.
			ProcessTexture(effect, "Texture", "BasicShaderSSAO", depthTex, ssaoTex, viewPort, quadBuffer, renderTarget);
			ProcessTexture(effect, "Texture", "BasicShaderBlurH", ssaoTex, ssaoTex, viewPort, quadBuffer, renderTarget);
			ProcessTexture(effect, "Texture", "BasicShaderBlurV", ssaoTex, ssaoTex, viewPort, quadBuffer, renderTarget);
			ProcessTexture2(effect, "Texture", "TempTexture", "BasicShaderMultiply2D", ssaoTex, tempTex, screenTex, viewPort, quadBuffer, renderTarget);
			// The overlay is multiplied into screenTex, which then feeds the volumetric light pass
			// that uses the SunPosition, Density, Weight, Decay and Exposure values set above.
			ProcessTexture2(effect, "Texture", "TempTexture", "BasicShaderMultiply2D", colorOverlayTex, screenTex, screenTex, viewPort, quadBuffer, renderTarget);

			ProcessTexture(effect, "Texture", "VolymetricLight", screenTex, volLightTex, viewPort, quadBuffer, renderTarget);

			device.BeginScene();
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(0.0f, 0.0f, 0.0f, 0.0f), 1.0f, 0);
			
			if (DrawDebug)
			{
				DrawTextureToScreen(effect, "TwoDee", depthTex, this.quadBuffer1, true);
				DrawTextureToScreen(effect, "TwoDee", ssaoTex, this.quadBuffer2, true);
				DrawTextureToScreen(effect, "TwoDee", tempTex, this.quadBuffer3, true);
				DrawTextureToScreen(effect, "TwoDee", screenTex, this.quadBuffer4, true);	
			}
			else
			{
				// Draw order matters: overlay at Alpha 0.04, then volumetric light at 0.5, then
				// the scene at 1.0, with Alpha set just before each draw.
				effect.SetValue("Alpha", 0.04f);
				DrawTextureToScreen(effect, "TwoDee", colorOverlayTex, this.screenBuffer, true);
				effect.SetValue("Alpha", 0.5f);
				DrawTextureToScreen(effect, "TwoDee", volLightTex, this.screenBuffer, true);

				effect.SetValue("Alpha", 1.0f);
				DrawTextureToScreen(effect, "TwoDee", screenTex, this.screenBuffer, true);
			}

			device.EndScene();
			device.Present();
		}		

		// Draw a mesh with its materials
		public void DrawMesh(Mesh mesh)
		{			
			// Subset i is drawn with material i, which relies on the mesh's attribute ids
			// following the order of its materials.
			ExtendedMaterial[] materials = mesh.GetMaterials();
			for (int i = 0; i < materials.Length; i++)
			{
				device.Material = materials[i].MaterialD3D;
				mesh.DrawSubset(i);
			}
		}
	}
}
