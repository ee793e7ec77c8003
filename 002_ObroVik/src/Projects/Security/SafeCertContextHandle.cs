/*
 * Owns a certificate context pointer and frees it once.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ObroVik.Security.CAPI.SafeHandles
{
    /// <summary>
    /// A CryptoAPI certificate context (PCCERT_CONTEXT), freed with CertFreeCertificateContext.
    /// </summary>
    internal sealed class SafeCertContextHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Used by the interop marshaller when a P/Invoke returns this type.
        /// </summary>
        private SafeCertContextHandle() : base(true)
        {
        }

        internal SafeCertContextHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }

        /// <summary>
        /// A new zero handle on each call; because it is invalid, ReleaseHandle never runs for it.
        /// </summary>
        internal static SafeCertContextHandle InvalidHandle
        {
            get { return new SafeCertContextHandle(IntPtr.Zero); }
        }

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        /// <summary>
        /// Runs at most once, only for a valid handle, on Dispose or finalization.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return CertFreeCertificateContext(handle);
        }
    }
}
