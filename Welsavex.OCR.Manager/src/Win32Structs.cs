/*
 * Value-type mirrors of the Win32 security-attribute, process-information and startup-info
 * structures used when creating processes through platform interop, with fields in the native
 * order.
 */
using System;

namespace Welsavex.OCR.Manager
{
    public struct SECURITY_ATTRIBUTES
    {
        /// <summary>
        /// Win32 expects this to hold the byte size of the structure.
        /// </summary>
        public Int32 length;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }

    public struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    };

    public struct STARTUPINFO
    {
        /// <summary>
        /// Win32 expects this to hold the byte size of the structure.
        /// </summary>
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
        public uint dwFlags;
        public short wShowWindow;
        public short cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;
    }
}
