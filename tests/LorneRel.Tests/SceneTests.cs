/*
 * LoadedDemo builds and loads one Demo per test class through Setup.MakeDemo. While Load runs,
 * Console.Out is swapped for a StringWriter, so what loading prints can be checked later. The
 * helpers read private fields by name through Setup.Field and call RecursiveDraw by reflection.
 * Renaming those members therefore breaks these tests at run time, not at compile time. The scenes
 * are shared by all tests in the class, so state a scene keeps, such as its animation time,
 * carries over between tests.
 */
using System;
using System.IO;
using System.Linq;
using SlimDX;
using SlimDX.Direct3D9;
using LorneRel.Effects;
using Material = LorneRel.Scene.Material;
using Xunit;

namespace LorneRel.Tests
{
    /// <summary>
    /// One Demo made and loaded as Main does it, with what its loading printed.
    /// </summary>
    public class LoadedDemo
    {
        public Demo Demo;
        public string LoadOutput;

        public LoadedDemo()
        {
            Demo = Setup.MakeDemo();
            // Console.Out is put back in finally even if Load throws, so later output does not
            // vanish into the StringWriter.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Demo.Load();
            }
            finally
            {
                Console.SetOut(console);
            }
            LoadOutput = output.ToString();
        }

        public T Scene<T>() where T : DemoEffect
        {
            // First throws InvalidOperationException when no loaded effect is of type T.
            return (T)Demo.Player.Effects.First(instance => instance.Effect is T).Effect;
        }
    }

    /// <summary>
    /// Each scene renders frames at growing times on the placeholder content without an
    /// exception, and one value it computed is read back from its effect.
    /// </summary>
    public class SceneTests : IClassFixture<LoadedDemo>
    {
        /// <summary>
        /// The scene times in the tests below are given as multiples of this length, in seconds.
        /// </summary>
        const float Takt = 0.46153125f;
        LoadedDemo loaded;

        public SceneTests(LoadedDemo loaded)
        {
            this.loaded = loaded;
        }

        static void RenderFrames(DemoEffect scene, float until)
        {
            // Steps 0.25 s from 0 through until inclusive, passing the same value as both times
            // and 0.25 as the step; until = 2 gives nine frames. 0.25 is exact in binary, so the
            // sum hits until exactly when until is a multiple of 0.25.
            for (float time = 0; time <= until; time += 0.25f)
                scene.Render(time, time, 0.25f);
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.X, actual.X, 3);
            Assert.Equal(expected.Y, actual.Y, 3);
            Assert.Equal(expected.Z, actual.Z, 3);
        }

        static Effect MeshShader(DemoEffect scene)
        {
            return Setup.Field<Effect>(scene, "meshShader");
        }

        /// <summary>
        /// Draws, through the scene's RecursiveDraw, a parent frame turned a quarter turn about Y
        /// with a child one unit along X that holds the scene's own mesh.
        /// </summary>
        static Effect DrawNestedFrame(DemoEffect scene, string childName)
        {
            // Follows siblings to the first child frame that has a mesh; a scene with none would
            // run off the list into a NullReferenceException.
            Frame mesh = Setup.Field<Frame>(scene, "frame").FirstChild;
            while (mesh.MeshContainer == null)
                mesh = mesh.Sibling;
            // The child reuses that mesh container, so the draw uses the scene's own materials,
            // and its name lets any name-based choice in RecursiveDraw apply.
            Frame child = new Frame { Name = childName, TransformationMatrix = Matrix.Translation(1, 0, 0), MeshContainer = mesh.MeshContainer };
            Frame parent = new Frame { Name = "Parent", TransformationMatrix = Matrix.RotationY((float)Math.PI / 2), FirstChild = child };
            // GetMethod with a name alone finds only public methods; the identity is passed as the
            // parent matrix.
            scene.GetType().GetMethod("RecursiveDraw").Invoke(scene, new object[] { MeshShader(scene), parent, Matrix.Identity });
            return MeshShader(scene);
        }

        [Fact]
        public void LoadingEffectDrawsItsLoadingTexture()
        {
            LoadingEffect loading = new LoadingEffect(loaded.Demo.Device);
            loading.Load();
            RenderFrames(loading, 1);
            // LoadingEffect is built here instead of taken from the fixture, so Load must be
            // called before the first render.
            Assert.Same(Setup.Field<Texture>(loading, "loadingTextureHelvete"), loading.UtilShader.GetValue<Texture>("Texture1"));
        }

        [Fact]
        public void SelnevexLogoEffectPlacesLight01AtItsFrame()
        {
            SelnevexLogoEffect scene = loaded.Scene<SelnevexLogoEffect>();
            RenderFrames(scene, 2);
            // The light's default position is (100, -100, 100); the frame pair moves it.
            AssertNear(new Vector3(100, 200, -100), MeshShader(scene).GetValue<Vector3>("Lights[0].Position"));
        }

        [Fact]
        public void BananaEffectScrollsTheDisplacementWithTime()
        {
            BananaEffect scene = loaded.Scene<BananaEffect>();
            RenderFrames(scene, 3);
            Vector2 offset = MeshShader(scene).GetValue<Vector2>("CurrentMaterial.DisplacementOffset");
            Assert.Equal(0.7f, offset.X, 4);
            Assert.Equal(0, offset.Y);
        }

        [Fact]
        public void KaleidoEffectDrawsTheLastOfTwentyRingsAtNineteenTwentiethsOfATurn()
        {
            KaleidoEffect scene = loaded.Scene<KaleidoEffect>();
            AnimationController animation = Setup.Field<AnimationController>(scene, "animationController");
            // The controller belongs to the shared scene, so the advance is measured from its
            // current time, not from 0.
            double start = animation.Time;
            RenderFrames(scene, 2);
            // Nine frames of 0.25 s: the pose advances once a frame, not once a pass.
            Assert.Equal(start + 2.25, animation.Time, 4);
            Matrix world = MeshShader(scene).GetValue<Matrix>("World");
            // 2π / 20 × 19 is nineteen twentieths of a full turn.
            Matrix expected = Matrix.RotationY((float)(Math.PI * 2f) / 20 * 19);
            Assert.Equal(expected.M11, world.M11, 4);
            Assert.Equal(expected.M13, world.M13, 4);
            Assert.Equal(expected.M31, world.M31, 4);
        }

        [Fact]
        public void RecursiveDrawAppliesAFramesOwnMatrixBeforeItsParents()
        {
            DemoEffect[] scenes = { loaded.Scene<BananaEffect>(), loaded.Scene<SelnevexLogoEffect>(), loaded.Scene<KaleidoEffect>(),
                loaded.Scene<RainbowFieldEffect>(), loaded.Scene<TestSceneEffect>() };
            foreach (DemoEffect scene in scenes)
            {
                // One unit along X, then turned a quarter turn about Y: one unit towards -Z.
                Matrix world = DrawNestedFrame(scene, "Mesh02").GetValue<Matrix>("World");
                // With row vectors the world is child × parent: (1, 0, 0) turned by RotationY(π/2)
                // lands at (cos, 0, −sin) = (0, 0, −1). Applying the matrices in the reverse order
                // would leave the translation at (1, 0, 0).
                Assert.Equal(0, world.M41, 4);
                Assert.Equal(-1, world.M43, 4);
            }
        }

        [Fact]
        public void RecursiveDrawTexturesTheFramesNamedForIt()
        {
            SelnevexLogoEffect logo = loaded.Scene<SelnevexLogoEffect>();
            RainbowFieldEffect field = loaded.Scene<RainbowFieldEffect>();
            foreach (var named in new[] { Tuple.Create<DemoEffect, string>(logo, "Bananer01"), Tuple.Create<DemoEffect, string>(field, "Line01") })
            {
                Effect shader = DrawNestedFrame(named.Item1, named.Item2);
                // For both names the diffuse texture must be the scene's own bananaTexture1 field.
                Assert.True(shader.GetValue<bool>("CurrentMaterial.UseDiffuseTexture"));
                Assert.Same(Setup.Field<Texture>(named.Item1, "bananaTexture1"), shader.GetValue<Texture>("DiffuseTexture"));
            }
        }

        [Fact]
        public void MaterialWithoutADisplacementTextureSendsNoEarlierDisplacement()
        {
            Effect shader = DemoUtil.LoadEffect(loaded.Demo.Device, "Shaders/SuperShader.fx");
            Material material = new Material(0, shader);
            // The first Set gives the material a displacement texture, an offset and a scale,
            // which SetupMaterial sends to the shader.
            material.Set(new Color4(), Texture.FromFile(loaded.Demo.Device, "Content/Textures/banana-green.png"), new Color4(), 1, new Color4(), 5,
                Texture.FromFile(loaded.Demo.Device, "Content/Textures/banana-displacement.png"), new Vector2(0.5f, 0), new Vector2(-0.9f, 1));
            material.SetupMaterial();

            // The overload without displacement must then send a null texture, offset (0, 0) and
            // scale (1, 1), not leave the earlier values in the shader.
            material.Set(new Color4(), new Color4(), 1, new Color4(), 5);
            material.SetupMaterial();
            Assert.Null(shader.GetValue<Texture>("DisplacementTexture"));
            Assert.Equal(new Vector2(0, 0), shader.GetValue<Vector2>("CurrentMaterial.DisplacementOffset"));
            Assert.Equal(new Vector2(1, 1), shader.GetValue<Vector2>("CurrentMaterial.DisplacementScale"));
        }

        [Fact]
        public void RainbowFieldEffectUsesCamera01ForBeatsFourToEightAndCamera02Otherwise()
        {
            RainbowFieldEffect scene = loaded.Scene<RainbowFieldEffect>();
            // 5.5 × 0.46153125 ≈ 2.538 s, so the last frame falls at 2.5 s, about 5.42 Takt,
            // inside beats four to eight.
            RenderFrames(scene, 5.5f * Takt);
            // Camera01 follows its frame pair; Camera02 has no target frame and keeps its default.
            AssertNear(new Vector3(0, 100, -300), MeshShader(scene).GetValue<Vector3>("CameraPosition"));
            // 10 Takt lies past beat eight, so Camera02 is used again.
            scene.Render(10 * Takt, 10 * Takt, 0.25f);
            AssertNear(new Vector3(100, 100, 100), MeshShader(scene).GetValue<Vector3>("CameraPosition"));
        }

        [Fact]
        public void UnderWaterEffectSwaysTheCameraWithDemoTime()
        {
            UnderWaterEffect scene = loaded.Scene<UnderWaterEffect>();
            RenderFrames(scene, 2);
            float t = 2;
            Vector3 expected = new Vector3((float)Math.Sin(t * 0.2f) * 0.2f, (float)Math.Cos(t * 0.23f) * 0.15f + 1, (float)Math.Cos(t * 0.3f + 2) * 0.5f + 3);
            AssertNear(expected, MeshShader(scene).GetValue<Vector3>("CameraPosition"));
        }

        [Fact]
        public void VelverexParticlesFillsOneTexelPerParticle()
        {
            VelverexParticles scene = loaded.Scene<VelverexParticles>();
            RenderFrames(scene, 1);
            Color4[] texels = Setup.Field<Effect>(scene, "particleEffect").GetValue<Texture>("PositionTexture").Texels;
            // 128 × 128 = 16384 texels, one per particle.
            Assert.Equal(128 * 128, texels.Length);
            Assert.All(texels, texel =>
            {
                Assert.Equal(1, texel.Alpha);
                Assert.InRange(texel.Red, -1, 1);
                Assert.InRange(texel.Blue, -1, 1);
            });
        }

        [Fact]
        public void TentacleStarEffectProjectsAtTheWindowsAspect()
        {
            TentacleStarEffect scene = loaded.Scene<TentacleStarEffect>();
            RenderFrames(scene, 3);
            Matrix projection = Setup.Field<Effect>(scene, "effect").GetValue<Matrix>("Projection");
            // PerspectiveFovLH sets M11 to M22 divided by the aspect, so M22 / M11 gives back the
            // aspect, here 800 / 600 ≈ 1.333.
            Assert.Equal(800f / 600f, projection.M22 / projection.M11, 4);
        }

        [Fact]
        public void TeapotEffectTurnsTheTeapotByItsSliders()
        {
            TeapotEffect scene = loaded.Scene<TeapotEffect>();
            scene.RotateX = 0.5f;
            RenderFrames(scene, 1);
            Matrix world = Setup.Field<Effect>(scene, "effect").GetValue<Matrix>("World");
            // The test expects RotateX to enter as the yaw, the first argument; only M11 and M13
            // are compared.
            Matrix expected = Matrix.RotationYawPitchRoll(0.5f, 0, 0);
            Assert.Equal(expected.M11, world.M11, 4);
            Assert.Equal(expected.M13, world.M13, 4);
        }

        [Fact]
        public void TriangleEffect2PlacesTheLastTriangleOnItsCircle()
        {
            TriangleEffect2 scene = loaded.Scene<TriangleEffect2>();
            RenderFrames(scene, 2);
            Matrix world = Setup.Field<Effect>(scene, "effect").GetValue<Matrix>("World");
            // Triangle 9 sits at radius 27, at angle (9 + effectTime) * twist.
            Assert.Equal((float)Math.Cos((9 + 2) * scene.Twist) * 27, world.M41, 3);
            Assert.Equal((float)Math.Sin((9 + 2) * scene.Twist) * 27, world.M42, 3);
        }

        [Fact]
        public void TestSceneEffectPrintsItsFrameTree()
        {
            TestSceneEffect scene = loaded.Scene<TestSceneEffect>();
            RenderFrames(scene, 1);
            // LoadOutput holds this text only because the fixture captured Console.Out during
            // Load; children of Scene_Root are printed on lines starting with "- ".
            Assert.Contains(" Scene_Root" + Environment.NewLine + "- Camera01" + Environment.NewLine + "- Camera01_Target", loaded.LoadOutput);
        }

        [Fact]
        public void CandyFallEffectAddsTwoCandiesPerTaktAfterFiveTakts()
        {
            CandyFallEffect scene = loaded.Scene<CandyFallEffect>();
            float[] times = { 0, 3 * Takt, 6 * Takt, 7.5f * Takt };
            int[] counts = { 1, 1, 3, 5 };
            float last = 0;
            for (int i = 0; i < times.Length; i++)
            {
                // The third argument is the time since the previous call, so each render covers
                // the whole gap: 0, then 3 Takt, 3 Takt and 1.5 Takt.
                scene.Render(times[i], times[i], times[i] - last);
                last = times[i];
                Assert.Equal(counts[i], Setup.Field<int>(scene, "currentNumCandies"));
            }
        }

        [Fact]
        public void EndTextEffectRunsShaderTimeAtTwiceEffectTime()
        {
            EndTextEffect scene = loaded.Scene<EndTextEffect>();
            RenderFrames(scene, 3);
            // The last frame is at effect time 3, so Time is 2 × 3 = 6.
            Assert.Equal(6, MeshShader(scene).GetValue<float>("Time"), 4);
        }
    }
}
