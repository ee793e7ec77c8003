/*
 * Gathers the flags, OID strings and sequential structures that the CryptoAPI calls take. The
 * derived classes declare the calls themselves, and a caller fills these structures and passes
 * them as pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace ObroVik.Security.CAPI
{
    /// <summary>
    /// CryptoAPI constants and structures (wincrypt.h) shared by the CAPI classes. The layouts
    /// match the native structures field for field.
    /// </summary>
    internal abstract class CAPIBase
    {
        internal const uint LMEM_FIXED = 0x0000;
        internal const uint LMEM_ZEROINIT = 0x0040;
        /// <summary>
        /// Fixed, zero-filled memory, the usual flags for LocalAlloc.
        /// </summary>
        internal const uint LPTR = (LMEM_FIXED | LMEM_ZEROINIT);

        internal const uint PROV_RSA_FULL = 1;

        internal const uint CRYPT_EXPORTABLE = 0x00000001;
        /// <summary>
        /// It has the same value as CRYPT_EXPORTABLE; the two belong to different flag arguments
        /// and must not be mixed.
        /// </summary>
        internal const uint CRYPT_MACHINE_DEFAULT = 0x00000001;
        internal const uint CRYPT_NEWKEYSET = 0x00000008;
        internal const uint CRYPT_DELETEKEYSET = 0x00000010;
        internal const uint CRYPT_MACHINE_KEYSET = 0x00000020;

        /// <summary>
        /// The extended key usage extension and the sha256WithRSAEncryption signature algorithm.
        /// </summary>
        internal const string szOID_ENHANCED_KEY_USAGE = "2.5.29.37";
        internal const string szOID_RSA_SHA256RSA = "1.2.840.113549.1.1.11";

        /// <summary>
        /// A byte count and a pointer; the memory pbData points at is unmanaged and owned by
        /// whoever fills the structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CRYPTOAPI_BLOB
        {
            internal uint cbData;
            internal IntPtr pbData;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct CRYPT_ALGORITHM_IDENTIFIER
        {
            /// <summary>
            /// The native field is a narrow LPSTR, so the OID is marshalled as ANSI.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            internal string pszObjId;
            internal CRYPTOAPI_BLOB Parameters;
        }

        /// <summary>
        /// Unicode here, unlike the OID structures, because the container and provider names are
        /// wide strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CRYPT_KEY_PROV_INFO
        {
            internal string pwszContainerName;
            internal string pwszProvName;
            internal uint dwProvType;
            internal uint dwFlags;
            internal uint cProvParam;
            internal IntPtr rgProvParam;
            internal uint dwKeySpec;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct CERT_EXTENSION
        {
            [MarshalAs(UnmanagedType.LPStr)]
            internal string pszObjId;
            /// <summary>
            /// A C# bool field marshals as a 4-byte Win32 BOOL by default, which matches the native
            /// field.
            /// </summary>
            internal bool fCritical;
            internal CRYPTOAPI_BLOB Value;
        }

        /// <summary>
        /// A count plus a pointer to an unmanaged array of that many CERT_EXTENSION structures.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CERT_EXTENSIONS
        {
            internal uint cExtensions;
            internal IntPtr rgExtension;
        }

        /// <summary>
        /// Eight 16-bit fields, the form that the start and end time pointers of
        /// CertCreateSelfSignCertificate expect.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SYSTEMTIME
        {
            internal ushort wYear;
            internal ushort wMonth;
            internal ushort wDayOfWeek;
            internal ushort wDay;
            internal ushort wHour;
            internal ushort wMinute;
            internal ushort wSecond;
            internal ushort wMilliseconds;
        }
    }
}
