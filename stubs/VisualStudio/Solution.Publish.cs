// Stand-in for Visual Studio's open solution: it is also the EnvDTE80.Solution2 that Visual Studio's
// solution object is (the registrar reads SolutionBuild through it). Called members only; the rest
// throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public partial class Solution : EnvDTE80.Solution2
    {
        // Not called by the product: the real Visual Studio object would answer these.
        EnvDTE.Project EnvDTE80.Solution2.AddSolutionFolder(string Name) { throw new NotImplementedException(); }
        string EnvDTE80.Solution2.GetProjectItemTemplate(string TemplateName, string Language) { throw new NotImplementedException(); }
        string EnvDTE80.Solution2.GetProjectTemplate(string TemplateName, string Language) { throw new NotImplementedException(); }
        global::EnvDTE.Properties EnvDTE80.Solution2.Properties { get { throw new NotImplementedException(); } }
        bool EnvDTE80.Solution2.IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        bool EnvDTE80.Solution2.Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.Globals EnvDTE80.Solution2.Globals { get { throw new NotImplementedException(); } }
        global::EnvDTE.AddIns EnvDTE80.Solution2.AddIns { get { throw new NotImplementedException(); } }
        object EnvDTE80.Solution2.ExtenderNames { get { throw new NotImplementedException(); } }
        string EnvDTE80.Solution2.ExtenderCATID { get { throw new NotImplementedException(); } }
        global::EnvDTE.Project EnvDTE80.Solution2.AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive) { throw new NotImplementedException(); }
        void EnvDTE80.Solution2.Remove(global::EnvDTE.Project proj) { throw new NotImplementedException(); }
        string EnvDTE80.Solution2.get_TemplatePath(string ProjectType) { throw new NotImplementedException(); }
        object EnvDTE80.Solution2.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
        global::EnvDTE.ProjectItem EnvDTE80.Solution2.FindProjectItem(string FileName) { throw new NotImplementedException(); }
        string EnvDTE80.Solution2.ProjectItemsTemplatePath(string ProjectKind) { throw new NotImplementedException(); }
    }
}
