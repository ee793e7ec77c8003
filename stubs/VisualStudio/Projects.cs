// Stand-in for the projects of Visual Studio's open solution (EnvDTE.Projects).
// Called members only; the rest throw NotImplementedException.
using System.Collections.Generic;
using System;

namespace VisualStudio.Stubs
{
    public partial class Projects : EnvDTE.Projects
    {
        private readonly Dte dte;
        private readonly List<EnvDTE.Project> list = new List<EnvDTE.Project>();

        public Projects(Dte dte)
        {
            this.dte = dte;
        }

        internal void Add(EnvDTE.Project project) => list.Add(project);
        internal void Clear() => list.Clear();

        public int Count => list.Count;
        public EnvDTE.DTE DTE => dte;
        public EnvDTE.DTE Parent => dte;

        // index is 1-based like Visual Studio's, or a project name / unique name.
        public EnvDTE.Project Item(object index)
        {
            if (index is int i)
                return list[i - 1];
            foreach (var p in list)
                if (string.Equals(p.Name, index as string, StringComparison.OrdinalIgnoreCase) || string.Equals(p.UniqueName, index as string, StringComparison.OrdinalIgnoreCase))
                    return p;
            throw new ArgumentException("No such project: " + index);
        }

        public System.Collections.IEnumerator GetEnumerator() => list.GetEnumerator();

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.Properties global::EnvDTE.Projects.Properties { get { throw new NotImplementedException(); } }
        string global::EnvDTE.Projects.Kind { get { throw new NotImplementedException(); } }
    }
}
