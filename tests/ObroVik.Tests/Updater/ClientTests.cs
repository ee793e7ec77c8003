/*
 * Builds a minimal add-in module assembly at run time, with a loader manifest beside it, and
 * installs the updater executable in the folder the client searches. It then drives the client
 * against the real updater process. The checks read the updater's log file and its pipe answers:
 * registering and unregistering a window, the connected-windows query, asking the updater to
 * close, and an update that has to wait until the add-in unregisters. When the updater does not
 * log its close in time, it is stopped by the process id it answered, so no process is left
 * running.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;
using ObroVik.Deployment;
using Xunit;

namespace ObroVik.Tests.Updater
{
    // The updater client (OBDELIXUpdaterManager) of an add-in module: it starts the updater
    // program installed for the add-in and talks to it over its pipe.
    public class ClientTests
    {
        // An add-in module in its own folder, beside its adxloader.dll.manifest (an assembly named after the folder:
        // a second assembly of the same name would load as the first).
        static object MakeModule(string dir, string appId, Guid productCode, string appDataDir)
        {
            // The assembly file is named after its folder, so each test's temporary folder gives
            // its module a distinct assembly name.
            var path = Path.Combine(dir, Path.GetFileName(dir) + ".dll");
            // Referencing the assembly that holds OBDELIXUpdaterModule lets TestModule derive from
            // the add-in module base class.
            var options = new CompilerParameters(new[] { "System.dll", typeof(OBDELIXUpdaterModule).Assembly.Location }, path);
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options, "public class TestModule : ObroVik.MSO.OBDELIXAddinModule { }");
            // If compilation fails, the first compiler error becomes the assertion message.
            Assert.False(result.Errors.HasErrors, result.Errors.Count > 0 ? result.Errors[0].ToString() : "");
            // The application name, id, version, product code and app data folder in this manifest
            // must match what InstallUpdater writes, or the client would look for the updater in
            // another folder.
            File.WriteAllText(Path.Combine(dir, "adxloader.dll.manifest"),
                "<configuration><installer><application>TestAddin</application><id>" + appId + "</id>" +
                "<autoUpdateEnabled>true</autoUpdateEnabled><installationUrl>http://127.0.0.1:1/</installationUrl>" +
                "<language>1033</language><version>1.0.0</version><productCode>{" + productCode + "}</productCode>" +
                "<updaterAutoDownload>true</updaterAutoDownload><silent>false</silent>" +
                "<appDataDirectory>" + appDataDir + "</appDataDirectory></installer></configuration>");
            // Loading from the file path makes GetType find TestModule in this folder's assembly.
            return Activator.CreateInstance(Assembly.LoadFrom(path).GetType("TestModule"));
        }

        /// <summary>
        /// The window handle the client reports; the tests look for its numeric value in the
        /// updater log and in the answers.
        /// </summary>
        static readonly IntPtr Window = (IntPtr)0x5150;

        // The updater with the settings installed where OBDELIXUpdaterApp looks for "<application>.updater.exe"
        // (<appData>\<application>\<id>\<version>).
        static void InstallUpdater(string appId, Guid productCode, string appData, string log, Dictionary<string, string> settings)
        {
            // These assignments overwrite any entries of the same names the caller passed, so the
            // identity settings always match this add-in.
            settings["ApplicationID"] = appId;
            settings["ProductCode"] = "{" + productCode + "}";
            settings["ProjectName"] = "TestAddin";
            settings["Version"] = "1.0.0";
            settings["Privileges"] = "user";
            // The target folder follows the appData\application\id\version layout, here with
            // version 1.0.0 and the file name TestAddin.updater.exe.
            UpdaterHost.Install("009_ObroVikDeploymentUpdater", "ObroVik.Deployment.Updater.exe", settings,
                log, Path.Combine(appData, "TestAddin", appId, "1.0.0"), "TestAddin.updater.exe");
        }

        // The installed updater and the client of an add-in module in moduleDir.
        static OBDELIXUpdaterManager Client(string appId, string log, string moduleDir, Dictionary<string, string> settings)
        {
            // A fresh product code for each client is written both into the updater settings and
            // into the module's manifest.
            var productCode = Guid.NewGuid();
            var appData = Repo.TempDir();
            InstallUpdater(appId, productCode, appData, log, settings);
            return new OBDELIXUpdaterManager(MakeModule(moduleDir, appId, productCode, appData), false, string.Empty, Window);
        }

        [Fact]
        public void Client_starts_the_updater_registers_sends_and_unregisters()
        {
            var log = Path.Combine(Repo.TempDir(), "log");
            using (var manager = Client(Guid.NewGuid().ToString(), log, Repo.TempDir(), new Dictionary<string, string>()))
            {
                manager.RegisterInstance(false);
                // The log line shows that the connection carried this client's window handle.
                Assert.Contains("Client connected (window " + Window.ToInt64(), UpdaterHost.Log(log));

                object windows;
                Assert.True(manager.SendDataToUpdater(UpdaterHost.Table("Message", (int)OBDELIXUpdaterClient.MODULE_MSG.MODULE_MSG_GETCONNECTEDWINDOWS), out windows));
                // The answer is a Hashtable keyed from 0, and entry 0 is this client's handle.
                Assert.Equal(Window.ToInt64(), ((Hashtable)windows)[0]);

                manager.UnregisterInstance();
                Assert.Contains("Client disconnected (window " + Window.ToInt64(), UpdaterHost.Log(log));
                object none;
                Assert.True(manager.SendDataToUpdater(UpdaterHost.Table("Message", (int)OBDELIXUpdaterClient.MODULE_MSG.MODULE_MSG_GETCONNECTEDWINDOWS), out none));
                // After unregistering, the same query answers an empty table.
                Assert.Empty((Hashtable)none);

                // "May the updater unload?" (8) answers its process id and closes it.
                object pid;
                Assert.True(manager.SendDataToUpdater(UpdaterHost.Table("Message", 8), out pid));
                // Polls the log for the close line; on timeout the updater is stopped by the id it
                // answered, and the assertion then fails with the log as its message.
                var closed = UpdaterHost.WaitFor(() => UpdaterHost.Log(log).Contains("Updater closed."), 20);
                if (!closed)
                    UpdaterHost.Stop(Process.GetProcessById((int)pid));
                Assert.True(closed, UpdaterHost.Log(log));
            }
        }

        // A client made by a server constructor (no add-in module) starts the updater as well.
        [Fact]
        public void Server_client_starts_the_updater_and_registers()
        {
            var log = Path.Combine(Repo.TempDir(), "log");
            var appId = Guid.NewGuid().ToString();
            var productCode = Guid.NewGuid();
            var appData = Repo.TempDir();
            InstallUpdater(appId, productCode, appData, log, new Dictionary<string, string>());
            using (var app = new OBDELIXUpdaterApp("TestAddin", "http://127.0.0.1:1/", "1033", "1.0.0", "{" + productCode + "}", appId, true, false,
                string.Empty, appData, Window, null, true, false))
            {
                // The client registers and unregisters under the test process's own id.
                int self = Process.GetCurrentProcess().Id;
                Assert.True(app.RegisterInstance(self), UpdaterHost.Log(log));
                app.UnregisterInstance(self);
                // SendData hands back the answer itself, here the updater's process id used if it
                // has to be stopped.
                var pid = app.SendData(UpdaterHost.Table("Message", 8));
                var closed = UpdaterHost.WaitFor(() => UpdaterHost.Log(log).Contains("Updater closed."), 20);
                if (!closed)
                    UpdaterHost.Stop(Process.GetProcessById((int)pid));
                Assert.True(closed, UpdaterHost.Log(log));
            }
        }

        // The downloader (started with /showRunningAppWarning) waits while the add-in is connected, then installs once.
        [Fact]
        public void Update_waits_for_the_addin_and_installs_once_it_unregisters()
        {
            var moduleDir = Repo.TempDir();
            var installed = Path.Combine(moduleDir, "installed.txt");
            // Run prepares an update from 1.0.0 to 1.0.1 served by a local server; the client
            // settings point the updater at that server and make it silent.
            using (var run = new UpdaterTests.Run("1.0.0", "1.0.1"))
            using (var manager = Client(run.AppId, run.LogDir, moduleDir, new Dictionary<string, string>
            {
                ["InstallationUrl"] = run.Server.Url,
                ["Language"] = "1033",
                ["SilentMode"] = "true",
            }))
            {
                manager.RegisterInstance(false);
                Assert.True(run.LogSays("Please close Excel application.", 60), run.Log);
                // The two-second pause leaves time for an install that came too early, so the file
                // check below means something.
                System.Threading.Thread.Sleep(2000);
                Assert.False(File.Exists(installed));

                manager.UnregisterInstance();
                Assert.True(run.LogSays("Updater closed.", 30), run.Log);
                // The installed file holds the new version, and the package was requested exactly
                // once.
                Assert.Equal("1.0.1", File.ReadAllText(installed));
                Assert.Single(run.Server.Requests.Where(r => r == "GET /1033/1.0.1/TestAddin.exe"));
            }
        }
    }
}
