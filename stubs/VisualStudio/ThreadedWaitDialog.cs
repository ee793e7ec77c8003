// Stand-in for Visual Studio's threaded wait dialog (IVsThreadedWaitDialog2).
// Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public partial class ThreadedWaitDialog : Microsoft.VisualStudio.Shell.Interop.IVsThreadedWaitDialog2
    {
        // The stand-in shows no window: it records that the wait started and ended.
        public bool Started { get; private set; }

        public int StartWaitDialog(string szWaitCaption, string szWaitMessage, string szProgressText, object varStatusBmpAnim, string szStatusBarText, int iDelayToShowDialog, bool fIsCancelable, bool fShowMarqueeProgress)
        {
            Started = true;
            return 0;
        }

        public int EndWaitDialog(out int pfCanceled)
        {
            Started = false;
            pfCanceled = 0;
            return 0;
        }

        // Not called by the product: the real Visual Studio object would answer these.
        int global::Microsoft.VisualStudio.Shell.Interop.IVsThreadedWaitDialog2.StartWaitDialogWithPercentageProgress(string szWaitCaption, string szWaitMessage, string szProgressText, object varStatusBmpAnim, string szStatusBarText, bool fIsCancelable, int iDelayToShowDialog, int iTotalSteps, int iCurrentStep) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsThreadedWaitDialog2.UpdateProgress(string szUpdatedWaitMessage, string szProgressText, string szStatusBarText, int iCurrentStep, int iTotalSteps, bool fDisableCancel, out bool pfCanceled) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsThreadedWaitDialog2.HasCanceled(out bool pfCanceled) { throw new NotImplementedException(); }
    }
}
