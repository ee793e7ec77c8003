/*
 * Signs a file on disk with a certificate through the native signing functions in Mssign32.dll,
 * optionally adding a timestamp from a server. Each public Sign overload builds a set of unmanaged
 * structures: the file to sign, the signing certificate, the hash algorithm, and, for the
 * certificate-object overload, the private key's provider. It then hands them to SignCode.
 * SignCode checks the operating system version and picks SignerSignEx2 or SignerSignEx, with
 * timestamping either built into the signing call or done afterwards by TimeStampSignedCode.
 * Native failures surface as Win32Exception, which Sign rethrows with the file path in the
 * message.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Security.Cryptography.X509Certificates;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// Keeps no state between calls; every Sign call builds its own unmanaged structures and passes
    /// them down by pointer.
    /// </summary>
    internal static class NativeSigner
    {
        /// <summary>
        /// Shared by every signing and signer-context import below, so all of them resolve from the
        /// same library.
        /// </summary>
        private const string _mssign32lib = "Mssign32.dll";

        #region Native functions

        #region SignerSign function

        /// <summary>
        /// The SignerSign function signs a file.
        /// </summary>
        /// <param name="pSubjectInfo">
        /// Pointer to a SIGNER_SUBJECT_INFO structure that contains information about the file we want to sign.
        /// </param>
        /// <param name="pSignerCert">
        /// Pointer to a SIGNER_CERT structure that contains information about the certificate the function uses to
        /// sign the file. This parameter cannot be NULL.
        /// </param>
        /// <param name="pSignatureInfo">
        /// Pointer to a SIGNER_SIGNATURE_INFO structure that contains information about the signing process
        /// and signature required of the function. This parameter cannot be NULL.
        /// </param>
        /// <param name="pProviderInfo">
        /// Pointer to a SIGNER_PROVIDER_INFO structure that contains information about the cryptographic provider
        /// used during the signing process, or NULL.
        /// </param>
        /// <param name="pwszHttpTimeStamp">
        /// Pointer to a null-terminated string that contains the URL of the time stamping server.
        /// </param>
        /// <param name="psRequest">
        /// Reserved, must be NULL.
        /// </param>
        /// <param name="pSipData">
        /// Reserved for special data that might be required by a SIP. Generally, this parameter is NULL.
        /// </param>
        /// <returns>If the function succeeds, the return value is S_OK.</returns>
        [DllImport(_mssign32lib, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int SignerSign(IntPtr pSubjectInfo, IntPtr pSignerCert, IntPtr pSignatureInfo, IntPtr pProviderInfo,
                string pwszHttpTimeStamp, IntPtr psRequest, IntPtr pSipData);

        #endregion

        #region SignerSignEx function

        /// <summary>
        /// The SignerSignEx function applies a digital signature to a file and returns a pointer to an
        /// associated SignerContext structure that can be used to add additional signatures to the file.
        /// </summary>
        [DllImport(_mssign32lib, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int SignerSignEx(uint dwFlags, IntPtr pSubjectInfo, IntPtr pSignerCert, IntPtr pSignatureInfo,
            IntPtr pProviderInfo, string pwszHttpTimeStamp, IntPtr psRequest, IntPtr pSipData, ref IntPtr ppSignerContext);

        #endregion

        #region SignerSignEx2 function

        /// <summary>
        /// The SignerSignEx2 function applies a digital signature to a file and returns a pointer to an
        /// associated SignerContext structure that can be used to add additional signatures to the file.
        /// </summary>
        [DllImport(_mssign32lib, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int SignerSignEx2(uint dwFlags, IntPtr pSubjectInfo, IntPtr pSignerCert, IntPtr pSignatureInfo,
            IntPtr pProviderInfo, uint dwTimestampFlags, [MarshalAs(UnmanagedType.LPStr)] string pszTimestampAlgorithmOid,
            string pwszHttpTimeStamp, IntPtr psRequest, IntPtr pSipData, ref IntPtr ppSignerContext, IntPtr pCryptoPolicy, IntPtr pReserved);

        #endregion

        #region SignerTimeStamp function

        /// <summary>
        /// The SignerTimeStamp function adds a time stamp to a previously signed file.
        /// </summary>
        [DllImport(_mssign32lib, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int SignerTimeStamp(IntPtr pSubjectInfo, string pwszHttpTimeStamp, IntPtr psRequest, IntPtr pSipData);

        #endregion

        #region SignerTimeStampEx2 function

        /// <summary>
        /// The SignerTimeStampEx2 function adds a time stamp to a previously signed file.
        /// </summary>
        [DllImport(_mssign32lib, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int SignerTimeStampEx2(uint dwFlags, IntPtr pSubjectInfo, string pwszHttpTimeStamp,
            uint dwAlgId, IntPtr psRequest, IntPtr pSipData, ref IntPtr ppSignerContext);

        /// <summary>
        /// This overload takes the timestamp hash algorithm as an object identifier string
        /// marshaled as ANSI, while the URL stays Unicode through CharSet. Calls that pass
        /// (string)null bind here rather than to the uint overload.
        /// </summary>
        [DllImport(_mssign32lib, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int SignerTimeStampEx2(uint dwFlags, IntPtr pSubjectInfo, string pwszHttpTimeStamp,
            [MarshalAs(UnmanagedType.LPStr)] string pszAlgorithmOid, IntPtr psRequest, IntPtr pSipData, ref IntPtr ppSignerContext);

        /// <summary>
        /// Used for SHA-256 timestamps on version 6.2 and later; the dwIndex argument selects which
        /// signature on the file receives the timestamp.
        /// </summary>
        [DllImport(_mssign32lib, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int SignerTimeStampEx3(uint dwFlags, uint dwIndex, IntPtr pSubjectInfo, string pwszHttpTimeStamp,
            [MarshalAs(UnmanagedType.LPStr)] string pszAlgorithmOid, IntPtr psRequest, IntPtr pSipData, ref IntPtr ppSignerContext,
            IntPtr pCryptoPolicy, IntPtr pReserved);

        #endregion

        #region CertCreateCertificateContext function

        /// <summary>
        /// The CertCreateCertificateContext function creates a certificate context from an
        /// encoded certificate.
        /// Return Value: If successful, the function returns a pointer to a certificate context.
        /// If an error occurs, the function returns a NULL pointer.
        /// </summary>
        [DllImport("Crypt32.DLL", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CertCreateCertificateContext(int dwCertEncodingType, byte[] pbCertEncoded, int cbCertEncoded);

        #endregion

        /// <summary>
        /// Releases the signer context returned through the ref parameter of the Ex functions;
        /// callers invoke it in finally blocks only when the context is non-zero.
        /// </summary>
        [DllImport(_mssign32lib, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int SignerFreeSignerContext(IntPtr pSignerContext);

        #endregion

        #region Public methods

        /// <summary>
        /// Signs an assembly with certificate.
        /// </summary>
        ///
        /// <param name="appPath">
        /// The path to an assembly which should be signed.
        /// </param>
        /// <param name="subject">
        /// The subject of certificate.
        /// </param>
        /// <param name="tsaServer">
        /// Url of a time server (optional).
        /// </param>
        public static void Sign(string appPath, string subject, string tsaServer, bool useSHA256, bool appendSignature)
        {
            // The pointers start at IntPtr.Zero so the finally block can tell which builders
            // completed before an exception and skip the rest.
            var ptrSignerCert = IntPtr.Zero;
            var ptrSubjectInfo = IntPtr.Zero;
            var ptrSignatureInfo = IntPtr.Zero;

            try
            {
                // The certificate is looked up first, so a missing or ambiguous subject fails
                // before the subject and signature structures are built.
                ptrSignerCert = CreateSignerCert(subject);
                ptrSubjectInfo = CreateSignerSubjectInfo(appPath, IntPtr.Zero);
                ptrSignatureInfo = CreateSignerSignatureInfo(useSHA256);

                // This overload never builds provider info, so IntPtr.Zero is passed; only the
                // certificate-object overload supplies one.
                SignCode(ptrSubjectInfo, ptrSignerCert, ptrSignatureInfo, IntPtr.Zero, tsaServer, useSHA256, appendSignature);
            }
            catch (Win32Exception ex)
            {
                // The message includes ErrorCode only when it is nonzero. In both cases the caught
                // exception becomes the inner exception, so its own codes stay reachable.
                if (ex.ErrorCode != 0)
                    throw new Win32Exception(String.Format("Failed to sign the '{0}' file (HRESULT = {1}).", appPath, ex.ErrorCode), ex);
                else
                    throw new Win32Exception(String.Format("Failed to sign the '{0}' file.", appPath), ex);
            }
            catch (Exception)
            {
                // Other failures propagate unchanged, such as the wrapped exception from the
                // certificate lookup.
                throw;
            }
            finally
            {
                // Runs on both success and failure; each structure is destroyed only if its
                // builder returned a pointer.
                if (ptrSignerCert != IntPtr.Zero)
                    Marshal.DestroyStructure(ptrSignerCert, typeof(SIGNER_CERT));
                if (ptrSubjectInfo != IntPtr.Zero)
                    Marshal.DestroyStructure(ptrSubjectInfo, typeof(SIGNER_SUBJECT_INFO));
                if (ptrSignatureInfo != IntPtr.Zero)
                    Marshal.DestroyStructure(ptrSignatureInfo, typeof(SIGNER_SIGNATURE_INFO));
            }
        }

        /// <summary>
        /// Differs from the subject overload in two ways: it signs with the given certificate
        /// object's own native context, and it builds provider info from the certificate's private
        /// key.
        /// </summary>
        public static void Sign(string appPath, X509Certificate cert, string tsaServer, bool useSHA256, bool appendSignature)
        {
            var ptrSignerCert = IntPtr.Zero;
            var ptrSubjectInfo = IntPtr.Zero;
            var ptrSignatureInfo = IntPtr.Zero;
            var ptrProviderInfo = IntPtr.Zero;

            try
            {
                ptrSignerCert = CreateSignerCert(cert);
                ptrSubjectInfo = CreateSignerSubjectInfo(appPath, IntPtr.Zero);
                ptrSignatureInfo = CreateSignerSignatureInfo(useSHA256);
                // The `as` cast yields null for an object that is not an X509Certificate2, and
                // GetProviderInfo then returns IntPtr.Zero, the same as the subject overload.
                ptrProviderInfo = GetProviderInfo(cert as X509Certificate2);

                SignCode(ptrSubjectInfo, ptrSignerCert, ptrSignatureInfo, ptrProviderInfo, tsaServer, useSHA256, appendSignature);
            }
            catch (Win32Exception ex)
            {
                if (ex.ErrorCode != 0)
                    throw new Win32Exception(String.Format("Failed to sign the '{0}' file (HRESULT = {1}).", appPath, ex.ErrorCode), ex);
                else
                    throw new Win32Exception(String.Format("Failed to sign the '{0}' file.", appPath), ex);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (ptrSignerCert != IntPtr.Zero)
                    Marshal.DestroyStructure(ptrSignerCert, typeof(SIGNER_CERT));
                if (ptrSubjectInfo != IntPtr.Zero)
                    Marshal.DestroyStructure(ptrSubjectInfo, typeof(SIGNER_SUBJECT_INFO));
                if (ptrSignatureInfo != IntPtr.Zero)
                    Marshal.DestroyStructure(ptrSignatureInfo, typeof(SIGNER_SIGNATURE_INFO));
                // Provider info exists only when GetProviderInfo found a CSP private key, so this
                // check is often false.
                if (ptrProviderInfo != IntPtr.Zero)
                    Marshal.DestroyStructure(ptrProviderInfo, typeof(SIGNER_PROVIDER_INFO));
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates <see cref="SIGNER_SUBJECT_INFO"/>
        /// </summary>
        /// <param name="pathToAssembly">
        /// The path to assembly.
        /// </param>
        /// <param name="hFile">
        /// The file handle.
        /// </param>
        /// <returns>
        /// Pointer to structure of type <see cref="SIGNER_SUBJECT_INFO"/>
        /// </returns>
        private static IntPtr CreateSignerSubjectInfo(string pathToAssembly, IntPtr hFile)
        {
            // Builds a chain of four unmanaged allocations: the index slot, the file name string,
            // the file info, and the subject info that points to them. All of them must stay valid
            // until SignCode returns, because the native calls read through these pointers.
            var subjectInfo = new SIGNER_SUBJECT_INFO();
            // cbSize is taken from the marshaled size, so it matches the bytes StructureToPtr
            // writes below.
            subjectInfo.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_SUBJECT_INFO));

            subjectInfo.pdwIndex = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(uint)));
            // Writes the boxed int 0 into the freshly allocated uint-sized slot, so the index the
            // native side reads starts at zero.
            Marshal.StructureToPtr(0, subjectInfo.pdwIndex, false);

            subjectInfo.dwSubjectChoice = 1; // file info

            // The path is copied as a null-terminated UTF-16 string, which matches the Unicode
            // pointer field it is stored in.
            var fileNamePtr = Marshal.StringToHGlobalUni(pathToAssembly);

            var signerFileInfo = new SIGNER_FILE_INFO();
            signerFileInfo.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_FILE_INFO));
            signerFileInfo.pwszFileName = fileNamePtr;
            // Both callers pass IntPtr.Zero, so only the file name identifies the file.
            signerFileInfo.hFile = hFile;

            // pSignerFileInfo and pSignerBlobInfo share one pointer slot. The file-info member is
            // the one set here, to agree with dwSubjectChoice above.
            subjectInfo.Union1 = new SIGNER_SUBJECT_INFO.SubjectChoiceUnion();
            subjectInfo.Union1.pSignerFileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SIGNER_FILE_INFO)));
            // StructureToPtr copies the field values as they are at this moment, so every field of
            // signerFileInfo must be set before this call. The false flag is correct because the
            // AllocHGlobal memory holds no earlier structure to release.
            Marshal.StructureToPtr(signerFileInfo, subjectInfo.Union1.pSignerFileInfo, false);

            // The outer structure is written last, because it must carry the already-filled Union1
            // pointer.
            var ptrSubjectInfo = Marshal.AllocHGlobal(Marshal.SizeOf(subjectInfo));
            Marshal.StructureToPtr(subjectInfo, ptrSubjectInfo, false);

            return ptrSubjectInfo;
        }

        /// <summary>
        /// Looks in the local machine's TrustedPublisher store for exactly one certificate with the
        /// given thumbprint. Zero or several matches throw, and every error, including store access
        /// errors, is rethrown wrapped as "Error locating certificate".
        /// </summary>
        private static X509Certificate FindCertByThumbnail(string thumbnail)
        {
            try
            {
                var store = new X509Store(StoreName.TrustedPublisher, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                // The false argument means expired or otherwise invalid certificates still count
                // as matches.
                X509Certificate2Collection fcollection = (X509Certificate2Collection)store.Certificates.Find(X509FindType.FindByThumbprint, thumbnail, false);
                if (fcollection.Count == 0) throw (new Exception("Unable to find certificate with thumbnail '" + thumbnail + "'"));
                if (fcollection.Count > 1) throw (new Exception("More than one certificate with thumbnail '" + thumbnail + "'"));
                store.Close();
                return fcollection[0];
            }
            catch (Exception ex)
            {
                throw new Exception("Error locating certificate", ex);
            }
        }

        /// <summary>
        /// Works like FindCertByThumbnail, but searches the current user's personal (My) store by
        /// subject name and requires exactly one hit. For example, two certificates whose subjects
        /// both match the string throw "More than one certificate".
        /// </summary>
        private static X509Certificate FindCertBySubject(string subject)
        {
            try
            {
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection fcollection = (X509Certificate2Collection)store.Certificates.Find(X509FindType.FindBySubjectName, subject, false);
                if (fcollection.Count == 0) throw (new Exception("Unable to find certificate with subject '" + subject + "'"));
                if (fcollection.Count > 1) throw (new Exception("More than one certificate with subject '" + subject + "'"));
                store.Close();
                // The result is an X509Certificate2 returned as its base type.
                X509Certificate cert = fcollection[0];
                return cert;
            }
            catch (Exception ex)
            {
                throw new Exception("Error locating certificate", ex);
            }
        }

        /// <summary>
        /// Builds a SIGNER_CERT that points to a SIGNER_CERT_STORE_INFO holding a native
        /// certificate context for the certificate found by subject. The store-info buffer is
        /// allocated before the lookup and filled once the context exists.
        /// </summary>
        private static IntPtr CreateSignerCert(string subject)
        {
            SIGNER_CERT cert = new SIGNER_CERT();
            cert.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_CERT));

            cert.dwCertChoice = 2; // SIGNER_CERT_STORE

            cert.Union1 = new SIGNER_CERT.SignerCertUnion();
            cert.Union1.pCertStoreInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SIGNER_CERT_STORE_INFO)));
            cert.hwnd = IntPtr.Zero;

            X509Certificate foundCert = FindCertBySubject(subject);
            // Creates a new native context from the found certificate's encoded bytes, rather than
            // taking its Handle. The encoding type constant is passed through unchanged.
            var ptrCertContext = CertCreateCertificateContext(0x00010001, foundCert.GetRawCertData(), foundCert.GetRawCertData().Length);

            var certStore = new SIGNER_CERT_STORE_INFO();
            certStore.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_CERT_STORE_INFO));
            certStore.pSigningCert = ptrCertContext;
            certStore.dwCertPolicy = 2; // SIGNER_CERT_POLICY_CHAIN
            // No additional certificate store handle is supplied alongside the signing
            // certificate.
            certStore.hCertStore = IntPtr.Zero;

            // The store info must be copied into its buffer before the outer structure is written,
            // since the outer one only holds the buffer's address.
            Marshal.StructureToPtr(certStore, cert.Union1.pCertStoreInfo, false);

            // Marshal.SizeOf on the instance gives the same size as the type, matching the cbSize
            // set above.
            var ptrCert = Marshal.AllocHGlobal(Marshal.SizeOf(cert));
            Marshal.StructureToPtr(cert, ptrCert, false);

            return ptrCert;
        }

        /// <summary>
        /// Same layout as the subject overload, but it uses the given certificate's existing native
        /// context directly.
        /// </summary>
        private static IntPtr CreateSignerCert(X509Certificate cert)
        {
            SIGNER_CERT signerCert = new SIGNER_CERT();
            signerCert.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_CERT));

            signerCert.dwCertChoice = 2; // SIGNER_CERT_STORE

            signerCert.Union1 = new SIGNER_CERT.SignerCertUnion();
            signerCert.Union1.pCertStoreInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SIGNER_CERT_STORE_INFO)));
            signerCert.hwnd = IntPtr.Zero;

            // Handle belongs to the managed certificate object, so that object must stay alive and
            // undisposed until signing finishes; Sign keeps it as a parameter for the whole try
            // block.
            var ptrCertContext = cert.Handle;

            var certStore = new SIGNER_CERT_STORE_INFO();
            certStore.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_CERT_STORE_INFO));
            certStore.pSigningCert = ptrCertContext;
            certStore.dwCertPolicy = 2; // SIGNER_CERT_POLICY_CHAIN
            certStore.hCertStore = IntPtr.Zero;

            Marshal.StructureToPtr(certStore, signerCert.Union1.pCertStoreInfo, false);

            var ptrCert = Marshal.AllocHGlobal(Marshal.SizeOf(signerCert));
            Marshal.StructureToPtr(signerCert, ptrCert, false);

            return ptrCert;
        }

        /// <summary>
        /// Chooses the hash algorithm identifier for the signature itself. For example, useSHA256
        /// false leaves 32772 (CALG_SHA1), and true gives 32780 (CALG_SHA_256). The timestamp hash
        /// is chosen separately in SignCode by object identifier.
        /// </summary>
        private static IntPtr CreateSignerSignatureInfo(bool useSHA256)
        {
            // "1.3.14.3.2.26" = SHA1
            // "2.16.840.1.101.3.4.2.1" = SHA256

            const uint CALG_SHA_256 = 32780;
            const uint CALG_SHA1 = 32772;

            uint hashAlgorithmId = CALG_SHA1;

            if (useSHA256)
            {
                hashAlgorithmId = CALG_SHA_256;
            }

            var signatureInfo = new SIGNER_SIGNATURE_INFO();
            signatureInfo.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_SIGNATURE_INFO));
            signatureInfo.algidHash = hashAlgorithmId;
            // No extra authenticated or unauthenticated attributes are attached: the choice is 0
            // and all three attribute pointers are zero.
            signatureInfo.dwAttrChoice = 0;
            signatureInfo.pAttrAuthCode = IntPtr.Zero;
            signatureInfo.psAuthenticated = IntPtr.Zero;
            signatureInfo.psUnauthenticated = IntPtr.Zero;

            // Written once into its own buffer; Sign destroys it as SIGNER_SIGNATURE_INFO in its
            // finally block.
            var ptrSignatureInfo = Marshal.AllocHGlobal(Marshal.SizeOf(signatureInfo));
            Marshal.StructureToPtr(signatureInfo, ptrSignatureInfo, false);

            return ptrSignatureInfo;
        }

        /// <summary>
        /// Returns provider info only for an X509Certificate2 with a CSP private key. It returns
        /// IntPtr.Zero when there is no certificate, no private key, or a null key, and throws for
        /// a CNG key.
        /// </summary>
        private static IntPtr GetProviderInfo(X509Certificate2 cert)
        {
            if (cert == null || !cert.HasPrivateKey)
                return IntPtr.Zero;

            var providerInfo = new SIGNER_PROVIDER_INFO();
            providerInfo.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_PROVIDER_INFO));

            // The CNG check runs before any unmanaged allocation in this method, so throwing here
            // leaves nothing half-built.
            if (cert.HasCngKey())
            {
                throw new CryptographicException("Only certificates using CSP Storage Provider are supported.");
            }

            // The explicit cast throws InvalidCastException if PrivateKey does not implement
            // ICspAsymmetricAlgorithm.
            var key = (ICspAsymmetricAlgorithm)cert.PrivateKey;
            if (key == null)
                return IntPtr.Zero;

            // The provider name and key container name are copied into unmanaged UTF-16 strings
            // that the structure points to. dwKeySpec is left at 0.
            providerInfo.pwszProviderName = Marshal.StringToHGlobalUni(key.CspKeyContainerInfo.ProviderName);
            providerInfo.dwProviderType = (uint)key.CspKeyContainerInfo.ProviderType;
            providerInfo.dwPvkChoice = 2; // PVK_TYPE_KEYCONTAINER
            providerInfo.Union1 = new SIGNER_PROVIDER_INFO.SignerProviderUnion();
            // pwszKeyContainer shares its slot with pwszPvkFileName; the key-container member is
            // set here, to agree with dwPvkChoice.
            providerInfo.Union1.pwszKeyContainer = Marshal.StringToHGlobalUni(key.CspKeyContainerInfo.KeyContainerName);

            var ptrProveiderInfo = Marshal.AllocHGlobal(Marshal.SizeOf(providerInfo));
            Marshal.StructureToPtr(providerInfo, ptrProveiderInfo, false);

            return ptrProveiderInfo;
        }

        /// <summary>
        /// Adds a timestamp to an already signed file, choosing the native function by OS version.
        /// SignCode calls it on version 6.1 after signing, and only when a timestamp server URL was
        /// given.
        /// </summary>
        private static void TimeStampSignedCode(IntPtr pSubjectInfo, string tsaServer, bool supportSHA256)
        {
            // Version 6.2 and later. SHA-256 uses SignerTimeStampEx3 on signature index 0 with
            // flag 2, the same value as SIGNER_TIMESTAMP_RFC3161 in SignCode. Otherwise it first
            // tries flag 1 with no algorithm, then falls back to flag 2 with the SHA-1 identifier.
            if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6
                && Environment.OSVersion.Version.Minor >= 2))
            {
                int hr;
                IntPtr ptrSignerContext = IntPtr.Zero;

                try
                {
                    if (supportSHA256)
                    {
                        hr = SignerTimeStampEx3(2, 0, pSubjectInfo, tsaServer, "2.16.840.1.101.3.4.2.1", IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext, IntPtr.Zero, IntPtr.Zero);
                    }
                    else
                    {
                        // With no algorithm string, this overload is still the OID one because of
                        // the string cast.
                        hr = SignerTimeStampEx2(1, pSubjectInfo, tsaServer, (string)null, IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext);

                        if (hr != 0)
                        {
                            hr = SignerTimeStampEx2(2, pSubjectInfo, tsaServer, "1.3.14.3.2.26", IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext);
                        }
                    }

                    // Only the result of the last attempt decides failure; a fallback that
                    // succeeds clears an earlier nonzero hr.
                    if (hr != 0)
                        throw new Win32Exception(hr);
                }
                finally
                {
                    // The context is freed even when the timestamp call failed, as long as it was
                    // returned.
                    if (ptrSignerContext != IntPtr.Zero)
                        SignerFreeSignerContext(ptrSignerContext);
                }
            }
            else if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
            {
                int hr;
                IntPtr ptrSignerContext = IntPtr.Zero;

                try
                {
                    if (supportSHA256)
                    {
                        hr = SignerTimeStampEx2(2, pSubjectInfo, tsaServer, "2.16.840.1.101.3.4.2.1", IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext);
                    }
                    else
                    {
                        hr = SignerTimeStampEx2(1, pSubjectInfo, tsaServer, (string)null, IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext);
                    }

                    if (hr != 0)
                        throw new Win32Exception(hr);
                }
                finally
                {
                    if (ptrSignerContext != IntPtr.Zero)
                        SignerFreeSignerContext(ptrSignerContext);
                }
            }
            else
            {
                // Older versions use SignerTimeStamp, which takes no flags, no algorithm and no
                // signer context, so there is nothing to free.
                int hr = SignerTimeStamp(pSubjectInfo, tsaServer, IntPtr.Zero, IntPtr.Zero);
                if (hr != 0)
                    throw new Win32Exception(hr);
            }
        }

        /// <summary>
        /// Runs the native signing call suited to the OS version. Before that, it rejects requests
        /// the version cannot serve, using Win32Exception with code 0. Any signer context returned
        /// is freed in finally, whether or not signing succeeded.
        /// </summary>
        private static void SignCode(IntPtr pSubjectInfo, IntPtr pSignerCert, IntPtr pSignatureInfo, IntPtr pProviderInfo,
            string tsaServer, bool useSHA256, bool appendSignature)
        {
            // SIGN_APPEND_SIGNATURE adds a nested signature instead of replacing the existing one.
            // It is set only when appendSignature is true.
            const uint SIGN_APPEND_SIGNATURE = 0x1000;

            const uint SIGNER_TIMESTAMP_RFC3161 = 0x02;

            IntPtr ptrSignerContext = IntPtr.Zero;

            try
            {
                if (useSHA256)
                {
                    // SHA-256 signing is refused below version 6.1. For example, 6.0 throws here,
                    // while 6.1 continues.
                    if (Environment.OSVersion.Version.Major < 6 || (Environment.OSVersion.Version.Major == 6
                        && Environment.OSVersion.Version.Minor == 0))
                    {
                        throw new Win32Exception(0, "The operating system doesn't support the SHA-256 hash algorithm for signing.");
                    }
                }

                if (appendSignature)
                {
                    // Nested signatures require version 6.2 or later, so 6.1 throws here. This
                    // guarantees appendSignature is false in both branches below.
                    if (Environment.OSVersion.Version.Major < 6 || (Environment.OSVersion.Version.Major == 6
                        && Environment.OSVersion.Version.Minor <= 1))
                    {
                        throw new Win32Exception(0, "The operating system doesn't support adding nested digital signatures.");
                    }
                }

                // Version 6.2 and later sign and timestamp in one SignerSignEx2 call. The
                // timestamp kind and algorithm are retried in a loop when SHA-1 is requested.
                if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6
                    && Environment.OSVersion.Version.Minor >= 2))
                {
                    int hr = 0;
                    uint signFlags = 0;

                    if (appendSignature)
                        signFlags |= SIGN_APPEND_SIGNATURE;

                    uint tmDwFlags = SIGNER_TIMESTAMP_RFC3161;
                    // For SHA-256 the timestamp algorithm is fixed and the loop body runs once.
                    // For SHA-1 it starts with no algorithm string.
                    string tmAlgOid = useSHA256 ? "2.16.840.1.101.3.4.2.1" : null;

                    // Trace with useSHA256 false and a server URL. Pass one uses flag 2 with no
                    // algorithm, then flag 2 with the SHA-1 identifier. If both fail, tmDwFlags
                    // becomes 1 and pass two tries flag 1 the same two ways. If those fail too,
                    // tmDwFlags reaches 0 and the loop ends with the last hr.
                    do
                    {
                        if (string.IsNullOrEmpty(tsaServer))
                        {
                            // With no server URL, a null URL is passed, so signing happens without
                            // a timestamp.
                            hr = SignerSignEx2(signFlags, pSubjectInfo, pSignerCert, pSignatureInfo, pProviderInfo,
                                tmDwFlags, tmAlgOid, null, IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext, IntPtr.Zero, IntPtr.Zero);
                        }
                        else
                        {
                            hr = SignerSignEx2(signFlags, pSubjectInfo, pSignerCert, pSignatureInfo, pProviderInfo,
                                tmDwFlags, tmAlgOid, tsaServer, IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext, IntPtr.Zero, IntPtr.Zero);

                            // The SHA-1 identifier retry applies only when a server was given and
                            // SHA-1 was requested.
                            if (hr != 0 && !useSHA256)
                            {
                                tmAlgOid = "1.3.14.3.2.26";
                                hr = SignerSignEx2(signFlags, pSubjectInfo, pSignerCert, pSignatureInfo, pProviderInfo,
                                    tmDwFlags, tmAlgOid, tsaServer, IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext, IntPtr.Zero, IntPtr.Zero);
                            }
                        }

                        // Steps the timestamp flag down and clears the algorithm, so the next pass
                        // starts again without an identifier.
                        if (hr != 0 && !useSHA256)
                        {
                            tmDwFlags--;
                            tmAlgOid = null;
                        }
                    } while (hr != 0 && !useSHA256 && tmDwFlags > 0);

                    // The error reported is the last attempt's hr, possibly from the flag 1 pass.
                    if (hr != 0)
                        throw new Win32Exception(hr);
                }
                else if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
                {
                    // Version 6.1 signs with SignerSignEx and no URL, then adds the timestamp
                    // through TimeStampSignedCode. The signing hr is checked after the timestamp
                    // step.
                    int hr = 0;

                    hr = SignerSignEx(0, pSubjectInfo, pSignerCert, pSignatureInfo, pProviderInfo,
                               null, IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext);

                    if (!string.IsNullOrEmpty(tsaServer))
                    {
                        TimeStampSignedCode(pSubjectInfo, tsaServer, useSHA256);
                    }

                    if (hr != 0)
                        throw new Win32Exception(hr);
                }
                else
                {
                    // Below version 6.1, both useSHA256 and appendSignature must be false, because
                    // the guards above would have thrown. The server URL, or null, goes straight
                    // to SignerSignEx.
                    int hr = 0;

                    if (string.IsNullOrEmpty(tsaServer))
                    {
                        hr = SignerSignEx(0, pSubjectInfo, pSignerCert, pSignatureInfo, pProviderInfo,
                            null, IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext);
                    }
                    else
                    {
                        hr = SignerSignEx(0, pSubjectInfo, pSignerCert, pSignatureInfo, pProviderInfo,
                            tsaServer, IntPtr.Zero, IntPtr.Zero, ref ptrSignerContext);
                    }

                    if (hr != 0)
                        throw new Win32Exception(hr);
                }
            }
            finally
            {
                // Covers the context from any SignerSignEx or SignerSignEx2 call above, including
                // calls that failed after returning one.
                if (ptrSignerContext != IntPtr.Zero)
                    SignerFreeSignerContext(ptrSignerContext);
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Field order must match the native structure, because these structs use the default
        /// sequential layout when marshaled. dwPvkChoice decides which member of Union1 the native
        /// side reads.
        /// </summary>
        private struct SIGNER_PROVIDER_INFO
        {
            public uint cbSize;
            public IntPtr pwszProviderName;
            public uint dwProviderType;
            public uint dwKeySpec;
            public uint dwPvkChoice;

            /// <summary>
            /// Explicit layout with both fields at offset 0 makes the nested struct one pointer
            /// wide, so it stands in for the native union.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            internal struct SignerProviderUnion
            {
                [FieldOffset(0)]
                public IntPtr pwszPvkFileName;
                [FieldOffset(0)]
                public IntPtr pwszKeyContainer;
            }

            public SignerProviderUnion Union1;
        }

        /// <summary>
        /// Filled only by CreateSignerSignatureInfo; the three attribute pointers stay zero because
        /// dwAttrChoice is 0.
        /// </summary>
        private struct SIGNER_SIGNATURE_INFO
        {
            public uint cbSize;
            public uint algidHash;
            public uint dwAttrChoice;
            public IntPtr pAttrAuthCode;
            public IntPtr psAuthenticated;
            public IntPtr psUnauthenticated;
        }

        /// <summary>
        /// pdwIndex points to a separately allocated uint, not an inline value. Union1 is read
        /// according to dwSubjectChoice.
        /// </summary>
        private struct SIGNER_SUBJECT_INFO
        {
            public uint cbSize;
            public IntPtr pdwIndex;
            public uint dwSubjectChoice;

            [StructLayout(LayoutKind.Explicit)]
            internal struct SubjectChoiceUnion
            {
                [FieldOffset(0)]
                public IntPtr pSignerFileInfo;
                [FieldOffset(0)]
                public IntPtr pSignerBlobInfo;
            }

            public SubjectChoiceUnion Union1;
        }

        /// <summary>
        /// Points to the UTF-16 file name; hFile is zero for every caller shown.
        /// </summary>
        private struct SIGNER_FILE_INFO
        {
            public uint cbSize;
            public IntPtr pwszFileName;
            public IntPtr hFile;
        }

        /// <summary>
        /// pSigningCert holds a native certificate context pointer: either created from raw bytes
        /// or taken from a managed certificate's Handle.
        /// </summary>
        private struct SIGNER_CERT_STORE_INFO
        {
            public uint cbSize;
            public IntPtr pSigningCert;
            public uint dwCertPolicy;
            public IntPtr hCertStore;
        }

        /// <summary>
        /// dwCertChoice selects which of the three overlapping Union1 pointers is meaningful; both
        /// builders set it to the store-info choice. hwnd stays zero.
        /// </summary>
        private struct SIGNER_CERT
        {
            public uint cbSize;
            public uint dwCertChoice;

            [StructLayout(LayoutKind.Explicit)]
            internal struct SignerCertUnion
            {
                [FieldOffset(0)]
                public IntPtr pwszSpcFile;
                [FieldOffset(0)]
                public IntPtr pCertStoreInfo;
                [FieldOffset(0)]
                public IntPtr pSpcChainInfo;
            }

            public SignerCertUnion Union1;
            public IntPtr hwnd;
        }
        #endregion
    }
}
