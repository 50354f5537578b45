/*
 * Drives the editor against the scenes of one Demo that is shared by every test in this class.
 * Each property marked with an EditorControlAttribute gets a control that writes back into the
 * effect. Settings round-trip through DemoSettings.xml in the current directory, and the editor
 * window follows and seeks the playing scene. Tests that touch files switch to a fresh temporary
 * folder and return to Setup.Src in finally before deleting it. Values changed on the shared
 * scenes stay set for later tests in this class.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SlimDX;
using LorneRel.Editor;
using LorneRel.Effects;
using Xunit;

namespace LorneRel.Tests
{
    public class EditorTests : IClassFixture<LoadedDemo>
    {
        LoadedDemo loaded;

        public EditorTests(LoadedDemo loaded)
        {
            this.loaded = loaded;
        }

        /// <summary>
        /// The control that the property's attribute makes, as the editor window makes it.
        /// </summary>
        static T MakeControl<T>(DemoEffect effect, string property)
        {
            // Takes the first EditorControlAttribute of the property on the effect's runtime type;
            // indexing [0] throws when the property carries none.
            PropertyInfo prop = effect.GetType().GetProperty(property);
            EditorControlAttribute attribute = (EditorControlAttribute)prop.GetCustomAttributes(typeof(EditorControlAttribute), false)[0];
            return (T)(object)attribute.CreateControl(effect, prop);
        }

        [Fact]
        public void FloatSliderMapsTheTrackbarsEndsOntoTheAttributesBounds()
        {
            TriangleEffect2 scene = loaded.Scene<TriangleEffect2>();
            scene.Twist = 0;
            FloatSlider slider = MakeControl<FloatSlider>(scene, "Twist");
            // Twist is a ControlFloatSlider(-1, 1): 0 lies halfway.
            Assert.Equal(5000, slider.Trackbar.Value);
            Assert.Equal(0, scene.Twist);

            // Moving the trackbar writes the property at once. 0 gives the lower bound −1 and
            // 10000 the upper bound 1, the same span that put 0 at 5000.
            slider.Trackbar.Value = 0;
            Assert.Equal(-1, scene.Twist);
            slider.Trackbar.Value = 10000;
            Assert.Equal(1, scene.Twist);
        }

        [Fact]
        public void StringControlAndColorControlWriteTheirProperties()
        {
            TriangleEffect2 scene = loaded.Scene<TriangleEffect2>();
            MakeControl<StringControl>(scene, "Text").TextBox.Text = "hello";
            Assert.Equal("hello", scene.Text);

            scene.ClearColor = new Color4(0.25f, 0, 0, 0);
            // Color.FromArgb(255, 0, 51) gives red 255/255 = 1, green 0 and blue 51/255 = 0.2. The
            // property's alpha of 0.25 stays, although the picked colour's alpha is 255.
            MakeControl<ColorControl>(scene, "ClearColor").SetColor(Color.FromArgb(255, 0, 51));
            Assert.Equal(0.25f, scene.ClearColor.Alpha);
            Assert.Equal(1, scene.ClearColor.Red);
            Assert.Equal(0, scene.ClearColor.Green);
            Assert.Equal(0.2f, scene.ClearColor.Blue, 4);
        }

        [Fact]
        public void SaveSettingsThenLoadSettingsBringsBackFloatsAndStrings()
        {
            TriangleEffect2 scene = loaded.Scene<TriangleEffect2>();
            // A fresh temporary folder as the current directory keeps DemoSettings.xml away from
            // the source tree and from other tests' files.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            try
            {
                scene.Twist = 0.375f;
                scene.Text = "saved";
                loaded.Demo.Player.SaveSettings();
                Assert.Contains("<TriangleEffect2>", File.ReadAllText("DemoSettings.xml"));

                // TriangleEffect2 comes after VelverexParticles, whose element is empty.
                scene.Twist = -1;
                scene.Text = "changed";
                loaded.Demo.Player.LoadSettings();
                Assert.Equal(0.375f, scene.Twist);
                Assert.Equal("saved", scene.Text);

                // The next start reads them too, once its scenes are loaded.
                foreach (string content in new[] { "Shaders", "Content/Textures", "Content/Meshes", "Content/Music" })
                {
                    Directory.CreateDirectory(content);
                    foreach (string file in Directory.GetFiles(Path.Combine(Setup.Src, content)))
                        File.Copy(file, Path.Combine(content, Path.GetFileName(file)));
                }
                Demo next = new Demo();
                next.Load();
                TriangleEffect2 nextScene = (TriangleEffect2)next.Player.Effects.First(instance => instance.Effect is TriangleEffect2).Effect;
                Assert.Equal(0.375f, nextScene.Twist);
                Assert.Equal("saved", nextScene.Text);
            }
            finally
            {
                // The working directory is moved back before the delete, because a directory in
                // use as the current one cannot be removed on Windows.
                Directory.SetCurrentDirectory(Setup.Src);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SettingsSavedUnderOneCultureLoadUnderAnotherAndLoadingReleasesTheFile()
        {
            TriangleEffect2 scene = loaded.Scene<TriangleEffect2>();
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            // The thread's culture is saved here so that finally can restore it for later tests.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                scene.Twist = 0.375f;
                // de-DE writes decimals with a comma, so loading under en-US shows whether the
                // saved numbers depend on the culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                loaded.Demo.Player.SaveSettings();
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                scene.Twist = -1;
                loaded.Demo.Player.LoadSettings();
                Assert.Equal(0.375f, scene.Twist);
                // Save right after Load writes the same file again.
                loaded.Demo.Player.SaveSettings();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Directory.SetCurrentDirectory(Setup.Src);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LoadButtonWithoutASavedFileLeavesTheValuesAsTheyAre()
        {
            TriangleEffect2 scene = loaded.Scene<TriangleEffect2>();
            EditorForm editor = new EditorForm(loaded.Demo);
            // Show is needed because PerformClick raises Click only on a button that can be
            // selected, which requires a visible window.
            editor.Show();
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            try
            {
                // The empty folder holds no DemoSettings.xml, so Load must neither throw nor reset
                // Twist.
                scene.Twist = 0.625f;
                editor.Controls.OfType<Button>().First(button => button.Text == "Load").PerformClick();
                Assert.Equal(0.625f, scene.Twist);
            }
            finally
            {
                editor.Close();
                Directory.SetCurrentDirectory(Setup.Src);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EditorWindowShowsThePlayingScenesControlsAndSeeksWithinIt()
        {
            Demo demo = loaded.Demo;
            EditorForm editor = new EditorForm(demo);

            demo.Player.Render(0);
            editor.UpdateControls();
            Assert.Equal(11, editor.Panel.Controls.Count);
            // The seek bar covers no control's name.
            Assert.True(editor.Panel.Top >= editor.SeekBar.Bottom);
            // The seek bar spans the current scene's length of 8000 ms.
            Assert.Equal(8000, editor.SeekBar.Maximum);

            demo.Player.Render(8001);
            editor.UpdateControls();
            // BananaEffect has eight properties with editor controls, all sliders.
            Assert.Equal(8, editor.Panel.Controls.OfType<FloatSlider>().Count());

            // Seeking 2000 into BananaEffect, which starts at 8000, puts the timer at 10000 ms,
            // allowing up to 500 ms for time that passes meanwhile. The music moves to 10000 ×
            // 44100 / 1000 = 441000 bytes, at 44100 bytes a second.
            editor.SeekBar.Value = 2000;
            Assert.InRange(demo.Timer.GetElapsedTime(), 10000, 10500);
            Assert.Equal(10000 * 44100 / 1000, demo.Music.CurrentPlayPosition);
        }

        [Fact]
        public void DemoPlaysToItsEndWithTheEditorWindowOpen()
        {
            Demo demo = Setup.MakeDemo();
            EditorForm editor = new EditorForm(demo);
            editor.Show();
            // 99000 leaves about the last two seconds before the end, which lies between 100999
            // and 101001 ms.
            demo.Seek(99000);
            // Painting the editor must not keep the message pump from returning to the demo.
            using (new System.Threading.Timer(delegate { Console.WriteLine("The demo did not end"); Environment.Exit(1); }, null, 60000, Timeout.Infinite))
            {
                // If Run has not returned after 60000 ms, the timer exits the process with code 1,
                // so a hang ends the run instead of blocking it. Disposing the timer once Run
                // returns cancels it.
                demo.Run();
            }
            Assert.True(demo.Form.IsDisposed);
            // EndTextEffect's BlurSize, Fogginess and FogColor.
            Assert.Equal(3, editor.Panel.Controls.Count);
        }
    }
}
