// Stand-in for Visual Studio's code model of one source file (EnvDTE.FileCodeModel): it reads the
// C# or VB file and gives its import statements, namespaces and classes (with their bases) as code
// elements; text inserted at an edit point is written back to the file. Called members only; the
// rest throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace VisualStudio.Stubs
{
    public class FileCodeModel : EnvDTE.FileCodeModel
    {
        private readonly ProjectItem item;
        private readonly string fileName;
        private readonly CodeElements codeElements = new CodeElements();
        internal string Text;

        public FileCodeModel(ProjectItem item, string fileName)
        {
            this.item = item;
            this.fileName = fileName;
            Text = File.Exists(fileName) ? File.ReadAllText(fileName) : string.Empty;
            Parse();
        }

        public EnvDTE.CodeElements CodeElements => codeElements;
        public EnvDTE.ProjectItem Parent => item;
        public EnvDTE.DTE DTE => item.DTE;

        // Inserts text at a character offset, moves the elements after it and saves the file.
        internal void Insert(int offset, string text)
        {
            Text = Text.Insert(offset, text);
            // Saves to disk on every insert. Visual Studio changes only the document's buffer
            // until the document is saved.
            File.WriteAllText(fileName, Text);
            foreach (CodeElement element in All(codeElements))
                element.Shift(offset, text.Length);
        }

        private static IEnumerable<CodeElement> All(CodeElements elements)
        {
            foreach (CodeElement element in elements)
            {
                yield return element;
                foreach (CodeElement child in All((CodeElements)element.Members))
                    yield return child;
            }
        }

        // A line-based reading of the file: "using X;" / "Imports X", "namespace X" / "Namespace X",
        // and "class X : A, B" / "Class X" + "Inherits A". Classes belong to the last namespace seen.
        private void Parse()
        {
            bool vb = string.Equals(Path.GetExtension(fileName), ".vb", StringComparison.OrdinalIgnoreCase);
            var imports = new List<string>();
            CodeElement ns = null;
            CodeElement lastClass = null;
            int offset = 0;
            foreach (string rawLine in Text.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                int indent = line.Length - line.TrimStart().Length;
                int start = offset + indent;
                int end = offset + line.Length;
                Match m;
                if ((m = Regex.Match(line, vb ? @"^\s*Imports\s+([\w.]+)" : @"^\s*using\s+([\w.]+)\s*;")).Success && ns == null && lastClass == null)
                {
                    imports.Add(m.Groups[1].Value);
                    codeElements.Add(new CodeElement(this, EnvDTE.vsCMElement.vsCMElementImportStmt, m.Groups[1].Value, m.Groups[1].Value, start, end));
                }
                else if ((m = Regex.Match(line, vb ? @"^\s*Namespace\s+([\w.]+)" : @"^\s*namespace\s+([\w.]+)")).Success)
                {
                    // Each namespace is a top-level element named as written. Visual Studio nests
                    // an inner namespace in its outer one and gives it a full dotted name.
                    ns = new CodeElement(this, EnvDTE.vsCMElement.vsCMElementNamespace, m.Groups[1].Value, m.Groups[1].Value, start, end);
                    codeElements.Add(ns);
                }
                else if ((m = Regex.Match(line, vb ? @"^\s*(?:\w+\s+)*Class\s+(\w+)" : @"^\s*(?:\w+\s+)*class\s+(\w+)(?:\s*:\s*([^{/]+))?")).Success)
                {
                    string name = m.Groups[1].Value;
                    lastClass = new CodeElement(this, EnvDTE.vsCMElement.vsCMElementClass, name, ns != null ? ns.FullName + "." + name : name, start, end);
                    // Every name after the colon becomes a base, interfaces included, and a
                    // generic base is split at its commas. Visual Studio keeps implemented
                    // interfaces apart from the base class.
                    if (!vb && m.Groups[2].Success)
                        foreach (string b in m.Groups[2].Value.Split(','))
                            if (b.Trim().Length > 0)
                                lastClass.AddBase(ResolveType(b.Trim(), imports, ns));
                    if (ns != null)
                        ((CodeElements)ns.Members).Add(lastClass);
                    else
                        codeElements.Add(lastClass);
                }
                else if (vb && lastClass != null && (m = Regex.Match(line, @"^\s*Inherits\s+([\w.]+)")).Success)
                    lastClass.AddBase(ResolveType(m.Groups[1].Value, imports, ns));
                offset += rawLine.Length + 1;
            }
        }

        // A base written without its namespace is found, as the compiler does, in the file's own
        // namespace or an imported one, among the assemblies loaded in this process.
        private static string ResolveType(string name, List<string> imports, CodeElement ns)
        {
            // A base found in no loaded assembly, such as one defined only in the project's
            // sources, stays as written. Visual Studio resolves it through the project.
            if (name.Contains("."))
                return name;
            var namespaces = new List<string>();
            if (ns != null)
                namespaces.Add(ns.FullName);
            namespaces.AddRange(imports);
            foreach (string candidate in namespaces)
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    if (assembly.GetType(candidate + "." + name, false) != null)
                        return candidate + "." + name;
            return name;
        }

        // Not called by the product: the real Visual Studio object would answer these.
        global::System.String global::EnvDTE.FileCodeModel.Language { get { throw new NotImplementedException(); } }
        global::EnvDTE.CodeElement global::EnvDTE.FileCodeModel.CodeElementFromPoint(global::EnvDTE.TextPoint Point, global::EnvDTE.vsCMElement Scope) { throw new NotImplementedException(); }
        global::EnvDTE.CodeNamespace global::EnvDTE.FileCodeModel.AddNamespace(global::System.String Name, global::System.Object Position) { throw new NotImplementedException(); }
        global::EnvDTE.CodeClass global::EnvDTE.FileCodeModel.AddClass(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::System.Object ImplementedInterfaces, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeInterface global::EnvDTE.FileCodeModel.AddInterface(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeFunction global::EnvDTE.FileCodeModel.AddFunction(global::System.String Name, global::EnvDTE.vsCMFunction Kind, global::System.Object Type, global::System.Object Position, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeVariable global::EnvDTE.FileCodeModel.AddVariable(global::System.String Name, global::System.Object Type, global::System.Object Position, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeAttribute global::EnvDTE.FileCodeModel.AddAttribute(global::System.String Name, global::System.String Value, global::System.Object Position) { throw new NotImplementedException(); }
        global::EnvDTE.CodeStruct global::EnvDTE.FileCodeModel.AddStruct(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::System.Object ImplementedInterfaces, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeEnum global::EnvDTE.FileCodeModel.AddEnum(global::System.String Name, global::System.Object Position, global::System.Object Bases, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        global::EnvDTE.CodeDelegate global::EnvDTE.FileCodeModel.AddDelegate(global::System.String Name, global::System.Object Type, global::System.Object Position, global::EnvDTE.vsCMAccess Access) { throw new NotImplementedException(); }
        void global::EnvDTE.FileCodeModel.Remove(global::System.Object Element) { throw new NotImplementedException(); }
    }
}
