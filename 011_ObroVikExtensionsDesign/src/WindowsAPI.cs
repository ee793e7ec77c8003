/*
 * Declares P/Invoke entry points for the foreground and active window handles and for the COM
 * running object table and bind contexts. The ole32 calls return HRESULTs as int instead of
 * throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ObroVik.Extensions.Design
{
    internal class WindowsAPI
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("User32")]
        public static extern int GetActiveWindow();

        [DllImport("ole32.dll")]
        public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

        [DllImport("ole32.dll")]
        public static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);
    }
}
