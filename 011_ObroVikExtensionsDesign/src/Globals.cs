/*
 * Holds shared constants: project-kind GUID strings, the registry subkey names used for each
 * add-in form type, and a trimmed, case-insensitive string comparison under the invariant culture.
 */
using System;
using System.Globalization;
using EnvDTE;

namespace ObroVik.Extensions.Design
{
    class LangKinds
    {
        /// <summary>
        /// These strings are compared with Project.Kind. They are already upper case, so they match
        /// the upper-cased kind in the editor's switch.
        /// </summary>
        public const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        public const string VBProjectKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
        public const string VCProjectKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
        public const string JSharpProjectKind = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
        public const string ChromeProjectKind = "{656346D9-4656-40DA-A068-22D5425D4639}";
    }

    internal class Globals
    {
        /// <summary>
        /// true gives "OBDELIXForm", used directly under the Outlook AddIns key. false gives
        /// "ADXXOL", used under each add-in's own key in Utils.
        /// </summary>
        public static string ADXOLForm(bool root)
        {
            if (root)
                return "OBDELIXForm";
            return "ADXXOL";
        }
        public static string ADXXLForm = "ADXXLForm";
        public static string ADXPPForm = "ADXPPForm";
        public static string ADXWDForm = "ADXWDForm";

        public static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;

        /// <summary>
        /// Trim throws on a null argument, so neither string may be null.
        /// </summary>
        public static bool CompareOBDELIXStrings(String str1, String str2)
        {
            if (String.Compare(str1.Trim(), str2.Trim(), true, OBDELIXCultureInfo) == 0)
                return true;
            else
                return false;
        }
    }
}
