/*
 * Holds compile-time constants shared by the add-in's project tooling: the main assembly names,
 * the product name, one general message, and one nested block per host application (Outlook,
 * Excel, Word, PowerPoint). Each host block has the same member names: a component name, two
 * user-facing messages, assembly names and DLL file names, a wizard parameter string and a set of
 * template IDs. Code can choose a block by host and then read the same fields from it. Nothing
 * here runs; every value is a literal that the compiler inlines.
 */
#define TRACE

namespace ObroVik.OL
{
	internal class Consts
	{
        /// <summary>
        /// The 2005 main assembly name carries a year suffix and the 2003 name has none, so code
        /// that matches assembly names has to handle both forms.
        /// </summary>
        public const string MainAssemblyName2005 = "ObroVik.MSO.2005";
		public const string MainAssemblyName2003 = "ObroVik.MSO";
        public const string ProductName = "ObroVik for Office and .NET";

		// Message
		public const string messageFormCanNotBeAdded = @"This item can be added to an ObroVik for Office and .NET project only.";

		/// <summary>
		/// Groups one nested class per host, OL, XL, WD and PP. Each has identical member names, so
		/// adding a host means repeating the whole block with its own values.
		/// </summary>
		public class ADXX
		{
			public class OL
			{
				/// <summary>
				/// The AfterAddinfForm message below repeats this component name in its text, so
				/// renaming the component means editing both strings.
				/// </summary>
				public const string componentName = "Outlook Forms Manager";
				public const string messageShouldAddComponent = "To add new Outlook forms you should add an Outlook Forms Manager to the add-in module";
				public const string messageShouldAddComponentAfterAddinfForm = "For the form to work, you need to add the Outlook Forms Manager to the add-in module and configure it as described in the product documentation.";

				/// <summary>
				/// Each AssemblyFileName is the matching AssemblyName with ".dll" appended, so the
				/// two pairs have to change together.
				/// </summary>
				public const string AssemblyName2005 = "ObroVik.OL.2005";
				public const string AssemblyNameVSTO2005 = "ObroVik.OL.VSTO.2005";

				public const string AssemblyFileName2005 = "ObroVik.OL.2005.dll";
				public const string AssemblyFileNameVSTO2005 = "ObroVik.OL.VSTO.2005.dll";

				/// <summary>
				/// A whole "name = value" line kept as one string, including the spaces around the
				/// equals sign.
				/// </summary>
				public const string FormWizardParam = "WIZARD_NAME = ADXOLFOLDERFORM";

				public class Templates
				{
					/// <summary>
					/// The IDs share a layout across the host blocks: the first digit differs per
					/// host (5 here, then 6, 7 and 8 below), the second digit differs per language,
					/// and a designer or header variant appends a 1, so 5102 becomes 51021.
					/// </summary>
					public const int IDCSharp = 5102;
					public const int IDCSharpDesigner = 51021;
					public const int IDVB = 5202;
					public const int IDVBDesigner = 52021;
					public const int IDJSharp = 5302;
					public const int IDCpp = 5402;
					public const int IDCppH = 54021;
					public const int IDChrome = 5802;
				}
			}

			public class XL
			{
				public const string componentName = "Excel Taskpanes Manager";
				public const string messageShouldAddComponent = "To add new Excel forms you should add an Excel Forms Manager to the add-in module";
				public const string messageShouldAddComponentAfterAddinfForm = "For the task pane to work, you need to add the Excel Taskpanes Manager to the add-in module and configure it as described in the product documentation.";

				public const string AssemblyName2005 = "ObroVik.XL.2005";
				public const string AssemblyNameVSTO2005 = "ObroVik.XL.VSTO.2005";

				public const string AssemblyFileName2005 = "ObroVik.XL.2005.dll";
				public const string AssemblyFileNameVSTO2005 = "ObroVik.XL.VSTO.2005.dll";

				public const string FormWizardParam = "WIZARD_NAME = ADXXXLFORM";

				public class Templates
				{
					/// <summary>
					/// Same layout as the Outlook IDs, with a leading 6.
					/// </summary>
					public const int IDCSharp = 6102;
					public const int IDCSharpDesigner = 61021;
					public const int IDVB = 6202;
					public const int IDVBDesigner = 62021;
					public const int IDJSharp = 6302;
					public const int IDCpp = 6402;
					public const int IDCppH = 64021;
					public const int IDChrome = 6802;
				}
			}

			public class WD
			{
				public const string componentName = "Word Taskpanes Manager";
				public const string messageShouldAddComponent = "To add new Word forms you should add an Word Forms Manager to the add-in module";
				public const string messageShouldAddComponentAfterAddinfForm = "For the task pane to work, you need to add the Word Taskpanes Manager to the add-in module and configure it as described in the product documentation.";

				public const string AssemblyName2005 = "ObroVik.WD.2005";
				public const string AssemblyNameVSTO2005 = "ObroVik.WD.VSTO.2005";

				public const string AssemblyFileName2005 = "ObroVik.WD.2005.dll";
				public const string AssemblyFileNameVSTO2005 = "ObroVik.WD.VSTO.2005.dll";

				public const string FormWizardParam = "WIZARD_NAME = ADXXWDFORM";

				public class Templates
				{
					/// <summary>
					/// Same layout, with a leading 7.
					/// </summary>
					public const int IDCSharp = 7102;
					public const int IDCSharpDesigner = 71021;
					public const int IDVB = 7202;
					public const int IDVBDesigner = 72021;
					public const int IDJSharp = 7302;
					public const int IDCpp = 7402;
					public const int IDCppH = 74021;
					public const int IDChrome = 7802;
				}
			}

			public class PP
			{
				public const string componentName = "PowerPoint Taskpanes Manager";
				public const string messageShouldAddComponent = "To add new PowerPoint task panes you should add an PowerPoint Task Panes Manager to the add-in module";
				public const string messageShouldAddComponentAfterAddinfForm = "For the task pane to work, you need to add the PowerPoint Taskpanes Manager to the add-in module and configure it as described in the product documentation.";

				public const string AssemblyName2005 = "ObroVik.PP.2005";
				public const string AssemblyNameVSTO2005 = "ObroVik.PP.VSTO.2005";

				public const string AssemblyFileName2005 = "ObroVik.PP.2005.dll";
				public const string AssemblyFileNameVSTO2005 = "ObroVik.PP.VSTO.2005.dll";

				public const string FormWizardParam = "WIZARD_NAME = ADXXPPFORM";

				public class Templates
				{
					/// <summary>
					/// Same layout, with a leading 8.
					/// </summary>
					public const int IDCSharp = 8102;
					public const int IDCSharpDesigner = 81021;
					public const int IDVB = 8202;
					public const int IDVBDesigner = 82021;
					public const int IDJSharp = 8302;
					public const int IDCpp = 8402;
					public const int IDCppH = 84021;
					public const int IDChrome = 8802;
				}

			}
		}
	}
}
