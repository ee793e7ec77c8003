// Stand-in for the panes of Visual Studio's Output window (EnvDTE.OutputWindowPanes): the Build pane
// that Visual Studio always has, found by its name or its GUID. Called members only; the rest throw
// NotImplementedException.
using System;
using System.Linq;

namespace VisualStudio.Stubs
{
    public class OutputWindowPanes : EnvDTE.OutputWindowPanes
    {
        private readonly OutputWindowPane[] panes = { new OutputWindowPane("Build", new Guid("1BD8A850-02D1-11D1-BEE7-00A0C913D1F8")) };

        // index is the pane's name or its GUID ("{...}"); another one is not there, as in Visual Studio.
        public EnvDTE.OutputWindowPane Item(object index)
        {
            var name = index as string;
            return panes.FirstOrDefault(p => Guid.TryParse(name, out var guid) ? p.Id == guid : string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No output window pane " + index);
        }

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.DTE global::EnvDTE.OutputWindowPanes.DTE { get { throw new NotImplementedException(); } }
        global::EnvDTE.OutputWindow global::EnvDTE.OutputWindowPanes.Parent { get { throw new NotImplementedException(); } }
        int global::EnvDTE.OutputWindowPanes.Count { get { throw new NotImplementedException(); } }
        global::EnvDTE.OutputWindowPane global::EnvDTE.OutputWindowPanes.Add(string Name) { throw new NotImplementedException(); }
        System.Collections.IEnumerator global::EnvDTE.OutputWindowPanes.GetEnumerator() { throw new NotImplementedException(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { throw new NotImplementedException(); }
    }
}
