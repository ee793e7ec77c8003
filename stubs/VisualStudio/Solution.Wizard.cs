// Stand-in for Visual Studio's open solution (EnvDTE.Solution), the members the project wizards call:
// SaveAs writes the .sln with its projects, Close and Open put the solution away and read it back.
using System.IO;
using System.Linq;
using System.Text;

namespace VisualStudio.Stubs
{
    public partial class Solution
    {
        public void SaveAs(string FileName)
        {
            var sln = new StringBuilder("Microsoft Visual Studio Solution File, Format Version 12.00\r\n");
            foreach (EnvDTE.Project p in projects)
            {
                var relative = p.FullName.StartsWith(Path.GetDirectoryName(FileName) + Path.DirectorySeparatorChar) ? p.FullName.Substring(Path.GetDirectoryName(FileName).Length + 1) : p.FullName;
                sln.AppendFormat("Project(\"{0}\") = \"{1}\", \"{2}\", \"{{{3}}}\"\r\nEndProject\r\n", p.Kind, p.Name, relative.Replace(Path.DirectorySeparatorChar, '\\'), System.Guid.NewGuid().ToString().ToUpperInvariant());
            }
            File.WriteAllText(FileName, sln.ToString());
            fullName = FileName;
        }

        public void Close(bool SaveFirst)
        {
            if (SaveFirst && fullName.Length > 0)
                SaveAs(fullName);
            projects.Clear();
            fullName = string.Empty;
        }

        // Reads the projects a .sln lists (the files SaveAs wrote).
        public void Open(string FileName)
        {
            projects.Clear();
            foreach (var line in File.ReadAllLines(FileName).Where(l => l.StartsWith("Project(")))
            {
                var path = line.Split(',')[1].Trim().Trim('"').Replace('\\', Path.DirectorySeparatorChar);
                projects.Add(new Project(dte, projects, Path.Combine(Path.GetDirectoryName(FileName), path)));
            }
            fullName = FileName;
        }
    }
}
