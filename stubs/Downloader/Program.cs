// Stand-in for the downloader of a published add-in (setup.exe: the bootstrapper that downloads the
// new version's package and installs it with Windows Installer), which is not in this tree.
// Utilities.LaunchUpdates downloads it and starts it with /updaterPipe="\\.\pipe\<name>" /sid="..."
// /installDir="<add-in folder>"; it then speaks the updater's pipe protocol as the real one does:
// message 3 (connect: Param1 pipe, Param2 window handle, Param3 process id), message 5 (progress:
// Param1 state, Param2 source, Param3/4 bytes, Param5/6 install stages, Param7 prerequisites) for
// downloading, installing and finishing, then message 4 (disconnect). With /showRunningAppWarning="true" (as
// Utilities.LaunchUpdates starts it) it waits for the add-in's hosts before installing: state 7 (STATE_WAITING_HOST)
// start with the hosts of its string table (140), message 11 (the connected windows) until none but its own is
// left, state 7 complete. Installing here means writing "<installDir>/installed.txt" with the version of its string
// table (142). Exit code 0.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using ObroVik.Deployment;
using ObroVik.Deployment.Pipes;
using ObroVik.Projects.Common;

namespace ObroVik.Stubs.Downloader
{
	internal static class Program
	{
		private const int Hashtable = 7; // IPC.MessageDataType.Hashtable

		private static int Main(string[] args)
		{
			string pipeName = Argument(args, "/updaterPipe=");
			string installDir = Argument(args, "/installDir=");
			string version, hosts;
			using (StringLoader strings = new StringLoader(typeof(Program).Assembly.Location))
			{
				version = strings.Load(142);
				hosts = strings.Load(140);
			}
			string source = Path.GetFileName(typeof(Program).Assembly.Location);
			int pid = Process.GetCurrentProcess().Id;

			// The pipe's name is what follows \\.\pipe\ (how many of the backslashes arrive depends on
			// how the command line was split).
			string name = pipeName.Substring(pipeName.LastIndexOf('\\') + 1);
			using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.None))
			{
				pipe.Connect(10000);
				pipe.ReadMode = PipeTransmissionMode.Message;
				pipeName = @"\\.\pipe\" + name;
				Call(pipe, 3, pipeName, (long)pid, pid);
				Progress(pipe, DownloaderStates.STATE_DOWNLOADING | DownloaderStates.STATE_START_OPERATION, source, 100, 0);
				Progress(pipe, DownloaderStates.STATE_DOWNLOADING | DownloaderStates.STATE_COMPLETE_OPERATION, source, 100, 100);
				if (Argument(args, "/showRunningAppWarning=") == "true")
				{
					Progress(pipe, DownloaderStates.STATE_WAITING_HOST | DownloaderStates.STATE_START_OPERATION, hosts, 0, 0);
					while (HostConnected(pipe, pid))
						Thread.Sleep(500);
					Progress(pipe, DownloaderStates.STATE_WAITING_HOST | DownloaderStates.STATE_COMPLETE_OPERATION, hosts, 0, 0);
				}
				Progress(pipe, DownloaderStates.STATE_INSTALLING | DownloaderStates.STATE_START_OPERATION, source, 0, 0);
				if (!string.IsNullOrEmpty(installDir))
				{
					Directory.CreateDirectory(installDir);
					File.WriteAllText(Path.Combine(installDir, "installed.txt"), version);
				}
				Progress(pipe, DownloaderStates.STATE_INSTALLING | DownloaderStates.STATE_COMPLETE_OPERATION, source, 0, 0);
				Progress(pipe, DownloaderStates.STATE_FINISHING, version, 0, 0);
				Call(pipe, 4, pipeName, (long)pid);
			}
			return 0;
		}

		private static string Argument(string[] args, string name)
		{
			foreach (string arg in args)
				if (arg.StartsWith(name, StringComparison.OrdinalIgnoreCase))
					return arg.Substring(name.Length).Trim('"');
			return string.Empty;
		}

		private static void Progress(PipeStream pipe, DownloaderStates state, string source, long max, long value)
		{
			Call(pipe, 5, (int)state, source, max, value, 0, 0, false);
		}

		// Whether a window other than its own (message 3's Param2, its process id) is connected to the updater.
		private static bool HostConnected(PipeStream pipe, long self)
		{
			byte[] answer = Call(pipe, 11);
			using (MemoryStream stream = new MemoryStream(answer, 4, answer.Length - 4))
				foreach (long window in ((Hashtable)new BinaryFormatter().Deserialize(stream)).Values)
					if (window != self)
						return true;
			return false;
		}

		// One request (a table of Message and Param1..n, as IPCRequest writes it) and its answer (as
		// IPCResponse writes it: its data type, then the data).
		private static byte[] Call(PipeStream pipe, int message, params object[] parameters)
		{
			Hashtable table = new Hashtable();
			table["Message"] = message;
			for (int i = 0; i < parameters.Length; i++)
				table["Param" + (i + 1)] = parameters[i];
			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(BitConverter.GetBytes(Hashtable), 0, 4);
				new BinaryFormatter().Serialize(stream, table);
				byte[] request = stream.ToArray();
				pipe.Write(request, 0, request.Length);
			}
			byte[] buffer = new byte[pipe.InBufferSize];
			MemoryStream answer = new MemoryStream();
			do
			{
				int read = pipe.Read(buffer, 0, buffer.Length);
				if (read == 0)
					throw new IOException("The updater closed the pipe.");
				answer.Write(buffer, 0, read);
			}
			while (!pipe.IsMessageComplete);
			return answer.ToArray();
		}
	}
}
