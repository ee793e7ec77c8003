// Stand-in for a project loaded in Visual Studio (EnvDTE.Project), the members the wizards call: the
// language object with the references, and Save, which writes the items added to the project into its file.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VisualStudio.Stubs
{
    public partial class Project
    {
        private VSProject vsProject;

        public object Object => vsProject ?? (vsProject = new VSProject(this));

        // Items not yet in the project file are written as Compile (.cs/.vb) or None items; a nested
        // item (a .Designer file) depends on the item it is nested under.
        public void Save(string FileName)
        {
            var file = string.IsNullOrEmpty(FileName) ? FullName : FileName;
            var folder = Path.GetDirectoryName(FullName);
            var doc = XDocument.Load(FullName);
            var ns = doc.Root.Name.Namespace;
            var listed = doc.Descendants().Select(e => (string)e.Attribute("Include")).Where(s => s != null).ToList();
            var group = new XElement(ns + "ItemGroup");
            void Write(ProjectItem item, ProjectItem parent)
            {
                var path = item.get_FileNames(0);
                var relative = path.StartsWith(folder + Path.DirectorySeparatorChar) ? path.Substring(folder.Length + 1) : path;
                relative = relative.Replace(Path.DirectorySeparatorChar, '\\');
                if (!listed.Contains(relative, StringComparer.OrdinalIgnoreCase))
                {
                    var ext = Path.GetExtension(path).ToLowerInvariant();
                    var element = new XElement(ns + (ext == ".cs" || ext == ".vb" ? "Compile" : "None"), new XAttribute("Include", relative));
                    if (parent != null)
                        element.Add(new XElement(ns + "DependentUpon", parent.Name));
                    group.Add(element);
                }
                foreach (ProjectItem child in item.ProjectItems)
                    Write(child, item);
            }
            foreach (ProjectItem item in projectItems)
                Write(item, null);
            if (group.HasElements)
                doc.Root.Add(group);
            doc.Save(file);
        }
    }
}
