// Stand-in for Visual Studio's wait dialog factory (SVsThreadedWaitDialogFactory / IVsThreadedWaitDialogFactory).
using System;

namespace VisualStudio.Stubs
{
    public partial class ThreadedWaitDialogFactory : Microsoft.VisualStudio.Shell.Interop.IVsThreadedWaitDialogFactory
    {
        public int CreateInstance(out Microsoft.VisualStudio.Shell.Interop.IVsThreadedWaitDialog2 ppIVsThreadedWaitDialog)
        {
            ppIVsThreadedWaitDialog = new ThreadedWaitDialog();
            return 0;
        }

        // Not called by the product: the real Visual Studio object would answer these.

    }
}
