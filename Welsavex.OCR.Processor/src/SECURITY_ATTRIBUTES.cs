/*
 * Managed layout of the Win32 SECURITY_ATTRIBUTES structure; length holds the structure size, and
 * bInheritHandle sets handle inheritance.
 */
using System;

namespace Welsavex.OCR.Processor
{
    public struct SECURITY_ATTRIBUTES
    {
        public int length;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }
}
