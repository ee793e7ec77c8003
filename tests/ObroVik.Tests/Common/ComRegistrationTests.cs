/*
 * Compiles a small COM-visible class library at test time and registers it for the current user
 * through Utilities.Instance.RegisterAssembly. It checks the keys under HKCU Software\Classes and
 * the key made by the class's own register function, then unregisters the library and checks that
 * those keys are gone. Fresh GUIDs and a random ProgId on each run keep keys from other runs from
 * matching. A finally block deletes every key the test may have made, and removes Component
 * Categories only if it was absent beforehand.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using Microsoft.CSharp;
using Microsoft.Win32;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests.Common
{
    // Utilities.Instance.RegisterAssembly / UnregisterAssembly write and remove the COM keys themselves.
    public class ComRegistrationTests
    {
        const string Source = @"
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
[assembly: System.Reflection.AssemblyVersion(""1.2.3.4"")]
namespace ComTest
{
    [ComVisible(true), Guid(""GUID""), ProgId(""PROGID"")]
    public class ComThing
    {
        [ComRegisterFunction] static void Register(Type t) { Registry.CurrentUser.CreateSubKey(@""Software\PROGID"").SetValue(""registered"", t.FullName); }
        [ComUnregisterFunction] static void Unregister(Type t) { Registry.CurrentUser.DeleteSubKey(@""Software\PROGID"", false); }
    }
    [ComVisible(false), Guid(""HIDDEN"")] public class Hidden { }
}";

        [Fact]
        public void RegisterAssemblyWritesTheComKeysAndUnregisterAssemblyRemovesThem()
        {
            // The braced upper-case form is what the registry key names are compared against; the
            // braces are trimmed off for the Guid attributes in the source.
            string guid = Guid.NewGuid().ToString("B").ToUpperInvariant();
            string hidden = Guid.NewGuid().ToString("B").ToUpperInvariant();
            string progId = "ObroVikTest.T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string dll = Path.Combine(Repo.TempDir(), "ComTest.dll");
            CompilerParameters options = new CompilerParameters(new[] { "System.dll" }, dll);
            CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                Source.Replace("HIDDEN", hidden.Trim('{', '}')).Replace("GUID", guid.Trim('{', '}')).Replace("PROGID", progId));
            Assert.False(compiled.Errors.HasErrors);
            Assembly asm = Assembly.LoadFrom(dll);
            string classes = @"Software\Classes\";
            bool hadCategories = Registry.CurrentUser.OpenSubKey(classes + "Component Categories") != null;
            try
            {
                Utilities.Instance.RegisterAssembly(asm, true, false, OBDELIXTargetRegistryHive.trh64Bits, true);

                using (RegistryKey inproc = Registry.CurrentUser.OpenSubKey(classes + @"CLSID\" + guid + @"\InprocServer32"))
                {
                    Assert.Equal("mscoree.dll", inproc.GetValue(""));
                    Assert.Equal("ComTest.ComThing", inproc.GetValue("Class"));
                    Assert.Equal(asm.FullName, inproc.GetValue("Assembly"));
                    Assert.Equal(asm.ImageRuntimeVersion, inproc.GetValue("RuntimeVersion"));
                    Assert.Equal(asm.CodeBase, inproc.GetValue("CodeBase"));
                    Assert.Equal("ComTest.ComThing", inproc.OpenSubKey("1.2.3.4").GetValue("Class"));
                }
                Assert.Equal(progId, Registry.CurrentUser.OpenSubKey(classes + @"CLSID\" + guid + @"\ProgId").GetValue(""));
                Assert.Equal(guid, Registry.CurrentUser.OpenSubKey(classes + progId + @"\CLSID").GetValue(""));
                // Hidden is ComVisible(false), so no CLSID key may exist for it.
                Assert.Null(Registry.CurrentUser.OpenSubKey(classes + @"CLSID\" + hidden));
                Assert.Equal("ComTest.ComThing", Registry.CurrentUser.OpenSubKey(@"Software\" + progId).GetValue("registered"));

                Utilities.Instance.UnregisterAssembly(asm, false, OBDELIXTargetRegistryHive.trh64Bits, true, true);

                Assert.Null(Registry.CurrentUser.OpenSubKey(classes + @"CLSID\" + guid));
                Assert.Null(Registry.CurrentUser.OpenSubKey(classes + progId));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\" + progId));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(classes + @"CLSID\" + guid, false);
                Registry.CurrentUser.DeleteSubKeyTree(classes + progId, false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + progId, false);
                // Component Categories is deleted only when this test created it, so a key that
                // already existed stays.
                if (!hadCategories)
                    Registry.CurrentUser.DeleteSubKeyTree(classes + "Component Categories", false);
            }
        }
    }
}
