/*
 * Renders ten copies of one triangle into an offscreen 16-bit float texture, placed along a spiral
 * that turns with effect time and twist, then adds a glow and shows the result. The glow is
 * extracted into glowTex, blurred four times by passing it back and forth between glowTex and
 * tempTex, combined with the scene into screenTex, and drawn to the back buffer. Load must run
 * before Render, because it builds the vertex buffer and the base utility shader. The editor
 * attributes expose camera target, twist, clear colour, text and blur amount as controls.
 */
using System;
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;

namespace LorneRel
{
	public class TriangleEffect2 : DemoEffect
	{
		VertexBuffer vertices;
		
		Effect effect;
		
		Texture texture;
		Texture glowTex;
		Texture tempTex;
		Texture screenTex;

		float cameraX;		// The x of the camera's look-at target
		float twist;		// A twist parameter

		Color4 clearColor;
		string text;

		/// <summary>
		/// The slider drives cameraX, which moves the camera's look-at target along x.
		/// </summary>
		[Editor.ControlFloatSlider(-20, 20)]
		public float CameraX
		{
			set { this.cameraX = value; }
			get { return this.cameraX; }
		}

		[Editor.ControlFloatSlider(-1, 1)]
		public float Twist
		{
			set { this.twist = value; }
			get { return this.twist; }
		}

		[Editor.ColorControl()]
		public Color4 ClearColor
		{
			set{this.clearColor = value;}
			get{return this.clearColor;}
		}

		[Editor.StringControl()]
		public string Text
		{
			set { this.text = value; }
			get { return this.text; }
		}

		/// <summary>
		/// Writes the inherited blurAmount that UpdateBlurParameters reads, so a new value applies
		/// to the next Render's blur passes. The base constructor starts it at 4.135.
		/// </summary>
		[Editor.ControlFloatSlider(0, 10)]
		public float BlurAmount
		{
			set { this.blurAmount = value; }
			get { return this.blurAmount; }
		}

		public TriangleEffect2(Device device):base(device)
		{
			effect = DemoUtil.LoadEffect(device, "Shaders/BasicShader.fx");

			// All four targets share the size and format of the base renderTarget, because
			// ProcessTexture draws into each one through that same renderTarget, viewPort and
			// quadBuffer.
			texture = new Texture(device, textureWidth, textureHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);

			glowTex = new Texture(device, textureWidth, textureHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			tempTex = new Texture(device, textureWidth, textureHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			
			screenTex = new Texture(device, textureWidth, textureHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
			
			cameraX = 0;
			twist = 1.0f;
			clearColor = new Color4(1.0f, 0.1f, 0.2f, 0.0f);
			text = "kebabskal!";
		}

		public override void Load()
		{
			base.Load();

			// A single triangle with its point at y = -1 and its base from x = -2 to 2 at y = 2.
			vertices = new VertexBuffer(device, 3 * PositionColoredVertex.SizeInBytes, Usage.WriteOnly, PositionColoredVertex.Format, Pool.Default);
			DataStream ds = vertices.Lock(0, 0, LockFlags.None);
			PositionColoredVertex[] verts = new PositionColoredVertex[3];
			verts[0] = new PositionColoredVertex(new Vector3(0.0f, -1.0f, 0.0f), Color.White.ToArgb());
			verts[1] = new PositionColoredVertex(new Vector3(-2.0f, 2.0f, 0.0f), Color.White.ToArgb());
			verts[2] = new PositionColoredVertex(new Vector3(2.0f, 2.0f, 0.0f), Color.White.ToArgb());
			ds.WriteRange(verts);
			vertices.Unlock();
		}

		public override void Render(float demoTime, float effectTime, float elapsedTime)
		{
			device.SetRenderState(RenderState.ZEnable, true);
			device.SetRenderState(RenderState.ZWriteEnable, true);
			device.SetRenderState(RenderState.AlphaBlendEnable, false);
			device.SetRenderState(RenderState.CullMode, Cull.None);
			
			effect.Technique = "DiffuseTextured";

			renderTarget.BeginScene(texture.GetSurfaceLevel(0), viewPort);
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, clearColor, 1.0f, 0);

			// Each pass draws one copy, and i scales both the spiral radius and its phase. For
			// example, with i = 2, effectTime = 0 and twist = 1, the copy is moved to (cos 2 · 6,
			// sin 2 · 6) ≈ (-2.50, 5.46), while i = 0 stays at the origin.
			for (int i = 0; i < 10; i++)
			{
				effect.Begin();
				effect.BeginPass(0);

				Matrix view = Matrix.LookAtLH(new Vector3(0.0f, 0.0f, 100.0f), new Vector3(cameraX, 0, 0), Vector3.UnitY);
				Matrix proj = Matrix.PerspectiveFovLH((float)(35d * Math.PI / 180), 1.33f, 0.1f, 3000f);

				effect.SetValue("CameraPosition", new Vector3(0.0f, 0.0f, 100.0f));

				Matrix wvpMatrix = Matrix.Identity * Matrix.Translation((float)Math.Cos((i + effectTime) * twist) * i * 3.0f, (float)Math.Sin((i + effectTime) * twist) * i * 3.0f, 0.0f);
				
				// The translation serves as the world matrix, which SetupCamera multiplies with
				// view and projection. Parameters are set by name unless GetCameraEffectHandles
				// was called with this effect.
				SetupCamera(effect, wvpMatrix, view, proj);
              
                device.SetStreamSource(0, vertices, 0, PositionColoredVertex.SizeInBytes);
                device.VertexFormat = PositionColoredVertex.Format;
                device.DrawPrimitives(PrimitiveType.TriangleList, 0, 1);

				effect.EndPass();
				effect.End();
			}
			renderTarget.EndScene(Filter.None);

			ProcessTexture(effect, "Texture1", "Glow", texture, glowTex, viewPort, quadBuffer, renderTarget);
			
			// The false flag steps the offsets along y by 1/height, and true steps them along x by
			// 1/width. Each pass reads the previous pass's output, so the order matters and source
			// and target must differ; the final result lands in glowTex.
			UpdateBlurParameters(false, effect);
			ProcessTexture(effect, "Texture1", "BasicShaderBlur", glowTex, tempTex, viewPort, quadBuffer, renderTarget);

			UpdateBlurParameters(true, effect);
			ProcessTexture(effect, "Texture1", "BasicShaderBlur", tempTex, glowTex, viewPort, quadBuffer, renderTarget);

			UpdateBlurParameters(true, effect);
			ProcessTexture(effect, "Texture1", "BasicShaderBlur", glowTex, tempTex, viewPort, quadBuffer, renderTarget);

			UpdateBlurParameters(false, effect);
			ProcessTexture(effect, "Texture1", "BasicShaderBlur", tempTex, glowTex, viewPort, quadBuffer, renderTarget);


			// GlowCombine reads the unblurred scene as Texture1 and the blurred glow as
			// TempTexture.
			ProcessTexture2(effect, "Texture1", "TempTexture", "GlowCombine", texture, glowTex, screenTex, viewPort, quadBuffer, renderTarget);
			
			device.BeginScene();

			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(0, 0, 0, 0), 1.0f, 0);

			// Runs only after every offscreen pass has finished; screenBuffer spans the full
			// window, and true turns on alpha blending.
			DrawTextureToScreen(effect, "TwoDee", screenTex, screenBuffer, true);
	
			device.EndScene();
			device.Present();
		}
	}

}
