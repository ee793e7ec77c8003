/*
 * Runs the built updater program under Mono against a FileServer holding a version_info.xml that
 * the test writes. Results are checked through the files the program writes, the requests the
 * server saw, the log and the registry key named by the application ID. Run prepares the served
 * folder with a package for 1.0.1, Start installs and launches the updater with silent user-level
 * settings, and Dispose kills the updater and closes the server. The current version is 1.0.0, the
 * language 1033 and the check interval 60.
 */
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

        /// <summary>
        /// Each call draws a new ProductCode. ApplicationID comes from the Run, so the test can
        /// open the same registry key.
        /// </summary>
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
            // Every version gets the same installationUrl. The package is then expected at
            // <url>/1033/<version>/TestAddin.exe, the path that Run fills for 1.0.1.
            var xml = "<application name=\"TestAddin\"><product language=\"1033\">";
            foreach (var v in versions)
                xml += "<version name=\"" + v + "\" installationUrl=\"" + url + "\" updateType=\"msi\" scope=\"perUser\"><files><file>TestAddin.exe</file></files></version>";
            File.WriteAllText(Path.Combine(dir, "version_info.xml"), xml + "</product></application>");
        }

        // Runs the updater with a server holding version_info.xml of the versions (and the downloader
        // stand-in as the package of 1.0.1); gives it and the test's folders.
        internal sealed class Run : IDisposable
        {
            /// <summary>
            /// Web is the served folder, InstallDir is passed as /installDir, and LogDir is a
            /// folder inside a temp folder that does not exist yet and is written as logLocation.
            /// </summary>
            public readonly string Web = Repo.TempDir(), InstallDir = Repo.TempDir(), LogDir = Path.Combine(Repo.TempDir(), "log");
            public readonly string AppId = Guid.NewGuid().ToString();
            public readonly FileServer Server;
            public System.Diagnostics.Process Updater;

            public Run(params string[] versions)
            {
                // The server's URL is known only once it has started on a free port, so
                // version_info.xml is written afterwards.
                Server = new FileServer(Web);
                WriteVersionInfo(Web, Server.Url.TrimEnd('/'), versions);
                Directory.CreateDirectory(Path.Combine(Web, "1033", "1.0.1"));
                // Only 1.0.1 has a package. The downloader program from stubs is placed there
                // under the file name that the version entry lists.
                File.Copy(Repo.Exe("stubs/Downloader", "ObroVik.Stubs.Downloader.exe"), Path.Combine(Web, "1033", "1.0.1", "TestAddin.exe"));
            }

            public void Start(string url)
            {
                // The URL is a parameter, so a test can point the updater somewhere other than its
                // own server.
                var exe = UpdaterHost.Install("009_ObroVikDeploymentUpdater", Exe, Settings(AppId, url), LogDir);
                // /sid is passed with an empty quoted value.
                Updater = UpdaterHost.Start("mono", "\"" + exe + "\" /sid=\"\" /installDir=\"" + InstallDir + "\"");
            }

            public string Log => UpdaterHost.Log(LogDir);

            public bool LogSays(string text, int seconds) => UpdaterHost.WaitFor(() => Log.Contains(text), seconds);

            /// <summary>
            /// CreateSubKey opens the key and creates it if it is missing. Callers dispose the key
            /// they get.
            /// </summary>
            public RegistryKey Key() => Registry.CurrentUser.CreateSubKey(@"Software\ClickTwice\" + AppId);

            public void Dispose()
            {
                // Updater is still null if Start was never called.
                if (Updater != null)
                    UpdaterHost.Stop(Updater);
                Server.Dispose();
            }
        }

        [Fact]
        public void Updater_downloads_and_installs_a_newer_version()
        {
            using (var run = new Run("1.0.0", "1.0.1"))
            {
                run.Start(run.Server.Url);
                var installed = Path.Combine(run.InstallDir, "installed.txt");
                // The 1.0.1 package is expected to write installed.txt into InstallDir holding its
                // version. Download and install get up to 90 seconds.
                Assert.True(UpdaterHost.WaitFor(() => File.Exists(installed), 90), run.Log);
                Assert.Equal("1.0.1", File.ReadAllText(installed));
                Assert.True(run.Server.Requested("GET /version_info.xml"));
                Assert.True(run.Server.Requested("GET /1033/1.0.1/TestAddin.exe"));
                // The log line "Client disconnected" is waited for, and only then are the UI
                // states checked.
                Assert.True(run.LogSays("Client disconnected", 30), run.Log);
                Assert.Contains("UI state: Downloading", run.Log);
                Assert.Contains("UI state: Installing", run.Log);
            }
        }

        [Fact]
        public void Updater_with_the_newest_version_does_nothing_and_keeps_the_next_check_time()
        {
            using (var run = new Run("1.0.0"))
            {
                run.Start(run.Server.Url);
                // The test waits for "Thread check point 10" in the log before checking that
                // nothing was downloaded.
                Assert.True(run.LogSays("Thread check point 10", 60), run.Log);
                Assert.True(run.Server.Requested("GET /version_info.xml"));
                Assert.DoesNotContain("New update is ready", run.Log);
                // With only 1.0.0 listed, the 1.0.1 package is never asked for, not even with
                // HEAD.
                Assert.False(run.Server.Requested("HEAD /1033/1.0.1/TestAddin.exe"));
                // AutoUpdateInterval is 60 minutes. Mono's registry writes the value to disk within seconds.
                Assert.True(UpdaterHost.WaitFor(() => { using (var key = run.Key()) return key.GetValue("CheckUpdatesTime") != null; }, 15));
                using (var key = run.Key())
                {
                    // CheckUpdatesTime is a file time. With the 60-minute interval it has to fall
                    // between 55 and 61 minutes from now.
                    var next = DateTime.FromFileTime((long)key.GetValue("CheckUpdatesTime"));
                    Assert.InRange(next, DateTime.Now.AddMinutes(55), DateTime.Now.AddMinutes(61));
                }
            }
        }

        [Fact]
        public void Updater_does_not_check_before_the_time_the_user_chose_to_be_reminded()
        {
            using (var run = new Run("1.0.0", "1.0.1"))
            {
                using (var key = run.Key())
                {
                    // CheckUpdatesAt is set an hour ahead as a QWord file time and flushed before
                    // the updater starts.
                    key.SetValue("CheckUpdatesAt", DateTime.Now.AddHours(1).ToFileTime(), RegistryValueKind.QWord);
                    key.Flush();
                }
                run.Start(run.Server.Url);
                Assert.True(run.LogSays("Thread check point 3", 60), run.Log);
                // A further 3 seconds passes before the log and the requests are checked, so a
                // check that carried on would have time to show up.
                System.Threading.Thread.Sleep(3000);
                Assert.DoesNotContain("Thread check point 4", run.Log);
                // The server must have seen no request at all, not even for version_info.xml.
                Assert.Empty(run.Server.Requests);
            }
        }

        [Fact]
        public void Updater_reports_an_unreachable_url()
        {
            using (var run = new Run("1.0.0", "1.0.1"))
            {
                // A port that was free a moment earlier has nothing listening on it, so the
                // connection fails.
                run.Start("http://127.0.0.1:" + UpdaterHost.FreePort() + "/");
                Assert.True(run.LogSays("System.Net.WebException", 60), run.Log);
                Assert.DoesNotContain("Thread check point 6", run.Log);
                Assert.Contains("UI state: CheckUpdates", run.Log);
            }
        }
    }
}
