/*
 * Adds the self-signed certificate call to the inherited provider calls; CAPI derives from this
 * class.
 */
using System;
using System.Runtime.InteropServices;
using ObroVik.Security.CAPI;
using ObroVik.Security.CAPI.SafeHandles;

namespace ObroVik.Security.CAPIUnsafe
{
    /// <summary>
    /// The certificate creation call of crypt32.dll (Windows only).
    /// </summary>
    internal abstract class CAPIUnsafe : CAPISafe
    {
        /// <summary>
        /// Every structure argument is a raw pointer, so the caller must marshal it into unmanaged
        /// memory or pass IntPtr.Zero; on failure the returned handle is zero and so reports
        /// IsInvalid.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern SafeCertContextHandle CertCreateSelfSignCertificate(SafeCryptProvHandle hProv,
                                                                                   IntPtr pSubjectIssuerBlob,
                                                                                   uint dwFlags,
                                                                                   IntPtr pKeyProvInfo,
                                                                                   IntPtr pSignatureAlgorithm,
                                                                                   IntPtr pStartTime,
                                                                                   IntPtr pEndTime,
                                                                                   IntPtr pExtensions);
    }
}
