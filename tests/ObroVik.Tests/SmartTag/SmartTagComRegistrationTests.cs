/*
 * Registers each sample smart tag class through the common registration utility into the 64-bit
 * hive. It then calls the public static Register method of the class's base type by reflection.
 * Both the 64-bit and 32-bit class-root views must then hold, under the CLSID, the matching loader
 * path, apartment threading, the assembly name and the class's default value. Unregistering from
 * both hives must leave neither view with an InprocServer32 default value. Empty loader files
 * stand beside the test assembly for the run and are deleted in finally.
 */
using System;
using System.IO;
using ObroVik.Projects.Common;
using ObroVik.SmartTag;
using Xunit;

namespace ObroVik.Tests.SmartTag
{
    // The [ComRegisterFunction]s of the recognizer and action classes point the COM class, written
    // by the registration before them, at the add-in's native loader (adxloader64.dll for the 64-bit
    // view, adxloader.dll for the 32-bit one), in both registry views.
    public class SmartTagComRegistrationTests
    {
        static OBDELIXRegistryKey View(bool is64) => is64 ? OBDELIXRegistry.ClassesRoot64 : OBDELIXRegistry.ClassesRoot32;

        /// <summary>
        /// Reads one value from a subkey of the chosen view, or null when the subkey is missing;
        /// the empty name reads the key's default value.
        /// </summary>
        static object Value(bool is64, string key, string name)
        {
            using (var root = View(is64))
            using (var k = root.OpenSubKey(key))
                return k?.GetValue(name);
        }

        [Theory]
        [InlineData(typeof(SmartTagHost.SampleRecognizer), "{42DF579F-66E2-476E-B25E-D321E582F4C2}")]
        [InlineData(typeof(SmartTagHost.SampleAction), "{28BC6F38-ECB1-4B54-B3F3-BFC87E75CAC2}")]
        public void RegisterPointsTheClassAtTheLoaderInBothViews_UnregisterRemovesIt(Type type, string classValue)
        {
            string dir = Path.GetDirectoryName(type.Assembly.Location);
            // The key name uses the braced, upper-cased form of the type's GUID, as CLSID\{...},
            // which is the form the assertions read back.
            string clsid = @"CLSID\" + type.GUID.ToString("B").ToUpperInvariant();
            // Register is looked up on the base type, not on the sample class, and invoked with a
            // null target, so it has to be static; its one argument is the type being registered.
            var registerFunction = type.BaseType.GetMethod("Register");
            File.WriteAllText(Path.Combine(dir, "adxloader.dll"), "");
            File.WriteAllText(Path.Combine(dir, "adxloader64.dll"), "");
            try
            {
                Utilities.Instance.RegisterType(type, true, true, OBDELIXTargetRegistryHive.trh64Bits, false, null);
                registerFunction.Invoke(null, new object[] { type });

                foreach (bool is64 in new[] { true, false })
                {
                    Assert.Equal(Path.Combine(dir, is64 ? "adxloader64.dll" : "adxloader.dll"), Value(is64, clsid + @"\InprocServer32", ""));
                    Assert.Equal("Apartment", Value(is64, clsid + @"\InprocServer32", "ThreadingModel"));
                    Assert.Equal("SmartTagHost", Value(is64, clsid + @"\InprocServer32", "Assembly"));
                    Assert.Equal(classValue, Value(is64, clsid, ""));
                }

                // Both hives are unregistered because the register function wrote both views,
                // while the first registration named only the 64-bit hive.
                foreach (var hive in new[] { OBDELIXTargetRegistryHive.trh64Bits, OBDELIXTargetRegistryHive.trh32Bits })
                    Utilities.Instance.UnregisterType(type, true, hive, false, true, null);
                Assert.Null(Value(true, clsid + @"\InprocServer32", ""));
                Assert.Null(Value(false, clsid + @"\InprocServer32", ""));
            }
            finally
            {
                File.Delete(Path.Combine(dir, "adxloader.dll"));
                File.Delete(Path.Combine(dir, "adxloader64.dll"));
            }
        }
    }
}
