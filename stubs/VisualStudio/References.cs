// Stand-in for the references of a C#/VB project (VSLangProj.References): read from the project file's
// <Reference> elements; Add writes a new one (with its HintPath) into the file, as Visual Studio does
// when it saves the project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VisualStudio.Stubs
{
    public class References
    {
        private readonly Project project;
        private readonly List<Reference> list = new List<Reference>();

        public References(Project project)
        {
            this.project = project;
            var doc = XDocument.Load(project.FullName);
            foreach (var e in doc.Descendants().Where(e => e.Name.LocalName == "Reference"))
            {
                var include = (string)e.Attribute("Include") ?? string.Empty;
                var hint = e.Elements().FirstOrDefault(h => h.Name.LocalName == "HintPath")?.Value;
                list.Add(new Reference(include.Split(',')[0].Trim(), hint ?? include));
            }
        }

        public int Count => list.Count;

        // The reference whose name is bstrIdentity, or null.
        public Reference Find(string bstrIdentity) =>
            list.FirstOrDefault(r => string.Equals(r.Name, bstrIdentity, StringComparison.OrdinalIgnoreCase));

        // Adds a reference to the assembly file bstrPath (the file need not exist here).
        public Reference Add(string bstrPath)
        {
            var reference = new Reference(Path.GetFileNameWithoutExtension(bstrPath.Replace('\\', Path.DirectorySeparatorChar)), bstrPath);
            list.Add(reference);
            var doc = XDocument.Load(project.FullName);
            var ns = doc.Root.Name.Namespace;
            doc.Root.Add(new XElement(ns + "ItemGroup", new XElement(ns + "Reference", new XAttribute("Include", reference.Name), new XElement(ns + "HintPath", bstrPath))));
            doc.Save(project.FullName);
            return reference;
        }

        public System.Collections.IEnumerator GetEnumerator() => list.GetEnumerator();
    }
}
