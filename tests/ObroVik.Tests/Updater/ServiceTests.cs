/*
 * Runs the built updater service under mono-service, with the test's settings written into a
 * private copy of the exe, and talks to it over its named pipe the way the updater and downloader
 * do. Each test derives the service's pipe name from a random product code and the 1.0.0 version,
 * and opens an IPCServer under a second name to receive what the service forwards. The service's
 * process id is read from the lock file named with -l:, and the finally block sends that process
 * SIGTERM. The first two tests then wait for "Service stopped." in the log.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.CSharp;
using ObroVik.Deployment.Pipes;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests.Updater
{
    // The updater service (008) under mono-service, with a stand-in updater pipe in the test.
    public class ServiceTests
    {
        // The updater's end of the pipe the service forwards to: records each request and answers
        // {Forwarded = true}.
        sealed class FakeUpdater : IPCCallback
        {
            /// <summary>
            /// Filled on the pipe server's callback threads and read on the test thread, so each
            /// access locks the list itself.
            /// </summary>
            public readonly List<Hashtable> Requests = new List<Hashtable>();

            public void OnAsyncConnect(PipeStream pipe, out object state) { state = null; }

            public void OnAsyncDisconnect(PipeStream pipe, object state) { }

            public void OnAsyncMessage(PipeStream pipe, byte[] data, int bytes, object state)
            {
                // Clone makes a shallow copy of the request's table, which is kept after the
                // request is disposed at the end of the using block.
                using (var request = new IPC.IPCRequest(data, bytes))
                    lock (Requests)
                        Requests.Add((Hashtable)request.DataTable.Clone());
                // Every message gets the same reply, so a message the service forwards comes back
                // to the test as a table whose Forwarded is true.
                using (var response = new IPC.IPCResponse(UpdaterHost.Table("Forwarded", true)))
                {
                    var answer = response.PrepareResponseData();
                    pipe.Write(answer, 0, answer.Length);
                }
            }

            /// <summary>
            /// Returns the latest recorded request carrying this Message number, or null if there
            /// is none; FindLast scans from the end, so a repeated message yields its newest
            /// parameters. Every recorded request is expected to hold an int under Message.
            /// </summary>
            public Hashtable Last(int message)
            {
                lock (Requests)
                    return Requests.FindLast(r => (int)r["Message"] == message);
            }
        }

        [Fact]
        public void Service_answers_its_pipe_messages_and_stops()
        {
            // The random product code makes both pipe names, and so this service instance, unique
            // to the run.
            var productCode = Guid.NewGuid();
            var log = Path.Combine(Repo.TempDir(), "log");
            var work = Repo.TempDir();
            // ProductCode is written braced and upper-case, while the pipe names below use the
            // same Guid in the "N" format: 32 hex digits with no dashes or braces.
            var exe = UpdaterHost.Install("008_ObroVikDeploymentUpdater", "ObroVik.Deployment.UpdaterService.exe", new Dictionary<string, string>
            {
                ["ProductCode"] = "{" + productCode.ToString().ToUpper() + "}",
                ["ApplicationID"] = Guid.NewGuid().ToString(),
                ["ProjectName"] = "TestAddin",
                ["Version"] = "1.0.0",
            }, log);
            // The N-format product code followed by the Version setting 1.0.0 with underscores,
            // giving <32 hex digits>_1_0_0_UpdaterService.
            var servicePipe = productCode.ToString("N") + "_1_0_0_UpdaterService";
            // The test gives the service this name in message 14, and the fake updater's IPCServer
            // listens on it.
            var updaterPipe = "TestUpdater_" + productCode.ToString("N");
            var fake = new FakeUpdater();
            var server = new IPCServer(updaterPipe, fake);
            var lockFile = Path.Combine(work, "service.lock");
            var marker = Path.Combine(work, "ran.txt");
            var program = Path.Combine(work, "program.sh");
            // The service is asked to run this script through message 5, and the marker file it
            // writes shows that it ran.
            File.WriteAllText(program, "#!/bin/sh\necho ran > \"" + marker + "\"\n");
            // The script needs its execute bit before it can be started directly.
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();

            // mono-service detaches the service, so WaitForExit waits only for the launcher. -l:
            // names the lock file, and the quoted work folder follows as the service's argument.
            UpdaterHost.Start("mono-service", "\"" + exe + "\" -l:" + lockFile + " \"" + work + "\"").WaitForExit();
            try
            {
                var pipe = new NamedPipeClientStream(".", servicePipe, PipeDirection.InOut, PipeOptions.None);
                // Connect is retried with a 200 ms timeout for up to 30 seconds while the service
                // starts. On failure the assertion shows the service log.
                Assert.True(UpdaterHost.WaitFor(() => { try { pipe.Connect(200); return true; } catch (Exception) { return false; } }, 30), UpdaterHost.Log(log));
                // ReadMode can be set only on a connected pipe. Message mode lets UpdaterHost.Call
                // read a whole reply by IsMessageComplete.
                pipe.ReadMode = PipeTransmissionMode.Message;

                // The updater names its pipe (14), then the downloader's messages come.
                Assert.Equal(1, UpdaterHost.Call(pipe, UpdaterHost.Table("Message", 14, "PipeName", updaterPipe, "UserName", "user")));
                // The full path of the service's own pipe goes in Param1 of message 3, as the
                // downloader's pipe.
                var full = @"\\.\pipe\" + servicePipe;
                // Message 3 is forwarded to the fake updater, and its reply table comes back as
                // the value of the call.
                var forwarded = (Hashtable)UpdaterHost.Call(pipe, UpdaterHost.Table("Message", 3, "Param1", full, "Param2", 42L, "Param3", 4242));
                Assert.Equal(true, forwarded["Forwarded"]);
                // The forwarded Param1 has been replaced with the full path of the updater's pipe.
                Assert.Equal(@"\\.\pipe\" + updaterPipe, fake.Last(3)["Param1"]);
                Assert.Contains("The downloader connected to the service.", UpdaterHost.Log(log));

                // The reply to message 5 is an object array, expected to hold two true values. The
                // marker file then confirms within 10 seconds that the script ran.
                var started = (object[])UpdaterHost.Call(pipe, UpdaterHost.Table("Message", 5, "Param1", 0x10001006, "Param2", program));
                Assert.Equal(new object[] { true, true }, started);
                Assert.True(UpdaterHost.WaitFor(() => File.Exists(marker), 10));

                // Messages 6 and 7 are forwarded as well, and message 6's Param2 reaches the fake
                // updater unchanged.
                UpdaterHost.Call(pipe, UpdaterHost.Table("Message", 6, "Param1", "The package is broken", "Param2", 1603));
                Assert.Equal(1603, fake.Last(6)["Param2"]);
                UpdaterHost.Call(pipe, UpdaterHost.Table("Message", 7));
                Assert.NotNull(fake.Last(7));

                // Message 4, carrying the same pipe path and number as message 3, makes the
                // service log that the downloader disconnected.
                UpdaterHost.Call(pipe, UpdaterHost.Table("Message", 4, "Param1", full, "Param2", 42L));
                Assert.Contains("The downloader disconnected from the service.", UpdaterHost.Log(log));
                pipe.Dispose();
            }
            finally
            {
                // The lock file exists only once the service has started; its text is the process
                // id that receives SIGTERM.
                if (File.Exists(lockFile))
                    Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
                // The fake updater's pipe server is stopped whether or not the assertions passed.
                server.ServerStop();
            }
            // Checked after the cleanup, so a failed assertion inside the try still leads to the
            // service being terminated first.
            Assert.True(UpdaterHost.WaitFor(() => UpdaterHost.Log(log).Contains("Service stopped."), 20), UpdaterHost.Log(log));
        }

        // The updater registers (3) and its pipe closes without the closing message (4): the update
        // is over, so the service lets the next updater restart it (14) and stops at once.
        [Fact]
        public void Service_ends_the_update_when_the_updater_pipe_closes_unannounced()
        {
            var productCode = Guid.NewGuid();
            var work = Repo.TempDir();
            var log = Path.Combine(work, "log");
            var lockFile = Path.Combine(work, "service.lock");
            var exe = UpdaterHost.Install("008_ObroVikDeploymentUpdater", "ObroVik.Deployment.UpdaterService.exe", new Dictionary<string, string>
            {
                ["ProductCode"] = "{" + productCode.ToString().ToUpper() + "}",
                ["ApplicationID"] = Guid.NewGuid().ToString(),
                ["ProjectName"] = "TestAddin",
                ["Version"] = "1.0.0",
            }, log);
            var servicePipe = productCode.ToString("N") + "_1_0_0_UpdaterService";
            var updaterPipe = "TestUpdater_" + productCode.ToString("N");
            var server = new IPCServer(updaterPipe, new FakeUpdater());
            // The same message 14 table is sent three times. The test expects the replies 1 before
            // message 3, 2 after it, and 1 again on a new connection.
            var restart = UpdaterHost.Table("Message", 14, "PipeName", updaterPipe, "UserName", "user");

            UpdaterHost.Start("mono-service", "\"" + exe + "\" -l:" + lockFile + " \"" + work + "\"").WaitForExit();
            try
            {
                var pipe = new NamedPipeClientStream(".", servicePipe, PipeDirection.InOut, PipeOptions.None);
                Assert.True(UpdaterHost.WaitFor(() => { try { pipe.Connect(200); return true; } catch (Exception) { return false; } }, 30), UpdaterHost.Log(log));
                Assert.Equal(1, UpdaterHost.Call(pipe, restart));
                // The test registers the downloader with message 3, as in the first test.
                UpdaterHost.Call(pipe, UpdaterHost.Table("Message", 3, "Param1", @"\\.\pipe\" + servicePipe, "Param2", 42L, "Param3", 4242));
                Assert.Equal(2, UpdaterHost.Call(pipe, restart));
                // Disposing the pipe closes it without message 4, the case under test.
                pipe.Dispose();

                // A new client on the same name; the service has to accept another connection
                // within 5 seconds.
                var next = new NamedPipeClientStream(".", servicePipe, PipeDirection.InOut, PipeOptions.None);
                next.Connect(5000);
                // Repeated on the same connection until the reply is 1 again, which shows the
                // earlier update has been ended.
                Assert.True(UpdaterHost.WaitFor(() => (int)UpdaterHost.Call(next, restart) == 1, 5), UpdaterHost.Log(log));
                next.Dispose();
            }
            finally
            {
                if (File.Exists(lockFile))
                    Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
                server.ServerStop();
            }
            Assert.True(UpdaterHost.WaitFor(() => UpdaterHost.Log(log).Contains("Service stopped."), 20), UpdaterHost.Log(log));
        }

        // A silent administrator install: the service starts <ProjectName>.updater.exe from its own folder
        // (a stand-in here that writes its arguments) with the add-in's folder.
        [Fact]
        public void Service_starts_the_updater_beside_its_assembly()
        {
            var work = Repo.TempDir();
            var log = Path.Combine(work, "log");
            var lockFile = Path.Combine(work, "service.lock");
            var marker = Path.Combine(work, "updater.txt");
            // SilentMode and admin Privileges are the settings this test adds. No client connects
            // to the service, so only its startup can launch the program.
            var exe = UpdaterHost.Install("008_ObroVikDeploymentUpdater", "ObroVik.Deployment.UpdaterService.exe", new Dictionary<string, string>
            {
                ["ProductCode"] = "{" + Guid.NewGuid().ToString().ToUpper() + "}",
                ["ApplicationID"] = Guid.NewGuid().ToString(),
                ["ProjectName"] = "TestAddin",
                ["Version"] = "1.0.0",
                ["SilentMode"] = "true",
                ["Privileges"] = "admin",
            }, log);
            // Compiled beside the installed service exe, under the name built from the ProjectName
            // setting: TestAddin.updater.exe.
            var updater = new CompilerParameters(new string[0], Path.Combine(Path.GetDirectoryName(exe), "TestAddin.updater.exe")) { GenerateExecutable = true };
            // The compiled program writes its arguments joined by spaces into the marker, so the
            // exact argument list the service passed can be compared. A compile error fails the
            // test before the service starts.
            Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(updater,
                "class P { static void Main(string[] a) { System.IO.File.WriteAllText(@\"" + marker + "\", string.Join(\" \", a)); } }").Errors.HasErrors);

            UpdaterHost.Start("mono-service", "\"" + exe + "\" -l:" + lockFile + " \"" + work + "\"").WaitForExit();
            try
            {
                // The service has 30 seconds from startup to launch the program.
                Assert.True(UpdaterHost.WaitFor(() => File.Exists(marker), 30), UpdaterHost.Log(log));
                // An empty /sid= followed by /installDir= with the work folder, which was the
                // argument passed to the service.
                Assert.Equal("/sid= /installDir=" + work, File.ReadAllText(marker));
            }
            finally
            {
                // Only the process id in the lock file is signalled; this test does not wait for
                // the service's stop message in the log.
                if (File.Exists(lockFile))
                    Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
            }
        }
    }
}
