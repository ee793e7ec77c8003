/*
 * Carries a message number and one pointer-sized value. Both are set only through the internal
 * constructor and exposed through read-only properties, so handlers can read them but not change
 * them.
 */
using System;

namespace ObroVik.SmartTag
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXUpdaterSendMessageEventArgs : EventArgs
    {
        #region Fields
        private int message;
        private IntPtr value;
        #endregion

        internal OBDELIXUpdaterSendMessageEventArgs(int message, IntPtr value)
        {
            this.message = message;
            this.value = value;
        }

        #region Properties
        public int Message
        {
            get { return message; }
        }
        public IntPtr Value
        {
            get { return value; }
        }
        #endregion

    }
}
