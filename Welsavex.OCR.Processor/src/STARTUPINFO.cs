/*
 * Managed layout of the Win32 STARTUPINFO structure passed when creating a process. The cb field
 * must hold the structure's size in bytes.
 */
using System;

namespace Welsavex.OCR.Processor
{
    public struct STARTUPINFO
    {
        public uint cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public uint dwX;
        public uint dwY;
        public uint dwXSize;
        public uint dwYSize;
        public uint dwXCountChars;
        public uint dwYCountChars;
        public uint dwFillAttribute;
        /// <summary>
        /// Bits here decide whether wShowWindow, the position and size fields and the standard
        /// handles are read.
        /// </summary>
        public uint dwFlags;
        public short wShowWindow;
        public short cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;
    }
}
