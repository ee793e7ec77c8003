// Stand-in for one Visual Studio property (EnvDTE.Property).
// Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public partial class Property : EnvDTE.Property
    {
        private readonly Properties parent;

        public Property(Properties parent, string name, object value)
        {
            this.parent = parent;
            Name = name;
            Value = value;
        }

        public string Name { get; }
        /// <summary>
        /// Setting Value here changes only this object, while in Visual Studio it changes the
        /// project's or item's setting.
        /// </summary>
        public object Value { get; set; }
        public EnvDTE.Properties Parent => parent;
        public EnvDTE.Properties Collection => parent;

        // Not called by the product: the real Visual Studio object would answer these.
        short global::EnvDTE.Property.NumIndices { get { throw new NotImplementedException(); } }
        object global::EnvDTE.Property.Application { get { throw new NotImplementedException(); } }
        object global::EnvDTE.Property.Object { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.DTE global::EnvDTE.Property.DTE { get { throw new NotImplementedException(); } }
        void global::EnvDTE.Property.let_Value(object lppvReturn) { throw new NotImplementedException(); }
        object global::EnvDTE.Property.get_IndexedValue(object Index1, object Index2, object Index3, object Index4) { throw new NotImplementedException(); }
        void global::EnvDTE.Property.set_IndexedValue(object Index1, object Index2, object Index3, object Index4, object Val) { throw new NotImplementedException(); }
    }
}
