// Stand-in for Visual Studio's automation events root (EnvDTE.Events, DTE.Events).
// Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public partial class Events : EnvDTE.Events
    {
        /// <summary>
        /// The stub hands out one BuildEvents object for its whole life, so handlers stay attached.
        /// In Visual Studio a caller must keep the returned object, or garbage collection can drop
        /// its handlers.
        /// </summary>
        private readonly BuildEvents buildEvents = new BuildEvents();

        public EnvDTE.BuildEvents BuildEvents => buildEvents;

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.SelectionEvents global::EnvDTE.Events.SelectionEvents { get { throw new NotImplementedException(); } }
        global::EnvDTE.SolutionEvents global::EnvDTE.Events.SolutionEvents { get { throw new NotImplementedException(); } }
        global::EnvDTE.FindEvents global::EnvDTE.Events.FindEvents { get { throw new NotImplementedException(); } }
        global::EnvDTE.DTEEvents global::EnvDTE.Events.DTEEvents { get { throw new NotImplementedException(); } }
        global::EnvDTE.ProjectItemsEvents global::EnvDTE.Events.SolutionItemsEvents { get { throw new NotImplementedException(); } }
        global::EnvDTE.ProjectItemsEvents global::EnvDTE.Events.MiscFilesEvents { get { throw new NotImplementedException(); } }
        global::EnvDTE.DebuggerEvents global::EnvDTE.Events.DebuggerEvents { get { throw new NotImplementedException(); } }
        global::EnvDTE.CommandBarEvents global::EnvDTE.Events.get_CommandBarEvents(object CommandBarControl) { throw new NotImplementedException(); }
        global::EnvDTE.CommandEvents global::EnvDTE.Events.get_CommandEvents(string Guid, int ID) { throw new NotImplementedException(); }
        global::EnvDTE.WindowEvents global::EnvDTE.Events.get_WindowEvents(global::EnvDTE.Window WindowFilter) { throw new NotImplementedException(); }
        global::EnvDTE.OutputWindowEvents global::EnvDTE.Events.get_OutputWindowEvents(string Pane) { throw new NotImplementedException(); }
        global::EnvDTE.TaskListEvents global::EnvDTE.Events.get_TaskListEvents(string Filter) { throw new NotImplementedException(); }
        global::EnvDTE.DocumentEvents global::EnvDTE.Events.get_DocumentEvents(global::EnvDTE.Document Document) { throw new NotImplementedException(); }
        global::EnvDTE.TextEditorEvents global::EnvDTE.Events.get_TextEditorEvents(global::EnvDTE.TextDocument TextDocumentFilter) { throw new NotImplementedException(); }
        object global::EnvDTE.Events.GetObject(string Name) { throw new NotImplementedException(); }
    }
}
