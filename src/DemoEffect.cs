using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;
using System.Drawing;
using SlimDX.Direct3D9;

namespace LorneRel
{
	/// <summary>
	/// Base for demo effects. It owns the offscreen render targets, full-size quad buffers, blur
	/// tables and camera and light helpers. Subclasses override Load and Render.
	/// </summary>
	public class DemoEffect
	{
		public Effect UtilShader
		{
			get
			{
				return utilShader;
			}
		}

		/// <summary>
		/// Size of the textures used to render to
		/// </summary>
		protected int textureWidth;
		protected int textureHeight;

		/// <summary>
		/// Window dimensions
		/// </summary>
		protected int width;
		protected int height;

		/// <summary>
		/// Direct3D device, needed by render functions
		/// </summary>
		protected Device device;

		/// <summary>
		/// Target used to render the effect to a texture
		/// </summary>
		protected RenderToSurface renderTarget;
		protected RenderToSurface screenRenderTarget;

		/// <summary>
		/// Viewport used when rendering
		/// </summary>
		protected Viewport viewPort;
		protected Viewport screenViewPort;

		/// <summary>
		/// TranformedColoredTextured quad buffer for rendering textures
		/// </summary>
		protected VertexBuffer quadBuffer;
        protected VertexBuffer screenBuffer;

		/// <summary>
		/// Texture used for effect that matches the screen resolution
		/// </summary>
		protected Texture overlayTex;

		/// <summary>
		/// Utility shader for helper effects like blur and texture combiners
		/// </summary>
		protected Effect utilShader;

		public List<Editor.Snapshot> Snapshots;

		// Number of total samples to process (must be an odd number, so that there's a center sample)
		protected int blurSamples = 15;

		// The weight of each sample (will be filled in based on a Gaussian distribution)
		protected float[] blurWeights;

		// The offset for each blur sample
		protected Vector2[] blurOffsets;

		// The blur amount, more is bluuuuur!
		protected float blurAmount;

		/// Some variables updated by SetupCamera
		protected Matrix world;
		protected Matrix view;
		protected Matrix projection;

		EffectHandle worldeh;
		EffectHandle vieweh;
		EffectHandle projeh;
		EffectHandle wvpeh;

		Effect cameraEffect;

		/// <summary>
		/// Takt used for calculation of tempo curves
		/// </summary>
		protected float takt = 0.46153125f;

		/// <summary>
		/// Converts seconds to beats; for example, a demoTime of 4.6153 gives beat 10.
		/// </summary>
		public float GetBeat( float demoTime )
		{
			return demoTime / takt;
		}

		public DemoEffect(Device setDevice)
		{

			width = Demo.Instance.Width;
			height = Demo.Instance.Height;

			// Textures match the window size, so the quad buffer and the screen buffer cover the
			// same pixel area.
			textureWidth = width;
			textureHeight = height;
			


			device = setDevice;

			// Both targets use 16-bit float channels, so values above 1.0 survive the glow and
			// blur passes. They reuse the device's depth format.
			renderTarget = new RenderToSurface(device,
				textureWidth,
				textureHeight,
				Format.A16B16G16R16F,
				device.DepthStencilSurface.Description.Format);

			screenRenderTarget = new RenderToSurface(device, 
				width, 
				height, 
				Format.A16B16G16R16F, 
				device.DepthStencilSurface.Description.Format);

			viewPort = new Viewport(0, 0, textureWidth, textureHeight);
			screenViewPort = new Viewport(0, 0, width, height);


            BuildQuadBuffer(out screenBuffer, 0, 0, width, height);
			BuildQuadBuffer(out quadBuffer, 0, 0, textureWidth, textureHeight);
            
			Snapshots = new List<Editor.Snapshot>();

			// Both arrays are sized once from blurSamples. Changing blurSamples later without
			// reallocating them breaks UpdateBlurParameters.
			blurWeights = new float[blurSamples];
			blurOffsets = new Vector2[blurSamples];
			blurAmount = 4.135f;

			overlayTex = Texture.FromFile(device, "Content/Textures/Overlay1.png");
		}

		public virtual void Render(float demoTime, float effectTime, float elapsedTime)
		{
		}

		public virtual void Load()
		{
			utilShader = DemoUtil.LoadEffect(device, "Shaders/UtilShader.fx");
		}
        
		/// <summary>
		/// Draws the two-triangle quad in vb with depth testing off. The blend states set here stay
		/// on the device after the call returns.
		/// </summary>
		public void DrawTexture( VertexBuffer vb, bool blend )
		{
			device.SetRenderState(RenderState.ZEnable, false);
			if( blend )
			{
				device.SetRenderState(RenderState.AlphaBlendEnable, true);
				device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
				device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
			}
			else
			{
				device.SetRenderState(RenderState.AlphaBlendEnable, false);
			}

			device.SetStreamSource(0, vb, 0, TransformedColoredTexturedVertex.SizeInBytes);
            device.VertexFormat = TransformedColoredTexturedVertex.Format;
            device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
		}

		public void DrawOverlay()
		{
			DrawOverlay(overlayTex);
		}

		/// <summary>
		/// Multiplies the screen by tex: Zero/SourceColor blending gives dest * src. White leaves
		/// pixels unchanged and black darkens them fully.
		/// </summary>
		public void DrawOverlay(Texture tex )
		{
			device.SetRenderState(RenderState.ZEnable, false);
			device.SetRenderState(RenderState.AlphaBlendEnable, true);
			device.SetRenderState(RenderState.SourceBlend, Blend.Zero);
			device.SetRenderState(RenderState.DestinationBlend, Blend.SourceColor);

			utilShader.Technique = "TwoDee";

			utilShader.SetTexture("Texture1", tex);
			utilShader.Begin();
			utilShader.BeginPass(0);

			device.SetStreamSource(0, screenBuffer, 0, TransformedColoredTexturedVertex.SizeInBytes);
			device.VertexFormat = TransformedColoredTexturedVertex.Format;
			device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);

			utilShader.EndPass();
			utilShader.End();
		}

		/// <summary>
		/// Whatever the effect's current pass binds is what shades the quad. Texture1 is the only
		/// texture this method sets.
		/// </summary>
		public void DrawTextureToScreen( Effect effect, string technique, Texture texture, VertexBuffer vb, bool blend )
		{
			device.SetRenderState(RenderState.ZEnable, false);

			effect.Technique = technique;
			effect.SetTexture("Texture1", texture);
			effect.Begin();
			effect.BeginPass(0);

			DrawTexture(vb, blend);

			effect.EndPass();
			effect.End();
		}

		/// <summary>
		/// Runs a full-screen pass from source into target. The target is first cleared to
		/// transparent black, and the quad is drawn without blending, so the output fully replaces
		/// its contents.
		/// </summary>
		public void ProcessTexture(Effect effect, string textureName, string technique, Texture source, Texture target, Viewport vp, VertexBuffer qb, RenderToSurface rt)
		{
			// target must be a render-target texture whose size matches vp and qb.
			rt.BeginScene(target.GetSurfaceLevel(0), vp);
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(0, 0, 0, 0), 1.0f, 0);

			effect.SetTexture(textureName, source);
			effect.Technique = technique;
			effect.Begin();
			effect.BeginPass(0);

			DrawTexture(qb, false);

            effect.EndPass();
			effect.End();
			rt.EndScene(Filter.None);
		}

		/// <summary>
		/// Same as ProcessTexture, but binds two inputs for combiner techniques.
		/// </summary>
		public void ProcessTexture2(Effect effect, string texture1Name, string texture2Name, string technique, Texture source1, Texture source2, Texture target, Viewport vp, VertexBuffer qb, RenderToSurface rt)
		{
			rt.BeginScene(target.GetSurfaceLevel(0), vp);
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(0, 0, 0, 0), 1.0f, 0);

			effect.SetTexture(texture1Name, source1);
			effect.SetTexture(texture2Name, source2);
			effect.Technique = technique;
			effect.Begin();
			effect.BeginPass(0);

			DrawTexture(qb, false);

            effect.EndPass();
			effect.End();
			rt.EndScene(Filter.None);

		}

		/// <summary>
		/// A render target cannot be locked, so the values are filled into a system-memory texture
		/// of the same size and format and copied over.
		/// </summary>
		public void FillRenderTarget(Texture target, int size, Format format, Fill2DCallback fill)
		{
			Texture source = new Texture(device, size, size, 1, Usage.None, format, Pool.SystemMemory);
			source.Fill(fill);
			device.UpdateTexture(source, target);
			source.Dispose();
		}

		/// <summary>
		/// Builds a vertex buffer with a quad in it, at the specified position and of the dimension (width and height)
		/// The origin is thus in the upper left corner
		/// </summary>
		/// <param name="vertexBuffer"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="w"></param>
		/// <param name="h"></param>
		public void BuildQuadBuffer(out VertexBuffer vertexBuffer, float x, float y, float w, float h)
		{
			// Six pretransformed vertices in screen pixels. The buffer is write-only in the
			// default pool.
			vertexBuffer = new VertexBuffer(device, 6 * TransformedColoredTexturedVertex.SizeInBytes, Usage.WriteOnly, TransformedColoredTexturedVertex.Format, Pool.Default);	
			DataStream ds = vertexBuffer.Lock(0, 0, LockFlags.None);
			ds.WriteRange(BuildQuad(x, y, w, h));
			vertexBuffer.Unlock();
		}

		/// <summary>
		/// Two triangles (0,1,2) and (3,4,5) cover the rectangle, with UVs running from (0,0) at
		/// top left to (1,1) at bottom right.
		/// </summary>
		TransformedColoredTexturedVertex[] BuildQuad(float x, float y, float w, float h)
		{
			TransformedColoredTexturedVertex[] verts = new TransformedColoredTexturedVertex[6];
			verts[0] = new TransformedColoredTexturedVertex(new Vector4(x, y, 0.0f, 1.0f), Color.White.ToArgb(), new Vector2(0, 0));
			verts[1] = new TransformedColoredTexturedVertex(new Vector4(x + w, y, 0.0f, 1.0f), Color.White.ToArgb(), new Vector2(1, 0));
			verts[2] = new TransformedColoredTexturedVertex(new Vector4(x, y + h, 0.0f, 1.0f), Color.White.ToArgb(), new Vector2(0, 1));
			verts[3] = new TransformedColoredTexturedVertex(new Vector4(x + w, y, 0.0f, 1.0f), Color.White.ToArgb(), new Vector2(1, 0));
			verts[4] = new TransformedColoredTexturedVertex(new Vector4(x + w, y + h, 0.0f, 1.0f), Color.White.ToArgb(), new Vector2(1, 1));
			verts[5] = new TransformedColoredTexturedVertex(new Vector4(x, y + h, 0.0f, 1.0f), Color.White.ToArgb(), new Vector2(0, 1));
                
            return verts;
		}
		
		/// <summary>
		/// Caches some camera effect handles, dont forget to call!
		/// </summary>
		/// <param name="effect"></param>
		public void GetCameraEffectHandles( Effect effect )
		{
			// The handles are valid only for this effect. SetupCamera uses them only when it is
			// given this same effect.
			worldeh = effect.GetParameter(null, "World");
			vieweh = effect.GetParameter(null, "View");
			projeh = effect.GetParameter(null, "Projection");
			wvpeh = effect.GetParameter(null, "WVP");
			cameraEffect = effect;

		}

		/// <summary>
		/// Sets the effect parameters for world, view and projection.
		/// </summary>
		public void SetupCamera(Effect effect, Matrix world, Matrix view, Matrix projection)
		{
			// Row-vector order: world, then view, then projection.
			Matrix wvp = new Matrix();
			Matrix.Multiply(ref world, ref view, out wvp);
			Matrix.Multiply(ref wvp, ref projection, out wvp);
			 
			// With any other effect, or before handles have been cached, parameters are looked up
			// by name instead.
			if (cameraEffect != effect || cameraEffect == null)
			{
				effect.SetValue("World", world);
				effect.SetValue("View", view);
				effect.SetValue("Projection", projection);
				effect.SetValue("WVP", wvp);
			}
			else
			{
				effect.SetValue(worldeh, world);
				effect.SetValue(vieweh, view);
				effect.SetValue(projeh, projection);
				effect.SetValue(wvpeh, wvp);

			}

			// The normal matrix is the inverse transpose of world*view. It keeps normals
			// perpendicular under non-uniform scaling.
			Matrix wv = new Matrix();
			Matrix.Multiply(ref world, ref view, out wv);
			wv.Invert();
			wv = Matrix.Transpose(wv);
			effect.SetValue("NormalMatrix", wv);

		}

		public float Deg2Rad(float degrees)
		{
			// Multiplies by pi / 180; for example, 90 degrees becomes 1.5708.
			return (float)(degrees * 0.01745329251994329500);
		}

		/// <summary>
		/// Simpler version of the above function, where we are able to set an alternative world matrix
		/// </summary>
		public void SetupCamera(Effect effect, Matrix world, Vector3 position, Vector3 target, Vector3 up, float fov, float aspect)
		{
			// Stores the matrices in the fields so subclasses can read the last camera used.
			this.world = world;
			view = Matrix.LookAtLH(position, target, up);
			// fov is in degrees. The near and far planes are fixed at 0.1 and 30000.
			projection = Matrix.PerspectiveFovLH((float)(fov * Math.PI / 180), aspect, 0.1f, 30000.0f);

			SetupCamera(effect, world, view, projection);

			effect.SetValue("CameraPosition", position);
		}

		/// <summary>
		/// Simpler version of the above function, sets the identity matrix as world matrix before passing it
		/// </summary>
		public void SetupCamera(Effect effect, Vector3 position, Vector3 target, Vector3 up, float fov, float aspect)
		{
			SetupCamera(effect, Matrix.Identity, position, target, up, fov, aspect);
		}

		/// <summary>
		/// Sets up the light parameters, note that it accepts intensity and color parameters that should be multiplied together, but isnt
		/// due to the requirements of very high numbers in that regard for HDR rendering (see shader)
		/// </summary>
		/// <param name="effect"></param>
		/// <param name="number"></param>
		/// <param name="intensity"></param>
		/// <param name="position"></param>
		/// <param name="target"></param>
		/// <param name="color"></param>
		/// <param name="specularIntensity"></param>
		/// <param name="specularColor"></param>
		/// <param name="specularGloss"></param>
		public void SetupLight(Effect effect, int number, float intensity, Vector3 position, Vector3 target, Color4 color, float specularIntensity, Color4 specularColor, float specularGloss)
		{
			effect.SetValue("Light" + number.ToString() + "Intensity", intensity);
			effect.SetValue("Light" + number.ToString() + "Position", position);
			effect.SetValue("Light" + number.ToString() + "Target", target);
			// The direction points from the light toward its target, at unit length.
			Vector3 direction = target - position;
			direction.Normalize();
			effect.SetValue("Light" + number.ToString() + "Direction", direction);
			effect.SetValue("Light" + number.ToString() + "Color", color);
			effect.SetValue("Light" + number.ToString() + "SpecularColor", specularColor);
			effect.SetValue("Light" + number.ToString() + "SpecularIntensity", specularIntensity);
			effect.SetValue("Light" + number.ToString() + "SpecularGloss", specularGloss);
		}

		/// <summary>
		/// Fills in a viewport, quad and renderttarget with th esettings to create a new render-target with the selected width and height (and 4-channel 16 bit color depth)
		/// </summary>
		/// <param name="w"></param>
		/// <param name="h"></param>
		/// <param name="vp"></param>
		/// <param name="qb"></param>
		/// <param name="rs"></param>
		public void CreateRenderTargetStuffs(int w, int h, out Viewport vp, out VertexBuffer qb, out RenderToSurface rs)
		{
			// All three outputs share the size w by h, so draws with this viewport and quad fill
			// the surface exactly.
			rs = new RenderToSurface(device, w, h, Format.A16B16G16R16F, device.DepthStencilSurface.Description.Format);
			vp = new Viewport(0, 0, w, h);
			BuildQuadBuffer(out qb, 0, 0, w, h);
		}

		/// <summary>
		/// Fills 1 + 2*(blurSamples/2) Gaussian taps and uploads them to the effect. With 15
		/// samples, the loop runs 7 times and fills indices 1 to 14.
		/// </summary>
		protected void UpdateBlurParameters(bool vertical, Effect effect)
		{
			// The first sample always has a zero offset
			blurWeights[0] = DemoUtil.Gaussian(0, blurAmount);
			blurOffsets[0] = new Vector2(0, 0);


			// Maintain a sum of all the weighting values.
			float totalWeights = blurWeights[0];

			// Add pairs of additional sample taps, positioned
			// along a line in both directions from the center.
			for (int i = 0; i < blurSamples / 2; i++)
			{
				// Store weights for the positive and negative taps.
				float weight = DemoUtil.Gaussian(i + 1, blurAmount);
				// Odd indices hold the positive taps and even indices the negative taps. An even
				// blurSamples would leave the last slot unfilled.
				blurWeights[i * 2 + 1] = weight;
				blurWeights[i * 2 + 2] = weight;
				totalWeights += weight * 2;

				// To get the maximum amount of blurring from a limited number of
				// pixel shader samples, we take advantage of the bilinear filtering
				// hardware inside the texture fetch unit. If we position our texture
				// coordinates exactly halfway between two texels, the filtering unit
				// will average them for us, giving two samples for the price of one.
				// This allows us to step in units of two texels per sample, rather
				// than just one at a time. The 1.5 offset kicks things off by
				// positioning us nicely in between two texels.
				float sampleOffset = i * 2 + 1.5f;

				float dx = 0, dy = 0;
				// vertical=true steps along x by one pixel of width, and false steps along y by
				// one pixel of height.
				if (vertical)
				{
					dx = 1.0f / width;
					dy = 0;
				}
				else
				{
					dx = 0;
					dy = 1.0f / height;
				}

				// Offsets grow in texture space as 1.5, 3.5 and so on up to 13.5 pixels; for
				// example, at a width of 800, the first tap is 1.5/800.
				Vector2 delta = new Vector2(dx, dy) * sampleOffset;

				// Store texture coordinate offsets for the positive and negative taps.
				blurOffsets[i * 2 + 1] = delta;
				blurOffsets[i * 2 + 2] = -delta;
			}

			// Normalize the list of sample weightings, so they will always sum to one.
			for (int i = 0; i < blurWeights.Length; i++)
			{
				// After this the weights sum to 1, so the blur keeps overall brightness for any
				// blurAmount.
				blurWeights[i] /= totalWeights;
			}

			effect.SetValue("BlurOffsets", blurOffsets);
			effect.SetValue("BlurWeights", blurWeights);

		}
	}
}
