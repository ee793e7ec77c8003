/*
 * Owns a provider handle and releases it once through CryptReleaseContext.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ObroVik.Security.CAPI.SafeHandles
{
    /// <summary>
    /// A CryptoAPI provider handle (HCRYPTPROV), released with CryptReleaseContext.
    /// </summary>
    internal sealed class SafeCryptProvHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Used by the interop marshaller for ref and return values.
        /// </summary>
        private SafeCryptProvHandle() : base(true)
        {
        }

        internal SafeCryptProvHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }

        internal static SafeCryptProvHandle InvalidHandle
        {
            // Zero counts as invalid, so nothing is released for this handle.
            get { return new SafeCryptProvHandle(IntPtr.Zero); }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        protected override bool ReleaseHandle()
        {
            // The flags argument of CryptReleaseContext must be 0.
            return CryptReleaseContext(handle, 0);
        }
    }
}
