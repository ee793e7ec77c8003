/*
 * Declares the provider and key calls, which sit between the constants of CAPIBase and the
 * certificate call of CAPIUnsafe.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ObroVik.Security.CAPI.SafeHandles;

namespace ObroVik.Security.CAPI
{
    /// <summary>
    /// The CryptoAPI key container calls of advapi32.dll (Windows only).
    /// </summary>
    internal abstract class CAPISafe : CAPIBase
    {
        /// <summary>
        /// pcbProvName is in and out: it gives the buffer size in bytes and returns the size
        /// needed.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CryptGetDefaultProvider(uint dwProvType, IntPtr pdwReserved, uint dwFlags,
                                                            StringBuilder pszProvName, ref uint pcbProvName);

        /// <summary>
        /// On success, the new key handle comes back through phKey.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptGenKey(SafeCryptProvHandle hProv, uint Algid, uint dwFlags,
                                                ref SafeCryptProvHandle phKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptDestroyKey(SafeCryptProvHandle hKey);
    }
}
