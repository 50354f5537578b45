/*
 * Renders a field of candy meshes into a 16-bit-float render target, blurs it with two ping-pong
 * passes and draws it full screen. It then draws one sharp candy on top that slides vertically and
 * switches to the next mesh each time it leaves, followed by the overlay and two credit meshes
 * shown in set takt windows. Load must run before Render, since it builds the shaders, textures,
 * mesh lists, lights and material. The candy count grows with effectTime, while the beat pulses
 * and spin come from demoTime.
 */
using System;
using System.Collections.Generic;
using LorneRel.Editor;
using SlimDX.Direct3D9;
using LorneRel.Scene;
using SlimDX;
using System.IO;

namespace LorneRel.Effects
{
    public class CandyFallEffect : DemoEffect
    {
        
        CandyMesh topCandy;
        int topCandyNum;
        /// <summary>
        /// effectTime at which the top candy last switched mesh; the slide offset in Render is
        /// timed from it.
        /// </summary>
        float topCandyStopTime = 0;

        int numCandies = 200;
        float respawnY = 200;
        /// <summary>
        /// Only the first currentNumCandies of candyInstances are drawn. Render raises it by 2 per
        /// takt after 5 takts, so it reaches 201 after 100 steps and then stops.
        /// </summary>
        int currentNumCandies = 1;
        /// <summary>
        /// Time gathered after the first 5 takts; each spawn step subtracts one takt, so leftover
        /// time carries over to the next step.
        /// </summary>
        float timeAcc;

        List<CandyMesh> candyMeshes;
        List<CandyMeshInstance> candyInstances;
        Random r = new Random();
        Effect meshShader;
        Effect basicShader;

        Texture blurTexture;
        Texture tempTexture;

        Mesh credAlneno;
        Mesh credSeldeno;

        Scene.Light light, light2;
        Scene.Material material;

        // start up fogginess
        float fogginess = 0.02f;
        Color4 fogColor = new Color4(0, 0, 0, 0);

        float dunkf;

        /// <summary>
        /// BlurSize reads and writes the base class's blurAmount, which Load sets to 10,
        /// overwriting any earlier value.
        /// </summary>
        [ControlFloatSlider(0, 25)]
        public float BlurSize
        {
            get { return blurAmount; }
            set { blurAmount = value; }
        }

        [ControlFloatSlider(0, 1)]
        public float Fogginess
        {
            get { return fogginess; }
            set { fogginess = value; }
        }

        [ColorControlAttribute]
        public Color4 FogColor
        {
            get { return fogColor; }
            set { fogColor = value; }
        }

        public CandyFallEffect(Device device)
            : base(device)
        {
            candyMeshes = new List<CandyMesh>();
            candyInstances = new List<CandyMeshInstance>();
        }


        /// <summary>
        /// At least one Content/Meshes/candy*.x file must exist, or indexing candyMeshes for
        /// topCandy throws. All 200 instances are created here, and Render decides how many to
        /// draw.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // Load effect
            meshShader = DemoUtil.LoadEffect(device, "Shaders/SuperShader.fx");
            basicShader = DemoUtil.LoadEffect(device, "Shaders/BasicShader.fx");

            // load stuff
            blurTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            tempTexture = new Texture(device, width, height, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);

            // find all candies!
            DirectoryInfo dir = new DirectoryInfo("Content/Meshes");

            foreach (FileInfo file in dir.GetFiles("candy*.x"))
            {
                Mesh mesh = Mesh.FromFile(device, file.FullName, MeshFlags.Dynamic);

                CandyMesh candyMesh = new CandyMesh(mesh, file.Name, meshShader);

                candyMeshes.Add(candyMesh);
            }

            for (int i = 0; i < numCandies; i++)
            {
                CandyMeshInstance instance = new CandyMeshInstance(0, candyMeshes);

                candyInstances.Add(instance);
            }

            credAlneno = Mesh.FromFile(device, "Content/Meshes/cred-alneno.x", MeshFlags.Managed);
            credSeldeno = Mesh.FromFile(device, "Content/Meshes/cred-seldeno.x", MeshFlags.Managed);

            topCandy = candyMeshes[topCandyNum];

            blurAmount = 10.0f;

            // light 1
            light = new Scene.Light(0, meshShader);
            light.Set(new Vector3(-10, -10, -100), Vector3.Zero, new Color4(1.0f, 0.6f, 0.6f, 0.6f), Deg2Rad(35), 0.1f, 200);
            // light 2
            light2 = new Scene.Light(1, meshShader);
            light2.Set(new Vector3(10, 10, 100), Vector3.Zero, new Color4(1.0f, 2.6f, 2.6f, 2.6f), Deg2Rad(35), 0.1f, 200);

            material = new Scene.Material(123, meshShader);

            
        }

        public override void Render(float demoTime, float effectTime, float elapsedTime)
        {
            // Fraction of the current takt still to come: demoTime = 2.25 takts gives 1 - 0.25 =
            // 0.75.
            dunkf = 1f - (demoTime / takt) % (1f);

            if (effectTime > 5f * takt)
            {
                timeAcc += elapsedTime;

                // At most one step per frame, even if timeAcc holds several takts.
                if (currentNumCandies < numCandies && timeAcc > 1f * takt)
                {
                    currentNumCandies += 2;
                    timeAcc -= 1f * takt;
                }
            }

            // Render!
            device.SetRenderState(RenderState.CullMode, SlimDX.Direct3D9.Cull.None);


            // Draw scene to render target
            screenRenderTarget.BeginScene(blurTexture.GetSurfaceLevel(0), screenViewPort);
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(1, 1, 1, 1), 1.0f, 0);

            // Set some states that can't be set in the .fx-file
            device.SetRenderState(RenderState.AlphaBlendEnable, false);

            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);

            
            device.SetRenderState(RenderState.CullMode, SlimDX.Direct3D9.Cull.None);

            // Graphichull style!
            meshShader.Technique = "SimpleTechnique";

            // The lights are set again every frame because DrawCred moves both during the
            // previous frame.
            light.Set(new Vector3(-10, -10, -100), Vector3.Zero, new Color4(1.0f, 0.6f, 0.6f, 0.6f), Deg2Rad(35), 0.1f, 200);
            light2.Set(new Vector3(10, 10, 100), Vector3.Zero, new Color4(1.0f, 2.6f, 2.6f, 2.6f), Deg2Rad(35), 0.1f, 200);
            
            light.SetupLight(Matrix.Identity);
            light2.SetupLight(Matrix.Identity);

            // j counts instances so that only the first currentNumCandies are updated and drawn.
            int j = 0;
            foreach (CandyMeshInstance instance in candyInstances)
            {
                if (j < currentNumCandies)
                {
                    instance.GetPosition(effectTime);

                    // With beat fraction x this is 0 at x = 0, 1 at x = 0.5 and 0.5 at x = 0.75,
                    // because the fade-in and fade-out both span 0.5 around the single point 0.5.
                    float beatPulse = DemoUtil.TimeFade((GetBeat(demoTime)) % 1, 0.5f, 0.5f, 0.5f);

                    // beatTime leads demoTime by up to 0.06 at mid-beat, so every candy's motion
                    // jumps forward and back once per beat.
                    float beatTime = demoTime + beatPulse * 0.06f;

                    // An instance whose Y at beatTime exceeds respawnY (200) is respawned at
                    // beatTime, before its matrices are built.
                    if (instance.GetPosition(beatTime).Y > respawnY)
                    {
                        instance.RespawnCandy(beatTime, candyMeshes);
                    }

                    Matrix position = instance.GetMatrixPosition(beatTime);
                    Matrix rotation = instance.GetMatrixRotation(beatTime);

                    // Every candy uses the same camera arguments; only the world matrix changes,
                    // with rotation applied before position.
                    SetupCamera(meshShader, rotation * position, new Vector3(0, 0, 200f),
                        new Vector3(0, 20, 0), Vector3.UnitY, 35, 1.33f);

                    instance.CandyMesh.Draw(meshShader);

                }
                j++;
            }
            screenRenderTarget.EndScene(Filter.None);

            // Depth is off for the blur passes and the full-screen copy, and is turned back on
            // before the top candy is drawn.
            device.SetRenderState(RenderState.ZEnable, false);
            device.SetRenderState(RenderState.ZWriteEnable, false);

            //Blur blurTextureget :) 
            UpdateBlurParameters(false, basicShader);
            ProcessTexture(basicShader, "Texture1", "BasicShaderBlur", blurTexture, tempTexture,
                screenViewPort, screenBuffer, screenRenderTarget);

            UpdateBlurParameters(true, basicShader);
            ProcessTexture(basicShader, "Texture1", "BasicShaderBlur", tempTexture, blurTexture,
                screenViewPort, screenBuffer, screenRenderTarget);

            device.BeginScene();
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(1, 0, 0, 0), 1.0f, 0);

            DrawTextureToScreen(utilShader, "TwoDee", blurTexture, screenBuffer, false);

            // fade out for last cred
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);

            // Measured from the last switch, the offset is -50 at 0, because the fade-in is
            // halfway there. It eases to 0 by 1, holds until 4, then eases toward 100 between 4
            // and 6.
            float offset = DemoUtil.TimeFade(effectTime - topCandyStopTime, 1, 4, 2, -100, 0, 100);

            // offset reaches 75 about 1.33 after the fade-out starts (cos(2π/3) = -0.5 gives a
            // blend of 0.25). Then the next mesh is chosen, wrapping by modulo, and the clock
            // restarts, which sends the offset back to -50.
            if (offset >= 75)
            {
                topCandyNum++;
                topCandy = candyMeshes[topCandyNum % candyMeshes.Count];
                topCandyStopTime = effectTime;
            }

            // Peaks at 0.35 at mid-beat. The 0.7 fade is wider than half a beat, so it never falls
            // fully to 0 and stays at about 0.07 at the beat start.
            float candyBeatScale = DemoUtil.TimeFade((GetBeat(demoTime)) % 1, 0.5f, 0.5f, 0.7f) * 0.35f;

            // Draw last candy
            meshShader.Technique = "SimpleTechnique";

            Matrix m = Matrix.Translation(0f, offset, 0);

            Matrix rot3 = Matrix.RotationYawPitchRoll(2 * demoTime, 2 * demoTime, 2 * demoTime);
            // Scaling follows the translation in the product, so the vertical offset is also
            // scaled by the beat pulse; rot3 is applied before both.
            m *= Matrix.Scaling(1 + candyBeatScale, 1 + candyBeatScale, 1 + candyBeatScale);

            SetupCamera(meshShader, rot3 * m, new Vector3(0, 0, 100f),
                new Vector3(0, 0, 0), Vector3.UnitY, 35, 1.33f);

            // The top candy is drawn only after 10 takts, although its mesh switching runs from
            // the start.
            if (effectTime > 10f * takt)
            {
                topCandy.Draw(meshShader);
            }

            light.SetupLight(Matrix.Identity);
            light2.SetupLight(Matrix.Identity);

            DrawOverlay();

            DrawCred(effectTime);
            device.EndScene();
            device.Present();
        }

        /// <summary>
        /// Sets one material and moves both shared lights. It then draws credAlneno between 15 and
        /// 30 takts and credSeldeno after 30 takts, each on a clock that starts at its window's
        /// start.
        /// </summary>
        void DrawCred(float effectTime)
        {

            meshShader.Technique = "SimpleTechnique";
            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);
            device.SetRenderState(RenderState.CullMode, SlimDX.Direct3D9.Cull.None);

            material.Set(new Color4(1.0f, 2.8f, 2.8f, 2.8f), new Color4(1.0f,1.0f,1.0f, 1.0f), 
                0.1f, new Color4(1.0f, 0.2f, 0.2f, 0.2f), 0.0f);

            material.SetupMaterial();

            light.Set(new Vector3(0, 3f, -9), Vector3.Zero, new Color4(1.0f, 1.0f, 1.0f, 1.0f), Deg2Rad(35), 0.1f, 200);
            light2.Set(new Vector3(10, 10, 10), Vector3.Zero, new Color4(1.0f, 0.6f, 0.6f, 0.6f), Deg2Rad(35), 0.1f, 200);

            light.SetupLight(Matrix.Identity);
            light2.SetupLight(Matrix.Identity);

            if (effectTime > 15f*takt && effectTime < 30f*takt)
            {
                // offset starts at -10, reaches 0 at 1, holds until 4, rises to 20 by 6, then
                // stays at 20. rot is -1 outside [1.5, 4.5] and 1 during the hold, turning the X
                // angle from 0 to π and back.
                float offset = DemoUtil.TimeFade(effectTime - 15f*takt, 1, 4, 2, -20, 0, 20);
                float rot = DemoUtil.TimeFade(effectTime - 15f * takt, 2, 4, 0.5f) * 2f - 1f;
                Matrix m = Matrix.Translation(0f, offset, 0);

                Matrix rot3 =
                    Matrix.RotationX(rot * (float)Math.PI / 2f + (float)Math.PI / 2f) *
                    Matrix.RotationY((float)Math.Sin(effectTime / 2) / 2.0f);

                SetupCamera(meshShader, rot3 * m, new Vector3(0f, 3, -9),
                new Vector3(0, 2, 0), Vector3.UnitY, 45, 1.3f);

                device.SetRenderState(RenderState.CullMode, SlimDX.Direct3D9.Cull.None);

                // Get base materials (credit textures is just one bugggie material, get it right-way)
                ExtendedMaterial[] mtrls = credAlneno.GetMaterials();

                // Draw all the subsets
                for (int i = 0; i < mtrls.Length; i++)
                {
                    meshShader.Begin();
                    meshShader.BeginPass(0);
                    credAlneno.DrawSubset(i);
                    meshShader.EndPass();
                    meshShader.End();
                }
            }

            if (effectTime > 30f * takt)
            {
                // Same motion as the first credit but timed from 30 takts; after 6 the mesh stays
                // at offset 20 with rot back at -1.
                float offset = DemoUtil.TimeFade(effectTime - 30f*takt, 1, 4, 2, -20, 0, 20);
                float rot = DemoUtil.TimeFade(effectTime - 30f * takt, 2, 4, 0.5f) * 2f - 1f;

                Matrix m = Matrix.Translation(0f, offset, 0);

                Matrix rot3 =
                    Matrix.RotationX(rot * (float)Math.PI / 2f + (float)Math.PI / 2f) *
                    Matrix.RotationY((float)Math.Sin(effectTime / 2) / 2.0f);

                SetupCamera(meshShader, rot3 * m, new Vector3(0f, 3, -9),
                new Vector3(0, 2, 0), Vector3.UnitY, 45, 1.3f);

                device.SetRenderState(RenderState.CullMode, SlimDX.Direct3D9.Cull.None);

                // Get base materials (credit textures is just one bugggie material, get it right-way)
                ExtendedMaterial[] mtrls = credSeldeno.GetMaterials();

                // Draw all the subsets
                for (int i = 0; i < mtrls.Length; i++)
                {
                    meshShader.Begin();
                    meshShader.BeginPass(0);
                    credSeldeno.DrawSubset(i);
                    meshShader.EndPass();
                    meshShader.End();
                }
            }


        }


    }
}
