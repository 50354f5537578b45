using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SlimDX;

namespace LorneRel.Editor
{
    /// <summary>
    /// Edits a Color4 through a ColorDialog; the alpha stays as it was.
    /// </summary>
    public class ColorControl : PropertyControl
    {
        private Button button;

        public ColorControl()
        {
            button = new Button();
            button.Height = 20;
            button.Click += delegate
            {
                using (ColorDialog dialog = new ColorDialog())
                {
                    dialog.Color = button.BackColor;
                    if (dialog.ShowDialog() == DialogResult.OK)
                        SetColor(dialog.Color);
                }
            };
            AddEditor(button);
        }

        public override void SetSubject(DemoEffect demoEffect, PropertyInfo propertyInfo)
        {
            base.SetSubject(demoEffect, propertyInfo);
            button.BackColor = Color.FromArgb(255, Color.FromArgb(((Color4)Value).ToArgb()));
        }

        public void SetColor(Color color)
        {
            Value = new Color4(((Color4)Value).Alpha, color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);
            button.BackColor = color;
        }
    }
}
