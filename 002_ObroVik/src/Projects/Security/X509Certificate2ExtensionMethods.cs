// Replacement for the X509Certificate2.HasCngKey() extension of the CLR Security library
// (namespace Security.Cryptography.X509Certificates), which no package serves here.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Security.Cryptography.X509Certificates
{
    internal static class X509Certificate2ExtensionMethods
    {
        /// <summary>
        /// True when the certificate's private key is held by a CNG key storage provider rather
        /// than a CryptoAPI (CSP) key container. A certificate without a private key gives false.
        /// </summary>
        internal static bool HasCngKey(this X509Certificate2 certificate)
        {
            if (!certificate.HasPrivateKey)
                return false;
            try
            {
                return !(certificate.PrivateKey is ICspAsymmetricAlgorithm);
            }
            catch (System.Exception ex) when (ex is CryptographicException || ex is System.NotSupportedException)
            {
                // The PrivateKey property can only hand out CSP keys; a CNG key makes it throw.
                return true;
            }
        }
    }
}
