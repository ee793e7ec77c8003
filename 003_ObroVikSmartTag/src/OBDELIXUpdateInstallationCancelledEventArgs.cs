using System;

namespace ObroVik.SmartTag
{
    /// <summary>
    /// Contains the reason the update installation was cancelled.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXUpdateInstallationCancelledEventArgs : EventArgs
    {
        private OBDELIXClickTwiceUpdateCancelledReasons reason;

        /// <summary>
        /// The reason is fixed when the event is raised and cannot be changed by handlers.
        /// </summary>
        internal OBDELIXUpdateInstallationCancelledEventArgs(OBDELIXClickTwiceUpdateCancelledReasons reason)
        {
            this.reason = reason;
        }

        /// <summary>
        /// Gets the reason the update installation was cancelled.
        /// </summary>
        public OBDELIXClickTwiceUpdateCancelledReasons Reason {get{ return this.reason;}}
    }
}
