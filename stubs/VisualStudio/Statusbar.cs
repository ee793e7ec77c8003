// Stand-in for Visual Studio's status bar service (SVsStatusbar / IVsStatusbar).
// Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public partial class Statusbar : Microsoft.VisualStudio.Shell.Interop.IVsStatusbar
    {
        // The last text the product put on the status bar.
        public string Text { get; private set; } = string.Empty;

        public int SetText(string pszText)
        {
            Text = pszText ?? string.Empty;
            return 0;
        }

        public int IsFrozen(out int pfFrozen)
        {
            // This stub always reports the status bar as not frozen, while Visual Studio reports a
            // nonzero value after FreezeOutput has frozen it.
            pfFrozen = 0;
            return 0;
        }

        // Not called by the product: the real Visual Studio object would answer these.
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.Clear() { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.Progress(ref uint pdwCookie, int fInProgress, string pwszLabel, uint nComplete, uint nTotal) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.Animation(int fOnOff, ref object pvIcon) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.SetSelMode(ref object pvSelMode) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.SetInsMode(ref object pvInsMode) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.SetLineChar(ref object pvLine, ref object pvChar) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.SetXYWH(ref object pvX, ref object pvY, ref object pvW, ref object pvH) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.SetLineColChar(ref object pvLine, ref object pvCol, ref object pvChar) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.IsCurrentUser(global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbarUser pUser, ref int pfCurrent) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.SetColorText(string pszText, uint crForeColor, uint crBackColor) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.GetText(out string pszText) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.FreezeOutput(int fFreeze) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsStatusbar.GetFreezeCount(out int plCount) { throw new NotImplementedException(); }
    }
}
