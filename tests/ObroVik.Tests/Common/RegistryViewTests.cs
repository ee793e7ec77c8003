using System;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests.Common
{
    // The 32-bit and 64-bit registry views (OBDELIXRegistry / OBDELIXRegistryKey) on Mono's registry.
    public class RegistryViewTests
    {
        [Fact]
        public void ThirtyTwoBitViewIsRedirectedUnderWow6432NodeAndSwapPlatformSwitchesViews()
        {
            // A unique name per run keeps these keys apart from other runs.
            string name = "ObroVikTest" + Guid.NewGuid().ToString("N");
            string clsid = Guid.NewGuid().ToString("B").ToUpperInvariant();
            try
            {
                using (OBDELIXRegistryKey key = OBDELIXRegistry.LocalMachine32.CreateSubKey(@"SOFTWARE\" + name))
                    key.SetValue("view", "32");
                using (OBDELIXRegistryKey key = OBDELIXRegistry.ClassesRoot32.CreateSubKey(@"CLSID\" + clsid))
                    key.SetValue("", "32");
                using (OBDELIXRegistryKey key = OBDELIXRegistry.ClassesRoot32.CreateSubKey(name))
                    key.SetValue("", "shared");

                OBDELIXRegistryKey lm64 = OBDELIXRegistry.LocalMachine64;
                // The 64-bit view does not see the 32-bit key at the plain path, only under
                // WOW6432Node.
                Assert.Null(lm64.OpenSubKey(@"SOFTWARE\" + name));
                using (OBDELIXRegistryKey key = lm64.OpenSubKey(@"SOFTWARE\WOW6432Node\" + name))
                    Assert.Equal("32", key.GetValue("view"));
                OBDELIXRegistryKey cr64 = OBDELIXRegistry.ClassesRoot64;
                Assert.Null(cr64.OpenSubKey(@"CLSID\" + clsid));
                using (OBDELIXRegistryKey key = cr64.OpenSubKey(@"WOW6432Node\CLSID\" + clsid))
                    Assert.Equal("32", key.GetValue(""));
                // ProgID-style keys are shared by both views.
                using (OBDELIXRegistryKey key = cr64.OpenSubKey(name))
                    Assert.Equal("shared", key.GetValue(""));

                // The same path holds "64" and "32" at once, which shows the two views are stored
                // apart. Swapping twice returns the key to the 64-bit view.
                using (OBDELIXRegistryKey key = lm64.CreateSubKey(@"SOFTWARE\" + name))
                {
                    key.SetValue("view", "64");
                    key.SwapPlatform();
                    Assert.Equal(OBDELIXTargetRegistryHive.trh32Bits, key.TargetRegistryHive);
                    Assert.Equal("32", key.GetValue("view"));
                    key.SwapPlatform();
                    Assert.Equal("64", key.GetValue("view"));
                }
            }
            finally
            {
                // Both views are cleaned up, and passing false skips paths that are already gone.
                OBDELIXRegistry.LocalMachine64.DeleteSubKeyTree(@"SOFTWARE\" + name, false);
                OBDELIXRegistry.LocalMachine32.DeleteSubKeyTree(@"SOFTWARE\" + name, false);
                OBDELIXRegistry.ClassesRoot32.DeleteSubKeyTree(@"CLSID\" + clsid, false);
                OBDELIXRegistry.ClassesRoot64.DeleteSubKeyTree(name, false);
            }
            // Once cleanup is done, the 32-bit copy must be gone as seen from the 64-bit side too.
            Assert.Null(OBDELIXRegistry.LocalMachine64.OpenSubKey(@"SOFTWARE\WOW6432Node\" + name));
        }

        [Fact]
        public void KeyPathWrapperOpensFromTheRootAndLeavesCurrentKeyNullForAMissingPath()
        {
            string name = "ObroVikTest" + Guid.NewGuid().ToString("N");
            try
            {
                // CreateKey makes the intermediate key A along with B.
                using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.CreateKey(@"Software\" + name + @"\A\B"))
                    reg.CurrentKey.SetValue("v", 1);
                // A missing path does not throw; it gives a wrapper whose CurrentKey is null.
                using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(@"Software\" + name + @"\A\Missing", false))
                    Assert.Null(reg.CurrentKey);
                using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(@"Software\" + name + @"\A", false))
                using (OBDELIXRegistry sub = OBDELIXRegistry.OpenSubKey(reg, "B", false))
                    Assert.Equal(1, sub.CurrentKey.GetValue("v"));
            }
            finally
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + name, false);
            }
        }
    }
}
