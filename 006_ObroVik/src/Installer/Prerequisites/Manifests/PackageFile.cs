using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ObroVik.Installer.Prerequisites.Manifests
{
    /// <summary>
    /// A PackageFile element: the file, where it is downloaded from, and how the bootstrapper
    /// checks it (the public key of its Authenticode signer, or its SHA-1 hash).
    /// </summary>
    internal class PackageFile
    {
        public PackageFile(string path)
        {
            Name = Path.GetFileName(path);
            SourcePath = path;
        }

        public string Name { get; }

        public string SourcePath { get; }

        public string Homesite { get; set; }

        public string PublicKey { get; set; }

        public string FileHash { get; set; }

        /// <summary>
        /// The public key of the certificate the file is signed with, as hex.
        /// </summary>
        public static string ReadPublicKeyFromFile(FileInfo file)
        {
            X509Certificate certificate = X509Certificate.CreateFromSignedFile(file.FullName);
            return certificate.GetPublicKeyString();
        }

        /// <summary>
        /// The SHA-1 hash of the file, as hex.
        /// </summary>
        public static string ReadHashFromFile(FileInfo file)
        {
            using (FileStream stream = file.OpenRead())
            using (SHA1 sha1 = SHA1.Create())
                return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", string.Empty);
        }
    }
}
