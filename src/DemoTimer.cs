/*
 * Measures demo playback time in milliseconds as a stopwatch reading plus a settable offset.
 */
using System.Diagnostics;

namespace LorneRel
{
    public class DemoTimer
    {
        Stopwatch sw;
        long offset;
        
        public DemoTimer()
        {
            sw = new Stopwatch();
            offset = 0;
        }

        public void Start()
        {
            sw.Start();
        }

        public void Stop()
        {
            sw.Stop();
        }

        public void SetOffset(long setOffset)
        {
            offset = setOffset;
            // Reset then Start counts from zero again, so time runs on from the new offset even if
            // the timer was stopped.
            sw.Reset();
            sw.Start();
        }

        public float GetElapsedTime()
        {
            return sw.ElapsedMilliseconds + offset;
        }
    }
}
