// Stand-in for one file of a Visual Studio project (EnvDTE.ProjectItem), the members the wizards call:
// Open gives the window of the file in the given view (the stand-in IDE records the opened files);
// ProjectItems holds the files nested under this one (e.g. its .Designer file).
namespace VisualStudio.Stubs
{
    public partial class ProjectItem
    {
        private ProjectItems nested;

        public EnvDTE.ProjectItems ProjectItems => nested ?? (nested = new ProjectItems(project));

        public EnvDTE.Window Open(string ViewKind)
        {
            ((Dte)project.DTE).Opened.Add(fileName);
            return new Window(project.DTE, System.IntPtr.Zero);
        }
    }
}
