using System.Reflection;
using System.Windows.Forms;

namespace LorneRel.Editor
{
    public class StringControl : PropertyControl
    {
        public TextBox TextBox;

        public StringControl()
        {
            TextBox = new TextBox();
            TextBox.TextChanged += delegate
            {
                if (propertyInfo != null)
                    Value = TextBox.Text;
            };
            AddEditor(TextBox);
        }

        public override void SetSubject(DemoEffect demoEffect, PropertyInfo propertyInfo)
        {
            TextBox.Text = (string)propertyInfo.GetValue(demoEffect, null);
            base.SetSubject(demoEffect, propertyInfo);
        }
    }
}
