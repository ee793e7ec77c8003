// Stand-in for one file of a Visual Studio project (EnvDTE.ProjectItem), the member the wizards call:
// Open gives the window of the file in the given view; the stand-in IDE records the opened files.
namespace VisualStudio.Stubs
{
    public partial class ProjectItem
    {
        public EnvDTE.Window Open(string ViewKind)
        {
            ((Dte)project.DTE).Opened.Add(fileName);
            return new Window(project.DTE, System.IntPtr.Zero);
        }
    }
}
