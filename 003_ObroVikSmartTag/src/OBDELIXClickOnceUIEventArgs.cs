using System;
using System.Collections.Generic;

namespace ObroVik.SmartTag
{
    /// <summary>
    /// Contains the ClickOnce UI customisation parameters.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OBDELIXClickOnceUIEventArgs : EventArgs
    {
        private Dictionary<string, object> properties;

        /// <summary>
        /// The dictionary reference is kept, so changes made by handlers are visible to the code
        /// that raised the event.
        /// </summary>
        internal OBDELIXClickOnceUIEventArgs(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// Gets the ClickOnce UI customisation parameters.
        /// </summary>
        public Dictionary<string, object> Properties { get { return this.properties; } }
    }
}
