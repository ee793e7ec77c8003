using System;
using System.Diagnostics;

namespace ObroVik.Extensions.Design
{
    /// <summary>Finds the main window of a process (the Visual Studio that hosts the designers).</summary>
    internal static class MainWindowFinder
    {
        public static IntPtr Find(int processId)
        {
            using (Process process = Process.GetProcessById(processId))
                return process.MainWindowHandle;
        }
    }
}
