using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics;
using System.IO;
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
        // An add-in module in its own folder, beside its adxloader.dll.manifest.
        static object MakeModule(string dir, string appId, Guid productCode, string appDataDir)
        {
            var path = Path.Combine(dir, "TestAddin.dll");
            var options = new CompilerParameters(new[] { "System.dll", typeof(OBDELIXUpdaterModule).Assembly.Location }, path);
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options, "public class TestModule : ObroVik.MSO.OBDELIXAddinModule { }");
            Assert.False(result.Errors.HasErrors, result.Errors.Count > 0 ? result.Errors[0].ToString() : "");
            File.WriteAllText(Path.Combine(dir, "adxloader.dll.manifest"),
                "<configuration><installer><application>TestAddin</application><id>" + appId + "</id>" +
                "<autoUpdateEnabled>true</autoUpdateEnabled><installationUrl>http://127.0.0.1:1/</installationUrl>" +
                "<language>1033</language><version>1.0.0</version><productCode>{" + productCode + "}</productCode>" +
                "<updaterAutoDownload>true</updaterAutoDownload><silent>false</silent>" +
                "<appDataDirectory>" + appDataDir + "</appDataDirectory></installer></configuration>");
            return Activator.CreateInstance(Assembly.LoadFrom(path).GetType("TestModule"));
        }

        [Fact]
        public void Client_starts_the_updater_registers_sends_and_unregisters()
        {
            var appId = Guid.NewGuid().ToString();
            var productCode = Guid.NewGuid();
            var appData = Repo.TempDir();
            var log = Path.Combine(Repo.TempDir(), "log");
            // Where OBDELIXUpdaterApp looks for "<application>.updater.exe": <appData>\<application>\<id>\<version>.
            UpdaterHost.Install("009_ObroVikDeploymentUpdater", "ObroVik.Deployment.Updater.exe", new System.Collections.Generic.Dictionary<string, string>
            {
                ["ApplicationID"] = appId,
                ["ProductCode"] = "{" + productCode + "}",
                ["ProjectName"] = "TestAddin",
                ["Version"] = "1.0.0",
                ["Privileges"] = "user",
            }, log, Path.Combine(appData, "TestAddin", appId, "1.0.0"), "TestAddin.updater.exe");
            var module = MakeModule(Repo.TempDir(), appId, productCode, appData);
            var window = (IntPtr)0x5150;

            using (var manager = new OBDELIXUpdaterManager(module, false, string.Empty, window))
            {
                manager.RegisterInstance(false);
                Assert.Contains("Client connected (window " + window.ToInt64(), UpdaterHost.Log(log));

                object windows;
                Assert.True(manager.SendDataToUpdater(UpdaterHost.Table("Message", (int)OBDELIXUpdaterClient.MODULE_MSG.MODULE_MSG_GETCONNECTEDWINDOWS), out windows));
                Assert.Equal(window.ToInt64(), ((Hashtable)windows)[0]);

                manager.UnregisterInstance();
                Assert.Contains("Client disconnected (window " + window.ToInt64(), UpdaterHost.Log(log));
                object none;
                Assert.True(manager.SendDataToUpdater(UpdaterHost.Table("Message", (int)OBDELIXUpdaterClient.MODULE_MSG.MODULE_MSG_GETCONNECTEDWINDOWS), out none));
                Assert.Empty((Hashtable)none);

                // "May the updater unload?" (8) answers its process id and closes it.
                object pid;
                Assert.True(manager.SendDataToUpdater(UpdaterHost.Table("Message", 8), out pid));
                var closed = UpdaterHost.WaitFor(() => UpdaterHost.Log(log).Contains("Updater closed."), 20);
                if (!closed)
                    UpdaterHost.Stop(Process.GetProcessById((int)pid));
                Assert.True(closed, UpdaterHost.Log(log));
            }
        }
    }
}
