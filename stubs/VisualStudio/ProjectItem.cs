// Stand-in for one file of a Visual Studio project (EnvDTE.ProjectItem).
// Called members only; the rest throw NotImplementedException.
using System.IO;
using System;

namespace VisualStudio.Stubs
{
    public partial class ProjectItem : EnvDTE.ProjectItem
    {
        private readonly Project project;
        private readonly string fileName;

        public ProjectItem(Project project, string fileName)
        {
            this.project = project;
            this.fileName = fileName;
            Name = Path.GetFileName(fileName);
        }

        /// <summary>
        /// Setting Name here only changes this string, while in Visual Studio it renames the file.
        /// </summary>
        public string Name { get; set; }
        // A physical file.
        public string Kind => "{6BB5F8EE-4483-11D3-8BCF-00C04F8EC28C}";
        public EnvDTE.Project ContainingProject => project;
        public EnvDTE.DTE DTE => project.DTE;
        public short FileCount => 1;
        /// <summary>
        /// Any index gives the one file name here, while Visual Studio takes the index as a
        /// position among FileCount files.
        /// </summary>
        public string get_FileNames(short index) => fileName;

        // Not called by the product: the real Visual Studio object would answer these.
        bool global::EnvDTE.ProjectItem.IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.ProjectItems global::EnvDTE.ProjectItem.Collection { get { throw new NotImplementedException(); } }
        global::EnvDTE.Properties global::EnvDTE.ProjectItem.Properties { get { throw new NotImplementedException(); } }
        object global::EnvDTE.ProjectItem.Object { get { throw new NotImplementedException(); } }
        object global::EnvDTE.ProjectItem.ExtenderNames { get { throw new NotImplementedException(); } }
        string global::EnvDTE.ProjectItem.ExtenderCATID { get { throw new NotImplementedException(); } }
        bool global::EnvDTE.ProjectItem.Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.ConfigurationManager global::EnvDTE.ProjectItem.ConfigurationManager { get { throw new NotImplementedException(); } }
        global::EnvDTE.Document global::EnvDTE.ProjectItem.Document { get { throw new NotImplementedException(); } }
        global::EnvDTE.Project global::EnvDTE.ProjectItem.SubProject { get { throw new NotImplementedException(); } }
        bool global::EnvDTE.ProjectItem.SaveAs(string NewFileName) { throw new NotImplementedException(); }
        bool global::EnvDTE.ProjectItem.get_IsOpen(string ViewKind) { throw new NotImplementedException(); }
        void global::EnvDTE.ProjectItem.Remove() { throw new NotImplementedException(); }
        void global::EnvDTE.ProjectItem.ExpandView() { throw new NotImplementedException(); }
        object global::EnvDTE.ProjectItem.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
        void global::EnvDTE.ProjectItem.Save(string FileName) { throw new NotImplementedException(); }
        void global::EnvDTE.ProjectItem.Delete() { throw new NotImplementedException(); }
    }
}
