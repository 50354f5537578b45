using System;
using System.IO;
using SlimDX.Direct3D9;
using SlimDX.DirectSound;
using SlimDX.Windows;
using LorneRel.Editor;
using LorneRel.Effects;

namespace LorneRel
{
    /// <summary>
    /// The program: a window that plays every scene in order, in time with the music, and stops
    /// at the end. Started with the argument "editor", it also opens the editor window.
    /// </summary>
    public class Demo
    {
        /// <summary>
        /// Set before any scene is made, since every scene reads Width and Height from it.
        /// </summary>
        public static Demo Instance;

        public int Width = 800;
        public int Height = 600;

        public RenderForm Form;
        public Device Device;
        public SecondarySoundBuffer Music;
        public DemoTimer Timer;
        public DemoPlayer Player;

        [STAThread]
        static void Main(string[] args)
        {
            Demo demo = new Demo();
            if (args.Length > 0 && args[0] == "editor")
            {
                new EditorForm(demo).Show();
            }
            demo.Run();
        }

        public Demo()
        {
            Instance = this;

            Form = new RenderForm("LorneRel");
            Form.ClientSize = new System.Drawing.Size(Width, Height);
            PresentParameters presentParameters = new PresentParameters();
            presentParameters.BackBufferWidth = Width;
            presentParameters.BackBufferHeight = Height;
            Device = new Device(new Direct3D(), 0, DeviceType.Hardware, Form.Handle, CreateFlags.HardwareVertexProcessing, presentParameters);

            DirectSoundWrapper.Initialize(Form);
            Music = DirectSoundWrapper.CreateSoundBufferFromOgg("Content/Music/LorneRel.ogg");
            Timer = new DemoTimer();

            // Scene lengths are in seconds; the class names become the element names in
            // DemoSettings.xml.
            Player = new DemoPlayer(Device);
            AddScene(new SelnevexLogoEffect(Device), 8);
            AddScene(new BananaEffect(Device), 8);
            AddScene(new KaleidoEffect(Device), 8);
            AddScene(new RainbowFieldEffect(Device), 8);
            AddScene(new UnderWaterEffect(Device), 8);
            AddScene(new VelverexParticles(Device), 8);
            AddScene(new TentacleStarEffect(Device), 8);
            AddScene(new TeapotEffect(Device), 5);
            AddScene(new TriangleEffect2(Device), 5);
            AddScene(new TestSceneEffect(Device), 5);
            AddScene(new CandyFallEffect(Device), 20);
            AddScene(new EndTextEffect(Device), 10);
        }

        private void AddScene(DemoEffect effect, float duration)
        {
            Player.AddDemoEffect(effect, duration, effect.GetType().Name);
        }

        /// <summary>
        /// Shows the loading screen while the scenes load, then reads the saved settings, which
        /// need the loaded scenes (TestSceneEffect's camera exists only after Load).
        /// </summary>
        public void Load()
        {
            Form.Show();
            LoadingEffect loading = new LoadingEffect(Device);
            loading.Load();
            loading.Render(0, 0, 0);

            Player.Load();
            if (File.Exists("DemoSettings.xml"))
            {
                Player.LoadSettings();
            }
        }

        public void Run()
        {
            Load();
            Music.Play(0, PlayFlags.None);
            Timer.Start();
            MessagePump.Run(Form, delegate { Player.Render(Timer.GetElapsedTime()); });
        }

        /// <summary>
        /// Moves the demo to a time in milliseconds, and the music with it.
        /// </summary>
        public void Seek(long time)
        {
            Timer.SetOffset(time);
            int blockAlignment = Music.Format.BlockAlignment;
            Music.CurrentPlayPosition = (int)(time * Music.Format.AverageBytesPerSecond / 1000 / blockAlignment * blockAlignment);
        }

        public void Stop()
        {
            Music.Stop();
            Form.Close();
        }
    }
}
