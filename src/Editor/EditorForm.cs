using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace LorneRel.Editor
{
    /// <summary>
    /// Window beside the demo: Save and Load buttons for DemoSettings.xml, a seek bar over the
    /// playing scene and one control for each editable property of that scene.
    /// </summary>
    public class EditorForm : Form
    {
        private Demo demo;
        private DemoEffect shownEffect;
        private bool placingSeekBar;

        public CustomTrackbar SeekBar;
        public FlowLayoutPanel Panel;

        public EditorForm(Demo demo)
        {
            this.demo = demo;
            Text = "LorneRel editor";
            ClientSize = new Size(310, 600);
            StartPosition = FormStartPosition.Manual;
            Location = new Point(demo.Form.Right, demo.Form.Top);

            Button save = new Button();
            save.Text = "Save";
            save.Location = new Point(5, 5);
            save.Click += delegate { demo.Player.SaveSettings(); };

            Button load = new Button();
            load.Text = "Load";
            load.Location = new Point(85, 5);
            load.Click += delegate
            {
                // Before the first Save there is no file; every value stays as it is.
                if (!File.Exists("DemoSettings.xml"))
                    return;
                demo.Player.LoadSettings();
                // The controls are made again so that they show the loaded values.
                shownEffect = null;
                UpdateControls();
            };

            SeekBar = new CustomTrackbar();
            SeekBar.Location = new Point(5, 35);
            SeekBar.Width = 300;
            SeekBar.ValueChanged += delegate
            {
                if (!placingSeekBar && shownEffect != null)
                    demo.Seek((long)GetSceneStart() + SeekBar.Value);
            };

            Panel = new FlowLayoutPanel();
            // The trackbar keeps its own height, so the panel starts where the seek bar ends.
            Panel.Location = new Point(0, SeekBar.Bottom);
            Panel.Size = new Size(ClientSize.Width, ClientSize.Height - SeekBar.Bottom);
            Panel.FlowDirection = FlowDirection.TopDown;
            Panel.WrapContents = false;
            Panel.AutoScroll = true;

            Controls.AddRange(new Control[] { save, load, SeekBar, Panel });

            Timer timer = new Timer();
            timer.Interval = 250;
            timer.Tick += delegate { UpdateControls(); };
            timer.Start();
        }

        /// <summary>
        /// Start of the playing scene in milliseconds: the scenes play back to back in list order.
        /// </summary>
        private float GetSceneStart()
        {
            float start = 0;
            foreach (DemoEffectInstance instance in demo.Player.Effects)
            {
                if (instance.Effect == shownEffect)
                    break;
                start += instance.Duration;
            }
            return start;
        }

        /// <summary>
        /// Makes the controls and the seek bar's range again when the playing scene has changed.
        /// </summary>
        public void UpdateControls()
        {
            DemoEffect effect = demo.Player.GetCurrentEffect();
            if (effect == shownEffect)
                return;
            shownEffect = effect;

            placingSeekBar = true;
            SeekBar.Value = 0;
            SeekBar.Maximum = demo.Player.GetCurrentEffectDuration();
            placingSeekBar = false;

            Panel.Controls.Clear();
            if (effect == null)
                return;
            foreach (PropertyInfo prop in effect.GetType().GetProperties())
            {
                foreach (object attribute in prop.GetCustomAttributes(false))
                {
                    if (attribute is EditorControlAttribute)
                        Panel.Controls.Add(((EditorControlAttribute)attribute).CreateControl(effect, prop));
                }
            }
        }
    }
}
