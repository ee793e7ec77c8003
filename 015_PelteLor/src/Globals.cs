/*
 * Provides culture-independent, case-insensitive string comparison and case-conversion helpers,
 * all going through the shared invariant culture, plus one static flag.
 */
using System;
using System.Globalization;
using Microsoft.Win32;


namespace PelteLor
{
	internal class Globals
	{
		public Globals()
		{
		}

        public static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;

        /// <summary>
        /// Returns true when the strings differ only in case. Under String.Compare, two nulls count
        /// as equal, and a null never equals a non-null string.
        /// </summary>
        public static bool CompareOBDELIXStrings(string str1, string str2)
        {
            if (String.Compare(str1, str2, true, OBDELIXCultureInfo) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the zero-based position of str in source, ignoring case, or -1 when it is
        /// absent.
        /// </summary>
        public static int IndexOfOBDELIXString(string source, string str)
        {
            return OBDELIXCultureInfo.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
        }

        public static string ToUpperOBDELIXString(string source)
        {
            return source.ToUpper(OBDELIXCultureInfo);
        }

        public static char ToUpperOBDELIXChar(char ch)
        {
            return Char.ToUpper(ch, OBDELIXCultureInfo);
        }

        public static string ToLowerOBDELIXString(string source)
        {
            return source.ToLower(OBDELIXCultureInfo);
        }

        public static char ToLowerOBDELIXChar(char ch)
        {
            return Char.ToLower(ch, OBDELIXCultureInfo);
        }

        #region MS Office
        public static bool AddinInstallationCanceled = false;
        #endregion
    }
}
