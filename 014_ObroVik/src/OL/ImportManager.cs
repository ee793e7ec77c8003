/*
 * Adds a using or Imports line for a host-specific namespace to a project file through the Visual
 * Studio code model. The public AddImportSection picks the namespace from the ManagerComponent
 * value and detects C# or VB from the containing project's Kind GUID. The private overload then
 * scans the file's import statements for existing text, and inserts only when that text is
 * missing. It writes after the last import if there is one, and otherwise before the first element
 * that is not an Option statement. Languages other than C# and VB get no text inserted.
 */
using System;
using System.Diagnostics;

using EnvDTE;
using EnvDTE80;

namespace ObroVik.OL
{
	internal class ImportManager
	{
		// Methods
		public static void AddImportSection(ProjectItem addinModuleItem, ManagerComponent mngrComponent)
		{
			// A null item returns at once, so nothing below ever runs with a null item.
			if (addinModuleItem == null)
				return;

			// The language comes from the containing project, not from the file extension; for
			// example, a C# file in a project of another kind is treated as Unknown.
			DallaRenLang projLang = GetProjectKind(addinModuleItem);

			if (addinModuleItem != null)
			{
				switch (mngrComponent)
				{
					case ManagerComponent.Outlook:
						AddImportSection(addinModuleItem.FileCodeModel.CodeElements, projLang, "ObroVik.OL");
						break;
					case ManagerComponent.Excel:
						AddImportSection(addinModuleItem.FileCodeModel.CodeElements, projLang, "ObroVik.XL");
						break;
					case ManagerComponent.Word:
						AddImportSection(addinModuleItem.FileCodeModel.CodeElements, projLang, "ObroVik.WD");
						break;
					case ManagerComponent.PowerPoint:
						AddImportSection(addinModuleItem.FileCodeModel.CodeElements, projLang, "ObroVik.PP");
						break;
					// Unknown adds no import.
					case ManagerComponent.Unknown:
						break;
				}
			}
			else
				Trace.WriteLine("The 'AddinModule' item doesn't exist in the project.");
		}

		/// <summary>
		/// Case-insensitive comparison under the invariant culture: "obrovik.ol" and "ObroVik.OL"
		/// compare equal.
		/// </summary>
		private static bool CompareOBDELIXStrings(string str1, string str2)
		{
			if (String.Compare(str1, str2, true, OBDELIXCultureInfo) == 0)
				return true;
			return false;
		}

		private static DallaRenLang GetProjectKind(ProjectItem projectItem)
		{
			return GetProjectKind(projectItem.ContainingProject);
		}

		private static DallaRenLang GetProjectKind(Project project)
		{
			DallaRenLang lang = DallaRenLang.Unknown;

			if (project != null)
			{
				// Kind is upper-cased before matching, so it compares correctly only against GUID
				// constants written in upper case, as the ones below are. Only C# and VB map to a
				// language; every other kind yields Unknown.
				switch (project.Kind.ToUpper())
				{
					case NativeMethods.CSharpProjectKind:
						return DallaRenLang.CSharp;
					case NativeMethods.VBProjectKind:
						return DallaRenLang.VB;
					default:
						return DallaRenLang.Unknown;
				}
			}
			return lang;
		}

		private static void AddImportSection(CodeElements collection, DallaRenLang lang, string Import)
		{
			int i = 0;
			CodeElement obj = null;
			CodeElement refCE = null;
			bool bFound = false;

			// CodeElements.Item is 1-based, so i is incremented before each lookup and the loop
			// visits 1 through Count. refCE is never assigned, so the loop ends either at the
			// count or at the break.
			while (i < collection.Count && refCE == null)
			{
				i += 1;
				if (collection.Item(i).Kind == vsCMElement.vsCMElementImportStmt)
				{
					obj = collection.Item(i);
					if (obj.Kind == vsCMElement.vsCMElementImportStmt)
					{
						TextPoint objStrPnt = null;
						TextPoint objEndPnt = null;
						objStrPnt = obj.StartPoint;
						objEndPnt = obj.EndPoint;
						// The match is a substring test on the statement's full text, not an exact
						// comparison of the namespace name.
						if (objStrPnt.CreateEditPoint().GetText(objEndPnt).Contains(Import) == true)
						{
							bFound = true;
							break;
						}
					}
				}
			}
			
			if (!bFound)
			{
				// obj is the last import statement visited; when the file has no import statements
				// obj is null and the import is written before the first element that is not an
				// Option statement instead.
				if (obj == null)
				{
					// Insertion happens once, before the first non-Option element, with a trailing
					// line break. If the file is empty or holds only Option statements, nothing is
					// written.
					for (i = 1; i <= collection.Count; i++)
					{
						if (collection.Item(i).Kind == vsCMElement.vsCMElementOptionStmt)
							continue;
						EditPoint objStartPnt = collection.Item(i).StartPoint.CreateEditPoint();
						switch (lang)
						{
							case DallaRenLang.CSharp:
								objStartPnt.Insert(string.Concat("using ", Import, ";\r\n"));
								break;
							case DallaRenLang.VB:
								objStartPnt.Insert(string.Concat("Imports ", Import, "\r\n"));
								break;
						}
						break;
					}
					return;
				}
				// obj here is the last import statement scanned, so the new line goes directly
				// after the existing imports, with a leading line break.
				TextPoint objTxtPnt = obj.EndPoint;
				EditPoint objEditPnt = objTxtPnt.CreateEditPoint();

				switch (lang)
				{
					case DallaRenLang.CSharp:
						objEditPnt.Insert(string.Concat("\r\nusing ", Import, ";"));
						break;
					case DallaRenLang.VB:
						objEditPnt.Insert(string.Concat("\r\nImports ", Import));
						break;
				}
				// Reformats the range from the old end of the last import to the edit point, which
				// now sits after the inserted text, so the new line gets the editor's indentation.
				objEditPnt.SmartFormat(objTxtPnt);
			}
		}

		#region enum
		/// <summary>
		/// Which host application's namespace to import; the values map one-to-one to the
		/// ObroVik.OL/XL/WD/PP namespaces.
		/// </summary>
		internal enum ManagerComponent
		{
			Unknown = 0,
			Outlook = 1,
			Excel = 2,
			Word = 3,
			PowerPoint = 4
		}

		/// <summary>
		/// Project-kind GUIDs compared against the upper-cased Project.Kind; only the C# and VB
		/// entries are used by GetProjectKind.
		/// </summary>
		private class NativeMethods
		{
			public const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
			public const string VBProjectKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
			public const string VCProjectKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
			public const string JSharpProjectKind = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
			public const string ChromeProjectKind = "{656346D9-4656-40DA-A068-22D5425D4639}";
		}

		private enum DallaRenLang
		{
			Unknown = 0,
			CSharp = 1,
			VB = 2,
			CPP = 3,
			JSharp = 4,
			Chrome = 5,
		}

		/// <summary>
		/// The culture used by CompareOBDELIXStrings, so comparisons give the same result on any
		/// machine locale.
		/// </summary>
		private static System.Globalization.CultureInfo OBDELIXCultureInfo = System.Globalization.CultureInfo.InvariantCulture;
		#endregion
	}
}
