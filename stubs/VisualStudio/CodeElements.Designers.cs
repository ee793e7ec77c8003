// Stand-in for a collection of code elements of Visual Studio's code model (EnvDTE.CodeElements):
// the elements of a file, the members of a namespace or the bases of a class. Called members
// only; the rest throw NotImplementedException.
using System;
using System.Collections.Generic;

namespace VisualStudio.Stubs
{
    public class CodeElements : EnvDTE.CodeElements
    {
        private readonly List<EnvDTE.CodeElement> list = new List<EnvDTE.CodeElement>();

        internal void Add(EnvDTE.CodeElement element) => list.Add(element);

        public int Count => list.Count;

        // index is 1-based, or an element name.
        public EnvDTE.CodeElement Item(object index)
        {
            if (index is int i)
                return list[i - 1];
            foreach (var element in list)
                if (element.Name == index as string)
                    return element;
            throw new ArgumentException("No such element: " + index);
        }

        public System.Collections.IEnumerator GetEnumerator() => list.GetEnumerator();

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.DTE global::EnvDTE.CodeElements.DTE { get { throw new NotImplementedException(); } }
        global::System.Object global::EnvDTE.CodeElements.Parent { get { throw new NotImplementedException(); } }
        void global::EnvDTE.CodeElements.Reserved1(global::System.Object Element) { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.CodeElements.CreateUniqueID(global::System.String Prefix, ref global::System.String NewName) { throw new NotImplementedException(); }
    }
}
