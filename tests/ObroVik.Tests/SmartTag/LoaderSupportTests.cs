/*
 * Calls the registration entry points of the loader support class in the test process, against
 * Microsoft.Win32.Registry. One test builds a smart tag add-in with VsHost and loads its DLL. It
 * registers the add-in, checks the Excel add-in key, the module's ProgID CLSID and the
 * recognizer's InprocServer32, then unregisters and checks that all three are gone. The other test
 * passes an assembly name that cannot load and reads the log file it supplied.
 */
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using ObroVik.SmartTag;
using Xunit;
using static ObroVik.Tests.Package.PackageTests;

namespace ObroVik.Tests.SmartTag
{
    // OBDELIXLoaderSupport.RegistrationService as the native loader calls it, in the process that has
    // the add-in assembly loaded: a smart tag add-in that examples/VsHost builds (an add-in module for
    // Excel and Word, a smart tag module, its recognizer and action).
    public class LoaderSupportTests
    {
        /// <summary>
        /// OpenSubKey gives null for a missing key, so a non-null handle means the key exists; the
        /// using block disposes the handle at once.
        /// </summary>
        static bool Exists(RegistryKey root, string key)
        {
            using (var k = root.OpenSubKey(key))
                return k != null;
        }

        [Fact]
        public void RegistrationServiceWritesTheAddinsComAndOfficeKeysAndRemovesThem()
        {
            string dir = Repo.TempDir();
            // Host runs VsHost to create and build the smart tag project under dir. The DLL is
            // then loaded from that project's bin/Debug folder.
            Host(dir, "addin", "smarttag", dir);
            var addin = Assembly.LoadFrom(Path.Combine(dir, "MySmartTagAddin", "bin", "Debug", "MySmartTagAddin.dll"));
            string office = @"Software\Microsoft\Office\Excel\AddIns\MySmartTagAddin.AddinModule";
            // The recognizer's CLSID key uses the type's GUID in braced upper-case form, the same
            // form used for the ProgID's CLSID default value below.
            string recognizer = @"CLSID\" + addin.GetType("MySmartTagAddin.SmartTagRecognizer").GUID.ToString("B").ToUpperInvariant();
            var loader = new OBDELIXLoaderSupport();

            // A result of 0 means success, and the add-in's Excel key must then hold LoadBehavior
            // 3.
            Assert.Equal(0, loader.RegistrationService(true, addin.FullName, false));
            using (var key = Registry.CurrentUser.OpenSubKey(office))
                Assert.Equal(3, key.GetValue("LoadBehavior"));
            using (var key = Registry.ClassesRoot.OpenSubKey(@"MySmartTagAddin.AddinModule\CLSID"))
                Assert.Equal(addin.GetType("MySmartTagAddin.AddinModule").GUID.ToString("B").ToUpperInvariant(), key.GetValue(""));
            Assert.True(Exists(Registry.ClassesRoot, recognizer + @"\InprocServer32"));

            Assert.Equal(0, loader.RegistrationService(false, addin.FullName, false));
            Assert.False(Exists(Registry.CurrentUser, office));
            Assert.False(Exists(Registry.ClassesRoot, "MySmartTagAddin.AddinModule"));
            Assert.False(Exists(Registry.ClassesRoot, recognizer));
        }

        [Fact]
        public void AMissingAssemblyReturnsTheErrorCodeAndIsLogged()
        {
            string log = Path.Combine(Repo.TempDir(), "adxloader.log");
            File.WriteAllText(log, "");

            // When the assembly cannot be found, the result is 2, and the given log must show the
            // loading line, an error line and the closing line with that HRESULT.
            int result = new OBDELIXLoaderSupport().RegistrationService_3(true, "NoSuchAddin, Version=1.0.0.0", true, true, log);

            Assert.Equal(2, result);
            string text = File.ReadAllText(log);
            Assert.Contains("Loading the 'NoSuchAddin, Version=1.0.0.0' assembly.", text);
            Assert.Contains("Error: ", text);
            Assert.Contains("The managed registration process is complete with HRESULT = 2.", text);
        }
    }
}
