// Stand-in for Visual Studio's property collections (EnvDTE.Properties, e.g. Project.Properties).
// Called members only; the rest throw NotImplementedException.
using System.Collections.Generic;
using System;

namespace VisualStudio.Stubs
{
    public partial class Properties : EnvDTE.Properties
    {
        private readonly object parent;
        private readonly List<Property> list = new List<Property>();

        public Properties(object parent)
        {
            this.parent = parent;
        }

        internal void Add(string name, object value) => list.Add(new Property(this, name, value));

        public int Count => list.Count;
        public object Parent => parent;

        // index is 1-based, or a property name; an unknown name throws as Visual Studio does.
        public EnvDTE.Property Item(object index)
        {
            if (index is int i)
                return list[i - 1];
            foreach (var p in list)
                if (string.Equals(p.Name, index as string, StringComparison.OrdinalIgnoreCase))
                    return p;
            throw new ArgumentException("No such property: " + index);
        }

        public System.Collections.IEnumerator GetEnumerator() => list.GetEnumerator();

        // Not called by the product: the real Visual Studio object would answer these.
        object global::EnvDTE.Properties.Application { get { throw new NotImplementedException(); } }
        global::EnvDTE.DTE global::EnvDTE.Properties.DTE { get { throw new NotImplementedException(); } }
    }
}
