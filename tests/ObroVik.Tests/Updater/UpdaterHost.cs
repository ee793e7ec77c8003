/*
 * Helpers shared by the updater tests. Install puts a built program into a fresh folder: every
 * other file is symlinked, the exe is rewritten with Mono.Cecil so that its embedded settings
 * resource holds the test's values, and its config gains a logLocation appSetting. Start runs the
 * program from that folder with MONO_IOMAP=all. Call sends one IPCRequest over a message-mode pipe
 * and decodes the reply, WaitFor polls a condition, and Log reads everything logged so far.
 * FileServer serves a folder over HTTP on a free loopback port.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Threading;
using Mono.Cecil;
using ObroVik.Deployment.Pipes;
using ObroVik.Projects.Common;

namespace ObroVik.Tests.Updater
{
    // What the updater tests share: a copy of a built updater program with its settings written
    // (as the publish form writes them), a small HTTP server on 127.0.0.1, waiting and the log.
    static class UpdaterHost
    {
        /// <summary>
        /// Manifest resource name of the settings inside the exe. Install throws at First if the
        /// program has no resource by this name.
        /// </summary>
        const string SettingsName = "ObroVik.Deployment.Updater.Properties.Resources.resources";

        // The program's folder linked into a new folder, with the settings and the log folder
        // (appSettings logLocation) written into its own copy of the exe and its config.
        public static string Install(string folder, string exeName, IDictionary<string, string> settings, string logDir,
            string dir = null, string installedName = null)
        {
            // A call with no dir gets a new temp folder, so installed copies are not shared
            // between tests.
            dir = dir ?? Repo.TempDir();
            installedName = installedName ?? exeName;
            Directory.CreateDirectory(dir);
            // The program must already be built in Debug under the repository root.
            var bin = Path.Combine(Repo.Root, folder, "bin", "Debug");
            foreach (var file in Directory.GetFiles(bin))
            {
                var name = Path.GetFileName(file);
                // The exe and its config are skipped because modified copies of both are written
                // below. Symlinks keep every other file the same as the build output.
                if (name != exeName && name != exeName + ".config")
                    Link(file, Path.Combine(dir, name));
            }
            using (var assembly = AssemblyDefinition.ReadAssembly(Path.Combine(bin, exeName)))
            {
                var resources = assembly.MainModule.Resources;
                var old = (EmbeddedResource)resources.First(r => r.Name == SettingsName);
                var data = new MemoryStream();
                using (var reader = new ResourceReader(old.GetResourceStream()))
                using (var writer = new ResourceWriter(data))
                {
                    // Each key keeps its old value unless the settings map has it. Keys in the map
                    // that the resource lacks are not added.
                    foreach (DictionaryEntry entry in reader)
                    {
                        var key = (string)entry.Key;
                        // Replacement values are written as strings, whatever type the original
                        // entry had.
                        writer.AddResource(key, settings.ContainsKey(key) ? settings[key] : entry.Value);
                    }
                    // Generate has to finish writing the table into data before ToArray reads it.
                    // The new resource takes the old one's index and attributes.
                    writer.Generate();
                    resources[resources.IndexOf(old)] = new EmbeddedResource(SettingsName, old.Attributes, data.ToArray());
                }
                // Writing into the install folder leaves the built exe in bin unchanged.
                assembly.Write(Path.Combine(dir, installedName));
            }
            var config = File.ReadAllText(Path.Combine(bin, exeName + ".config"));
            // The logLocation entry goes right after each literal <appSettings> tag; a config
            // without that tag gets no log folder.
            File.WriteAllText(Path.Combine(dir, installedName + ".config"),
                config.Replace("<appSettings>", "<appSettings>\n    <add key=\"logLocation\" value=\"" + logDir + "\" />"));
            return Path.Combine(dir, installedName);
        }

        /// <summary>
        /// Makes a symlink with ln -s and waits for it, so every link exists before Install
        /// returns.
        /// </summary>
        static void Link(string target, string link)
        {
            using (var p = Process.Start(new ProcessStartInfo("ln", "-s \"" + target + "\" \"" + link + "\"") { UseShellExecute = false }))
                p.WaitForExit();
        }

        // Starts the program (its path quoted first in the arguments) under MONO_IOMAP=all, as the
        // README runs the programs (the service's log folder is named with a backslash).
        public static Process Start(string fileName, string arguments)
        {
            // The working directory comes from the text between the first two double quotes, so
            // callers must start the arguments with the quoted program path. For "\"/t/x/a.exe\"
            // -l:..." Split('"')[1] is /t/x/a.exe and the folder is /t/x.
            var psi = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(arguments.Split('"')[1]) };
            // MONO_IOMAP=all makes Mono map backslashes and differences of case in paths onto the
            // file system.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        // One request over a message pipe and the value of its answer (IPCResponse.Value).
        public static object Call(PipeStream pipe, Hashtable table)
        {
            // The request is sent in a single write, which on a message-mode pipe makes up one
            // message.
            using (var request = new IPC.IPCRequest(table))
            {
                var data = request.GetRequestData();
                pipe.Write(data, 0, data.Length);
            }
            // Reads chunks of InBufferSize until IsMessageComplete, so a reply larger than the
            // buffer is joined before it is decoded.
            var buffer = new byte[pipe.InBufferSize];
            var answer = new MemoryStream();
            do
            {
                int read = pipe.Read(buffer, 0, buffer.Length);
                answer.Write(buffer, 0, read);
            }
            while (!pipe.IsMessageComplete);
            // A response created with 0 is refilled from the received bytes. Value is whatever the
            // other side answered: in these tests a number, a Hashtable or an object array.
            using (var response = new IPC.IPCResponse(0))
            {
                response.SetResponseData(answer.ToArray());
                return response.Value;
            }
        }

        /// <summary>
        /// Arguments alternate between key and value: ("Message", 3, "Param1", x) gives {Message=3,
        /// Param1=x}. An odd count throws IndexOutOfRangeException at the last key.
        /// </summary>
        public static Hashtable Table(params object[] keysAndValues)
        {
            var table = new Hashtable();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                table[keysAndValues[i]] = keysAndValues[i + 1];
            return table;
        }

        /// <summary>
        /// Kills the process if it is still running. InvalidOperationException, thrown for a
        /// process that has already gone, is ignored so that Dispose is still reached.
        /// </summary>
        public static void Stop(Process process)
        {
            try
            {
                if (!process.HasExited)
                    process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }

        /// <summary>
        /// Polls every 250 ms until the deadline and then tests once more, so a condition that
        /// becomes true at the very end still counts. With 0 seconds the condition is tested once.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(250);
            }
            return condition();
        }

        // The text of the log file(s) under the log folder ("" while there is none).
        public static string Log(string logDir)
        {
            if (!Directory.Exists(logDir))
                return string.Empty;
            // Reads every file in the folder tree and joins them in the order GetFiles returns.
            // FileShare.ReadWrite allows opening a file the running program still holds open for
            // writing.
            return string.Concat(Directory.GetFiles(logDir, "*", SearchOption.AllDirectories).Select(f =>
            {
                using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var r = new StreamReader(s))
                    return r.ReadToEnd();
            }));
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped before returning so
            // that the caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    // Serves the files of a folder at http://127.0.0.1:<port>/ and records the requests.
    sealed class FileServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string root;
        /// <summary>
        /// Each entry is "METHOD /path", for example "GET /version_info.xml". It is shared with the
        /// serving thread, so access is locked.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;

        public FileServer(string root)
        {
            this.root = root;
            var port = UpdaterHost.FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread, so it does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            // GetContext throws once Dispose has closed the listener, and the thread then returns.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                // The URL path maps onto the root folder: /1033/1.0.1/TestAddin.exe becomes
                // root/1033/1.0.1/TestAddin.exe.
                var path = Path.Combine(root, context.Request.Url.AbsolutePath.TrimStart('/'));
                // Recorded before the file lookup, so requests for missing files, which get a 404,
                // are listed too.
                lock (Requests)
                    Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                try
                {
                    if (!File.Exists(path))
                        context.Response.StatusCode = 404;
                    else
                    {
                        var data = File.ReadAllBytes(path);
                        context.Response.ContentLength64 = data.Length;
                        // HEAD gets the Content-Length header without a body.
                        if (context.Request.HttpMethod != "HEAD")
                            context.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    // Exceptions while answering are swallowed so that one failed response does
                    // not end the serving loop.
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public bool Requested(string request)
        {
            lock (Requests)
                return Requests.Contains(request);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
