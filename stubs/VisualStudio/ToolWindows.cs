// Stand-in for Visual Studio's tool windows (EnvDTE80.ToolWindows, DTE2.ToolWindows), the members the
// registrar calls: the Output window and the Error List. Called members only; the rest throw
// NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public class ToolWindows : EnvDTE80.ToolWindows
    {
        public ToolWindows(Dte dte)
        {
            OutputWindow = new OutputWindow(dte);
            ErrorList = new ErrorList(dte);
        }

        public EnvDTE.OutputWindow OutputWindow { get; }
        public EnvDTE80.ErrorList ErrorList { get; }

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.DTE global::EnvDTE80.ToolWindows.DTE { get { throw new NotImplementedException(); } }
        object global::EnvDTE80.ToolWindows.GetToolWindow(string Name) { throw new NotImplementedException(); }
        global::EnvDTE.ToolBox global::EnvDTE80.ToolWindows.ToolBox { get { throw new NotImplementedException(); } }
        global::EnvDTE.CommandWindow global::EnvDTE80.ToolWindows.CommandWindow { get { throw new NotImplementedException(); } }
        global::EnvDTE.UIHierarchy global::EnvDTE80.ToolWindows.SolutionExplorer { get { throw new NotImplementedException(); } }
        global::EnvDTE.TaskList global::EnvDTE80.ToolWindows.TaskList { get { throw new NotImplementedException(); } }
    }
}
