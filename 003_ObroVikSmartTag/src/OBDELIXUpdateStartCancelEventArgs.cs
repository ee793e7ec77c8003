/*
 * Lets handlers of the update start event cancel it by setting Cancel to true. Cancel starts as
 * false, and no other data is carried.
 */
using System;

namespace ObroVik.SmartTag
{
    /// <summary>
    /// Class containing the arguments of the update start event
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXUpdateStartCancelEventArgs : EventArgs
    {
        #region Fields
        private bool cancel;
        #endregion

        internal OBDELIXUpdateStartCancelEventArgs()
        {
            this.cancel = false;
        }

        #region Properties
        public bool Cancel
        {
            get { return this.cancel; }
            set { this.cancel = value; }
        }
        #endregion
    }
}
