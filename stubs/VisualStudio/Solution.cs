// Stand-in for Visual Studio's open solution (EnvDTE.Solution, DTE.Solution).
// Called members only; the rest throw NotImplementedException.
using System.IO;
using System;

namespace VisualStudio.Stubs
{
    public partial class Solution : EnvDTE.Solution
    {
        private readonly Dte dte;
        private readonly Projects projects;
        private readonly SolutionBuild solutionBuild;
        private string fullName = string.Empty;

        public Solution(Dte dte)
        {
            this.dte = dte;
            projects = new Projects(dte);
            solutionBuild = new SolutionBuild(dte, projects);
        }

        public EnvDTE.DTE DTE => dte;
        public EnvDTE.DTE Parent => dte;
        public EnvDTE.Projects Projects => projects;
        public EnvDTE.SolutionBuild SolutionBuild => solutionBuild;
        public int Count => projects.Count;
        public string FullName => fullName;
        public string FileName => fullName;
        public bool IsOpen => fullName.Length > 0;

        // Creates an empty solution <Destination>/<Name>.sln.
        public void Create(string Destination, string Name)
        {
            Directory.CreateDirectory(Destination);
            fullName = Path.Combine(Destination, Name + ".sln");
            projects.Clear();
        }

        // Adds an existing project file (.csproj/.vbproj) to the solution, as File > Add > Existing Project does.
        public EnvDTE.Project AddFromFile(string FileName, bool Exclusive)
        {
            if (!File.Exists(FileName))
                throw new FileNotFoundException("Project file not found", FileName);
            // Exclusive is ignored here, so the project always joins the current solution; in
            // Visual Studio, true closes the current solution and opens the project in a new one.
            var project = new Project(dte, projects, Path.GetFullPath(FileName));
            projects.Add(project);
            return project;
        }

        public EnvDTE.Project Item(object index) => projects.Item(index);
        public System.Collections.IEnumerator GetEnumerator() => projects.GetEnumerator();

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.Properties global::EnvDTE._Solution.Properties { get { throw new NotImplementedException(); } }
        bool global::EnvDTE._Solution.IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        bool global::EnvDTE._Solution.Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.Globals global::EnvDTE._Solution.Globals { get { throw new NotImplementedException(); } }
        global::EnvDTE.AddIns global::EnvDTE._Solution.AddIns { get { throw new NotImplementedException(); } }
        object global::EnvDTE._Solution.ExtenderNames { get { throw new NotImplementedException(); } }
        string global::EnvDTE._Solution.ExtenderCATID { get { throw new NotImplementedException(); } }
        global::EnvDTE.Project global::EnvDTE._Solution.AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive) { throw new NotImplementedException(); }
        void global::EnvDTE._Solution.Remove(global::EnvDTE.Project proj) { throw new NotImplementedException(); }
        string global::EnvDTE._Solution.get_TemplatePath(string ProjectType) { throw new NotImplementedException(); }
        object global::EnvDTE._Solution.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
        global::EnvDTE.ProjectItem global::EnvDTE._Solution.FindProjectItem(string FileName) { throw new NotImplementedException(); }
        string global::EnvDTE._Solution.ProjectItemsTemplatePath(string ProjectKind) { throw new NotImplementedException(); }
    }
}
