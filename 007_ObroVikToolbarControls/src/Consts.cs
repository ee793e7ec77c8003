/*
 * Holds shared string values for the installer: minimum and full assembly version strings, command
 * and operation names, step type names, product and resource identifiers, index keys, and
 * user-facing messages. All members are static, so the class is never instantiated in the shown
 * code. The values are plain static fields rather than const, so they are set when the type
 * initializes and read at run time.
 */
using System;

namespace ObroVik.ToolbarControls
{
	#region Class Consts

	internal class Consts
	{
		#region Fields
		/// <summary>
		/// The constructor has no body. All members are static and are read through the class name.
		/// </summary>
		public Consts()
		{

		}

		/// <summary>
		/// Feeds msgNotCompatibleVersion_ADXMSO2003 below. Static initializers run in the order
		/// they appear, so these must come before the messages that concatenate them.
		/// </summary>
		internal static string ObroVikMSO_2003_MinCompatibleVersionShort = "2.6.1760.0";
		internal static string ObroVikMSO_2005_MinCompatibleVersionShort = "2.6.1760.1";
		/// <summary>
		/// Full assembly display names: name, version, culture and public key token, in the form
		/// Assembly.FullName produces.
		/// </summary>
		internal static string ObroVikOL_2003_VersionFull = "ObroVik.OL.2003, Version=1.1.897.0, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
		internal static string ObroVikOL_2005_VersionFull = "ObroVik.OL.2005, Version=1.1.897.1, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
		internal static string ObroVikXL_2003_VersionFull = "ObroVik.XL.2003, Version=1.0.888.0, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
		internal static string ObroVikXL_2005_VersionFull = "ObroVik.XL.2005, Version=1.0.888.1, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";

		internal static string commandNewADXOLFormsManager = "Add Outlook Forms Manager";
		internal static string commandNewADXXLFormsManager = "Add Excel Forms Manager";

		/// <summary>
		/// Operation names; the other groups below are step type names, product codes and resource
		/// names.
		/// </summary>
		internal static string operationInstall = "Install";
		internal static string operationUnInstall = "UnInstall";

		internal static string typeObjectCheckADXMSOVersion = "CheckADXMSOVersion";
		internal static string typeObjectDeleteFile = "DeleteFile";
		internal static string typeObjectDeleteDir = "DeleteDir";
		internal static string typeObjectExtractFile = "ExtractFile";
		internal static string typeObjectExtractCryptFile = "ExtractCryptFile";
		internal static string typeObjectUncryptFiles = "UncryptFiles";
		internal static string typeObjectWizards = "Wizards";
		internal static string typeObjectADXMSOCommand = "ADXMSOCommand";
		internal static string typeObjectRegisterPackage = "RegisterPackage";
		internal static string typeObjectRegisterComponent = "RegisterComponent";
		internal static string typeObjectRegisterAssembly = "RegisterAssembly";
		internal static string typeObjectRegister = "Register";
		internal static string typeObjectUnRegisterComponent = "UnRegisterComponent";
		internal static string typeObjectUnRegisterAssembly = "UnRegisterAssembly";
		internal static string typeObjectAssemblyFolder = "AssemblyFolder";
		internal static string typeObjectToolBox = "ToolBox";
		internal static string typeObjectGAC = "GAC";
		internal static string typeObjectRemoveRegKeys = "RemoveRegistryKeys";

		internal static string productFullName = "Toolbar Controls for Microsoft Office";
		internal static string productOBDELIXOlFormsManager = "ADXOLFM";
		internal static string productOBDELIXXlFormsManager = "ADXXLFM";

		/// <summary>
		/// Resource names written as a namespace-qualified path.
		/// </summary>
		internal static string recourceOBDELIXOlFormsManager = "ObroVik.ToolbarControls.OBDELIXExt";
		internal static string recourceOBDELIXOlEncrypt = "ObroVik.ToolbarControls.OBDELIXExtEncrypt";
		internal static string recourceOBDELIXXlFormsManager = "ObroVik.XL.OBDELIXXlFormsManager";
		internal static string recourceOBDELIXXlEncrypt = "ObroVik.XL.OBDELIXXlEncrypt";

		internal static string productANY = "ANY";

		/// <summary>
		/// Index keys are compared as text, so "2008" and the other values are strings, not
		/// numbers.
		/// </summary>
		internal static string index_crypt2003 = "crypt2003";
		internal static string index_crypt2005 = "crypt2005";
		internal static string index_2008 = "2008";
		internal static string index_2010 = "2010";
		internal static string index_2012 = "2012";
		internal static string index_2013 = "2013";
		internal static string index_2015 = "2015";
		internal static string index_2017 = "2017";
		internal static string index_2019 = "2019";
		internal static string index_2022 = "2022";
		internal static string index_encrypt = "encrypt";

		internal static string cryptext = "crypt";

		internal static string ADXXName = "Toolbar Controls for Microsoft Office";

		/// <summary>
		/// Built once when the type initializes, from the minimum version field above. Later
		/// changes to that field do not change this message.
		/// </summary>
		internal static string msgNotCompatibleVersion_ADXMSO2003 = "Toolbar Controls for Microsoft Office requires ObroVik .NET version " +
			Consts.ObroVikMSO_2003_MinCompatibleVersionShort + " or higher installed.";
		internal static string msgNotCompatibleVersion_ADXMSO2005 = "Toolbar Controls for Microsoft Office requires ObroVik .NET version " +
			Consts.ObroVikMSO_2005_MinCompatibleVersionShort + " or higher installed.";

		/// <summary>
		/// Uses Environment.NewLine for its line breaks, so the message wraps with the platform's
		/// line ending when shown.
		/// </summary>
		internal static string ExceptionWrongRegCode = "The ObroVik installation error!" + System.Environment.NewLine + System.Environment.NewLine +
			"Possible reasons:" + System.Environment.NewLine +
			"  * an error while activating the product." + System.Environment.NewLine +
			"  * using a wrong product key (e.g. a key for another product or version)." + System.Environment.NewLine +
				System.Environment.NewLine +
				"Please try to activate the product again or contact the support service at:" + System.Environment.NewLine +
				"support@toolbarvendor.example";
		#endregion

	}//Consts

	#endregion
}
