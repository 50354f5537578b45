/*
 * Property attributes that tell an editor which Windows Forms control to build for a property of a
 * DemoEffect. CreateControl takes the effect instance and the property's reflection info and
 * returns a new control bound to that pair through its SetSubject method. Each subclass picks a
 * different control type.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace LorneRel.Editor
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EditorControlAttribute : Attribute
    {
        /// <summary>
        /// The base returns null, so a plain EditorControlAttribute yields no control; a subclass
        /// overrides this to supply one.
        /// </summary>
        public virtual Control CreateControl(DemoEffect demoEffect, PropertyInfo propertyInfo)
        {
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ControlFloatSlider : EditorControlAttribute
    {
        float minimum;
        float maximum;

        public float Minimum { get { return minimum; } }
        public float Maximum { get { return maximum; } }

        /// <summary>
        /// The bounds are fixed when the attribute is applied and exposed only through the
        /// read-only Minimum and Maximum properties.
        /// </summary>
        public ControlFloatSlider(float minimum, float maximum)
        {
            this.minimum = minimum;
            this.maximum = maximum;
        }

        public override Control CreateControl(DemoEffect demoEffect, PropertyInfo propertyInfo)
        {
            // Only the effect and property are handed to the slider here; the stored bounds are
            // not passed in this call.
            FloatSlider slider = new FloatSlider();
            slider.SetSubject(demoEffect, propertyInfo);
            return slider;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColorControlAttribute : EditorControlAttribute
    {
        public override Control CreateControl(DemoEffect demoEffect, PropertyInfo propertyInfo)
        {
            ColorControl control = new ColorControl();
            control.SetSubject(demoEffect, propertyInfo);
            return control;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class StringControlAttribute : EditorControlAttribute
    {
        public override Control CreateControl(DemoEffect demoEffect, PropertyInfo propertyInfo)
        {
            StringControl control = new StringControl();
            control.SetSubject(demoEffect, propertyInfo);
            return control;
        }
    }
}
