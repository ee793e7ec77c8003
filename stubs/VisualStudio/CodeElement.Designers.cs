// Stand-in for one element of Visual Studio's code model (EnvDTE.CodeElement, and CodeClass or
// CodeNamespace by its Kind): an import statement, a namespace with its classes, or a class with
// its bases, with the text points where it starts and ends in its file. Called members only; the
// rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    /// <summary>
    /// Holds one code element as a kind, a name, a full name and two character offsets into its
    /// FileCodeModel, and makes a new EditPoint from an offset each time StartPoint or EndPoint is
    /// read. Members and Children hand out the same collection, and Bases is a second one filled by
    /// AddBase. AddBase takes the text after the last dot as the short name, or the whole string
    /// when there is no dot, and places that class at offsets 0 to 0. Shift moves each offset at or
    /// past the insertion point: with start 10, inserting 5 characters at 10 gives 15, and
    /// inserting at 11 leaves it at 10.
    /// </summary>
    public class CodeElement : EnvDTE.CodeElement, EnvDTE.CodeClass, EnvDTE.CodeNamespace
    {
        private readonly FileCodeModel model;
        private readonly CodeElements members = new CodeElements();
        private readonly CodeElements bases = new CodeElements();
        private int start;
        private int end;

        public CodeElement(FileCodeModel model, EnvDTE.vsCMElement kind, string name, string fullName, int start, int end)
        {
            this.model = model;
            Kind = kind;
            Name = name;
            FullName = fullName;
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// Setting Name here only replaces the stored string and leaves the file's text and
        /// FullName as they were, whereas Visual Studio's code model renames the element in the
        /// source.
        /// </summary>
        public string Name { get; set; }
        public string FullName { get; }
        public EnvDTE.vsCMElement Kind { get; }
        public EnvDTE.TextPoint StartPoint => new EditPoint(model, start);
        public EnvDTE.TextPoint EndPoint => new EditPoint(model, end);
        public EnvDTE.CodeElements Members => members;
        public EnvDTE.CodeElements Children => members;
        public EnvDTE.CodeElements Bases => bases;

        // A base class by its full name (an element of kind class outside any file).
        internal void AddBase(string fullName)
        {
            int dot = fullName.LastIndexOf('.');
            bases.Add(new CodeElement(model, EnvDTE.vsCMElement.vsCMElementClass, fullName.Substring(dot + 1), fullName, 0, 0));
        }

        // Text was inserted at offset: the points after it move on.
        internal void Shift(int offset, int length)
        {
            if (start >= offset)
                start += length;
            if (end >= offset)
                end += length;
        }

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.DTE global::EnvDTE.CodeElement.DTE { get { throw new NotImplementedException(); } }
        global::EnvDTE.CodeElements global::EnvDTE.CodeElement.Collection { get { throw new NotImplementedException(); } }
        global::EnvDTE.ProjectItem global::EnvDTE.CodeElement.ProjectItem { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.CodeElement.IsCodeType { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsCMInfoLocation global::EnvDTE.CodeElement.InfoLocation { get { throw new NotImplementedException(); } }
        global::System.String global::EnvDTE.CodeElement.Language { get { throw new NotImplementedException(); } }
        global::System.Object global::EnvDTE.CodeElement.ExtenderNames { get { throw new NotImplementedException(); } }
        global::System.String global::EnvDTE.CodeElement.ExtenderCATID { get { throw new NotImplementedException(); } }
        global::System.Object global::EnvDTE.CodeElement.get_Extender(global::System.String ExtenderName) { throw new NotImplementedException(); }
        global::EnvDTE.TextPoint global::EnvDTE.CodeElement.GetStartPoint(global::EnvDTE.vsCMPart Part) { throw new NotImplementedException(); }
        global::EnvDTE.TextPoint global::EnvDTE.CodeElement.GetEndPoint(global::EnvDTE.vsCMPart Part) { throw new NotImplementedException(); }
        global::EnvDTE.DTE global::EnvDTE.CodeClass.DTE { get { throw new NotImplementedException(); } }
        global::EnvDTE.CodeElements global::EnvDTE.CodeClass.Collection { get { throw new NotImplementedException(); } }
        global::EnvDTE.ProjectItem global::EnvDTE.CodeClass.ProjectItem { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.CodeClass.IsCodeType { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsCMInfoLocation global::EnvDTE.CodeClass.InfoLocation { get { throw new NotImplementedException(); } }
        global::System.String global::EnvDTE.CodeClass.Language { get { throw new NotImplementedException(); } }
        global::System.Object global::EnvDTE.CodeClass.ExtenderNames { get { throw new NotImplementedException(); } }
        global::System.String global::EnvDTE.CodeClass.ExtenderCATID { get { throw new NotImplementedException(); } }
        global::System.Object global::EnvDTE.CodeClass.Parent { get { throw new NotImplementedException(); } }
        global::EnvDTE.CodeNamespace global::EnvDTE.CodeClass.Namespace { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsCMAccess global::EnvDTE.CodeClass.Access { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.CodeElements global::EnvDTE.CodeClass.Attributes { get { throw new NotImplementedException(); } }
        global::System.String global::EnvDTE.CodeClass.DocComment { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::System.String global::EnvDTE.CodeClass.Comment { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.CodeElements global::EnvDTE.CodeClass.DerivedTypes { get { throw new NotImplementedException(); } }
        global::EnvDTE.CodeElements global::EnvDTE.CodeClass.ImplementedInterfaces { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.CodeClass.IsAbstract { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::System.Object global::EnvDTE.CodeClass.get_Extender(global::System.String ExtenderName) { throw new NotImplementedException(); }
        global::EnvDTE.TextPoint global::EnvDTE.CodeClass.GetStartPoint(global::EnvDTE.vsCMPart Part) { throw new NotImplementedException(); }
        global::EnvDTE.TextPoint global::EnvDTE.CodeClass.GetEndPoint(global::EnvDTE.vsCMPart Part) { throw new NotImplementedException(); }
        global::EnvDTE.CodeElement global::EnvDTE.CodeClass.AddBase(global::System.Object Base, global::System.Object Position) { throw new NotImplementedException(); }
        global::EnvDTE.CodeAttribute global::EnvDTE.CodeClass.AddAttribute(global::System.String Name, global::System.String Value, global::System.Object Position) { throw new NotImplementedException(); }
        void global::EnvDTE.CodeClass.RemoveBase(global::System.Object Element) { throw new NotImplementedException(); }
        void global::EnvDTE.CodeClass.RemoveMember(global::System.Object Element) { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.CodeClass.get_IsDerivedFrom(global::System.String FullName) { throw new NotImplementedException(); }
        global::EnvDTE.CodeInterface global::EnvDTE.CodeClass.AddImplementedInterface(global::System.Object Base, global::System.Object Position) { throw new NotImplementedException(); }
        global::EnvDTE.CodeFunction global::EnvDTE.CodeClass.AddFunction(global::System.String Name, global::EnvDTE.vsCMFunction Kind, global::System.Object Type, global::System.Object Position, global::EnvDTE.vsCMAccess Access, global::System.Object Location) { throw new NotImplementedException(); }
        global::EnvDTE.CodeVariable global::EnvDTE.CodeClass.AddVariable(global::System.String Name, global::System.Object Type, global::System.Object Position, global::EnvDTE.vsCMAccess Access, global::System.Object Location) { throw new NotImplementedException(); }
        global::EnvDTE.CodeProperty global::EnvDTE.CodeClass.AddProperty(global::System.String GetterName, global::System.String PutterName, global::System.Object Type, global::System.Object Position, global::EnvDTE.vsCMAccess Access, global::System.Object Location) { throw new NotImplementedException(); }
        global::EnvDTE.CodeClass global::EnvDTE.CodeClass.AddClass(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::System.Object ImplementedInterfaces, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeStruct global::EnvDTE.CodeClass.AddStruct(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::System.Object ImplementedInterfaces, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeEnum global::EnvDTE.CodeClass.AddEnum(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeDelegate global::EnvDTE.CodeClass.AddDelegate(global::System.String Name, global::System.Object Type, global::System.Object Position, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        void global::EnvDTE.CodeClass.RemoveInterface(global::System.Object Element) { throw new NotImplementedException(); }
        global::EnvDTE.DTE global::EnvDTE.CodeNamespace.DTE { get { throw new NotImplementedException(); } }
        global::EnvDTE.CodeElements global::EnvDTE.CodeNamespace.Collection { get { throw new NotImplementedException(); } }
        global::EnvDTE.ProjectItem global::EnvDTE.CodeNamespace.ProjectItem { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.CodeNamespace.IsCodeType { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsCMInfoLocation global::EnvDTE.CodeNamespace.InfoLocation { get { throw new NotImplementedException(); } }
        global::System.String global::EnvDTE.CodeNamespace.Language { get { throw new NotImplementedException(); } }
        global::System.Object global::EnvDTE.CodeNamespace.ExtenderNames { get { throw new NotImplementedException(); } }
        global::System.String global::EnvDTE.CodeNamespace.ExtenderCATID { get { throw new NotImplementedException(); } }
        global::System.Object global::EnvDTE.CodeNamespace.Parent { get { throw new NotImplementedException(); } }
        global::System.String global::EnvDTE.CodeNamespace.DocComment { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::System.String global::EnvDTE.CodeNamespace.Comment { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::System.Object global::EnvDTE.CodeNamespace.get_Extender(global::System.String ExtenderName) { throw new NotImplementedException(); }
        global::EnvDTE.TextPoint global::EnvDTE.CodeNamespace.GetStartPoint(global::EnvDTE.vsCMPart Part) { throw new NotImplementedException(); }
        global::EnvDTE.TextPoint global::EnvDTE.CodeNamespace.GetEndPoint(global::EnvDTE.vsCMPart Part) { throw new NotImplementedException(); }
        global::EnvDTE.CodeNamespace global::EnvDTE.CodeNamespace.AddNamespace(global::System.String Name, global::System.Object Position) { throw new NotImplementedException(); }
        global::EnvDTE.CodeClass global::EnvDTE.CodeNamespace.AddClass(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::System.Object ImplementedInterfaces, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeInterface global::EnvDTE.CodeNamespace.AddInterface(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeStruct global::EnvDTE.CodeNamespace.AddStruct(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::System.Object ImplementedInterfaces, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeEnum global::EnvDTE.CodeNamespace.AddEnum(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeDelegate global::EnvDTE.CodeNamespace.AddDelegate(global::System.String Name, global::System.Object Type, global::System.Object Position, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        void global::EnvDTE.CodeNamespace.Remove(global::System.Object Element) { throw new NotImplementedException(); }
    }
}
