using System;
using System.Runtime.InteropServices;

namespace de.dordato.util.Win32
{
    /// <summary>
    /// Windows shell (shell32) file operations, as IO uses them. Windows only.
    /// </summary>
    public class ShellApi
    {
        /// <summary>
        /// Argument of SHFileOperation. wFunc: 1 move, 2 copy, 3 delete, 4 rename. pFrom and pTo
        /// point to lists of UTF-16 paths, each ended by a null character, with one more null at
        /// the end. fFlags takes the FOF_ flags (e.g. 0x40 FOF_ALLOWUNDO: to the recycle bin).
        /// The natural field alignment used here is the 64-bit layout; 32-bit Windows packs the
        /// structure to 1 byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public IntPtr pFrom;
            public IntPtr pTo;
            public ushort fFlags;
            public int fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        /// <summary>
        /// Returns 0 on success, else an error code.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);
    }
}
