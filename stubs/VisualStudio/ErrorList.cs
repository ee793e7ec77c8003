// Stand-in for Visual Studio's Error List window (EnvDTE80.ErrorList): its window. The tasks it lists
// come through its service, ErrorListService.cs. Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public class ErrorList : EnvDTE80.ErrorList
    {
        public ErrorList(Dte dte)
        {
            Parent = new Window(dte, IntPtr.Zero);
        }

        public EnvDTE.Window Parent { get; }

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.DTE global::EnvDTE80.ErrorList.DTE { get { throw new NotImplementedException(); } }
        bool global::EnvDTE80.ErrorList.ShowErrors { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        bool global::EnvDTE80.ErrorList.ShowWarnings { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        bool global::EnvDTE80.ErrorList.ShowMessages { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE80.ErrorItems global::EnvDTE80.ErrorList.ErrorItems { get { throw new NotImplementedException(); } }
        object global::EnvDTE80.ErrorList.SelectedItems { get { throw new NotImplementedException(); } }
    }
}
