/*
 * Gives the rest of the code one place for culture-bound string work: comparisons, substring
 * search and case conversion all go through one shared culture, and COM objects can be released
 * without errors escaping.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ObroVik.Design
{
	internal class Globals
	{
		/// <summary>
		/// Every helper below reads this field at call time, so reassigning it changes the behavior
		/// of all of them at once.
		/// </summary>
		public static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;
		public static bool AddinInstallationCanceled = false;
		public static MarshalByRefObject CurrentProxy = null;

		public Globals()
		{
		}

		public static void ReleaseComObject(object obj)
		{
			// Any exception from the release is discarded, so a caller gets no signal if obj was
			// not a COM object.
			try
			{
				Marshal.ReleaseComObject(obj);
			}
			catch
			{
			}
		}

		public static bool CompareOBDELIXStrings(string str1, string str2)
		{
			// Case is always ignored here, so "Tab" and "TAB" compare equal.
			if (string.Compare(str1, str2, true, Globals.OBDELIXCultureInfo) == 0)
				return true;
			return false;
		}

		public static bool CompareOBDELIXStrings(string str1, string str2, bool ignorCase)
		{
			if (string.Compare(str1, str2, ignorCase, Globals.OBDELIXCultureInfo) == 0)
				return true;
			return false;
		}

		public static int IndexOfOBDELIXString(string source, string str)
		{
			// Returns -1 when str does not occur in source.
			return Globals.OBDELIXCultureInfo.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
		}


		public static string ToUpperOBDELIXString(string source)
		{
			return source.ToUpper(Globals.OBDELIXCultureInfo);
		}

		public static char ToUpperOBDELIXChar(char ch)
		{
			return char.ToUpper(ch, Globals.OBDELIXCultureInfo);
		}

		public static string ToLowerOBDELIXString(string source)
		{
			return source.ToLower(Globals.OBDELIXCultureInfo);
		}

		public static char ToLowerOBDELIXChar(char ch)
		{
			return char.ToLower(ch, Globals.OBDELIXCultureInfo);
		}
	}
}
