// Stand-in for Solution Explorer's selection (EnvDTE.SelectedItems, DTE.SelectedItems).
// Called members only; the rest throw NotImplementedException.
using System.Collections.Generic;
using System;

namespace VisualStudio.Stubs
{
    public partial class SelectedItems : EnvDTE.SelectedItems
    {
        private readonly Dte dte;
        private readonly List<EnvDTE.SelectedItem> list = new List<EnvDTE.SelectedItem>();

        public SelectedItems(Dte dte, IEnumerable<EnvDTE.Project> projects)
        {
            this.dte = dte;
            foreach (var p in projects)
                list.Add(new SelectedItem(this, p));
        }

        public int Count => list.Count;
        public bool MultiSelect => list.Count > 1;
        public EnvDTE.DTE DTE => dte;
        public EnvDTE.DTE Parent => dte;
        public EnvDTE.SelectedItem Item(object index) => list[(int)index - 1];
        public System.Collections.IEnumerator GetEnumerator() => list.GetEnumerator();

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.SelectionContainer global::EnvDTE.SelectedItems.SelectionContainer { get { throw new NotImplementedException(); } }
    }
}
