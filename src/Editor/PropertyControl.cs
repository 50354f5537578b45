using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace LorneRel.Editor
{
    /// <summary>
    /// Base for the editor controls: shows a property's name and value, and writes every change
    /// back to the effect through the PropertyInfo.
    /// </summary>
    public class PropertyControl : UserControl
    {
        private Label label;
        private DemoEffect demoEffect;
        protected PropertyInfo propertyInfo;

        public PropertyControl()
        {
            label = new Label();
            label.Size = new Size(280, 16);
            Controls.Add(label);
            Size = new Size(280, 40);
        }

        /// <summary>
        /// Places the control that edits the value under the label.
        /// </summary>
        protected void AddEditor(Control editor)
        {
            editor.Location = new Point(0, 18);
            editor.Width = 280;
            Controls.Add(editor);
        }

        public virtual void SetSubject(DemoEffect demoEffect, PropertyInfo propertyInfo)
        {
            this.demoEffect = demoEffect;
            this.propertyInfo = propertyInfo;
            ShowValue();
        }

        protected object Value
        {
            get { return propertyInfo.GetValue(demoEffect, null); }
            set
            {
                propertyInfo.SetValue(demoEffect, value, null);
                ShowValue();
            }
        }

        private void ShowValue()
        {
            label.Text = propertyInfo.Name + ": " + Value;
        }
    }
}
