using System;
using System.Runtime.InteropServices;
using ObroVik.Security.CAPI.SafeHandles;

namespace ObroVik.Security.CAPI
{
    /// <summary>
    /// The CryptoAPI entry points the certificate code calls: the key container and memory
    /// calls of advapi32.dll and kernel32.dll (Windows only), on top of the inherited ones.
    /// </summary>
    internal sealed class CAPI : ObroVik.Security.CAPIUnsafe.CAPIUnsafe
    {
        private CAPI()
        {
        }

        [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CryptAcquireContextW(ref SafeCryptProvHandle hCryptProv, string pszContainer,
                                                        string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("kernel32.dll", EntryPoint = "LocalAlloc", SetLastError = true)]
        private static extern SafeLocalAllocHandle LocalAllocNative(uint uFlags, UIntPtr sizetdwBytes);

        /// <summary>
        /// Acquires the key container and gives the Win32 error of a failed call in errorCode
        /// (0 on success).
        /// </summary>
        internal static bool CryptAcquireContext(ref SafeCryptProvHandle hCryptProv, string pwszContainer,
                                                 string pwszProvider, uint dwProvType, uint dwFlags, out int errorCode)
        {
            bool result = CryptAcquireContextW(ref hCryptProv, pwszContainer, pwszProvider, dwProvType, dwFlags);
            errorCode = result ? 0 : Marshal.GetLastWin32Error();
            return result;
        }

        internal static bool CryptAcquireContext(ref SafeCryptProvHandle hCryptProv, string pwszContainer,
                                                 string pwszProvider, uint dwProvType, uint dwFlags)
        {
            return CryptAcquireContextW(ref hCryptProv, pwszContainer, pwszProvider, dwProvType, dwFlags);
        }

        internal static SafeLocalAllocHandle LocalAlloc(uint uFlags, uint sizetdwBytes)
        {
            SafeLocalAllocHandle handle = LocalAllocNative(uFlags, new UIntPtr(sizetdwBytes));
            if (handle == null || handle.IsInvalid)
                throw new OutOfMemoryException();
            return handle;
        }
    }
}
