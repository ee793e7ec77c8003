// Stand-in for Visual Studio's Output window (EnvDTE.OutputWindow): its window and its panes.
// Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public class OutputWindow : EnvDTE.OutputWindow
    {
        public OutputWindow(Dte dte)
        {
            Parent = new Window(dte, IntPtr.Zero);
            OutputWindowPanes = new OutputWindowPanes();
        }

        public EnvDTE.Window Parent { get; }
        public EnvDTE.OutputWindowPanes OutputWindowPanes { get; }

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.DTE global::EnvDTE.OutputWindow.DTE { get { throw new NotImplementedException(); } }
        global::EnvDTE.OutputWindowPane global::EnvDTE.OutputWindow.ActivePane { get { throw new NotImplementedException(); } }
    }
}
