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

        // Items not yet in the project file are written as Compile (.cs/.vb) or None items.
        public void Save(string FileName)
        {
            var file = string.IsNullOrEmpty(FileName) ? FullName : FileName;
            var folder = Path.GetDirectoryName(FullName);
            var doc = XDocument.Load(FullName);
            var ns = doc.Root.Name.Namespace;
            var listed = doc.Descendants().Select(e => (string)e.Attribute("Include")).Where(s => s != null).ToList();
            var group = new XElement(ns + "ItemGroup");
            foreach (ProjectItem item in projectItems)
            {
                var path = item.get_FileNames(0);
                var relative = path.StartsWith(folder + Path.DirectorySeparatorChar) ? path.Substring(folder.Length + 1) : path;
                relative = relative.Replace(Path.DirectorySeparatorChar, '\\');
                if (listed.Contains(relative, StringComparer.OrdinalIgnoreCase))
                    continue;
                var ext = Path.GetExtension(path).ToLowerInvariant();
                group.Add(new XElement(ns + (ext == ".cs" || ext == ".vb" ? "Compile" : "None"), new XAttribute("Include", relative)));
            }
            if (group.HasElements)
                doc.Root.Add(group);
            doc.Save(file);
        }
    }
}
