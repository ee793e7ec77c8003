// Stand-in for Visual Studio's automation root object (EnvDTE DTE/_DTE, service SDTE): the
// IDE the package and the registrar talk to. Called members only; the rest throw NotImplementedException.
using System.Collections.Generic;
using System;

namespace VisualStudio.Stubs
{
    public partial class Dte : EnvDTE._DTE
    {
        private readonly Solution solution;
        private readonly Window mainWindow;
        private readonly Events events = new Events();
        private readonly System.Collections.Generic.List<EnvDTE.Project> selected = new System.Collections.Generic.List<EnvDTE.Project>();

        // version is the Visual Studio version folder, e.g. "14.0"; mainWindowHandle is the IDE main window.
        public Dte(string version, IntPtr mainWindowHandle)
        {
            Version = version;
            // Built from the version alone. Visual Studio's RegistryRoot names the root of the
            // running instance, which includes its root suffix, as an experimental instance shows.
            RegistryRoot = @"Software\Microsoft\VisualStudio\" + version;
            mainWindow = new Window(this, mainWindowHandle);
            solution = new Solution(this);
        }

        public string Version { get; }
        public string RegistryRoot { get; }
        /// <summary>
        /// Starts as "Professional" and can be set. Visual Studio's Edition is read-only and names
        /// the installed edition.
        /// </summary>
        public string Edition { get; set; } = "Professional";
        /// <summary>
        /// Only stores the flag, and nothing in the stub reads it. In Visual Studio, SuppressUI
        /// keeps the IDE from showing its own dialogs during automation.
        /// </summary>
        public bool SuppressUI { get; set; }
        public EnvDTE.Window MainWindow => mainWindow;
        public EnvDTE.Solution Solution => solution;
        public EnvDTE.Events Events => events;
        public EnvDTE.DTE DTE => this;
        public EnvDTE.DTE Application => this;

        // The projects selected in Solution Explorer, as Visual Studio hands them out: an object[] of Project.
        public object ActiveSolutionProjects => selected.ToArray();
        public EnvDTE.SelectedItems SelectedItems => new SelectedItems(this, selected);

        // What the user does in Solution Explorer: selects these projects (none clears the selection).
        public void Select(params EnvDTE.Project[] projects)
        {
            selected.Clear();
            selected.AddRange(projects);
        }

        // Not called by the product: the real Visual Studio object would answer these.
        string global::EnvDTE.DTE.Name { get { throw new NotImplementedException(); } }
        string global::EnvDTE.DTE.FileName { get { throw new NotImplementedException(); } }
        object global::EnvDTE.DTE.CommandBars { get { throw new NotImplementedException(); } }
        global::EnvDTE.AddIns global::EnvDTE.DTE.AddIns { get { throw new NotImplementedException(); } }
        global::EnvDTE.Window global::EnvDTE.DTE.ActiveWindow { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsDisplay global::EnvDTE.DTE.DisplayMode { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.Commands global::EnvDTE.DTE.Commands { get { throw new NotImplementedException(); } }
        string global::EnvDTE.DTE.CommandLineArguments { get { throw new NotImplementedException(); } }
        int global::EnvDTE.DTE.LocaleID { get { throw new NotImplementedException(); } }
        global::EnvDTE.WindowConfigurations global::EnvDTE.DTE.WindowConfigurations { get { throw new NotImplementedException(); } }
        global::EnvDTE.Documents global::EnvDTE.DTE.Documents { get { throw new NotImplementedException(); } }
        global::EnvDTE.Document global::EnvDTE.DTE.ActiveDocument { get { throw new NotImplementedException(); } }
        global::EnvDTE.Globals global::EnvDTE.DTE.Globals { get { throw new NotImplementedException(); } }
        global::EnvDTE.StatusBar global::EnvDTE.DTE.StatusBar { get { throw new NotImplementedException(); } }
        string global::EnvDTE.DTE.FullName { get { throw new NotImplementedException(); } }
        bool global::EnvDTE.DTE.UserControl { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.ObjectExtenders global::EnvDTE.DTE.ObjectExtenders { get { throw new NotImplementedException(); } }
        global::EnvDTE.Find global::EnvDTE.DTE.Find { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsIDEMode global::EnvDTE.DTE.Mode { get { throw new NotImplementedException(); } }
        global::EnvDTE.ItemOperations global::EnvDTE.DTE.ItemOperations { get { throw new NotImplementedException(); } }
        global::EnvDTE.UndoContext global::EnvDTE.DTE.UndoContext { get { throw new NotImplementedException(); } }
        global::EnvDTE.Macros global::EnvDTE.DTE.Macros { get { throw new NotImplementedException(); } }
        global::EnvDTE.DTE global::EnvDTE.DTE.MacrosIDE { get { throw new NotImplementedException(); } }
        global::EnvDTE.ContextAttributes global::EnvDTE.DTE.ContextAttributes { get { throw new NotImplementedException(); } }
        global::EnvDTE.SourceControl global::EnvDTE.DTE.SourceControl { get { throw new NotImplementedException(); } }
        global::EnvDTE.Debugger global::EnvDTE.DTE.Debugger { get { throw new NotImplementedException(); } }
        void global::EnvDTE.DTE.Quit() { throw new NotImplementedException(); }
        object global::EnvDTE.DTE.GetObject(string Name) { throw new NotImplementedException(); }
        global::EnvDTE.Properties global::EnvDTE.DTE.get_Properties(string Category, string Page) { throw new NotImplementedException(); }
        global::EnvDTE.Window global::EnvDTE.DTE.OpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
        bool global::EnvDTE.DTE.get_IsOpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
        void global::EnvDTE.DTE.ExecuteCommand(string CommandName, string CommandArgs) { throw new NotImplementedException(); }
        global::EnvDTE.wizardResult global::EnvDTE.DTE.LaunchWizard(string VSZFile, ref object[] ContextParams) { throw new NotImplementedException(); }
        string global::EnvDTE.DTE.SatelliteDllPath(string Path, string Name) { throw new NotImplementedException(); }
    }
}
