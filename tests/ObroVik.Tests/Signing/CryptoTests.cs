using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests.Signing
{
    [Collection("Signing")]
    public class CryptoTests
    {
        // The certificate password round trip as the sign dialog and the registrar do it: seeded with
        // the project name, keyed with the SHA-1 of the name. Another project's key does not give it back.
        [Fact]
        public void PasswordEncryptedWithProjectKeyDecryptsOnlyWithIt()
        {
            Crypto.Initialize("MyAddin1");
            string key = Crypto.GetSHA1HashData("MyAddin1", true);
            string cipher = Crypto.Encrypt("pässwörd 1", key);

            Assert.NotEqual("pässwörd 1", cipher);
            Assert.DoesNotContain("pässwörd", cipher);
            Assert.Equal("pässwörd 1", Crypto.Decrypt(cipher, key));

            string otherKey = Crypto.GetSHA1HashData("MyAddin2", true);
            string wrong;
            try { wrong = Crypto.Decrypt(cipher, otherKey); }
            catch (System.Security.Cryptography.CryptographicException) { wrong = null; }
            Assert.NotEqual("pässwörd 1", wrong);

            using (var des = new Crypto(SymmProvEnum.DES))
                Assert.Equal("ftp secret", des.Decrypting(des.Encrypting("ftp secret", "HashedKey"), "HashedKey"));
        }
    }
}
