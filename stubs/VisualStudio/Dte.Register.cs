// Stand-in for Visual Studio's automation root object, the members the registrar (Register/Unregister
// commands) calls: the DTE is also the EnvDTE80.DTE2 and the OLE service provider that Visual Studio's is
// (the registrar finds SVsSolution through it), and it reaches the registrar's AppDomain by reference.
// Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public partial class Dte : MarshalByRefObject, EnvDTE80.DTE2, Microsoft.VisualStudio.OLE.Interop.IServiceProvider
    {
        // The services Visual Studio offers (set by the ServiceProvider made for this DTE).
        internal ServiceProvider Services;

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            // Until a ServiceProvider has set Services, every query fails with this error code and
            // a zero pointer, so no service can be found through the DTE before that.
            return Services == null ? unchecked((int)0x80004002) : Services.QueryService(ref guidService, ref riid, out ppvObject);
        }

        // The Output window and the Error List the registrar writes to.
        private ToolWindows toolWindows;
        public EnvDTE80.ToolWindows ToolWindows => toolWindows ?? (toolWindows = new ToolWindows(this));

        // Not called by the product: the real Visual Studio object would answer these.
        string global::EnvDTE80.DTE2.Name { get { throw new NotImplementedException(); } }
        string global::EnvDTE80.DTE2.FileName { get { throw new NotImplementedException(); } }
        object global::EnvDTE80.DTE2.CommandBars { get { throw new NotImplementedException(); } }
        global::EnvDTE.AddIns global::EnvDTE80.DTE2.AddIns { get { throw new NotImplementedException(); } }
        global::EnvDTE.Window global::EnvDTE80.DTE2.ActiveWindow { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsDisplay global::EnvDTE80.DTE2.DisplayMode { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.Commands global::EnvDTE80.DTE2.Commands { get { throw new NotImplementedException(); } }
        global::EnvDTE.Properties global::EnvDTE80.DTE2.get_Properties(string Category, string Page) { throw new NotImplementedException(); }
        string global::EnvDTE80.DTE2.CommandLineArguments { get { throw new NotImplementedException(); } }
        bool global::EnvDTE80.DTE2.get_IsOpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
        int global::EnvDTE80.DTE2.LocaleID { get { throw new NotImplementedException(); } }
        global::EnvDTE.WindowConfigurations global::EnvDTE80.DTE2.WindowConfigurations { get { throw new NotImplementedException(); } }
        global::EnvDTE.Documents global::EnvDTE80.DTE2.Documents { get { throw new NotImplementedException(); } }
        global::EnvDTE.Document global::EnvDTE80.DTE2.ActiveDocument { get { throw new NotImplementedException(); } }
        global::EnvDTE.Globals global::EnvDTE80.DTE2.Globals { get { throw new NotImplementedException(); } }
        global::EnvDTE.StatusBar global::EnvDTE80.DTE2.StatusBar { get { throw new NotImplementedException(); } }
        string global::EnvDTE80.DTE2.FullName { get { throw new NotImplementedException(); } }
        bool global::EnvDTE80.DTE2.UserControl { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.ObjectExtenders global::EnvDTE80.DTE2.ObjectExtenders { get { throw new NotImplementedException(); } }
        global::EnvDTE.Find global::EnvDTE80.DTE2.Find { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsIDEMode global::EnvDTE80.DTE2.Mode { get { throw new NotImplementedException(); } }
        global::EnvDTE.ItemOperations global::EnvDTE80.DTE2.ItemOperations { get { throw new NotImplementedException(); } }
        global::EnvDTE.UndoContext global::EnvDTE80.DTE2.UndoContext { get { throw new NotImplementedException(); } }
        global::EnvDTE.Macros global::EnvDTE80.DTE2.Macros { get { throw new NotImplementedException(); } }
        global::EnvDTE.DTE global::EnvDTE80.DTE2.MacrosIDE { get { throw new NotImplementedException(); } }
        global::EnvDTE.ContextAttributes global::EnvDTE80.DTE2.ContextAttributes { get { throw new NotImplementedException(); } }
        global::EnvDTE.SourceControl global::EnvDTE80.DTE2.SourceControl { get { throw new NotImplementedException(); } }
        global::EnvDTE.Debugger global::EnvDTE80.DTE2.Debugger { get { throw new NotImplementedException(); } }
        void global::EnvDTE80.DTE2.Quit() { throw new NotImplementedException(); }
        object global::EnvDTE80.DTE2.GetObject(string Name) { throw new NotImplementedException(); }
        global::EnvDTE.Window global::EnvDTE80.DTE2.OpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
        void global::EnvDTE80.DTE2.ExecuteCommand(string CommandName, string CommandArgs) { throw new NotImplementedException(); }
        global::EnvDTE.wizardResult global::EnvDTE80.DTE2.LaunchWizard(string VSZFile, ref object[] ContextParams) { throw new NotImplementedException(); }
        string global::EnvDTE80.DTE2.SatelliteDllPath(string Path, string Name) { throw new NotImplementedException(); }
        uint global::EnvDTE80.DTE2.GetThemeColor(global::EnvDTE80.vsThemeColors Element) { throw new NotImplementedException(); }
    }
}
