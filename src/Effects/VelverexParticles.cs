/*
 * Simulates 128×128 particles on the GPU, each particle's position and velocity held in one texel
 * of floating-point render targets. Load fills those targets with random values and builds a point
 * list with one vertex per texel. Each Render updates velocity, then position from the new
 * velocity, each time writing into tempTexture and copying back. It then draws every point as an
 * additively blended sprite with both state textures bound.
 */
using System;
using SlimDX;
using SlimDX.Direct3D9;
using Color = SlimDX.Color4;
using LorneRel.Editor;

namespace LorneRel.Effects {
	public class VelverexParticles : DemoEffect {
		private int numParticles;
		private int pTextureSize;
		private Texture positionTexture;
		private Texture velocityTexture;
		private Texture tempTexture;
		private Texture pointTexture;
		private VertexBuffer pointsBuffer;
		private Effect particleEffect;
		private Random r;
		private VertexBuffer qb;
		private RenderToSurface rt;
		private Viewport vp;
		
		public VelverexParticles(Device device) : base(device) {
			// Side length of the state textures; numParticles is its square, 16384, one particle
			// per texel.
			pTextureSize = 128;
			numParticles = pTextureSize * pTextureSize;
			particleEffect = DemoUtil.LoadEffect(device, "Shaders/ParticleShader.fx");
			r = new System.Random();
			CreateRenderTargetStuffs(pTextureSize, pTextureSize, out vp, out qb, out rt);
		}

		/// <summary>
		/// Color4 takes alpha first: alpha is 1 and the x, y, z components are uniform in [-1, 1).
		/// </summary>
		public Color FillPosition(Vector2 coordinate, Vector2 texelSize) {
			return new Color(1f, ((float)r.NextDouble() * 2 - 1f), ((float)r.NextDouble() * 2 - 1f), ((float)r.NextDouble() * 2 - 1f));
		}

		/// <summary>
		/// Same layout, with each component scaled into [-0.01, 0.01).
		/// </summary>
		public Color FillVelocity(Vector2 coordinate, Vector2 texelSize) {
			return new Color(1f, .01f * ((float)r.NextDouble() * 2 - 1f), .01f * ((float)r.NextDouble() * 2 - 1f), .01f * ((float)r.NextDouble() * 2 - 1f));
		}
		
		#region DemoEffect implementation
		
		public override void Load() {
			base.Load();
			
			positionTexture = new Texture(device, pTextureSize, pTextureSize, 1, Usage.RenderTarget, Format.A32B32G32R32F, Pool.Default);
			velocityTexture = new Texture(device, pTextureSize, pTextureSize, 1, Usage.RenderTarget, Format.A32B32G32R32F, Pool.Default);
			tempTexture = new Texture(device, pTextureSize, pTextureSize, 1, Usage.RenderTarget, Format.A32B32G32R32F, Pool.Default);
			
			// One vertex per texel, row j and column k, at (k/128, j/128, 0), e.g. k 64 and j 32
			// give (0.5, 0.25, 0), followed by a random opaque colour packed as ARGB.
			pointsBuffer = new VertexBuffer(device, PositionColoredTexturedVertex.SizeInBytes * numParticles, Usage.WriteOnly, PositionColoredTexturedVertex.Format, Pool.Default);
			using (DataStream stream = pointsBuffer.Lock(0, 0, 0)) {
				for (int j = 0; j < pTextureSize; j++) {
					for (int k = 0; k < pTextureSize; k++) {
						stream.Write<Vector3>(new Vector3((float)k / pTextureSize, (float)j / pTextureSize, 0f));
						stream.Write<int>(new Color(1f, (float)this.r.NextDouble() * 1f, (float)this.r.NextDouble() * 1f, (float)this.r.NextDouble() * 1f).ToArgb());
					}
				}
				pointsBuffer.Unlock();
			}
			FillRenderTarget(positionTexture, pTextureSize, Format.A32B32G32R32F, FillPosition);
			FillRenderTarget(velocityTexture, pTextureSize, Format.A32B32G32R32F, FillVelocity);
			
			pointTexture = Texture.FromFile(device, "Content/Textures/particle.dds");
			Console.WriteLine(PositionColoredTexturedVertex.SizeInBytes);
		}

		public override void Render(float demoTime, float effectTime, float elapsedTime) {
			SetupCamera(particleEffect, new Vector3(3f, 3f, 3f), new Vector3(0f, 0f, 0f), Vector3.UnitY, 35f, 1.33f);

			// A target cannot be read and written in the same pass, so each update renders into
			// tempTexture and a Copy pass writes it back. Velocity goes first, so the position
			// update reads this frame's velocity.
			ProcessTexture(particleEffect, "VelocityTexture", "VelocityUpdate", velocityTexture, tempTexture, vp, qb, rt);
			ProcessTexture(particleEffect, "PositionTexture", "Copy", tempTexture, velocityTexture, vp, qb, rt);
			
			ProcessTexture2(particleEffect, "PositionTexture", "VelocityTexture", "PositionUpdate", positionTexture, velocityTexture, tempTexture, vp, qb, rt);
			ProcessTexture(particleEffect, "PositionTexture", "Copy", tempTexture, positionTexture, vp, qb, rt);

			// Additive blending (source alpha, one) with depth off makes overlapping sprites
			// brighten, so their draw order does not matter.
			device.SetRenderState(RenderState.AlphaBlendEnable, true);
			device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
			device.SetRenderState(RenderState.DestinationBlend, Blend.One);
			device.SetRenderState(RenderState.PointSpriteEnable, true);
			device.SetRenderState(RenderState.ZEnable, false);
			device.SetRenderState(RenderState.CullMode, Cull.None);

			device.BeginScene();

			device.Clear(ClearFlags.Target, new Color(0f, 0f, 0f, 0f), 1f, 0);
			particleEffect.Technique = "ParticleRender";
			particleEffect.SetTexture("Texture", pointTexture);
			particleEffect.SetTexture("PositionTexture", positionTexture);
			particleEffect.SetTexture("VelocityTexture", velocityTexture);
			
			particleEffect.Begin();
			particleEffect.BeginPass(0);
			
			device.SetStreamSource(0, pointsBuffer, 0, PositionColoredTexturedVertex.SizeInBytes);
			device.VertexFormat = PositionColoredTexturedVertex.Format;
			device.DrawPrimitives(PrimitiveType.PointList, 0, numParticles);
			
			particleEffect.EndPass();
			particleEffect.End();

			device.EndScene();

			device.Present();
		}
		
		#endregion
	}
}
