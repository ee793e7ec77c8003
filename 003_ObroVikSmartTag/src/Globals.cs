/*
 * Exposes one shared, writable static culture, which starts as the invariant culture.
 */
using System.Globalization;

namespace ObroVik.SmartTag
{
    internal class Globals
    {
        #region Fields
        public static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;
        #endregion

    }
}
