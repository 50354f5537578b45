// Stand-in for SlimDX.DataStream: a stream over a fixed byte buffer; writing past its end throws.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX
{
    public class DataStream : MemoryStream
    {
        public DataStream(byte[] buffer)
            : base(buffer, 0, buffer.Length, true, true)
        {
        }

        public void Write<T>(T value) where T : struct
        {
            WriteRange(new T[] { value });
        }

        public void WriteRange<T>(T[] data) where T : struct
        {
            byte[] bytes = ToBytes(data);
            Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The bytes of an array of plain structs, as they lie in memory.
        /// </summary>
        public static byte[] ToBytes<T>(T[] data) where T : struct
        {
            byte[] bytes = new byte[data.Length * Marshal.SizeOf(typeof(T))];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, bytes.Length);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }
    }
}
