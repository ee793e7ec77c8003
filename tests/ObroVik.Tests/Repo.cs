using System;
using System.Diagnostics;
using System.IO;

namespace ObroVik.Tests
{
    // Paths of the repository and its built programs, and a way to run one under mono.
    static class Repo
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var dir = Path.GetDirectoryName(typeof(Repo).Assembly.Location);
            // Walks up from the test assembly's folder. At the file system root GetDirectoryName
            // gives null, which ends in the throw.
            while (dir != null && !File.Exists(Path.Combine(dir, "ObroVik.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir ?? throw new InvalidOperationException("ObroVik.sln not found");
        }

        public static string Exe(string folder, string name) =>
            Path.Combine(Root, folder, "bin", "Debug", name);

        public static string TempDir()
        {
            // Each call gets a new GUID-named folder, so tests never share files.
            var dir = Path.Combine(Path.GetTempPath(), "obrovik-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Runs a program under mono and gives its exit code and output.
        public static (int Code, string Out, string Err) Run(string exe, params string[] args)
        {
            // Each argument is quoted, so paths with spaces stay single arguments.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = Path.GetDirectoryName(exe),
            };
            using (var p = Process.Start(psi))
            {
                // Closing stdin means a program that reads input sees end of file instead of
                // waiting.
                p.StandardInput.Close();
                // Both streams are read at the same time before the wait, so a full pipe can't
                // stall the child process.
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                // After two minutes the process is killed and the exe's path is thrown as a
                // TimeoutException.
                if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(exe); }
                return (p.ExitCode, output.Result, err.Result);
            }
        }
    }
}
