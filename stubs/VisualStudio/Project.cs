// Stand-in for a project loaded in Visual Studio (EnvDTE.Project): read from its .csproj/.vbproj file.
// Called members only; the rest throw NotImplementedException.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System;

namespace VisualStudio.Stubs
{
    public partial class Project : EnvDTE.Project
    {
        private readonly Dte dte;
        private readonly Projects collection;
        private readonly Properties properties;
        private readonly ProjectItems projectItems;

        // Reads the project file as Visual Studio loads it: name, kind by extension, properties and items.
        public Project(Dte dte, Projects collection, string fileName)
        {
            this.dte = dte;
            this.collection = collection;
            FullName = fileName;
            Name = Path.GetFileNameWithoutExtension(fileName);
            Kind = string.Equals(Path.GetExtension(fileName), ".vbproj", StringComparison.OrdinalIgnoreCase)
                ? "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}"
                : "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";

            var doc = XDocument.Load(fileName);
            string Read(string name) => doc.Descendants().Where(e => e.Name.LocalName == name).Select(e => e.Value).FirstOrDefault() ?? string.Empty;
            var assemblyName = Read("AssemblyName");
            if (assemblyName.Length == 0)
                assemblyName = Name;
            var outputType = Read("OutputType");
            var rootNamespace = Read("RootNamespace");
            var frameworkVersion = Read("TargetFrameworkVersion");

            // These properties are read once here, so later edits to the project file do not reach
            // them.
            properties = new Properties(this);
            properties.Add("FullPath", Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar);
            properties.Add("AssemblyName", assemblyName);
            properties.Add("DefaultNamespace", rootNamespace.Length > 0 ? rootNamespace : Name);
            properties.Add("OutputFileName", assemblyName + (string.Equals(outputType, "Exe", StringComparison.OrdinalIgnoreCase) || string.Equals(outputType, "WinExe", StringComparison.OrdinalIgnoreCase) ? ".exe" : ".dll"));
            // Visual Studio gives the target framework as 0xMMMMmmmm, e.g. v4.8 -> 0x00040008.
            if (Version.TryParse(frameworkVersion.TrimStart('v'), out var v))
                properties.Add("TargetFramework", (uint)((v.Major << 16) | v.Minor));

            projectItems = new ProjectItems(this);
            // Items are kept flat, in the order the file lists them, whereas Visual Studio nests
            // files under folder items and dependent files under their parent.
            foreach (var include in doc.Descendants().Where(e => e.Name.LocalName == "Compile" || e.Name.LocalName == "None" || e.Name.LocalName == "Content").Select(e => (string)e.Attribute("Include")).Where(s => s != null))
                projectItems.Add(Path.Combine(Path.GetDirectoryName(fileName), include.Replace('\\', Path.DirectorySeparatorChar)));
        }

        public string Name { get; set; }
        public string FullName { get; }
        public string FileName => FullName;
        /// <summary>
        /// UniqueName is the bare file name here, while Visual Studio gives the project file's path
        /// relative to the solution's folder, so the two match only for a project beside the
        /// solution.
        /// </summary>
        public string UniqueName => Path.GetFileName(FullName);
        public string Kind { get; }
        public EnvDTE.DTE DTE => dte;
        public EnvDTE.Projects Collection => collection;
        public EnvDTE.Properties Properties => properties;
        public EnvDTE.ProjectItems ProjectItems => projectItems;

        // Not called by the product: the real Visual Studio object would answer these.
        bool global::EnvDTE.Project.IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        object global::EnvDTE.Project.ExtenderNames { get { throw new NotImplementedException(); } }
        string global::EnvDTE.Project.ExtenderCATID { get { throw new NotImplementedException(); } }
        bool global::EnvDTE.Project.Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.Globals global::EnvDTE.Project.Globals { get { throw new NotImplementedException(); } }
        global::EnvDTE.ProjectItem global::EnvDTE.Project.ParentProjectItem { get { throw new NotImplementedException(); } }
        global::EnvDTE.CodeModel global::EnvDTE.Project.CodeModel { get { throw new NotImplementedException(); } }
        void global::EnvDTE.Project.SaveAs(string NewFileName) { throw new NotImplementedException(); }
        object global::EnvDTE.Project.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
        void global::EnvDTE.Project.Delete() { throw new NotImplementedException(); }
    }
}
