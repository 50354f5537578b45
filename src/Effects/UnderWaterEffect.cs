/*
 * Renders an underwater scene with two GPU particle systems and a seabed. Each system keeps
 * per-particle position and velocity in 128x128 half-float textures that shader passes update
 * every frame. The seabed is drawn twice into a screen-sized off-screen target. The first pass
 * goes through the BasicShaderSSAO technique, and the second is lit with a caustics texture. The
 * two results are multiplied and drawn to the screen, and god-ray geometry and point-sprite
 * particles are added on top. Load must run before Render because it creates every texture, buffer
 * and mesh that Render uses; the constructor only loads the particle shader and the small particle
 * render-target helpers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SlimDX;
using SlimDX.Direct3D9;
using LorneRel.Editor;
using LorneRel.Scene;

namespace LorneRel.Effects
{
    public class UnderWaterEffect : DemoEffect
    {
        /// <summary>
        /// Sent to the mesh shader as Fogginess on both seabed passes; the attribute gives the
        /// editor slider a 0 to 1 range.
        /// </summary>
        float fogginess = 0.02f;
        [ControlFloatSlider(0,1)]
        public float Fogginess { get { return fogginess; } set { fogginess = value; } }
        /// <summary>
        /// SlimDX Color4 takes alpha first, so this is alpha 0 with a dim green-blue colour; it is
        /// also the clear colour for the lit pass and the back buffer.
        /// </summary>
        Color4 fogColor = new Color4(0, 0.05f,0.1f, 0.05f);
        [ColorControlAttribute]
        public Color4 FogColor { get { return fogColor; } set { fogColor = value; } }

        /// <summary>
        /// Set in the constructor to pTextureSize squared, so there is one texel per particle: 128
        /// gives 16384.
        /// </summary>
        int numParticles;
        int pTextureSize;

        Texture positionTexture;
        Texture velocityTexture;
        /// <summary>
        /// Shared scratch target for both particle systems: every update pass writes here and a
        /// Copy pass then moves the result back into the state texture.
        /// </summary>
        Texture tempTexture;
        Texture pointTexture;

        /// <summary>
        /// These three are screen-sized, using width and height, unlike the particle textures,
        /// which are pTextureSize square.
        /// </summary>
        Texture ssaoTexture;
        Texture screenTexture;
        Texture tempTexture2;

        VertexBuffer pointsBuffer;

        Texture positionTexture2;
        Texture velocityTexture2;

        VertexBuffer pointsBuffer2;

        Effect particleEffect;
        Random r;

        /// <summary>
        /// Quad, render-to-surface helper and viewport at particle-texture size, used for all
        /// particle passes instead of the base class's screen-sized quadBuffer, renderTarget and
        /// viewPort.
        /// </summary>
        VertexBuffer qb;
        RenderToSurface rt;
        Viewport vp;

        public UnderWaterEffect(Device device)
            : base(device)
        {
            pTextureSize = 128;
            numParticles = pTextureSize * pTextureSize;
            particleEffect = DemoUtil.LoadEffect(device, "Shaders/ParticleShader.fx");

            r = new Random();
            // Sizes the helpers to the 128x128 particle state textures.
            CreateRenderTargetStuffs(pTextureSize,pTextureSize, out vp, out qb, out rt);
        }


        /// <summary>
        /// Per-texel fill callback that ignores its arguments: alpha is 1 and each of the other
        /// three channels is NextDouble*5-1, in [-1, 4); a draw of 0.5 gives 1.5.
        /// </summary>
        public Color4 FillPosition(Vector2 coordinate, Vector2 texelSize)
        {
            return new Color4(1, (float)r.NextDouble() * 5 - 1, (float)r.NextDouble() * 5 - 1, (float)r.NextDouble() * 5 - 1);
        }

        /// <summary>
        /// The tighter seed range for the second system: (NextDouble-0.5)/2 lies in [-0.25, 0.25);
        /// a draw of 0.9 gives 0.2.
        /// </summary>
        public Color4 FillPosition2(Vector2 coordinate, Vector2 texelSize)
        {
            return new Color4(1, ((float)r.NextDouble() * 1 - 0.5f) / 2, ((float)r.NextDouble() * 1 - 0.5f) / 2, ((float)r.NextDouble() * 1 - 0.5f) / 2);
        }


        /// <summary>
        /// Each channel is 0.01*(2*NextDouble-1), a small velocity in [-0.01, 0.01); a draw of 0.75
        /// gives 0.005.
        /// </summary>
        public Color4 FillVelocity(Vector2 coordinate, Vector2 texelSize)
        {
            return new Color4(1, 0.01f * ((float)r.NextDouble() * 2 - 1), 0.01f * ((float)r.NextDouble() * 2 - 1), 0.01f * ((float)r.NextDouble() * 2 - 1));
        }

        /// <summary>
        /// Same formula and range as FillVelocity.
        /// </summary>
        public Color4 FillVelocity2(Vector2 coordinate, Vector2 texelSize)
        {
            return new Color4(1, 0.01f * ((float)r.NextDouble() * 2 - 1), 0.01f * ((float)r.NextDouble() * 2 - 1), 0.01f * ((float)r.NextDouble() * 2 - 1));
        }


        Mesh seaBed, godRays;
        Texture seaBedTexture;
        Texture seaBedStonesTexture;
        Effect meshShader;
        Texture noise;
        Texture caustics;
        /// <summary>
        /// Keyed by material texture file name and shared by both meshes; DrawMesh indexes it
        /// directly, so every material of a mesh it draws needs an entry here.
        /// </summary>
        Dictionary<string, Texture> textures;

        public override void Load()
        {
            base.Load();
            
            // A half-float format lets stored positions and velocities go negative or above 1.
            // Usage.RenderTarget textures in Direct3D 9 must live in Pool.Default.
            positionTexture = new Texture(device, pTextureSize, pTextureSize, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            velocityTexture = new Texture(device, pTextureSize, pTextureSize, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);

            positionTexture2 = new Texture(device, pTextureSize, pTextureSize, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            velocityTexture2 = new Texture(device, pTextureSize, pTextureSize, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);

            ssaoTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            screenTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            tempTexture2 = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);


            tempTexture = new Texture(device, pTextureSize, pTextureSize, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);


            // One vertex per particle, sized by the vertex stride times numParticles.
            pointsBuffer = new VertexBuffer(device, PositionColoredTexturedVertex.SizeInBytes * numParticles, Usage.WriteOnly, PositionColoredTexturedVertex.Format, Pool.Default);
            // In Direct3D 9, a lock with offset and size 0 covers the whole buffer.
            using (SlimDX.DataStream points = pointsBuffer.Lock(0, 0, 0))
            {
                for (int i = 0; i < pTextureSize; i++)
                {
                    for (int j = 0; j < pTextureSize; j++)
                    {
                        // Row i and column j map to a grid coordinate in 0..1 matching the
                        // particle texture's layout at depth 15; for example, i=0 and j=64 give
                        // (0.5, 0, 15).
                        points.Write(new Vector3((float)j / pTextureSize, (float)i / pTextureSize, 15));
                        // Random grey level in [0, 0.02), written as a packed ARGB colour.
                        float rc = (float)r.NextDouble() * 1 / 50f;
                        points.Write(new Color4(1, rc, rc, rc).ToArgb());
                    }
                }
                pointsBuffer.Unlock();
            }

            pointsBuffer2 = new VertexBuffer(device, PositionColoredTexturedVertex.SizeInBytes * numParticles, Usage.WriteOnly, PositionColoredTexturedVertex.Format, Pool.Default);
            using (SlimDX.DataStream points = pointsBuffer2.Lock(0, 0, 0))
            {
                for (int i = 0; i < pTextureSize; i++)
                {
                    for (int j = 0; j < pTextureSize; j++)
                    {
                        // Same grid layout as the first buffer, but at depth 50.
                        points.Write(new Vector3((float)j / pTextureSize, (float)i / pTextureSize, 50));
                        float rc = (float)r.NextDouble() * 1 / 50f;
                        points.Write(new Color4(1, rc, rc, rc).ToArgb());
                    }
                }
                pointsBuffer2.Unlock();
            }


            // Seeds the initial particle state through the fill callbacks. The second system gets
            // FillPosition2's narrower range but reuses FillVelocity.
            FillRenderTarget(positionTexture, pTextureSize, Format.A16B16G16R16F, FillPosition);
            FillRenderTarget(velocityTexture, pTextureSize, Format.A16B16G16R16F, FillVelocity);

            FillRenderTarget(positionTexture2, pTextureSize, Format.A16B16G16R16F, FillPosition2);
            FillRenderTarget(velocityTexture2, pTextureSize, Format.A16B16G16R16F, FillVelocity);

            pointTexture = Texture.FromFile(device, "Content/Textures/particle.dds");

            seaBedTexture = Texture.FromFile(device, "Content/Textures/seabed.png");
            seaBedStonesTexture = Texture.FromFile(device, "Content/Textures/golemtexture.png");
            seaBed = Mesh.FromFile(device, "Content/Meshes/seafloor1.X", MeshFlags.Dynamic);

            meshShader = DemoUtil.LoadEffect(device, "Shaders/MeshShader.fx");
            textures = new Dictionary<string, Texture>();

            ExtendedMaterial[] materials = seaBed.GetMaterials();

            // Meshes can share texture files, so the ContainsKey check loads each file once and
            // avoids the exception Dictionary.Add throws on a duplicate key.
            foreach (ExtendedMaterial m in materials)
            {
                if (!textures.ContainsKey(m.TextureFileName))
                {
                    textures.Add(m.TextureFileName, Texture.FromFile(device, "Content/Textures/" + m.TextureFileName));
                }
            }

            noise = Texture.FromFile(device, "Content/Textures/noise.png");

            godRays = Mesh.FromFile(device, "Content/Meshes/godRays1.x", MeshFlags.Dynamic);
            ExtendedMaterial[] materials2 = godRays.GetMaterials();

            foreach (ExtendedMaterial m in materials2)
            {
                if (!textures.ContainsKey(m.TextureFileName))
                {
                    textures.Add(m.TextureFileName, Texture.FromFile(device, "Content/Textures/" + m.TextureFileName));
                }
            }

            caustics = Texture.FromFile(device, "Content/Textures/caustics.png");
        }

        public override void Render(float demoTime, float effectTime, float elapsedTime)
        {
            // The camera drifts on slow sine and cosine waves. At demoTime 0, offsetX is 0, pos is
            // about (0, 1.15, 2.79) and up is (0, 1, 0).
            float offsetX = (float)(Math.Sin(demoTime * 0.2f)) * 0.1f;
            Vector3 pos = new Vector3((float)(Math.Sin(demoTime * 0.2f)) * 0.2f, (float)(Math.Cos(demoTime * 0.23f)) * 0.15f + 1, (float)(Math.Cos(demoTime * 0.3f + 2)) * 0.5f + 3);
            Vector3 up = new Vector3(-offsetX, 1 - offsetX, 0);
            SetupCamera(particleEffect, pos, new Vector3(0, 0, 0), up, 35, 1.33f);
            SetupCamera(meshShader, pos, new Vector3(0, 0, 0), up, 35, 1.33f);

            // Resets render state before the particle update, since the previous frame ended in
            // DrawParticles with additive blending and point sprites on and depth testing off.
            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.SetRenderState(RenderState.PointSpriteEnable, false);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);
            device.SetRenderState(RenderState.CullMode, Cull.None);

            UpdateParticles();

            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.SetRenderState(RenderState.PointSpriteEnable, false);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);
            device.SetRenderState(RenderState.CullMode, Cull.None);

            // First seabed pass into ssaoTexture, cleared to black with alpha 1.
            renderTarget.BeginScene(ssaoTexture.GetSurfaceLevel(0), viewPort);
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(1, 0, 0, 0), 1, 0);

            meshShader.Technique = "BasicShaderZ";
            // Resets the mesh shader camera with a raised target, a 50 field of view and a 1.3
            // aspect ratio for both seabed passes, replacing the values set at the top of Render.
            SetupCamera(meshShader, pos, new Vector3(0, 0.5f, 0), up, 50, 1.3f);
            SetupLight(meshShader, 1, 0.2f, new Vector3(150, 300, 300), new Vector3(0, 0, 0), new Color4(1, 1, 1, 0.5f), 0.1f, new Color4(1, 1, 1), 10);
            SetupLight(meshShader, 2, 0.5f, new Vector3(0f, -300, 0), new Vector3(0, 0, 0), new Color4(1, 0.4f, 1, 0.1f), 1.0f, new Color4(1, 0.5f, 1, 0.5f), 50);

            
            meshShader.SetValue("Ambient", new Vector3(0.1f,0.1f,0));

            meshShader.SetValue("Fogginess", fogginess);
            meshShader.SetValue("FogColor", fogColor);
            DrawMesh(seaBed);

            renderTarget.EndScene(Filter.None);

            meshShader.SetTexture("Noise", noise);
            // Runs BasicShaderSSAO over ssaoTexture, bound as Texture, into screenTexture, with
            // the noise texture bound beforehand.
            ProcessTexture(meshShader, "Texture", "BasicShaderSSAO", ssaoTexture, screenTexture, viewPort, quadBuffer, renderTarget);
            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.SetRenderState(RenderState.PointSpriteEnable, false);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);
            device.SetRenderState(RenderState.CullMode, Cull.None);
            meshShader.SetTexture("SSAOTexture", screenTexture);


            // ssaoTexture can be reused as the target for the lit pass because its contents were
            // already consumed into screenTexture above; swapping this order would lose the first
            // pass.
            renderTarget.BeginScene(ssaoTexture.GetSurfaceLevel(0), viewPort);
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, fogColor, 1, 0);

            meshShader.Technique = "BasicShaderRanks";
            // The caustics image reaches the BasicShaderRanks technique through the TempTexture
            // parameter.
            meshShader.SetTexture("TempTexture", caustics);
            SetupCamera(meshShader, pos, new Vector3(0, 0.5f, 0), up, 50, 1.3f);
            SetupLight(meshShader, 1, 1f, new Vector3(0, 300, 0), new Vector3(0, 0, 0), new Color4(1, 0.8f, 1, 0.5f), 0.1f, new Color4(1, 1, 1), 10);
            SetupLight(meshShader, 2, 2.5f, new Vector3(-200f, 1, 0), new Vector3(0, 0, 0), new Color4(1, 0.4f, 1, 0.1f), 1.0f, new Color4(1, 0.5f, 1, 0.5f), 50);

            
            meshShader.SetValue("Ambient", new Vector3(0.1f, 0.1f, 0));

            meshShader.SetValue("Fogginess", fogginess);
            meshShader.SetValue("FogColor", fogColor);
            DrawMesh(seaBed);

            renderTarget.EndScene(Filter.None);
            // Multiplies the lit seabed in ssaoTexture by the processed result in screenTexture,
            // writing into tempTexture2.
            ProcessTexture2(utilShader, "Texture1", "Texture2", "Multiply", ssaoTexture, screenTexture, tempTexture2, viewPort, quadBuffer, renderTarget);



            // Back-buffer drawing starts here: the combined seabed image first, then additive
            // layers over it.
            device.BeginScene();
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, fogColor, 1, 0);
            utilShader.SetValue("Alpha", 1.0f);
            DrawTextureToScreen(utilShader, "TwoDee", tempTexture2, screenBuffer, true);


            meshShader.Technique = "BasicShaderSimple";
            // Blending SourceAlpha with One adds the god rays' colour weighted by their alpha.
            // Depth testing and writing are off, so the rays neither hide nor are hidden by the
            // background.
            device.SetRenderState(RenderState.AlphaBlendEnable, true);
            device.SetRenderState<Blend>(RenderState.SourceBlend, Blend.SourceAlpha);
            device.SetRenderState<Blend>(RenderState.DestinationBlend, Blend.One);
            device.SetRenderState(RenderState.PointSpriteEnable, false);
            device.SetRenderState(RenderState.ZEnable, false);
            device.SetRenderState(RenderState.ZWriteEnable, false);
            device.SetRenderState(RenderState.CullMode, Cull.None);
            DrawMesh(godRays);
            DrawParticles();
            device.EndScene();
            device.Present();
        }

        /// <summary>
        /// For each material subset, binds its texture by file name and draws that subset in a full
        /// Begin/BeginPass/EndPass/End cycle; only pass 0 of the current technique is used.
        /// </summary>
        void DrawMesh(Mesh mesh)
        {
            ExtendedMaterial[] materials = mesh.GetMaterials();

            for (int i = 0; i < materials.Length; ++i)
            {
                meshShader.SetTexture("Texture", textures[materials[i].TextureFileName]);
                meshShader.Begin();
                meshShader.BeginPass(0);
                mesh.DrawSubset(i);            
                meshShader.EndPass();
                meshShader.End();
            }
        }

        /// <summary>
        /// Updates both particle systems by ping-pong through tempTexture. Velocity is updated
        /// first so that the position pass integrates the new velocity. Each result must be copied
        /// back before the next pass overwrites the shared scratch texture.
        /// </summary>
        private void UpdateParticles() {
            ProcessTexture(particleEffect, "VelocityTexture", "VelocityUpdate",velocityTexture, tempTexture, vp, qb, rt);                        
            ProcessTexture(particleEffect, "PositionTexture", "Copy",tempTexture, velocityTexture, vp, qb, rt);            
            ProcessTexture2(particleEffect, "PositionTexture", "VelocityTexture", "PositionUpdate",positionTexture, velocityTexture, tempTexture, vp, qb, rt);            
            ProcessTexture(particleEffect, "PositionTexture", "Copy",tempTexture, positionTexture, vp, qb, rt);

            // Binds the second system's positions explicitly before VelocityUpdate2, whose call
            // names only VelocityTexture as its input parameter.
            particleEffect.SetTexture("PositionTexture", positionTexture2);
            ProcessTexture(particleEffect, "VelocityTexture", "VelocityUpdate2", velocityTexture2, tempTexture, vp, qb, rt);
            ProcessTexture(particleEffect, "PositionTexture", "Copy", tempTexture, velocityTexture2, vp, qb, rt);
            ProcessTexture2(particleEffect, "PositionTexture", "VelocityTexture", "PositionUpdate", positionTexture2, velocityTexture2, tempTexture, vp, qb, rt);
            ProcessTexture(particleEffect, "PositionTexture", "Copy", tempTexture, positionTexture2, vp, qb, rt);
        }

        /// <summary>
        /// Draws both systems as additive point sprites, with colours summing by One/One blending
        /// and no depth test. The first system draws only numParticles/10 points, 16384/10 = 1638
        /// by integer division, and the second draws all 16384.
        /// </summary>
        private void DrawParticles()
        {
            device.SetRenderState(RenderState.AlphaBlendEnable, true);
            device.SetRenderState<Blend>(RenderState.SourceBlend, Blend.One);
            device.SetRenderState<Blend>(RenderState.DestinationBlend, Blend.One);
            device.SetRenderState(RenderState.PointSpriteEnable, true);
            device.SetRenderState(RenderState.ZEnable, false);
            device.SetRenderState(RenderState.CullMode, Cull.None);

            particleEffect.Technique = "ParticleRender";
            particleEffect.SetTexture("Texture", pointTexture);
            particleEffect.SetTexture("PositionTexture", positionTexture);
            particleEffect.SetTexture("VelocityTexture", velocityTexture);
            particleEffect.Begin();
            particleEffect.BeginPass(0);

            // The stride must match the vertex layout written in Load.
            device.SetStreamSource(0, pointsBuffer, 0, PositionColoredTexturedVertex.SizeInBytes);

            device.VertexFormat = PositionColoredTexturedVertex.Format;
            device.DrawPrimitives(PrimitiveType.PointList, 0, numParticles/10);

            particleEffect.EndPass();
            particleEffect.End();

            particleEffect.Technique = "ParticleRender2";
            particleEffect.SetTexture("Texture", pointTexture);
            particleEffect.SetTexture("PositionTexture", positionTexture2);
            particleEffect.SetTexture("VelocityTexture", velocityTexture2);

            // The blend state is set again before the second system's pass.
            device.SetRenderState(RenderState.AlphaBlendEnable, true);
            device.SetRenderState<Blend>(RenderState.SourceBlend, Blend.One);
            device.SetRenderState<Blend>(RenderState.DestinationBlend, Blend.One);
            particleEffect.Begin();
            particleEffect.BeginPass(0);

            device.SetStreamSource(0, pointsBuffer2, 0, PositionColoredTexturedVertex.SizeInBytes);

            device.VertexFormat = PositionColoredTexturedVertex.Format;
            device.DrawPrimitives(PrimitiveType.PointList, 0, numParticles);

            particleEffect.EndPass();
            particleEffect.End();

        }
    }
}
