using System;

namespace Welsavex.Utilities
{
    /// <summary>
    /// A native library held by the PDF writer's helper; DocumentHelper only disposes it.
    /// </summary>
    internal class UnmanagedLibrary : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
