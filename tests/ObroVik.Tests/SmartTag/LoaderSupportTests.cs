using System;
using System.IO;
using Microsoft.Win32;
using ObroVik.SmartTag;
using Xunit;

namespace ObroVik.Tests.SmartTag
{
    // OBDELIXLoaderSupport.RegistrationService as the native loader calls it, on the SmartTagHost
    // example's smart tag library (its recognizer and action are COM classes).
    public class LoaderSupportTests
    {
        static readonly string Recognizer = typeof(SmartTagHost.SampleRecognizer).GUID.ToString("B").ToUpperInvariant();
        static readonly string Action = typeof(SmartTagHost.SampleAction).GUID.ToString("B").ToUpperInvariant();

        static bool Exists(string key)
        {
            using (var k = Registry.ClassesRoot.OpenSubKey(key))
                return k != null;
        }

        [Fact]
        public void RegistrationServiceRegistersTheLibrarysComClassesAndUnregistersThem()
        {
            var loader = new OBDELIXLoaderSupport();
            string identity = typeof(SmartTagHost.SampleRecognizer).Assembly.FullName;

            Assert.Equal(0, loader.RegistrationService(true, identity, false));
            Assert.True(Exists(@"CLSID\" + Recognizer + @"\InprocServer32"));
            Assert.True(Exists(@"CLSID\" + Action + @"\InprocServer32"));
            using (var progId = Registry.ClassesRoot.OpenSubKey(@"SmartTagHost.SampleRecognizer\CLSID"))
                Assert.Equal(Recognizer, progId.GetValue(""));

            Assert.Equal(0, loader.RegistrationService(false, identity, false));
            Assert.False(Exists(@"CLSID\" + Recognizer));
            Assert.False(Exists(@"CLSID\" + Action));
            Assert.False(Exists("SmartTagHost.SampleRecognizer"));
        }

        [Fact]
        public void AMissingAssemblyReturnsTheErrorCodeAndIsLogged()
        {
            string log = Path.Combine(Repo.TempDir(), "adxloader.log");
            File.WriteAllText(log, "");

            int result = new OBDELIXLoaderSupport().RegistrationService_3(true, "NoSuchAddin, Version=1.0.0.0", true, true, log);

            Assert.Equal(2, result);
            string text = File.ReadAllText(log);
            Assert.Contains("Loading the 'NoSuchAddin, Version=1.0.0.0' assembly.", text);
            Assert.Contains("Error: ", text);
            Assert.Contains("The managed registration process is complete with HRESULT = 2.", text);
        }
    }
}
