// Stand-in for Visual Studio's main window object (EnvDTE.Window, DTE.MainWindow).
// Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public partial class Window : EnvDTE.Window
    {
        private readonly EnvDTE.DTE dte;

        public Window(EnvDTE.DTE dte, IntPtr handle)
        {
            this.dte = dte;
            HWnd = handle;
        }

        /// <summary>
        /// HWnd is only the handle given to the constructor. Windows.Item builds tool windows with
        /// IntPtr.Zero.
        /// </summary>
        public IntPtr HWnd { get; }
        // The stand-in has no visible IDE window.
        public bool Visible { get { return false; } set { } }
        public EnvDTE.DTE DTE => dte;

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.Windows global::EnvDTE.Window.Collection { get { throw new NotImplementedException(); } }
        int global::EnvDTE.Window.Left { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        int global::EnvDTE.Window.Top { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        int global::EnvDTE.Window.Width { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        int global::EnvDTE.Window.Height { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.vsWindowState global::EnvDTE.Window.WindowState { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.vsWindowType global::EnvDTE.Window.Type { get { throw new NotImplementedException(); } }
        global::EnvDTE.LinkedWindows global::EnvDTE.Window.LinkedWindows { get { throw new NotImplementedException(); } }
        global::EnvDTE.Window global::EnvDTE.Window.LinkedWindowFrame { get { throw new NotImplementedException(); } }
        string global::EnvDTE.Window.Kind { get { throw new NotImplementedException(); } }
        string global::EnvDTE.Window.ObjectKind { get { throw new NotImplementedException(); } }
        global::EnvDTE.ProjectItem global::EnvDTE.Window.ProjectItem { get { throw new NotImplementedException(); } }
        global::EnvDTE.Project global::EnvDTE.Window.Project { get { throw new NotImplementedException(); } }
        global::EnvDTE.Document global::EnvDTE.Window.Document { get { throw new NotImplementedException(); } }
        object global::EnvDTE.Window.Selection { get { throw new NotImplementedException(); } }
        bool global::EnvDTE.Window.Linkable { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        /// <summary>
        /// Caption throws here, unlike Visual Studio, which gets and sets the window's title text.
        /// </summary>
        string global::EnvDTE.Window.Caption { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        bool global::EnvDTE.Window.IsFloating { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        bool global::EnvDTE.Window.AutoHides { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.ContextAttributes global::EnvDTE.Window.ContextAttributes { get { throw new NotImplementedException(); } }
        /// <summary>
        /// SetFocus throws in this stub, unlike Visual Studio, which moves the keyboard focus to
        /// the window.
        /// </summary>
        void global::EnvDTE.Window.SetFocus() { throw new NotImplementedException(); }
        void global::EnvDTE.Window.SetKind(global::EnvDTE.vsWindowType eKind) { throw new NotImplementedException(); }
        void global::EnvDTE.Window.Detach() { throw new NotImplementedException(); }
        void global::EnvDTE.Window.Attach(IntPtr lWindowHandle) { throw new NotImplementedException(); }
        object global::EnvDTE.Window.get_DocumentData(string bstrWhichData) { throw new NotImplementedException(); }
        void global::EnvDTE.Window.SetSelectionContainer(ref object[] Objects) { throw new NotImplementedException(); }
        void global::EnvDTE.Window.SetTabPicture(object Picture) { throw new NotImplementedException(); }
    }
}
