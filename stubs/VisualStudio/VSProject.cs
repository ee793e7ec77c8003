// Stand-in for the language object of a C#/VB project (VSLangProj.VSProject, EnvDTE.Project.Object):
// its references. The product reaches it late-bound (References, then Find/Add/GetEnumerator and a
// reference's Name, Path and SpecificVersion), so a plain class with those members serves.
namespace VisualStudio.Stubs
{
    public class VSProject
    {
        public VSProject(Project project)
        {
            Project = project;
            References = new References(project);
        }

        public EnvDTE.Project Project { get; }
        public References References { get; }
    }
}
