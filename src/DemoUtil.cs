/*
 * Shared helpers for the demo effects: loading an .fx shader, which on failure shows a message box
 * and requests exit, a Gaussian weight, and half-sine easing curves that rise from 0 to 1, hold,
 * and fall back, either over a normalized range or around a start and end time.
 */
using System;
using SlimDX.Direct3D9;
using SlimDX.Windows;
using SlimDX.Multimedia;
using OggVorbisDecoder;
using System.IO;
using System.Windows.Forms;
using SlimDX;

namespace LorneRel
{
    public class DemoUtil
    {

        public static Effect LoadEffect(Device device, string fileName)
        {
            if (!File.Exists(fileName))
            {
                MessageBox.Show("Failed to load shader - DOES NOT EXISTS!");
                Application.Exit();
            }

            Effect effect = null;
            string errors = "";

            try
            {
                // When this throws, the catch shows errors with the exception message, asks the
                // application to exit and falls through to return effect, which is still null
                // then.
                effect = Effect.FromFile(device, fileName, null, null, null, SlimDX.Direct3D9.ShaderFlags.None, null, out errors);
            }
            catch (Exception e)
            {
                MessageBox.Show("Failed to load shader: " + errors + "\n" + e.Message);

                Console.WriteLine(e.ToString());

                Application.Exit();
            }

            return effect;

        }

        public static float Gaussian(float n, float theta)
        {
            // exp(-n²/(2θ²)) scaled by 1/sqrt(2πθ); n = 0 with theta = 1 gives about 0.399, and n
            // = 1 gives about 0.242.
            return (float)((1 / Math.Sqrt(2 * Math.PI * theta)) *
                Math.Exp(-(n * n) / (2.0 * theta * theta)));
        }

        /// <summary>
        /// Half-sine rise over [0,ramp], 1 in the middle, half-sine fall over [1-ramp,1], and 0
        /// outside [0,1]; ramp must be above zero. With ramp = 0.25 and num = 0.125, sin(0)/2 + 0.5
        /// gives 0.5.
        /// </summary>
        public static float InOut(float num, float ramp)
        {
            float pi = 3.141592f;

            if (num <= ramp && num >= 0)
            {

                float o = (float)Math.Sin(((num / ramp) * pi) - (pi / 2)) / 2.0f + 0.5f;

                return o;
            }
            else if (num > ramp && num < 1 - ramp)
            {
                return 1;
            }
            else if (num >= 1 - ramp && num <= 1)
            {
                float o = (float)Math.Sin(((num - 1 - ramp) / ramp) * pi + (pi / 2)) / 2.0f + 0.5f;
                return o;
            }

            return 0;
        }

        public static float TimeFade(float time, float startTime, float endTime, float fadeDuration)
        {
            float pi = 3.141592f;

            // t runs from 2 to 1 across the fade-in, so the result rises from 0 to 1; startTime =
            // 1, fadeDuration = 2 and time = 0 give t = 1.5 and 0.5. If startTime equals endTime,
            // the hold is empty and the peak sits at startTime.
            if (time <= startTime && time >= startTime - fadeDuration)
            {
                // fade in
                float t = 1.0f - (time - startTime) / fadeDuration;
                float s = (float)Math.Sin((t) * pi - (pi / 2)) / 2.0f + 0.5f;

                return s;

            }
            else if (time > startTime && time < endTime)
            {
                // dence!
                return 1;
            }
            else if (time >= endTime && time <= endTime + fadeDuration)
            {
                // fade out
                float t = (time - endTime) / fadeDuration;
                float s = (float)Math.Sin((t) * pi + (pi / 2)) / 2.0f + 0.5f;
                return s;
            }

            return 0;

        }

        /// <summary>
        /// Blends startValue into levelValue on the fade-in and levelValue into endValue on the
        /// fade-out; any other time, even one before the fade-in, yields endValue.
        /// </summary>
        public static float TimeFade(float time, float startTime, float endTime, float fadeDuration,
            float startValue, float levelValue, float endValue)
        {
            float pi = 3.141592f;

            if (time <= startTime && time >= startTime - fadeDuration)
            {
                // fade in
                float t = 1.0f - (time - startTime) / fadeDuration;
                float s = (float)Math.Sin((t) * pi - (pi / 2)) / 2.0f + 0.5f;

                return s * levelValue + (1 - s) * startValue;

            }
            else if (time > startTime && time < endTime)
            {
                // dence!
                return levelValue;
            }
            else if (time >= endTime && time <= endTime + fadeDuration)
            {
                // fade out
                float t = (time - endTime) / fadeDuration;
                float s = (float)Math.Sin((t) * pi + (pi / 2)) / 2.0f + 0.5f;
                return s * levelValue + (1 - s) * endValue;
            }

            return endValue;

        }

    }
}
