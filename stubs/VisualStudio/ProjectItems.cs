// Stand-in for the items of a Visual Studio project (EnvDTE.ProjectItems).
// Called members only; the rest throw NotImplementedException.
using System.Collections.Generic;
using System;

namespace VisualStudio.Stubs
{
    public partial class ProjectItems : EnvDTE.ProjectItems
    {
        private readonly Project project;
        private readonly List<EnvDTE.ProjectItem> list = new List<EnvDTE.ProjectItem>();

        public ProjectItems(Project project)
        {
            this.project = project;
        }

        internal ProjectItem Add(string fileName)
        {
            var item = new ProjectItem(project, fileName);
            list.Add(item);
            return item;
        }

        public int Count => list.Count;
        public EnvDTE.Project ContainingProject => project;
        public object Parent => project;
        public EnvDTE.DTE DTE => project.DTE;

        // index is 1-based, or an item name.
        public EnvDTE.ProjectItem Item(object index)
        {
            if (index is int i)
                return list[i - 1];
            foreach (var item in list)
                if (string.Equals(item.Name, index as string, StringComparison.OrdinalIgnoreCase))
                    return item;
            throw new ArgumentException("No such item: " + index);
        }

        public System.Collections.IEnumerator GetEnumerator() => list.GetEnumerator();

        // Adds an existing file to the project (the file stays where it is).
        public EnvDTE.ProjectItem AddFromFile(string FileName) => Add(FileName);

        // Not called by the product: the real Visual Studio object would answer these.
        string global::EnvDTE.ProjectItems.Kind { get { throw new NotImplementedException(); } }
        global::EnvDTE.ProjectItem global::EnvDTE.ProjectItems.AddFromTemplate(string FileName, string Name) { throw new NotImplementedException(); }
        global::EnvDTE.ProjectItem global::EnvDTE.ProjectItems.AddFromDirectory(string Directory) { throw new NotImplementedException(); }
        global::EnvDTE.ProjectItem global::EnvDTE.ProjectItems.AddFolder(string Name, string Kind) { throw new NotImplementedException(); }
    }
}
