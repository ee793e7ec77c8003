using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// Code signing of the project outputs: Authenticode signatures of binaries (through
    /// NativeSigner and WinVerifyTrust, Windows only; through osslsigncode where Mono keeps the key
    /// in no key container), enveloped XML signatures of the loader manifest and other XML files
    /// (SignedXml), and certificate lookups.
    /// </summary>
    internal static class Signer
    {
        #region Nested Types

        /// <summary>
        /// What an XML signature carries in its KeyInfo: the signing certificate or the bare RSA
        /// public key.
        /// </summary>
        internal enum XMLKeyInfoType
        {
            X509Data,
            KeyValue
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        #endregion

        private const string codeSigningOid = "1.3.6.1.5.5.7.3.3";
        private const string rsaSHA256Url = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        private const string sha256Url = "http://www.w3.org/2001/04/xmlenc#sha256";

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        #region Certificates

        /// <summary>
        /// Looks the thumbprint up in the current user's stores and gives the store it was found
        /// in. Null when no store holds it.
        /// </summary>
        public static X509Certificate2 GetCertificateByHash(string hash, out StoreName storeName)
        {
            StoreName[] storeNames = new StoreName[] { StoreName.My, StoreName.Root, StoreName.TrustedPublisher,
                                                       StoreName.CertificateAuthority, StoreName.TrustedPeople, StoreName.AddressBook };
            foreach (StoreName name in storeNames)
            {
                X509Store store = new X509Store(name, StoreLocation.CurrentUser);
                try
                {
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, hash, false);
                    if (found.Count > 0)
                    {
                        storeName = name;
                        return found[0];
                    }
                }
                catch (CryptographicException)
                {
                    // The store does not exist for this user.
                }
                finally
                {
                    store.Close();
                }
            }
            storeName = StoreName.My;
            return null;
        }

        /// <summary>
        /// A certificate can sign code unless its key usage leaves out digital signatures or its
        /// enhanced key usage leaves out code signing.
        /// </summary>
        public static bool CanSignWith(X509Certificate2 certificate)
        {
            foreach (X509Extension ext in certificate.Extensions)
            {
                X509KeyUsageExtension keyUsage = ext as X509KeyUsageExtension;
                if (keyUsage != null && (keyUsage.KeyUsages & X509KeyUsageFlags.DigitalSignature) == 0)
                    return false;

                X509EnhancedKeyUsageExtension enhancedKeyUsage = ext as X509EnhancedKeyUsageExtension;
                if (enhancedKeyUsage != null)
                {
                    bool codeSigning = false;
                    foreach (Oid oid in enhancedKeyUsage.EnhancedKeyUsages)
                        if (oid.Value == codeSigningOid)
                            codeSigning = true;
                    if (!codeSigning)
                        return false;
                }
            }
            return true;
        }

        public static bool HasPrivateKey(X509Certificate2 certificate)
        {
            return certificate.HasPrivateKey;
        }

        /// <summary>
        /// Writes a new self-signed code signing certificate with its RSA key to a PFX file,
        /// protected by the password (none when it is null). It is valid until 2 January 2039.
        /// </summary>
        public static void CreateSelfSignCertificatePfx(string x500, string password, string pfxPath)
        {
            using (RSA rsa = new RSACryptoServiceProvider(2048))
            {
                CertificateRequest request = new CertificateRequest(x500, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, false));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(codeSigningOid) }, false));
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1),
                                                                               new DateTimeOffset(2039, 1, 2, 0, 0, 0, TimeSpan.Zero)))
                {
                    File.WriteAllBytes(pfxPath, certificate.Export(X509ContentType.Pfx, password));
                }
            }
        }

        #endregion

        #region Binary files

        /// <summary>
        /// True when the PE file carries no Authenticode signature (an empty certificate table).
        /// With ignoreMissingFile a file that does not exist counts as unsigned; otherwise opening
        /// it throws.
        /// </summary>
        public static bool IsBinaryFileUnsigned(string filePath, bool ignoreMissingFile)
        {
            if (ignoreMissingFile && !File.Exists(filePath))
                return true;

            long entryOffset;
            uint tableOffset, tableSize;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (!ReadCertificateTable(stream, out entryOffset, out tableOffset, out tableSize))
                    return true;
            }
            return tableSize == 0;
        }

        /// <summary>
        /// Removes the Authenticode signature: the certificate table entry is cleared and the
        /// table, which is at the end of the file, is cut off.
        /// </summary>
        public static void RemoveSignatureFromBinaryFile(string filePath)
        {
            long entryOffset;
            uint tableOffset, tableSize;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
            {
                if (!ReadCertificateTable(stream, out entryOffset, out tableOffset, out tableSize) || tableSize == 0)
                    return;

                stream.Position = entryOffset;
                stream.Write(new byte[8], 0, 8);
                if (tableOffset + tableSize >= stream.Length)
                    stream.SetLength(tableOffset);
            }
        }

        /// <summary>
        /// Signs the file with SHA-1, SHA-256 or both; with both, the SHA-256 signature is
        /// appended as a nested one. Each hash has its own timestamp server.
        /// </summary>
        public static void SignBinaryFile(X509Certificate2 certificate, string filePath, bool sha1, bool sha256,
                                          string timestamp, string timestampSHA256)
        {
            ICspAsymmetricAlgorithm key = certificate.HasPrivateKey ? certificate.PrivateKey as ICspAsymmetricAlgorithm : null;
            if (key != null && string.IsNullOrEmpty(key.CspKeyContainerInfo.KeyContainerName))
            {
                // Mono keeps a PFX key in no key container, so NativeSigner's Windows call would get
                // no key: osslsigncode signs with what NativeSigner is asked for.
                if (sha1)
                    SignWithOsslsigncode(certificate, filePath, false, timestamp, false);
                if (sha256)
                    SignWithOsslsigncode(certificate, filePath, true, timestampSHA256, sha1);
                return;
            }
            if (sha1)
                NativeSigner.Sign(filePath, certificate, timestamp, false, false);
            if (sha256)
                NativeSigner.Sign(filePath, certificate, timestampSHA256, true, sha1);
        }

        /// <summary>
        /// Signs through osslsigncode with the certificate and its key exported to a temporary
        /// PKCS#12 file; append nests the signature. The timestamp is RFC 3161; a SHA-1 signature
        /// falls back on an Authenticode timestamp, as NativeSigner does.
        /// </summary>
        private static void SignWithOsslsigncode(X509Certificate2 certificate, string filePath, bool sha256, string timestamp, bool append)
        {
            string password = Guid.NewGuid().ToString("N");
            string pkcs12 = Path.Combine(Path.GetTempPath(), password + ".p12");
            string signedPath = filePath + ".signed";
            string error = null;
            try
            {
                File.WriteAllBytes(pkcs12, certificate.Export(X509ContentType.Pkcs12, password));
                string[] timestamps = string.IsNullOrEmpty(timestamp) ? new[] { "" } : sha256 ? new[] { "-ts" } : new[] { "-ts", "-t" };
                foreach (string ts in timestamps)
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo("osslsigncode", string.Format("sign -pkcs12 \"{0}\" -pass {1} -h {2}{3}{4} -in \"{5}\" -out \"{6}\"",
                        pkcs12, password, sha256 ? "sha256" : "sha1", append ? " -nest" : "", ts.Length > 0 ? " " + ts + " \"" + timestamp + "\"" : "", filePath, signedPath));
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;
                    using (Process process = Process.Start(startInfo))
                    {
                        process.StandardOutput.ReadToEnd();
                        error = process.StandardError.ReadToEnd().Trim();
                        process.WaitForExit();
                        if (process.ExitCode == 0)
                        {
                            File.Copy(signedPath, filePath, true);
                            return;
                        }
                    }
                }
                throw new Win32Exception(0, string.Format("Failed to sign the '{0}' file: {1}", filePath, error));
            }
            finally
            {
                File.Delete(pkcs12);
                File.Delete(signedPath);
            }
        }

        /// <summary>
        /// Checks the Authenticode signature with WinVerifyTrust (no UI, no revocation check).
        /// </summary>
        public static bool VerifyBinaryFile(string filePath)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
            fileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            fileInfo.pcwszFilePath = filePath;

            IntPtr pFileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFileInfo, false);

                WINTRUST_DATA data = new WINTRUST_DATA();
                data.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                data.dwUIChoice = 2;            // WTD_UI_NONE
                data.fdwRevocationChecks = 0;   // WTD_REVOKE_NONE
                data.dwUnionChoice = 1;         // WTD_CHOICE_FILE
                data.pFile = pFileInfo;

                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data) == 0;
            }
            finally
            {
                Marshal.DestroyStructure(pFileInfo, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFileInfo);
            }
        }

        /// <summary>
        /// The certificate of the file's Authenticode signature, or null when there is none.
        /// </summary>
        public static X509Certificate GetCertificateFromBinaryFile(string filePath)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(filePath);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the IMAGE_DIRECTORY_ENTRY_SECURITY data directory of a PE file: where the entry
        /// is, and the file offset and size of the certificate table. False for a file that is
        /// not a PE image.
        /// </summary>
        private static bool ReadCertificateTable(Stream stream, out long entryOffset, out uint tableOffset, out uint tableSize)
        {
            entryOffset = 0;
            tableOffset = 0;
            tableSize = 0;

            BinaryReader reader = new BinaryReader(stream);
            if (stream.Length < 0x40 || reader.ReadUInt16() != 0x5A4D)
                return false;
            stream.Position = 0x3C;
            uint peOffset = reader.ReadUInt32();
            if (peOffset + 24 + 2 > stream.Length)
                return false;
            stream.Position = peOffset;
            if (reader.ReadUInt32() != 0x00004550)
                return false;

            long optionalHeader = peOffset + 24;
            stream.Position = optionalHeader;
            ushort magic = reader.ReadUInt16();
            // The data directories follow 96 bytes of PE32 or 112 bytes of PE32+ fields; the
            // certificate table is entry 4.
            entryOffset = optionalHeader + (magic == 0x20B ? 112 : 96) + 4 * 8;
            if (entryOffset + 8 > stream.Length)
                return false;
            stream.Position = entryOffset;
            tableOffset = reader.ReadUInt32();
            tableSize = reader.ReadUInt32();
            return true;
        }

        #endregion

        #region XML files

        public static bool IsXMLFileSigned(string xmlPath)
        {
            return FindSignature(LoadXml(xmlPath)) != null;
        }

        /// <summary>
        /// True when the file exists and holds a signature that verifies with this certificate.
        /// </summary>
        public static bool IsXMLFileSignedWith(X509Certificate2 certificate, string xmlPath)
        {
            if (!File.Exists(xmlPath))
                return false;

            XmlDocument doc = LoadXml(xmlPath);
            XmlElement signature = FindSignature(doc);
            if (signature == null)
                return false;

            SignedXml signedXml = new SignedXml(doc);
            signedXml.LoadXml(signature);
            return signedXml.CheckSignature(certificate, true);
        }

        public static bool VerifyXml(string xmlPath)
        {
            return VerifyXml(LoadXml(xmlPath));
        }

        /// <summary>
        /// True when the document's signature verifies with the key its KeyInfo carries. A
        /// document without a signature does not verify.
        /// </summary>
        public static bool VerifyXml(XmlDocument doc)
        {
            XmlElement signature = FindSignature(doc);
            if (signature == null)
                return false;

            SignedXml signedXml = new SignedXml(doc);
            signedXml.LoadXml(signature);
            return signedXml.CheckSignature();
        }

        /// <summary>
        /// Stores the MD5 hash of the signed add-in assembly in the manifest's assemblyIdentity
        /// of that assembly, and signs the manifest (RSA-SHA1).
        /// </summary>
        public static void SignLoaderManifest(X509Certificate2 certificate, string manifestPath, string fileHash,
                                              string assemblyName, XMLKeyInfoType keyInfoType)
        {
            SignLoaderManifest(certificate, manifestPath, fileHash, assemblyName, keyInfoType, false);
        }

        /// <summary>
        /// The same as SignLoaderManifest, with an RSA-SHA256 signature that carries the
        /// certificate.
        /// </summary>
        public static void SignLoaderManifest2(X509Certificate2 certificate, string manifestPath, string fileHash,
                                               string assemblyName)
        {
            SignLoaderManifest(certificate, manifestPath, fileHash, assemblyName, XMLKeyInfoType.X509Data, true);
        }

        /// <summary>
        /// Removes any signature from the manifest. True when there was one.
        /// </summary>
        public static bool RemoveSignatureFromLoaderManifest(string manifestPath)
        {
            if (!File.Exists(manifestPath))
                return false;

            XmlDocument doc = LoadXml(manifestPath);
            if (!RemoveSignatures(doc))
                return false;
            doc.Save(manifestPath);
            return true;
        }

        /// <summary>
        /// Stores the SHA-1 hash of the manifest signer's certificate (X509Data) or public key
        /// (KeyValue) in the binary, through the tool embedded under toolResourceName in one of the
        /// loaded assemblies: "tool.exe &lt;binary&gt; &lt;hash&gt;".
        /// </summary>
        public static void SaveHash(string manifestPath, string binaryPath, string toolResourceName, XMLKeyInfoType keyInfoType)
        {
            XmlDocument doc = LoadXml(manifestPath);
            XmlElement signature = FindSignature(doc);
            if (signature == null)
                throw new CryptographicException(string.Format("No signature was found in the '{0}' file.", Path.GetFileName(manifestPath)));

            SignedXml signedXml = new SignedXml(doc);
            signedXml.LoadXml(signature);
            byte[] keyData = null;
            foreach (KeyInfoClause clause in signedXml.KeyInfo)
            {
                if (keyInfoType == XMLKeyInfoType.X509Data && clause is KeyInfoX509Data &&
                    ((KeyInfoX509Data)clause).Certificates.Count > 0)
                    keyData = ((X509Certificate)((KeyInfoX509Data)clause).Certificates[0]).GetRawCertData();
                else if (keyInfoType == XMLKeyInfoType.KeyValue && clause is RSAKeyValue)
                    keyData = Encoding.UTF8.GetBytes(((RSAKeyValue)clause).Key.ToXmlString(false));
            }
            if (keyData == null)
                throw new CryptographicException(string.Format("The signature of the '{0}' file has no {1} key information.", Path.GetFileName(manifestPath), keyInfoType));

            string hash;
            using (SHA1 sha1 = SHA1.Create())
                hash = BitConverter.ToString(sha1.ComputeHash(keyData)).Replace("-", "");

            RunEmbeddedTool(toolResourceName, binaryPath, hash, string.Format("Failed to save the hash into the '{0}' file.", Path.GetFileName(binaryPath)));
        }

        /// <summary>
        /// Stores the MSI component id in the binary, through the tool embedded under
        /// toolResourceName in one of the loaded assemblies: "tool.exe &lt;binary&gt; &lt;id&gt;".
        /// </summary>
        public static void SaveComponentRef(string binaryPath, string toolResourceName, string componentId)
        {
            RunEmbeddedTool(toolResourceName, binaryPath, componentId, string.Format("Failed to save the component reference into the '{0}' file.", Path.GetFileName(binaryPath)));
        }

        private static void RunEmbeddedTool(string toolResourceName, string binaryPath, string value, string failure)
        {
            Stream tool = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic && (tool = assembly.GetManifestResourceStream(toolResourceName)) != null)
                    break;
            }
            if (tool == null)
                throw new FileNotFoundException(string.Format("The '{0}' tool is not embedded in any loaded assembly.", toolResourceName));

            string toolPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");
            try
            {
                using (tool)
                using (FileStream file = File.Create(toolPath))
                    tool.CopyTo(file);

                ProcessStartInfo startInfo = new ProcessStartInfo(toolPath, "\"" + binaryPath + "\" " + value);
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        throw new Win32Exception(process.ExitCode, failure);
                }
            }
            finally
            {
                File.Delete(toolPath);
            }
        }

        /// <summary>
        /// Signs the XML file (RSA-SHA1, enveloped) with the certificate's key, the key information
        /// being the certificate (X509Data) or its public key (KeyValue).
        /// </summary>
        public static void SignXMLFile(X509Certificate2 certificate, string xmlPath, XMLKeyInfoType keyInfoType)
        {
            SignXml(certificate, xmlPath, keyInfoType, false);
        }

        /// <summary>
        /// The same as SignXMLFile, with an RSA-SHA256 signature that carries the certificate.
        /// </summary>
        public static void SignXMLFile2(X509Certificate2 certificate, string xmlPath)
        {
            SignXml(certificate, xmlPath, XMLKeyInfoType.X509Data, true);
        }

        /// <summary>
        /// Removes any signature from the XML file. True when there was one.
        /// </summary>
        public static bool RemoveSignatureFromXMLFile(string xmlPath)
        {
            return RemoveSignatureFromLoaderManifest(xmlPath);
        }

        private static void SignXml(X509Certificate2 certificate, string xmlPath, XMLKeyInfoType keyInfoType, bool sha256)
        {
            XmlDocument doc = LoadXml(xmlPath);
            RemoveSignatures(doc);
            SignDocument(doc, certificate, keyInfoType, sha256);
            doc.Save(xmlPath);
        }

        private static void SignLoaderManifest(X509Certificate2 certificate, string manifestPath, string fileHash,
                                               string assemblyName, XMLKeyInfoType keyInfoType, bool sha256)
        {
            XmlDocument doc = LoadXml(manifestPath);
            RemoveSignatures(doc);

            XmlElement identity = null;
            foreach (XmlElement element in doc.GetElementsByTagName("assemblyIdentity"))
            {
                XmlAttribute name = element.Attributes["name"];
                if (name != null && Utilities.CompareOBDELIXStrings(name.Value.Split(',')[0].Trim(), assemblyName, true))
                {
                    identity = element;
                    break;
                }
            }
            if (identity == null)
                throw new ApplicationException(string.Format("The '{0}' file has no assemblyIdentity of '{1}'.", Path.GetFileName(manifestPath), assemblyName));
            identity.SetAttribute("hash", fileHash);
            SignDocument(doc, certificate, keyInfoType, sha256);
            doc.Save(manifestPath);
        }

        /// <summary>
        /// Appends an enveloped signature of the whole document (RSA-SHA1, or RSA-SHA256).
        /// </summary>
        private static void SignDocument(XmlDocument doc, X509Certificate2 certificate, XMLKeyInfoType keyInfoType, bool sha256)
        {
            SignedXml signedXml = new SignedXml(doc);
            signedXml.SigningKey = certificate.PrivateKey;
            Reference reference = new Reference(string.Empty);
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            if (sha256)
            {
                signedXml.SignedInfo.SignatureMethod = rsaSHA256Url;
                reference.DigestMethod = sha256Url;
            }
            else
            {
                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                reference.DigestMethod = SignedXml.XmlDsigSHA1Url;
            }
            signedXml.AddReference(reference);

            KeyInfo keyInfo = new KeyInfo();
            if (keyInfoType == XMLKeyInfoType.X509Data)
                keyInfo.AddClause(new KeyInfoX509Data(certificate));
            else
                keyInfo.AddClause(new RSAKeyValue((RSA)certificate.PublicKey.Key));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
        }

        private static XmlDocument LoadXml(string xmlPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.XmlResolver = null;
            doc.Load(xmlPath);
            return doc;
        }

        private static XmlElement FindSignature(XmlDocument doc)
        {
            XmlNodeList signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            return signatures.Count > 0 ? (XmlElement)signatures[0] : null;
        }

        private static bool RemoveSignatures(XmlDocument doc)
        {
            XmlNodeList signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            bool removed = signatures.Count > 0;
            for (int i = signatures.Count - 1; i >= 0; i--)
                signatures[i].ParentNode.RemoveChild(signatures[i]);
            return removed;
        }

        #endregion
    }
}
