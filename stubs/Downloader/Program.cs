// Stand-in for the downloader of a published add-in (setup.exe: the bootstrapper that downloads the
// new version's package and installs it with Windows Installer), which is not in this tree.
// Utilities.LaunchUpdates downloads it and starts it with /updaterPipe="\\.\pipe\<name>" /sid="..."
// /installDir="<add-in folder>"; it then speaks the updater's pipe protocol as the real one does:
// message 3 (connect: Param1 pipe, Param2 window handle, Param3 process id), message 5 (progress:
// Param1 state, Param2 source, Param3/4 bytes, Param5/6 install stages, Param7 prerequisites) for
// downloading, installing and finishing, then message 4 (disconnect). Installing here means writing
// "<installDir>/installed.txt" with the version of its string table (142). Exit code 0.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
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
			string version;
			using (StringLoader strings = new StringLoader(typeof(Program).Assembly.Location))
				version = strings.Load(142);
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

		// One request (a table of Message and Param1..n, as IPCRequest writes it) and its answer.
		private static void Call(PipeStream pipe, int message, params object[] parameters)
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
			do
			{
				if (pipe.Read(buffer, 0, buffer.Length) == 0)
					throw new IOException("The updater closed the pipe.");
			}
			while (!pipe.IsMessageComplete);
		}
	}
}
