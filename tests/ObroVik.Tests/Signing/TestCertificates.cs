using System;
using System.Diagnostics;
using System.IO;

namespace ObroVik.Tests.Signing
{
    // Makes code signing certificates for the tests with openssl (Mono cannot create one itself).
    static class TestCertificates
    {
        // A self-signed code signing certificate "CN=<cn>" with its key, as a PFX protected by the
        // password (legacy PBE-SHA1-3DES, which Mono reads).
        public static string CreatePfx(string dir, string cn, string password)
        {
            string key = Path.Combine(dir, cn + ".key"), cert = Path.Combine(dir, cn + ".crt"), pfx = Path.Combine(dir, cn + ".pfx");
            Openssl("req -x509 -newkey rsa:2048 -nodes -days 365 -subj \"/CN=" + cn + "\" -keyout \"" + key + "\" -out \"" + cert + "\"" +
                    " -addext keyUsage=digitalSignature -addext extendedKeyUsage=codeSigning");
            Openssl("pkcs12 -export -in \"" + cert + "\" -inkey \"" + key + "\" -out \"" + pfx + "\" -passout pass:" + password +
                    " -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            return pfx;
        }

        static void Openssl(string args)
        {
            var psi = new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException("openssl " + args + ": " + err.Result);
            }
        }
    }
}
