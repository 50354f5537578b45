/*
 * Wraps one shared DirectSound device and turns sound files into filled secondary buffers.
 * Initialize must run first, because both factory methods build their buffers on the static device
 * it stores. The wave loader copies the file's format and bytes as they are. The Ogg loader
 * decodes the whole stream into memory and describes the result as 16-bit PCM itself. Each
 * returned buffer is sized to the whole sound, is written from offset 0 and allows volume control.
 */
using System;
using System.Linq;
using SlimDX;
using SlimDX.DirectSound;
using SlimDX.Multimedia;
using System.Windows.Forms;
using System.IO;
using OggVorbisDecoder;

namespace LorneRel
{
    class DirectSoundWrapper
    {
        private static DirectSound device;

        public static DirectSound Device
        {
            get { return device; }
        }

        public static void Initialize(Control Parent)
        {
            // Priority level needs a window handle, so Parent must already have one; every buffer
            // created afterwards uses this same device.
            device = new DirectSound();
            device.SetCooperativeLevel(Parent.Handle, CooperativeLevel.Priority);
            device.IsDefaultPool = false;
        }

        public static SecondarySoundBuffer CreateSoundBufferFromWave(string Filename)
        {
            using (WaveStream stream = new WaveStream(Filename))
            {
                SoundBufferDescription desc = new SoundBufferDescription();
                desc.Format = stream.Format;
                desc.SizeInBytes = (int)stream.Length;
                // GlobalFocus keeps the buffer audible while another application has the focus;
                // ControlVolume lets callers change its volume later.
                desc.Flags = BufferFlags.ControlVolume | BufferFlags.GlobalFocus;

                SecondarySoundBuffer result = new SecondarySoundBuffer(device, desc);

                byte[] streamData = new byte[desc.SizeInBytes];
                stream.Read(streamData, 0, (int)stream.Length);
                result.Write<byte>(streamData, 0, LockFlags.None);

                return result;
            }
        }

        public static SecondarySoundBuffer CreateSoundBufferFromOgg(string Filename)
        {
            using (OggVorbisFileStream stream = new OggVorbisFileStream(Filename))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    byte[] buffer = new byte[512];
                    // Starting at -1 makes the loop run at least once; it stops after the decoder
                    // returns 0 bytes, and that last empty write adds nothing.
                    int read = -1;
                    while (read != 0)
                    {
                        read = stream.Read(buffer, 0, buffer.Length);
                        ms.Write(buffer, 0, read);
                    }

                    WaveFormat format = new WaveFormat();
                    format.FormatTag = WaveFormatTag.Pcm;
                    format.SamplesPerSecond = stream.Info.SamplingRate;
                    format.BitsPerSample = 16;
                    format.Channels = (short)stream.Info.Channels;
                    // For stereo 16-bit audio, BlockAlignment is 2 * (16 / 8) = 4 bytes, and at
                    // 44100 samples per second AverageBytesPerSecond is 44100 * 4 = 176400.
                    format.BlockAlignment = (short)(format.Channels * (format.BitsPerSample / 8));
                    format.AverageBytesPerSecond = format.SamplesPerSecond * format.BlockAlignment;

                    SoundBufferDescription desc = new SoundBufferDescription();
                    desc.Format = format;
                    desc.SizeInBytes = (int)ms.Length;
                    desc.Flags = BufferFlags.ControlVolume | BufferFlags.GlobalFocus;

                    SecondarySoundBuffer result = new SecondarySoundBuffer(device, desc);

                    byte[] streamData = ms.ToArray();
                    result.Write<byte>(streamData, 0, LockFlags.None);

                    return result;
                }
            }
        }
    }
}
