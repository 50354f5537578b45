/*
 * Mirrors the Win32 WINDOWPLACEMENT layout for interop; Length gives the marshalled size that
 * Win32 expects in the length field.
 */
using System.Runtime.InteropServices;

namespace LorneRel
{
    internal struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public System.Drawing.Point ptMinPosition;
        public System.Drawing.Point ptMaxPosition;
        public NativeRectangle rcNormalPosition;

        public static int Length
        {
            get { return Marshal.SizeOf(typeof(WINDOWPLACEMENT)); }
        }
    }
}
