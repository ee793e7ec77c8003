/*
 * Holds shared constants for a product that registers add-ins with Microsoft Office applications
 * and integrates with a Visual Studio-style project system. It contains no logic: registry key
 * paths and numbered-placeholder templates, COM and type library GUID strings, strong assembly
 * names per Office version slot, parallel per-application lookup arrays, project kind GUIDs,
 * command ids, product names and update-notice text. Consumers read the fields directly, so the
 * coupling lives in the values: several arrays are indexed in step, and several key strings are
 * concatenations of other constants written out in full.
 */
using System;

namespace ObroVik.Projects.Common {
	// OBDELIXConstants Class

	[System.Runtime.InteropServices.ComVisible(false)]
	internal class OBDELIXConstants
	{
		// ObroVik registry keys
		public const string	obdelixInstRegKey = @"SOFTWARE\ObroVik\InstalledProducts\";
		/// <summary>
		/// These IDs are bare GUID strings without braces, unlike the braced Office and project
		/// kind strings further down, so code that compares across the two groups has to add or
		/// strip the braces first. Being const, each value is copied into every use site at compile
		/// time.
		/// </summary>
		public const string	RTDUpdateEventID = "A43788C1-D91B-11D3-8F39-00C04F3651B8";
		public const string	RtdServerID = "EC0E6191-DB51-11D3-8F3E-00C04F3651B8";
		public const string	OBDELIXLibraryID = "00000000-0000-0000-0000-000000000000";
		public const string	CreateITypeLibID = "00020406-0000-0000-C000-000000000046";
		public const string	AssemblyCacheID = "E707DCDE-D1CD-11D2-BAB9-00C04F8ECEAE";
		public const string	AssemblyNameID = "CD193BC0-B4BC-11d2-9833-00C04FC31D2E";
		public const string	InstallReferenceItemID = "582DAC66-E678-449F-ABA6-6FAAEC8A9394";
		public const string	InstallReferenceEnumID = "56B1A988-7C0C-4AA2-8639-C3EB5A90226F";

		public static readonly string[] Office_PIANames = new string[] {
			"Office, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
			"Office, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Office, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Office, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Office, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Office, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Excel_PIANames = new string[] {
			"Microsoft.Office.Interop.Excel, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.Excel, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Office.Interop.Excel, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Excel, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Excel, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Excel, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Word_PIANames = new string[] {
			"Microsoft.Office.Interop.Word, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.Word, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Office.Interop.Word, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Word, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Word, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Word, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Outlook_PIANames = new string[] {
			"Microsoft.Office.Interop.Outlook, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.Outlook, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Office.Interop.Outlook, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Outlook, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Outlook, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Outlook, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] PowerPoint_PIANames = new string[] {
			"Microsoft.Office.Interop.PowerPoint, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.PowerPoint, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Office.Interop.PowerPoint, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.PowerPoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.PowerPoint, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.PowerPoint, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Access_PIANames = new string[] {
			"Microsoft.Office.Interop.Access, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.Access, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Office.Interop.Access, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Access, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Access, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Access, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Project_PIANames = new string[] {
			"Microsoft.Office.Interop.MSProject, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.MSProject, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Office.Interop.MSProject, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.MSProject, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.MSProject, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.MSProject, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		/// <summary>
		/// Here only slots 0 and 1 hold assembly names and slots 2 through 5 are empty strings, as
		/// in FrontPageEditor_PIANames below, so a lookup by slot can return an empty string rather
		/// than a name.
		/// </summary>
		public static readonly string[] FrontPage_PIANames = new string[] {
			"Microsoft.Office.Interop.FrontPage, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.FrontPage, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"",
			"",
			"",
			""};
		public static readonly string[] FrontPageEditor_PIANames = new string[] {
			"Microsoft.Office.Interop.FrontPageEditor, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.FrontPageEditor, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"",
			"",
			"",
			""};
		public static readonly string[] Visio_PIANames = new string[] {
			"Microsoft.Office.Interop.Visio, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.Visio, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Office.Interop.Visio, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Visio, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Visio, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Visio, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Publisher_PIANames = new string[] {
			"Microsoft.Office.Interop.Publisher, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.Publisher, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Office.Interop.Publisher, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Publisher, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Publisher, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.Publisher, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Vbe_PIANames = new string[] {
			"Microsoft.Vbe.Interop, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Vbe.Interop, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Vbe.Interop, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Vbe.Interop, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Vbe.Interop, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Vbe.Interop, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] InfoPath_PIANames = new string[] {
			"",
			"",
			"Microsoft.Office.Interop.InfoPath, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.InfoPath, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.InfoPath, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.InfoPath, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] InfoPathXml_PIANames = new string[] {
			"",
			"",
			"Microsoft.Office.Interop.InfoPath.Xml, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"",
			"",
			""};
		/// <summary>
		/// OneNote names start one slot later than InfoPath, at slot 3 with Version=14.0.0.0.
		/// </summary>
		public static readonly string[] OneNote_PIANames = new string[] {
			"",
			"",
			"",
			"Microsoft.Office.Interop.OneNote, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.OneNote, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
			"Microsoft.Office.Interop.OneNote, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		/// <summary>
		/// Slots 0 through 2 repeat the same dao name, and from slot 3 the assembly name changes to
		/// Microsoft.Office.Interop.Access.Dao, so moving a lookup between slots 2 and 3 changes
		/// the assembly name as well as the version.
		/// </summary>
		public static readonly string[] DAO_PIANames = new string[] {
			"dao, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"dao, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"dao, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"Microsoft.Office.Interop.Access.Dao, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Office.Interop.Access.Dao, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
			"Microsoft.Office.Interop.Access.Dao, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c"};
		/// <summary>
		/// All six slots hold the identical ADODB name, so the result does not depend on the slot
		/// chosen.
		/// </summary>
		public static readonly string[] ADODB_PIANames = new string[] {
			"ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
			"ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
			"ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
			"ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
			"ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
			"ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"};
		/// <summary>
		/// This array and MSCOMCtl_PIANames below fill slot 0 only; slots 1 through 5 are empty
		/// strings.
		/// </summary>
		public static readonly string[] OWC_PIANames = new string[] {
			"Microsoft.Office.Interop.Owc, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"",
			"",
			"",
			"",
			""};
		public static readonly string[] MSCOMCtl_PIANames = new string[] {
			"mscomctl, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
			"",
			"",
			"",
			"",
			""};

		/// <summary>
		/// Three upper-case tokens at indices 0 to 2. An ordinal, case-sensitive comparison against
		/// them matches only upper-case input.
		/// </summary>
		public static readonly string[] obdelixStartModeNames = new string[] {
			"FIRSTSTART",
			"NORMAL",
			"UNINSTALL"};

		/// <summary>
		/// obdelixOfficeAppNames, obdelixOfficeAppKeys, obdelixOfficeProgIDs, obdelixOfficeIIDs
		/// and obdelixOfficeProcessNames are parallel arrays of 13 entries each, where one index
		/// picks the same application in all five. Index 0 is the "no application" entry.
		/// Reordering or inserting in one array without the others mismatches every lookup after
		/// that point.
		/// </summary>
		public static readonly string[] obdelixOfficeAppNames = new string[] {
			"(None)",
			"Excel",
			"Word",
			"Outlook",
			"PowerPoint",
			"Access",
			"Microsoft Project",
			"FrontPage",
			"Microsoft MapPoint",
			"Visio",
			"Microsoft Publisher",
			"Microsoft Office InfoPath",
			"Microsoft Office OneNote"
		};

		/// <summary>
		/// Short keys that match obdelixOfficeAppNames at indices 0 to 5, 7 and 9 and differ at 6,
		/// 8, 10, 11 and 12; index 6, for example, is "Microsoft Project" there and "MS Project"
		/// here.
		/// </summary>
		public static readonly string[] obdelixOfficeAppKeys = new string[] {
			"(None)",
			"Excel",
			"Word",
			"Outlook",
			"PowerPoint",
			"Access",
			"MS Project",
			"FrontPage",
			"MapPoint",
			"Visio",
			"Publisher",
			"InfoPath",
			"OneNote"
		};

		/// <summary>
		/// ProgIDs follow the "&lt;App&gt;.Application" pattern except at index 9, where Visio uses
		/// "Visio.InvisibleApp". Index 0 holds "(None)", as in the display-name and key arrays.
		/// </summary>
		public static readonly string[] obdelixOfficeProgIDs = new string[] {
			"(None)",
			"Excel.Application",
			"Word.Application",
			"Outlook.Application",
			"PowerPoint.Application",
			"Access.Application",
			"MSProject.Application",
			"FrontPage.Application",
			"MapPoint.Application",
			"Visio.InvisibleApp",
			"Publisher.Application",
			"InfoPath.Application",
			"OneNote.Application"
		};

		/// <summary>
		/// Braced GUID strings in the same index order as the arrays above. Index 1 here is not the
		/// same string as ExcelID in the Office GUID block below, so the two groups cannot stand in
		/// for each other.
		/// </summary>
		public static readonly string[] obdelixOfficeIIDs = new string[] {
			"(None)",
			"{000208D5-0000-0000-C000-000000000046}",
			"{00020970-0000-0000-C000-000000000046}",
			"{00063001-0000-0000-C000-000000000046}",
			"{91493442-5A91-11CF-8700-00AA0060263B}",
			"{68CCE6C0-6129-101B-AF4E-00AA003F0F07}",
			"{00020AFF-0000-0000-C000-000000000046}",
			"{04DF1014-7007-11D1-83BC-006097ABE675}",
			"{D6D389CE-1781-47A0-8984-4349687F65D6}",
			"{000D0700-0000-0000-C000-000000000046}",
			"{0002123E-0000-0000-C000-000000000046}",
			"{096CD72E-0786-11D1-95FA-0080C78EE3BB}",
			"{452AC71A-B655-4967-A208-A4CC39DD7949}"
		};

		/// <summary>
		/// Process names are lower case and carry no ".exe" extension. Index 0 is an empty string,
		/// not the "(None)" used at index 0 of the other four parallel arrays.
		/// </summary>
		public static readonly string[] obdelixOfficeProcessNames = new string[] {
			"", 
			"excel", 
			"winword", 
			"outlook", 
			"powerpnt", 
			"msaccess", 
			"msproject", 
			"frontpage", 
			"mappoint",
			"visio", 
			"mspub", 
			"infopath",
			"onenote"
		};

		// Office registry keys
		public const string obdelixAddInRegKey =		@"Software\Microsoft\Office\{0}\AddIns\{1}";
		/// <summary>
		/// Unlike the add-in template above it, this path fixes the Office version at 12.0, so {0}
		/// falls in the application position and {1} names the inspector entry.
		/// </summary>
		public const string obdelixDocInspectorRegKey =	@"Software\Microsoft\Office\12.0\{0}\Document Inspectors\{1}";
		/// <summary>
		/// The template appends ".0" after {0}, so the caller passes the bare major number:
		/// formatting with 14 yields Software\Microsoft\Office\14.0\Excel\Options, while passing
		/// "14.0" would yield 14.0.0. The two templates after this one follow the same rule.
		/// </summary>
		public const string obdelixExcelAutomationAddInRegKey = @"Software\Microsoft\Office\{0}.0\Excel\Options";
		public const string obdelixExcelAddInManagerRegKey = @"Software\Microsoft\Office\{0}.0\Excel\Add-in Manager";
		public const string obdelixWordAutomationAddInRegKey = @"Software\Microsoft\Office\{0}.0\Word\Options";
		/// <summary>
		/// This path has no "Office" segment, so it cannot share a template with
		/// obdelixAddInRegKey.
		/// </summary>
		public const string obdelixMapPointAndVisioRegKey = @"Software\Microsoft\{0}\AddIns\{1}";

		/// <summary>
		/// Each value has the form "Microsoft &lt;application&gt; Events". The Project entry is
		/// named dallaRenApplicationEventsClassName, so a search by the obdelix name prefix does
		/// not find it.
		/// </summary>
		public const string obdelixOutlookApplicationEventsClassName = "Microsoft Outlook Events";
		public const string obdelixWordApplicationEventsClassName = "Microsoft Word Events";
		public const string obdelixExcelApplicationEventsClassName = "Microsoft Excel Events";
		public const string dallaRenApplicationEventsClassName = "Microsoft Project Events";
		public const string obdelixPowerPointApplicationEventsClassName = "Microsoft PowerPoint Events";
		public const string obdelixVisioApplicationEventsClassName = "Microsoft Visio Events";
		public const string obdelixMapPointApplicationEventsClassName = "Microsoft MapPoint Events";
		public const string obdelixPublisherApplicationEventsClassName = "Microsoft Publisher Events";
		public const string obdelixFrontPageApplicationEventsClassName = "Microsoft FrontPage Events";
		public const string obdelixAccessApplicationEventsClassName = "Microsoft Access Events";
		public const string obdelixInfoPathApplicationEventsClassName = "Microsoft InfoPath Events";
		public const string obdelixOneNoteApplicationEventsClassName = "Microsoft OneNote Events";

		/// <summary>
		/// The attribute names and the three web directory names are bare segments with no slashes,
		/// so any path or address built from them needs separators added.
		/// </summary>
		public const string InstallerAttributeName = "msi";
		public const string CustomActionAttributeName = "customActionAssembly";
		public const string CustomActionClassAttributeName = "customActionClass";
		public const string CustomActionWebDirName = "actions";
		public const string PrerequisitesWebDirName = "prerequisites";
		public const string UpdaterWebDirName = "updater";

		// MS Office guids
		public const string ExcelID =					"{00020813-0000-0000-C000-000000000046}";
		/// <summary>
		/// Braced, upper-case GUID strings. Guid.ToString("B") emits lower case, so an ordinal
		/// string comparison between the two forms fails even for the same GUID, while parsing both
		/// into System.Guid compares correctly.
		/// </summary>
		public const string WordID =					"{00020905-0000-0000-C000-000000000046}";
		public const string OutlookID =					"{00062FFF-0000-0000-C000-000000000046}";
		public const string PowerPointID =				"{91493440-5A91-11CF-8700-00AA0060263B}";
		public const string AccessID =					"{4AFFC9A0-5F99-101B-AF4E-00AA003F0F07}";
		public const string ProjectID =					"{A7107640-94DF-1068-855E-00DD01075445}";
		public const string FrontPageID =				"{3824BCD5-7042-11CE-8E17-0020AF9F9648}";
		public const string MapPointID =				"{15A40120-24D2-4FDB-8155-5F65FCE7017F}";
		public const string VisioID =					"{00021A98-0000-0000-C000-000000000046}";
		public const string PublisherID =				"{0002123C-0000-0000-C000-000000000046}";
		public const string OfficeID =					"{2DF8D04C-5BFA-101B-BDE5-00AA0044DE52}";
		public const string VBEID =						"{0002E157-0000-0000-C000-000000000046}";
		public const string InfoPathID =				"{FD34A360-115F-43CA-8D6F-BBD45FD6F828}";
		/// <summary>
		/// InfoPath64ID is a separate string from InfoPathID, so a single comparison against one of
		/// them does not match the other.
		/// </summary>
		public const string InfoPath64ID =				"{FD34A370-115F-43CA-8D6F-BBD45FD6F828}";
		public const string OneNoteID =					"{0EA692EE-BB50-4E3C-AEF0-356D91732725}";
		public const string DAOID =						"{00025E01-0000-0000-C000-000000000046}";
		public const string ADODBID =					"{EF53050B-882E-4776-B643-EDA472E8E3F2}";
		public const string IEID =						"{EAB22AC0-30C1-11CF-A7EB-0000C05BAE0B}";
		
		// MS Office minimal allowed versions
		public const Int32 MajorMinimumVersion			= 3;
		public const Int32 MinorMinimumVersion			= 5;

		// Project Kind Types
		public const string CSharpProjectKind =			"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		/// <summary>
		/// Project kind strings are braced and upper case like the Office GUIDs above, so the same
		/// comparison rule applies to them.
		/// </summary>
		public const string VBProjectKind =				"{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
		public const string VCProjectKind =				"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
		public const string JSharpProjectKind =			"{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
		public const string ChromeProjectKind =			"{656346D9-4656-40DA-A068-22D5425D4639}";
		public const string DeploymentProjectKind =		"{54435603-DBB4-11D2-8724-00A0C9A8B90C}";
		public const string SolutionFolderKind =		"{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";
		public const string ProjectFolderKind =			"{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}";
		public const string MiscellaneousProjectKind =	"{66A2671D-8FB5-11D2-AA7E-00C04F688DDE}";

		/// <summary>
		/// These static readonly fields are parsed System.Guid values built when the type is first
		/// initialized. The Guid constructor accepts the braced, mixed-case form, but a malformed
		/// literal would make the first access to any member of this class throw a
		/// TypeInitializationException.
		/// </summary>
		public static readonly System.Guid guidProjectSubtypePkg = new System.Guid("{51A7043B-8099-407a-A56F-DD67A37CE205}");
		public static readonly System.Guid guidProjectSubtypeCmdSet = new System.Guid("{5B325B7D-354C-47bb-B97D-F8B896CB79B7}");
		public static readonly System.Guid guidProjectFactory = new System.Guid("{58E9A6B7-70DD-4d68-B672-C556CB364C7B}");
		/// <summary>
		/// Holds the same digits as guidProjectSubtypeCmdSet in string form, so the two must change
		/// together. Because it is static readonly rather than const, it cannot be used as an
		/// attribute argument.
		/// </summary>
		public static readonly string guidProjectSubtypeCmdSet_s = "{5B325B7D-354C-47bb-B97D-F8B896CB79B7}";
		public static readonly System.Guid guidOBDELIXPackagePkg = new System.Guid("{5F3E14E2-C83A-47D7-9679-ACD08147E061}");
		public static readonly System.Guid guidOBDELIXPackageCmdSet = new System.Guid("{B0FCCA2D-C6A2-4f0c-B066-B63B5BD84BE1}");
		/// <summary>
		/// The command ids run consecutively from 0x700 to 0x705, that is 1792 to 1797, and each
		/// value is distinct.
		/// </summary>
		public const int cmdidRegisterCTXCommand = 0x700;
		public const int cmdidUnregisterCTXCommand = 0x701;

		public const int cmdidCreateSetupCTXCommand = 0x702;

		public const int cmdidRegisterBuildCommand = 0x703;

		public const int cmdidUnregisterBuildCommand = 0x704;

		public const int cmdidCreateSetupProjectCommand = 0x705;

		/// <summary>
		/// Of the four product name variants, only the internal name contains "9", and it is that
		/// exact string that the product registry paths below embed.
		/// </summary>
		public const string	obdelixProductName = "ObroVik for Microsoft Office and .NET";
		public const string	obdelixProductInternalName = "ObroVik 9 for Microsoft Office and .NET";
		public const string obdelixProductShortName = "ObroVik for Office and .NET";
		public const string	obdelixProductResourcesName = "ObroVik for Microsoft Office Resources Library";
		public const string	obdelixProductRegKey = @"SOFTWARE\ObroVik\ObroVik 9 for Microsoft Office and .NET\";
		/// <summary>
		/// The trial key does not embed the internal product name, so a change to that name leaves
		/// this key as it is.
		/// </summary>
		public const string	obdelixProductTrialRegKey = @"SOFTWARE\ObroVik\OBDELIX NET 9 Trial\";
		/// <summary>
		/// Equal to obdelixInstRegKey + obdelixProductInternalName + "\", but the literal is
		/// written out, so a change to either part means editing this string by hand. Each ObroVik
		/// key in this block ends with a backslash, so a subkey name can be appended without a
		/// separator.
		/// </summary>
		public const string	obdelixProductInstRegKey = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and .NET\";
		/// <summary>
		/// obdelixProductSettingsRegKey is this key followed by the product name, so the two must
		/// stay in step.
		/// </summary>
		public const string	obdelixSettingsRegKey = @"SOFTWARE\ObroVik\User Settings\";
		/// <summary>
		/// Built from obdelixSettingsRegKey above plus the internal product name and a trailing
		/// backslash.
		/// </summary>
		public const string obdelixProductSettingsRegKey = @"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\";
		/// <summary>
		/// The VB.NET and C# keys share the InstalledProducts prefix with obdelixProductInstRegKey
		/// and differ only in the trailing product name.
		/// </summary>
		public const string obdelixProductVBInstRegKey = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and VB.NET\";
		public const string obdelixProductCSharpInstRegKey = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and C#\";
		
		// Newer Version Available
		public const string NewVersionAvailableMessageText = 
			"Version {0} of {1} is published and available for" + 
			"\rdownload [URL={2}]here[/URL]. You can find the complete list of" +
			" fixes and improvements on [URL={3}]this page[/URL].";
		/// <summary>
		/// NewVersionAvailableMessageText above takes four arguments: {0} the version, {1} the
		/// product, and {2} and {3} the targets of its two [URL=...] links. Because the
		/// concatenation puts "\r" directly after "for", that carriage return is the only separator
		/// between "for" and "download".
		/// </summary>
		public const string NewVersionURL = @"https://www.add-in-express.example/files/adxversions/obdelix-net.txt";
		public const string NewVersionDownloadURL = @"https://www.add-in-express.example/downloads/adxnet.php";
		public const string NewVersionNewsURL = @"https://www.add-in-express.example/news-latest.php";
		/// <summary>
		/// This is the only URL constant here with a placeholder, so it must go through composite
		/// formatting before it is a usable address.
		/// </summary>
		public const string NewVersionDescriptionURL = @"https://www.add-in-express.example/files/adxversions/{0}/obdelix-net-description.txt";

	}
}
