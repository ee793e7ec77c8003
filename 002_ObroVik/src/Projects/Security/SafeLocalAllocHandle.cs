/*
 * Owns a LocalAlloc block and returns it with LocalFree.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ObroVik.Security.CAPI.SafeHandles
{
    /// <summary>
    /// A block from LocalAlloc, freed with LocalFree.
    /// </summary>
    internal sealed class SafeLocalAllocHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Used by the interop marshaller when LocalAllocNative returns.
        /// </summary>
        private SafeLocalAllocHandle() : base(true)
        {
        }

        internal SafeLocalAllocHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr handle);

        protected override bool ReleaseHandle()
        {
            // LocalFree returns NULL on success, so zero means the block was freed.
            return LocalFree(handle) == IntPtr.Zero;
        }
    }
}
