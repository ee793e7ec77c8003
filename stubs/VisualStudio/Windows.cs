// Stand-in for the IDE's windows (EnvDTE.Windows, DTE.Windows): the stand-in IDE has its main window
// and gives a window for any tool window GUID asked for. Called members only; the rest throw
// NotImplementedException.
using System;
using System.Collections.Generic;

namespace VisualStudio.Stubs
{
    public class Windows : EnvDTE.Windows
    {
        private readonly Dte dte;
        private readonly List<EnvDTE.Window> list = new List<EnvDTE.Window>();

        public Windows(Dte dte)
        {
            this.dte = dte;
            list.Add(dte.MainWindow);
        }

        public int Count => list.Count;
        public EnvDTE.DTE DTE => dte;
        public EnvDTE.DTE Parent => dte;

        // index is 1-based, or a tool window GUID.
        public EnvDTE.Window Item(object index) => index is int i ? list[i - 1] : new Window(dte, IntPtr.Zero);

        public System.Collections.IEnumerator GetEnumerator() => list.GetEnumerator();

        // Not called by the product: the real Visual Studio object would answer these.
        EnvDTE.Window EnvDTE.Windows.CreateToolWindow(EnvDTE.AddIn AddInInst, string ProgID, string Caption, string GuidPosition, ref object DocObj) { throw new NotImplementedException(); }
        EnvDTE.Window EnvDTE.Windows.CreateLinkedWindowFrame(EnvDTE.Window Window1, EnvDTE.Window Window2, EnvDTE.vsLinkedWindowType Link) { throw new NotImplementedException(); }
    }
}
