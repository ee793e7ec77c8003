using System;
using System.IO;
using System.Text;
using ObroVik.Deployment.Vista;
using Xunit;

namespace ObroVik.Tests.Programs
{
    public class VDWToolTests
    {
        static readonly string Exe = Repo.Exe("012_VDWTool", "VDWTool.exe");

        [Fact]
        public void EmbedsTransformAsLanguageStorage()
        {
            var dir = Repo.TempDir();
            var msi = Packages.Msi(dir);
            var mst = Packages.Mst(dir, "de-DE.mst", "German transform 4711");

            var r = Repo.Run(Exe, msi, mst);

            Assert.True(r.Code == 0, r.Err);
            Assert.Equal("Intel;1033,1031,0", Packages.Summary(msi, "Template"));
            Assert.Equal("1031", StorageNames(msi));
            Assert.Contains("German transform 4711", Encoding.ASCII.GetString(File.ReadAllBytes(msi)));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MissingMsiFails()
        {
            var dir = Repo.TempDir();
            var mst = Packages.Mst(dir, "de-DE.mst", "German transform");

            var r = Repo.Run(Exe, Path.Combine(dir, "missing.msi"), mst);

            Assert.Equal(1, r.Code);
            Assert.Contains("VDWTool error: MSI file", r.Err);
            Directory.Delete(dir, true);
        }

        // The names in the package's _Storages table, read back through the msi.dll calls.
        static string StorageNames(string msi)
        {
            Assert.Equal(0u, MsiInterop.MsiOpenDatabase(msi, MsiDbPersistMode.ReadOnly, out var db));
            Assert.Equal(0u, MsiInterop.MsiDatabaseOpenView(db, "SELECT `Name` FROM `_Storages`", out var view));
            Assert.Equal(0u, MsiInterop.MsiViewExecute(view, IntPtr.Zero));
            var names = new StringBuilder();
            var rec = IntPtr.Zero;
            var name = new StringBuilder(64);
            while (MsiInterop.MsiViewFetch(view, ref rec) == 0)
            {
                uint size = (uint)name.Capacity;
                MsiInterop.MsiRecordGetString(rec, 1, name, ref size);
                names.Append(names.Length > 0 ? "," : "").Append(name);
                MsiInterop.MsiCloseHandle(rec);
            }
            MsiInterop.MsiCloseHandle(view);
            MsiInterop.MsiCloseHandle(db);
            return names.ToString();
        }
    }
}
