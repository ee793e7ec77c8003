// Stand-in for one file of a Visual Studio project (EnvDTE.ProjectItem): the code model of the file,
// read when first asked for.
namespace VisualStudio.Stubs
{
    public partial class ProjectItem
    {
        private FileCodeModel fileCodeModel;

        public EnvDTE.FileCodeModel FileCodeModel => fileCodeModel ?? (fileCodeModel = new FileCodeModel(this, fileName));
    }
}
