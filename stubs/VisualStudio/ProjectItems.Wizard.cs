// Stand-in for the items of a Visual Studio project (EnvDTE.ProjectItems), the member the item wizards
// call: AddFromFileCopy copies the file into the project's folder and adds the copy.
using System.IO;

namespace VisualStudio.Stubs
{
    public partial class ProjectItems
    {
        public EnvDTE.ProjectItem AddFromFileCopy(string FilePath)
        {
            var target = Path.Combine(Path.GetDirectoryName(project.FullName), Path.GetFileName(FilePath));
            if (!string.Equals(Path.GetFullPath(FilePath), Path.GetFullPath(target)))
                File.Copy(FilePath, target, true);
            return Add(target);
        }
    }
}
