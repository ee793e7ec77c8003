/*
 * Holds ten GUID strings, each named after a smart tag interface, as public constants read through
 * the type. Nothing in this class reads them, and the instance constructor does nothing.
 */
using ObroVik.Projects.Common;

namespace ObroVik.SmartTag
{
    ///<summary>
    ///  Identifiers used by the smart tag classes
    ///</summary>
    internal class Consts
    {
        #region Constants
        /// <summary>
        /// As public consts, these values are copied into each assembly that references them when
        /// it is compiled, so changing one means rebuilding those callers.
        /// </summary>
        public const string SmartTagRecognizerID = "3C6C0440-A27D-11D3-BD33-D80C46980A07";
        public const string SmartTagPropertiesID = "54F37842-CDD7-11D3-B2D4-00500489D6A3";
        public const string SmartTagRecognizerSiteID = "9BF068D0-B735-11D3-B2CF-00500489D6A3";
        public const string SmartTagActionID = "3B744D8F-B8A5-11D3-B2CF-00500489D6A3";
        public const string SmartTagRecognizerSite2ID = "347958C0-E86F-4865-97C8-BED31E4C28E0";
        public const string SmartTagTokenPropertiesID = "9BF068D0-B736-11D3-B2CF-00500489D6A6";
        public const string SmartTagTokenListID = "9BF068D0-B736-11D3-B2CF-00500489D6A4";
        public const string SmartTagTokenID = "9BF068D0-B736-11D3-B2CF-00500489D6A5";
        public const string SmartTagRecognizer2ID = "D4C62D17-6162-41DE-BE24-5B1D3F529CC3";
        public const string SmartTagAction2ID = "5073BDEB-E480-4024-887E-22923C004444";
        #endregion

        /// <summary>
        /// Every member is a const reached through the type, so no instance is needed to read them.
        /// </summary>
        public Consts()
        {
            
        }
    }
}
