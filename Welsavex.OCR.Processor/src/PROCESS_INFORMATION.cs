/*
 * Managed layout of the Win32 PROCESS_INFORMATION structure, holding a new process's and thread's
 * handles and ids.
 */
using System;

namespace Welsavex.OCR.Processor
{
    public struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }
}
