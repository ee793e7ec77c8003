using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ObroVik.Tests.Updater
{
    // The updater program (009) against version_info.xml served on 127.0.0.1.
    public class UpdaterTests
    {
        const string Exe = "ObroVik.Deployment.Updater.exe";

        static Dictionary<string, string> Settings(string appId, string url) => new Dictionary<string, string>
        {
            ["ApplicationID"] = appId,
            ["ProductCode"] = "{" + Guid.NewGuid().ToString().ToUpper() + "}",
            ["ProjectName"] = "TestAddin",
            ["ProductName"] = "Test Add-in",
            ["Version"] = "1.0.0",
            ["Language"] = "1033",
            ["InstallationUrl"] = url,
            ["Privileges"] = "user",
            ["SilentMode"] = "true",
            ["AutoUpdateInterval"] = "60",
        };

        // version_info.xml listing the versions, each installed from <url>/1033/<version>/TestAddin.exe.
        internal static void WriteVersionInfo(string dir, string url, params string[] versions)
        {
            var xml = "<application name=\"TestAddin\"><product language=\"1033\">";
            foreach (var v in versions)
                xml += "<version name=\"" + v + "\" installationUrl=\"" + url + "\" updateType=\"msi\" scope=\"perUser\"><files><file>TestAddin.exe</file></files></version>";
            File.WriteAllText(Path.Combine(dir, "version_info.xml"), xml + "</product></application>");
        }

        [Fact]
        public void Updater_downloads_and_installs_a_newer_version()
        {
            var web = Repo.TempDir();
            var installDir = Repo.TempDir();
            var log = Path.Combine(Repo.TempDir(), "log");
            var appId = Guid.NewGuid().ToString();
            using (var server = new FileServer(web))
            {
                WriteVersionInfo(web, server.Url.TrimEnd('/'), "1.0.0", "1.0.1");
                Directory.CreateDirectory(Path.Combine(web, "1033", "1.0.1"));
                File.Copy(Repo.Exe("stubs/Downloader", "ObroVik.Stubs.Downloader.exe"), Path.Combine(web, "1033", "1.0.1", "TestAddin.exe"));
                var exe = UpdaterHost.Install("009_ObroVikDeploymentUpdater", Exe, Settings(appId, server.Url), log);
                var updater = UpdaterHost.Start("mono", "\"" + exe + "\" /sid=\"\" /installDir=\"" + installDir + "\"");
                try
                {
                    var installed = Path.Combine(installDir, "installed.txt");
                    Assert.True(UpdaterHost.WaitFor(() => File.Exists(installed), 90), UpdaterHost.Log(log));
                    Assert.Equal("1.0.1", File.ReadAllText(installed));
                    Assert.True(server.Requested("GET /version_info.xml"));
                    Assert.True(server.Requested("GET /1033/1.0.1/TestAddin.exe"));
                    Assert.True(UpdaterHost.WaitFor(() => UpdaterHost.Log(log).Contains("Client disconnected"), 30), UpdaterHost.Log(log));
                    var text = UpdaterHost.Log(log);
                    Assert.Contains("UI state: Downloading", text);
                    Assert.Contains("UI state: Installing", text);
                }
                finally
                {
                    UpdaterHost.Stop(updater);
                }
            }
        }
    }
}
