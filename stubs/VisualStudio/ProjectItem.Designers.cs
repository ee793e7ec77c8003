// Stand-in for one file of a Visual Studio project (EnvDTE.ProjectItem): the code model of the file
// (read when first asked for) and its sub-items (a file has none).
namespace VisualStudio.Stubs
{
    public partial class ProjectItem
    {
        private FileCodeModel fileCodeModel;
        private ProjectItems subItems;

        public EnvDTE.FileCodeModel FileCodeModel => fileCodeModel ?? (fileCodeModel = new FileCodeModel(this, fileName));
        public EnvDTE.ProjectItems ProjectItems => subItems ?? (subItems = new ProjectItems(project));
    }
}
