/*
 * Renders a closing scene in which candy meshes appear in growing numbers and are drawn into a
 * half-float render target. That target is blurred in two ping-pong passes and shown full screen,
 * and a text mesh then scrolls across on top. Load must run before Render, because it creates the
 * shaders, both render targets, the candy meshes and their instances, the lights, the material and
 * the text mesh. Render keeps counters between frames, so the number of visible candies only grows
 * over the life of the effect.
 */
using System;
using System.Collections.Generic;
using SlimDX;
using SlimDX.Direct3D9;
using LorneRel.Editor;
using LorneRel.Scene;
using Material = LorneRel.Scene.Material;
using Color = SlimDX.Color4;

namespace LorneRel.Effects
{
    public class EndTextEffect : DemoEffect
    {
        Mesh text;
        /// <summary>
        /// Size of the instance pool built in Load; Render never draws more instances than this.
        /// </summary>
        private int numCandies = 200;
        private List<CandyMesh> candyMeshes;

        /// <summary>
        /// A candy whose position at the beat-shifted time has Y above this value is respawned in
        /// Render.
        /// </summary>
        private float respawnY = 200f;
        private CandyMesh topCandy;
        private int topCandyNum;
        private float topCandyStopTime;

        Random r = new Random();

        private Effect meshShader;
        private float fogginess = 0.02f;
        private Color fogColor = new Color(0, 0, 0, 0);

        private List<CandyMeshInstance> candyInstances;
        private Effect basicShader;
        private Texture blurTexture;
        private Texture tempTexture;

        private Light light;
        private Light light2;

        private Material material;

        /// <summary>
        /// Both accessors go through blurAmount, which Load sets to 10 after base.Load, so a value
        /// set before Load is overwritten.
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

        [ColorControl()]
        public Color FogColor
        {
            get { return fogColor; }
            set { fogColor = value; }
        }



        private float dunkf;
        /// <summary>
        /// Number of pool instances drawn this frame; it starts at 1 and grows by 2 per takt once
        /// the effect has run for five takts.
        /// </summary>
        private int currentNumCandies = 1;
        /// <summary>
        /// Time gathered since the last growth step; one takt is subtracted per step, so leftover
        /// time carries into the next step.
        /// </summary>
        private float timeAcc = 0;

        public EndTextEffect(Device device)
            : base(device)
        {
            candyMeshes = new List<CandyMesh>();
            candyInstances = new List<CandyMeshInstance>();
        }

        public override void Load()
        {
            base.Load();

            meshShader = DemoUtil.LoadEffect(device, "Shaders/SuperShader.fx");
            basicShader = DemoUtil.LoadEffect(device, "Shaders/BasicShader.fx");
            blurTexture = new Texture(device, width, height, 1, Usage.RenderTarget,
                 Format.A16B16G16R16F, Pool.Default);
            tempTexture = new Texture(device, width, height, 1, Usage.RenderTarget,
                 Format.A16B16G16R16F, Pool.Default);

            System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo("Content/Meshes");
            // Every file matching candy*.x becomes one CandyMesh, and each instance below receives
            // the whole list.
            foreach (System.IO.FileInfo fi in folder.GetFiles("candy*.x"))
            {
                Mesh candy = Mesh.FromFile(device, fi.FullName, MeshFlags.Dynamic);
                CandyMesh m = new CandyMesh(candy, fi.Name, meshShader);
                candyMeshes.Add(m);
            }

            // All instances are created up front; Render only reveals the first currentNumCandies
            // of them.
            for (int i = 0; i < numCandies; i++)
            {
                CandyMeshInstance mesh = new CandyMeshInstance(0, candyMeshes);
                candyInstances.Add(mesh);
            }

            blurAmount = 10;

            light = new Light(0, meshShader);
            light.Set(new Vector3(-10, -10, -100), Vector3.Zero,
                new Color(1, 0.6f, 0.6f, 0.6f), Deg2Rad(35), 0.1f, 200);

            light2 = new Light(1, meshShader);
            light2.Set(new Vector3(10, 10, 100), Vector3.Zero,
                new Color(1, 2.6f, 2.6f, 2.6f), Deg2Rad(35), 0.1f, 200);

            material = new Material(123, meshShader);

            text = Mesh.FromFile(device, "Content/Meshes/endtext.X", MeshFlags.Managed);
        }

        public override void Render(float demoTime, float effectTime, float elapsedTime)
        {
            dunkf = 1f - ((demoTime / takt) % 1f);

            // Example: if the elapsed time after the five-takt start adds up to 1.2 takts, one
            // step fires, the count goes from 1 to 3 and 0.2 takts remain. The count stops at 201,
            // which still draws only the 200 instances in the list.
            if (effectTime > 5 * takt)
            {
                timeAcc += elapsedTime;

                if (currentNumCandies < numCandies)
                {
                    if (timeAcc > 1 * takt)
                    {
                        currentNumCandies += 2;
                        timeAcc -= 1 * takt;
                    }
                }
            }

            device.SetRenderState(RenderState.CullMode, Cull.None);
            // Candies go into blurTexture rather than the back buffer because the blur passes read
            // from that texture; the opaque white clear is what shows around them.
            screenRenderTarget.BeginScene(blurTexture.GetSurfaceLevel(0), screenViewPort);
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color(1, 1, 1, 1), 1.0f, 0);
            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);
            device.SetRenderState(RenderState.CullMode, Cull.None);

            meshShader.Technique = "SimpleTechnique";
            light.Set(new Vector3(-10, -10, -100), Vector3.Zero,
              new Color(1, 0.6f, 0.6f, 0.6f), Deg2Rad(35), 0.1f, 200);

            light2.Set(new Vector3(10, 10, 100), Vector3.Zero,
                new Color(1, 2.6f, 2.6f, 2.6f), Deg2Rad(35), 0.1f, 200);
            light.SetupLight(Matrix.Identity);
            light2.SetupLight(Matrix.Identity);

            int i = 0;

            foreach (CandyMeshInstance cm in candyInstances)
            {
                // Instances past the current count are skipped, but i still advances so the count
                // maps onto list positions.
                if (i < currentNumCandies)
                {
                    cm.GetPosition(effectTime);

                    float beatPulse = DemoUtil.TimeFade((GetBeat(demoTime) % 1), 0.5f, 0.5f, 0.5f);

                    // Candy motion uses demoTime pushed ahead by 0.06 times the beat value shaped
                    // by TimeFade, so the motion is nudged in step with the beat.
                    float beatTime = demoTime + (beatPulse * 0.06f);

                    // The same beatTime drives both the respawn test and the matrices below.
                    if (cm.GetPosition(beatTime).Y > respawnY)
                    {
                        cm.RespawnCandy(beatTime, candyMeshes);
                    }

                    Matrix position = cm.GetMatrixPosition(beatTime);
                    Matrix rotation = cm.GetMatrixRotation(beatTime);

                    // The world matrix is rotation times position, so with SlimDX row vectors each
                    // candy turns about its own origin before it is moved. The camera sits at
                    // (0,0,200), looks at (0,20,0) and uses X as its up axis.
                    this.SetupCamera(meshShader, rotation * position, new Vector3(0, 0, 200), new Vector3(0, 20, 0), Vector3.UnitX, 35f, 1.33f);

                    cm.CandyMesh.Draw(meshShader);
                }
                i++;
            }

            screenRenderTarget.EndScene(Filter.None);

            device.SetRenderState(RenderState.ZEnable, false);
            device.SetRenderState(RenderState.ZWriteEnable, false);

            // The first pass reads blurTexture into tempTexture, and the second reads tempTexture
            // back into blurTexture. The finished blur therefore ends up in blurTexture for the
            // screen draw, and the flag selects the variant used for each pass.
            UpdateBlurParameters(false, basicShader);

            ProcessTexture(basicShader, "Texture1", "BasicShaderBlur",
                blurTexture, tempTexture, screenViewPort, screenBuffer, screenRenderTarget);

            UpdateBlurParameters(true, basicShader);

            ProcessTexture(basicShader, "Texture1", "BasicShaderBlur",
                tempTexture, blurTexture, screenViewPort, screenBuffer, screenRenderTarget);

            device.BeginScene();
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color(1, 0, 0, 0), 1.0f, 0);
            // The blurred candies fill the screen first, with depth testing still off from above,
            // so the text drawn next lands over them.
            DrawTextureToScreen(utilShader, "TwoDee", blurTexture, screenBuffer, false);

            material.Diffuse = new Color(1, 0, 0, 0);
            material.DisplacementAmount = 0;
            material.SetupMaterial();

            // The text moves along X by -7 units per unit of effectTime; at effectTime 2 its
            // offset is -14.
            SetupCamera(meshShader, Matrix.Translation(new Vector3(-effectTime * 7, 0, 0)), new Vector3(0, 0, -25), new Vector3(0, 0, 0), Vector3.UnitY, 35f, 1.33f);
            meshShader.SetValue("Time", effectTime * 2);
            meshShader.Technique = "EndTechnique";
            ExtendedMaterial[] materials = text.GetMaterials();
            // Each material subset gets its own Begin/BeginPass pair, all of them sharing the
            // single black material set up above.
            for (int i2 = 0; i2 < materials.Length; i2++)
            {
                meshShader.Begin();
                meshShader.BeginPass(0);
                text.DrawSubset(i2);
                meshShader.EndPass();
                meshShader.End();
            }
            
            DrawOverlay();
            device.EndScene();
            device.Present();
        }
    }
}
