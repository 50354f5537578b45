using System;
using System.Reflection;

namespace LorneRel.Editor
{
    /// <summary>
    /// The trackbar's 0..10000 is mapped onto the Minimum..Maximum of the property's own
    /// ControlFloatSlider attribute.
    /// </summary>
    public class FloatSlider : PropertyControl
    {
        public CustomTrackbar Trackbar;
        private ControlFloatSlider bounds;

        public FloatSlider()
        {
            Trackbar = new CustomTrackbar();
            Trackbar.ValueChanged += delegate
            {
                // bounds is null while SetSubject places the marker, so that does not write.
                if (bounds != null)
                    Value = bounds.Minimum + (bounds.Maximum - bounds.Minimum) * Trackbar.Value / Trackbar.Maximum;
            };
            AddEditor(Trackbar);
        }

        public override void SetSubject(DemoEffect demoEffect, PropertyInfo propertyInfo)
        {
            base.SetSubject(demoEffect, propertyInfo);
            ControlFloatSlider attribute = (ControlFloatSlider)propertyInfo.GetCustomAttributes(typeof(ControlFloatSlider), false)[0];
            float position = ((float)Value - attribute.Minimum) / (attribute.Maximum - attribute.Minimum) * Trackbar.Maximum;
            Trackbar.Value = (int)Math.Max(Trackbar.Minimum, Math.Min(Trackbar.Maximum, position));
            bounds = attribute;
        }
    }
}
