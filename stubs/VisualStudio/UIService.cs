// Stand-in for Visual Studio's Windows Forms UI service (System.Windows.Forms.Design.IUIService), the
// members the product calls: a task provider shows its tool window (the stand-in IDE has no windows to
// show), the designer's surface reads the IDE's colors (the stand-in's theme is the system colors).
// Called members only; the rest throw NotImplementedException.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VisualStudio.Stubs
{
    public class UIService : System.Windows.Forms.Design.IUIService
    {
        public bool ShowToolWindow(Guid toolWindow) => true;

        // Visual Studio's color names that the product reads.
        public System.Collections.IDictionary Styles { get; } = new System.Collections.Hashtable
        {
            ["VsColorToolWindowBorder"] = SystemColors.ControlDark,
            ["VsColorPanelHyperLink"] = SystemColors.HotTrack,
            ["VsColorPanelHyperLinkPressed"] = SystemColors.Highlight,
            ["VsColorDesignerTray"] = SystemColors.Control,
        };

        // Not called by the product: the real Visual Studio object would answer these.
        bool System.Windows.Forms.Design.IUIService.CanShowComponentEditor(object component) { throw new NotImplementedException(); }
        IWin32Window System.Windows.Forms.Design.IUIService.GetDialogOwnerWindow() { throw new NotImplementedException(); }
        void System.Windows.Forms.Design.IUIService.SetUIDirty() { throw new NotImplementedException(); }
        bool System.Windows.Forms.Design.IUIService.ShowComponentEditor(object component, IWin32Window parent) { throw new NotImplementedException(); }
        void System.Windows.Forms.Design.IUIService.ShowError(Exception ex) { throw new NotImplementedException(); }
        void System.Windows.Forms.Design.IUIService.ShowError(string message) { throw new NotImplementedException(); }
        void System.Windows.Forms.Design.IUIService.ShowError(Exception ex, string message) { throw new NotImplementedException(); }
        DialogResult System.Windows.Forms.Design.IUIService.ShowDialog(Form form) { throw new NotImplementedException(); }
        void System.Windows.Forms.Design.IUIService.ShowMessage(string message) { throw new NotImplementedException(); }
        void System.Windows.Forms.Design.IUIService.ShowMessage(string message, string caption) { throw new NotImplementedException(); }
        DialogResult System.Windows.Forms.Design.IUIService.ShowMessage(string message, string caption, MessageBoxButtons buttons) { throw new NotImplementedException(); }
    }
}
