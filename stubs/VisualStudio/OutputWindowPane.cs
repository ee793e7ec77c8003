// Stand-in for a pane of Visual Studio's Output window (EnvDTE.OutputWindowPane): what the product writes
// there reaches VsHost's user, each line printed to the console as "<pane> pane: <line>". The stand-in
// has no text editor behind the pane (TextDocument is null). Called members only; the rest throw
// NotImplementedException.
using System;
using System.Text;

namespace VisualStudio.Stubs
{
    public class OutputWindowPane : EnvDTE.OutputWindowPane
    {
        // The text after the last line end, printed once its line ends.
        private readonly StringBuilder line = new StringBuilder();

        public OutputWindowPane(string name, Guid id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; }
        internal Guid Id { get; }
        public EnvDTE.TextDocument TextDocument => null;

        public void OutputString(string Text)
        {
            foreach (char c in Text)
                if (c == '\n')
                {
                    Console.WriteLine(Name + " pane: " + line);
                    line.Clear();
                }
                else if (c != '\r')
                    line.Append(c);
        }

        public void Activate()
        {
        }

        public void Clear()
        {
            line.Clear();
        }

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.DTE global::EnvDTE.OutputWindowPane.DTE { get { throw new NotImplementedException(); } }
        global::EnvDTE.OutputWindowPanes global::EnvDTE.OutputWindowPane.Collection { get { throw new NotImplementedException(); } }
        string global::EnvDTE.OutputWindowPane.Guid { get { throw new NotImplementedException(); } }
        void global::EnvDTE.OutputWindowPane.ForceItemsToTaskList() { throw new NotImplementedException(); }
        void global::EnvDTE.OutputWindowPane.OutputTaskItemString(string Text, global::EnvDTE.vsTaskPriority Priority, string SubCategory, global::EnvDTE.vsTaskIcon Icon, string FileName, int Line, string Description, bool Force) { throw new NotImplementedException(); }
    }
}
