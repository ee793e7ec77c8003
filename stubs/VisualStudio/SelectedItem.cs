// Stand-in for one selected node of Solution Explorer (EnvDTE.SelectedItem).
// Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public partial class SelectedItem : EnvDTE.SelectedItem
    {
        private readonly SelectedItems collection;

        public SelectedItem(SelectedItems collection, EnvDTE.Project project)
        {
            this.collection = collection;
            Project = project;
        }

        public EnvDTE.Project Project { get; }
        public EnvDTE.ProjectItem ProjectItem => null;
        public string Name => Project.Name;
        public EnvDTE.SelectedItems Collection => collection;
        public EnvDTE.DTE DTE => collection.DTE;

        // Not called by the product: the real Visual Studio object would answer these.
        short global::EnvDTE.SelectedItem.InfoCount { get { throw new NotImplementedException(); } }
        object global::EnvDTE.SelectedItem.get_Info(short index) { throw new NotImplementedException(); }
    }
}
