/*
 * Reads installed ObroVik.MSO product versions from the local-machine registry and uses them to
 * decide compatibility, and to add or remove command entries under the newest installed product
 * key. It also adds or removes an entry under the .NET Framework AssemblyFolders key. It installs
 * and uninstalls a toolbox control in Visual Studio: for 2010–2015 it writes
 * ToolboxControlsInstaller registry keys, and for 2017 and later it writes a pkgdef file into each
 * instance found through the Setup Configuration API. Assemblies are registered for COM and passed
 * to GACInstall, or unregistered inside a separate AppDomain. The only shared state is the static
 * pkgdef template and the invariant culture used for string comparisons. Uninstalling toolbox
 * entries needs the assembly file to still exist, because its full name is read from that file.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Policy;
using System.Runtime.InteropServices;
using System.Globalization;
using Microsoft.Win32;
using Label = System.Windows.Forms.Label;
using System.IO;
using Microsoft.VisualStudio.Setup.Configuration;
using PelteLor;
namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// <para>Represents the utilities class for Toolbar MSO 2005.</para>
	/// </summary>
	public class InstallerUtils
	{
        #region Method Declaration
		
		
		/// <summary>
		/// PreserveSig=false makes the marshaller turn a failing HRESULT from oleaut32 into a
		/// thrown exception instead of returning it.
		/// </summary>
		[DllImport("oleaut32.dll", 
            CharSet=CharSet.Unicode, PreserveSig=false)]
		private static extern void RegisterTypeLib( 
            [MarshalAs(UnmanagedType.Interface)]System.Runtime.InteropServices.ComTypes.
            ITypeLib ptlib, [MarshalAs(UnmanagedType.LPWStr)]string szFullPath, 
            [MarshalAs(UnmanagedType.LPWStr)]string szHelpDir);

		#endregion Method Declaration

        /// <summary>
        /// Template for TBC.pkgdef with three placeholders, %FULL_NAME%, %TAB_NAME% and
        /// %CODE_BASE%, which InstallToolBoxPKGDEF fills in with string replacement. $RootKey$ is
        /// left as written, because Visual Studio expands it to its own registry root when it reads
        /// the pkgdef.
        /// </summary>
        private static string _tboPkgDef =
            "[$RootKey$\\ToolboxControlsInstaller]" + Environment.NewLine +
            Environment.NewLine +
            "[$RootKey$\\ToolboxControlsInstaller\\%FULL_NAME%]" + Environment.NewLine +
            "@=\"%TAB_NAME%\"" + Environment.NewLine +
            "\"Codebase\"=\"%CODE_BASE%\"" + Environment.NewLine +
            "\"TargetFramework\"=\".NETFramework,Version=v4.5.2\"" + Environment.NewLine;

        #region ObroVik 2005 Tests for Installer

        /// <summary>
        /// Invariant culture for CompareOBDELIXStrings, so that case-insensitive matches of
        /// assembly names and ProgIDs do not depend on the culture of the installing machine.
        /// </summary>
        private static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;
		/// <summary>
		/// Reports whether the newest installed ObroVik.MSO is at least 2.6.1760. The primary
		/// lookup is tried first, and the second registry location is used only when the first
		/// gives no usable major version.
		/// </summary>
		internal static bool CheckObroVikMSO_2003_CompatibleVersion()
		{
			int ver1, ver2, ver3, ver4;

            ExtractVersion(AddADXMSO_2003_LastInstalledVersionFull(),
                out ver1, out ver2, out ver3, out ver4);
            // The primary lookup returns an empty string when nothing is found, and ExtractVersion
            // then yields -1 in every part, so this test also catches the not-installed case. A
            // found version with major 0 also falls through to the second location.
            if (ver1 <= 0)
            {
                ExtractVersion(AddADXMSO_2003_LastInstalledVersionFull2(), 
                    out ver1, out ver2, out ver3, out ver4);
            }

			if(ver1 > 2)
				return true;
			else if(ver1 == 2 && ver2 > 6)
				return true;
			else if(ver1 == 2 && ver2 == 6 && ver3 >= 1760)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Same two-step lookup as the 2003 check, but over ObroVik.MSO.2005 names, with a
		/// threshold of 2.4.1757.
		/// </summary>
		internal static bool CheckObroVikMSO_2005_CompatibleVersion()
		{
			int ver1, ver2, ver3, ver4;

            ExtractVersion(AddADXMSO_2005_LastInstalledVersionFull(),
                out ver1, out ver2, out ver3, out ver4);
            if (ver1 <= 0)
            {
                ExtractVersion(AddADXMSO_2005_LastInstalledVersionFull2(),
                    out ver1, out ver2, out ver3, out ver4);
            }

			if(ver1 > 2)
				return true;
			else if(ver1 == 2 && ver2 > 4)
				return true;
			else if(ver1 == 2 && ver2 == 4 && ver3 >= 1757)
				return true;
			else
				return false;
		}
		#endregion ObroVik 2005 Tests for Installer

        #region delete ObroVik MSO 2003 Commands

        /// <summary>
        /// Removes the Outlook 2003 product subtree from under the newest installed product key, if
        /// both exist. The product key name comes from AddADXMSO_2003_LastInstalledVersionFull and
        /// is opened under Software\ObroVik\InstalledProducts.
        /// </summary>
        internal static void DeleteADXMSO_2003_OL_Command()
        {
            RegistryKey rk = null;
            try
            {
                // Each OpenSubKey in the chain returns null when its level is missing, so the next
                // call throws a NullReferenceException. The empty catch turns that into rk being
                // null, and the method then does nothing.
                rk = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(), true);
            }
            catch
            { }
            if (rk != null)
            {
                // DeleteSubKeyTree throws when the named subkey does not exist, so its presence is
                // checked first.
                if (rk.OpenSubKey(Consts.ObroVikOL_2003_VersionFull) != null)
                    rk.DeleteSubKeyTree(Consts.ObroVikOL_2003_VersionFull);
                rk.Close();
            }
        }

        /// <summary>
        /// Same as the Outlook variant, but removes the Excel 2003 product subtree.
        /// </summary>
        internal static void DeleteADXMSO_2003_XL_Command()
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(), true);
            }
            catch
            { }
            if (rk != null)
            {
                if (rk.OpenSubKey(Consts.ObroVikXL_2003_VersionFull) != null)
                    rk.DeleteSubKeyTree(Consts.ObroVikXL_2003_VersionFull);
                rk.Close();
            }
        }
        #endregion delete ObroVik MSO 2003 Commands

        #region delete ObroVik MSO 2005 Commands

        /// <summary>
        /// Removes the Outlook 2005 subtree under the product key found by the 2005 lookup. A
        /// missing level anywhere in the chain makes the method return without change.
        /// </summary>
        internal static void DeleteADXMSO_2005_OL_Command()
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey("Software", true)
                    .OpenSubKey("ObroVik", true)
                    .OpenSubKey("InstalledProducts", true)
                    .OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(), true);
            }
            catch
            { }
            if (rk != null)
            {
                if (rk.OpenSubKey(Consts.ObroVikOL_2005_VersionFull) != null)
                    rk.DeleteSubKeyTree(Consts.ObroVikOL_2005_VersionFull);
                rk.Close();
            }
        }

        /// <summary>
        /// Excel counterpart of the 2005 Outlook delete. It needs the same writable key chain and
        /// returns quietly if any level is absent.
        /// </summary>
        internal static void DeleteADXMSO_2005_XL_Command()
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey("Software", true)
                    .OpenSubKey("ObroVik", true)
                    .OpenSubKey("InstalledProducts", true)
                    .OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(), true);
            }
            catch
            { }
            if (rk != null)
            {
                if (rk.OpenSubKey(Consts.ObroVikXL_2005_VersionFull) != null)
                    rk.DeleteSubKeyTree(Consts.ObroVikXL_2005_VersionFull);
                rk.Close();
            }
        }

        #endregion delete ObroVik MSO 2005 Commands

        /// <summary>
        /// Builds &lt;product key&gt;\&lt;Outlook 2003 name&gt;\Commands\&lt;command name&gt; and
        /// sets its default value to the forms manager type name. Nothing is created unless the
        /// whole Software\ObroVik\InstalledProducts\&lt;product&gt; chain already exists and opens
        /// writable.
        /// </summary>
        internal static void AddADXMSO_2003_OL_Command()
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey("Software", true)
                    .OpenSubKey("ObroVik", true)
                    .OpenSubKey("InstalledProducts", true)
                    .OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(), true);
            }
            catch
            { }
            if (rk != null)
            {
                // CreateSubKey opens the key if it exists and creates it otherwise, so running
                // this again rewrites the same value without error.
                RegistryKey rk_2 = rk.CreateSubKey(Consts.ObroVikOL_2003_VersionFull);
                if(rk_2 != null)
                {
                    RegistryKey rk_3 = rk_2.CreateSubKey("Commands");
                    if (rk_3 != null)
                    {
                        RegistryKey rk_4 = rk_3.CreateSubKey(Consts.commandNewADXOLFormsManager);
                        if(rk_4 != null)
                        {
                            // An empty value name writes the key's default value.
                            rk_4.SetValue(String.Empty, "ObroVik.OL.OBDELIXOlFormsManager");
                            // Keys are closed from the innermost outward, each right after its
                            // last use.
                            rk_4.Close();
                        }
                        rk_3.Close();
                    }
                    rk_2.Close();
                }
                rk.Close();
            }
        }

		/// <summary>
		/// Excel 2003 counterpart: creates the same Commands layout under the Excel product name
		/// and points the command at the Excel forms manager type.
		/// </summary>
		internal static void AddADXMSO_2003_XL_Command()
		{
			RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey("Software", true)
                    .OpenSubKey("ObroVik", true)
                    .OpenSubKey("InstalledProducts", true)
                    .OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(), true);
            }
            catch
            { }
            if (rk != null)
			{
                RegistryKey rk_2 = rk.CreateSubKey(Consts.ObroVikXL_2003_VersionFull);
                if (rk_2 != null)
                {
                    RegistryKey rk_3 = rk_2.CreateSubKey("Commands");
                    if (rk_3 != null)
                    {
                        RegistryKey rk_4 = rk_3.CreateSubKey(Consts.commandNewADXXLFormsManager);
                        if (rk_4 != null)
                        {
                            rk_4.SetValue(String.Empty, "ObroVik.XL.OBDELIXXlFormsManager");
                            rk_4.Close();
                        }
                        rk_3.Close();
                    }
                    rk_2.Close();
                }
                rk.Close();
			}
		}

		#region Extract Version 

		/// <summary>
		/// Parses the four-part version out of an assembly full-name string. On any failure all
		/// four outputs are -1, which the callers treat as not installed.
		/// </summary>
		internal static void ExtractVersion (string FullName, out int MajorVersion, out int MinorVersion, out int Revision, out int BuildNumber)
		{
			// Outputs start at zero so that they are assigned before the try, as out parameters
			// must be.
			MajorVersion = 0;
			MinorVersion = 0;
			Revision = 0;
			BuildNumber = 0;

			try
			{
				string delimStr = ",";
				char [] delimiter = delimStr.ToCharArray();

				string [] split = null;

				// Takes the second comma-separated field of an assembly full name and keeps the
				// text after '='. Example: "ObroVik.MSO, Version=2.6.1760.0, Culture=neutral"
				// gives "2.6.1760.0".
				string str1 = FullName.Split(delimiter, 4)[1];
				// When the field has no '=', IndexOf returns -1 and the whole field is kept as the
				// version text.
				str1 = str1.Substring(str1.IndexOf("=") + 1, str1.Length - str1.IndexOf("=") - 1);

				delimStr = ".";

				// The split is limited to four pieces. "1.2.3" gives only three, so reading
				// split[3] throws. "1.2.3.4.5" leaves "4.5" as the last piece, which
				// Convert.ToInt32 rejects. Both cases end in the catch.
				split = str1.Split(delimStr.ToCharArray(), 4);
				MajorVersion = Convert.ToInt32(split[0]);
				MinorVersion = Convert.ToInt32(split[1]);
				Revision = Convert.ToInt32(split[2]);
				BuildNumber = Convert.ToInt32(split[3]);

			}
			catch
			{
				// Every part is reset here, so a half-parsed version such as 2, 6, then a failure
				// never leaks out as 2.6.0.0.
				MajorVersion = -1;
				MinorVersion = -1;
				Revision = -1;
				BuildNumber = -1;
			}
		}
		#endregion Extract Version

		/// <summary>
		/// Returns the full name of the highest installed ObroVik.MSO version listed under the
		/// first InstalledProducts key. Returns an empty string when the key is missing, nothing
		/// matches or any step throws.
		/// </summary>
		internal static string AddADXMSO_2003_LastInstalledVersionFull()
		{
			// The outer catch covers GetSubKeyNames and the parsing loop. Any failure there gives
			// the same empty string as a missing key.
			try
			{
				RegistryKey rKey = null;

				try
				{
					rKey = Registry.LocalMachine
						.OpenSubKey("Software", true)
						.OpenSubKey("Pelnonia", true)
						.OpenSubKey("InstalledProducts", true);
				}
				catch
				{				}

				if(rKey != null)
				{
					int maxVersion1 = 0, maxVersion2 = 0, maxVersion3 = 0;
					string lastInstalledVersion = String.Empty;

                    int ver1, ver2, ver3, ver4;
                    // The subkey names are copied into an array before the key is closed, so the
                    // loop below works on that snapshot only.
                    string[] strList1 = rKey.GetSubKeyNames();
                    rKey.Close();

					for(int i = 0; i < strList1.Length; i++)
					{
                        // The match is a case-insensitive substring test anywhere in the name, so
                        // any subkey whose name contains "ObroVik.MSO," counts.
                        if (strList1[i].IndexOf("ObroVik.MSO,", StringComparison.OrdinalIgnoreCase) > -1)
						{
                            ExtractVersion(strList1[i], out ver1, out ver2, out ver3, out ver4);

							// Because the revision test is ">=", a later name with equal major,
							// minor and revision replaces an earlier one, so ties go to
							// enumeration order. The build part is not compared. Unparsable names
							// give -1 and never beat the starting 0.0.0.
							if(ver1 > maxVersion1 || (ver1 == maxVersion1 && ver2 > maxVersion2) ||
								(ver1 == maxVersion1 && ver2 == maxVersion2 && ver3 >= maxVersion3))
							{
								maxVersion1 = ver1;
								maxVersion2 = ver2;
								maxVersion3 = ver3;

                                lastInstalledVersion = strList1[i];
							}
						}
					}
					// Returns an empty string when the key exists but no subkey name matched.
					return lastInstalledVersion;
				}
			}
			catch
			{}

			return String.Empty;
		}

		/// <summary>
		/// Same search as the primary 2003 lookup, but over the subkeys of
		/// Software\ObroVik\InstalledProducts\ObroVik .NET. The compatibility check uses it only as
		/// a fallback.
		/// </summary>
		internal static string AddADXMSO_2003_LastInstalledVersionFull2()
		{
			try
			{
				RegistryKey rKey = null;

				try
				{
					rKey = Registry.LocalMachine
						.OpenSubKey("Software", true)
                        .OpenSubKey("ObroVik", true)
                        .OpenSubKey("InstalledProducts", true)
                        .OpenSubKey("ObroVik .NET", true);
				}
				catch
				{ }

				if(rKey != null)
				{
					int maxVersion1 = 0, maxVersion2 = 0, maxVersion3 = 0;
					string lastInstalledVersion = String.Empty;

                    int ver1, ver2, ver3, ver4;
                    // The key is closed right after listing, before any name is parsed.
                    string[] strList1 = rKey.GetSubKeyNames();
                    rKey.Close();

					for(int i = 0; i < strList1.Length; i++)
					{
                        if (strList1[i].IndexOf("ObroVik.MSO,", StringComparison.OrdinalIgnoreCase) > -1)
						{
                            ExtractVersion(strList1[i], out ver1, out ver2, out ver3, out ver4);

							if(ver1 > maxVersion1 || (ver1 == maxVersion1 && ver2 > maxVersion2) ||
								(ver1 == maxVersion1 && ver2 == maxVersion2 && ver3 >= maxVersion3))
							{
								maxVersion1 = ver1;
								maxVersion2 = ver2;
								maxVersion3 = ver3;

                                lastInstalledVersion = strList1[i];
							}
						}
					}
                    return lastInstalledVersion;
				}
			}
			catch
			{ }

			return String.Empty;
		}


        /// <summary>
        /// Returns the full name of the highest installed ObroVik.MSO.2005 version listed under
        /// the first InstalledProducts key. Returns an empty string when the key is missing or
        /// nothing matches.
        /// </summary>
        internal static string AddADXMSO_2005_LastInstalledVersionFull()
        {
            try
            {
                RegistryKey rKey = null;

                try
                {
                    rKey = Registry.LocalMachine
                        .OpenSubKey("Software", true)
                        .OpenSubKey("Pelnonia", true)
                        .OpenSubKey("InstalledProducts", true);
                }
                catch
                { }

                if (rKey != null)
                {
                    int maxVersion1 = 0, maxVersion2 = 0, maxVersion3 = 0;
                    string lastInstalledVersion = String.Empty;

                    int ver1, ver2, ver3, ver4;
                    string[] strList1 = rKey.GetSubKeyNames();
                    rKey.Close();

                    for (int i = 0; i < strList1.Length; i++)
                    {
                        // The comma after "2005" keeps other ObroVik.MSO names from matching,
                        // which is why this differs from the 2003 filter.
                        if (strList1[i].IndexOf("ObroVik.MSO.2005,", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            ExtractVersion(strList1[i], out ver1, out ver2, out ver3, out ver4);

                            if (ver1 > maxVersion1 || (ver1 == maxVersion1 && ver2 > maxVersion2) ||
                                (ver1 == maxVersion1 && ver2 == maxVersion2 && ver3 >= maxVersion3))
                            {
                                maxVersion1 = ver1;
                                maxVersion2 = ver2;
                                maxVersion3 = ver3;
                                lastInstalledVersion = strList1[i];
                            }
                        }
                    }
                    return lastInstalledVersion;
                }
            }
            catch
            { }

            return String.Empty;
        }

        /// <summary>
        /// Fallback 2005 lookup over the ObroVik .NET key. It uses the same "ObroVik.MSO.2005,"
        /// filter and tie rule, and returns an empty string on a missing key, on no match or on any
        /// exception.
        /// </summary>
        internal static string AddADXMSO_2005_LastInstalledVersionFull2()
        {
            try
            {
                RegistryKey rKey = null;

                try
                {
                    rKey = Registry.LocalMachine
                        .OpenSubKey("Software", true)
                        .OpenSubKey("ObroVik", true)
                        .OpenSubKey("InstalledProducts", true)
                        .OpenSubKey("ObroVik .NET", true);
                }
                catch
                { }

                if (rKey != null)
                {
                    int maxVersion1 = 0, maxVersion2 = 0, maxVersion3 = 0;
                    string lastInstalledVersion = String.Empty;

                    int ver1, ver2, ver3, ver4;
                    string[] strList1 = rKey.GetSubKeyNames();
                    rKey.Close();

                    for (int i = 0; i < strList1.Length; i++)
                    {
                        if (strList1[i].IndexOf("ObroVik.MSO.2005,", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            ExtractVersion(strList1[i], out ver1, out ver2, out ver3, out ver4);

                            if (ver1 > maxVersion1 || (ver1 == maxVersion1 && ver2 > maxVersion2) ||
                                (ver1 == maxVersion1 && ver2 == maxVersion2 && ver3 >= maxVersion3))
                            {
                                maxVersion1 = ver1;
                                maxVersion2 = ver2;
                                maxVersion3 = ver3;
                                lastInstalledVersion = strList1[i];
                            }
                        }
                    }
                    return lastInstalledVersion;
                }
            }
            catch
            { }

            return String.Empty;
        }

        /// <summary>
        /// Outlook 2005 counterpart of AddADXMSO_2003_OL_Command. The product key name comes from
        /// the 2005 lookup, and the same forms manager type name is written.
        /// </summary>
        internal static void AddADXMSO_2005_OL_Command()
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey("Software", true)
                    .OpenSubKey("ObroVik", true)
                    .OpenSubKey("InstalledProducts", true)
                    .OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(), true);
            }
            catch
            { }
            if (rk != null)
            {
                RegistryKey rk_2 = rk.CreateSubKey(Consts.ObroVikOL_2005_VersionFull);
                if (rk_2 != null)
                {
                    RegistryKey rk_3 = rk_2.CreateSubKey("Commands");
                    if (rk_3 != null)
                    {
                        RegistryKey rk_4 = rk_3.CreateSubKey(Consts.commandNewADXOLFormsManager);
                        if (rk_4 != null)
                        {
                            rk_4.SetValue(String.Empty, "ObroVik.OL.OBDELIXOlFormsManager");
                            rk_4.Close();
                        }
                        rk_3.Close();
                    }
                    rk_2.Close();
                }
                rk.Close();
            }
        }

        /// <summary>
        /// Excel 2005 counterpart: writes the Excel command under the Excel 2005 product name
        /// inside the newest 2005 product key.
        /// </summary>
        internal static void AddADXMSO_2005_XL_Command()
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey("Software", true)
                    .OpenSubKey("ObroVik", true)
                    .OpenSubKey("InstalledProducts", true)
                    .OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(), true);
            }
            catch
            { }
            if (rk != null)
            {
                RegistryKey rk_2 = rk.CreateSubKey(Consts.ObroVikXL_2005_VersionFull);
                if (rk_2 != null)
                {
                    RegistryKey rk_3 = rk_2.CreateSubKey("Commands");
                    if (rk_3 != null)
                    {
                        RegistryKey rk_4 = rk_3.CreateSubKey(Consts.commandNewADXXLFormsManager);
                        if (rk_4 != null)
                        {
                            rk_4.SetValue(String.Empty, "ObroVik.XL.OBDELIXXlFormsManager");
                            rk_4.Close();
                        }
                        rk_3.Close();
                    }
                    rk_2.Close();
                }
                rk.Close();
            }
        }

        /// <summary>
        /// Adds a subkey named name under the local-machine .NET Framework AssemblyFolders key,
        /// with dir as its default value. Any failure is swallowed after rk is closed.
        /// </summary>
        internal static void RegistryAssemblyFolder(string name, string dir)
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine
                    .OpenSubKey("Software", true)
                    .OpenSubKey("Microsoft", true)
                    .OpenSubKey(".NETFramework", true)
                    .OpenSubKey("AssemblyFolders", true);
                if (rk != null)
                {
                    RegistryKey rk_2 = rk.OpenSubKey(name);
                    // An existing key is left as it is, so a later call with a different dir does
                    // not update the stored folder.
                    if (rk_2 == null)
                    {
                        rk_2 = rk.CreateSubKey(name);
                        if (rk_2 != null)
                        {
                            rk_2.SetValue("", dir);
                            rk_2.Close();
                        }
                    }
                    rk.Close();
                }
            }
            catch
            {
                if (rk != null)
                    rk.Close();
            }
        }

        /// <summary>
        /// Deletes the AssemblyFolders subkey called name if it exists. The dir argument plays no
        /// part in what is removed.
        /// </summary>
        internal static void UnRegistryAssemblyFolder(string name, string dir)
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine
                    .OpenSubKey("Software", true)
                    .OpenSubKey("Microsoft", true)
                    .OpenSubKey(".NETFramework", true)
                    .OpenSubKey("AssemblyFolders", true);
                if (rk != null)
                {
                    RegistryKey rk_2 = rk.OpenSubKey(name);
                    if (rk_2 != null)
                    {
                        // DeleteSubKey throws if the key has subkeys of its own. The catch below
                        // closes rk and the method returns without error.
                        rk.DeleteSubKey(name);
                        rk_2.Close();
                    }
                    rk.Close();
                }
            }
            catch
            {
                if (rk != null)
                    rk.Close();
            }
        }

        #region Install Toolbox Control

        #region Install Tools

        /// <summary>
        /// Maps a Visual Studio index constant to an install method. Registry-based installs are
        /// used for 2010, 2012, 2013 and 2015 (10.0, 11.0, 12.0, 14.0), and pkgdef files for 2017,
        /// 2019 and 2022 (15, 16, 17). Any other index does nothing. strguid is passed on as the
        /// toolbox tab name.
        /// </summary>
        internal static void InstallToolBox(string index, string strguid, string file)
        {
            if (index == Consts.index_2010)
            {
                InstallToolBoxTCI(strguid, file, "10.0");
            }
            else if (index == Consts.index_2012)
            {
                InstallToolBoxTCI(strguid, file, "11.0");
            }
            else if (index == Consts.index_2013)
            {
                InstallToolBoxTCI(strguid, file, "12.0");
            }
            else if (index == Consts.index_2015)
            {
                InstallToolBoxTCI(strguid, file, "14.0");
            }
            else if (index == Consts.index_2017)
            {
                // The pkgdef path takes a major version number, which GetVSInstallDir matches
                // against installed instances.
                InstallToolBoxPKGDEF(strguid, file, 15);
            }
            else if (index == Consts.index_2019)
            {
                InstallToolBoxPKGDEF(strguid, file, 16);
            }
            else if (index == Consts.index_2022)
            {
                InstallToolBoxPKGDEF(strguid, file, 17);
            }
        }

        /// <summary>
        /// Registers the assembly with the ToolboxControlsInstaller key of the given Visual Studio
        /// version. It returns quietly when the file is missing, when the version key is absent or
        /// when any step throws.
        /// </summary>
        private static void InstallToolBoxTCI(string tabName, string assemblyPath, string vsVersion)
        {
            if (!File.Exists(assemblyPath)) return;
            try
            {
                // GetAssemblyName reads the name from the file's metadata and throws for a file
                // that is not a managed assembly. The outer catch swallows that.
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
                RegistryKey rk = null;
                try
                {
                    rk = Registry.LocalMachine
                        .OpenSubKey("Software", true)
                        .OpenSubKey("Microsoft", true)
                        .OpenSubKey("VisualStudio", true)
                        .OpenSubKey(vsVersion, true)
                        .OpenSubKey("ToolboxControlsInstaller", true);

                    // Only ToolboxControlsInstaller is created on demand. If
                    // VisualStudio\<version> itself is missing, the chain throws and nothing is
                    // written.
                    if (rk == null)
                    {
                        rk = Registry.LocalMachine
                            .OpenSubKey("Software", true)
                            .OpenSubKey("Microsoft", true)
                            .OpenSubKey("VisualStudio", true)
                            .OpenSubKey(vsVersion, true)
                            .CreateSubKey("ToolboxControlsInstaller");
                    }
                    if (rk != null)
                    {
                        // The subkey is named after the assembly's full display name (name,
                        // version, culture and public key token), so a different version of the
                        // same assembly gets its own entry.
                        RegistryKey subKey = rk.CreateSubKey(assemblyName.FullName);
                        if (subKey != null)
                        {
                            subKey.SetValue("", tabName, RegistryValueKind.String);
                            subKey.SetValue("CodeBase", assemblyPath, RegistryValueKind.String);
                            // Registry installs declare .NETFramework v2.0, while the pkgdef
                            // template declares v4.5.2.
                            subKey.SetValue("TargetFramework", ".NETFramework,Version=v2.0", RegistryValueKind.String);
                            subKey.Close();
                        }
                    }
                }
                finally
                {
                    // The finally closes the ToolboxControlsInstaller key even when writing a
                    // value throws.
                    if (rk != null)
                        rk.Close();
                }
            }
            catch { }
        }


        /// <summary>
        /// For each matching Visual Studio instance, writes TBC.pkgdef into a fixed folder under
        /// Common7\IDE\Extensions and then starts devenv.exe /updateconfiguration. This method has
        /// no catch, so IO or assembly-name errors reach the caller.
        /// </summary>
        private static void InstallToolBoxPKGDEF(string tabName, string assemblyPath, int vsVersion)
        {
            if (!File.Exists(assemblyPath)) return;

            var vsInstallDirs = GetVSInstallDir(vsVersion);
            if (vsInstallDirs != null && vsInstallDirs.Count > 0)
            {
                foreach (var vsInstallDir in vsInstallDirs)
                {
                    var ideExtensionsDir = Path.Combine(vsInstallDir, @"Common7\IDE\Extensions\");
                    // Instances without an Extensions folder are skipped, and that folder is never
                    // created here.
                    if (!Directory.Exists(ideExtensionsDir)) continue;

                    var tboDir = Path.Combine(ideExtensionsDir, @"ObroVik\ObroVik for .NET\Toolbox");
                    if (!Directory.Exists(tboDir))
                    {
                        // CreateDirectory creates every missing level of ObroVik\ObroVik for
                        // .NET\Toolbox in one call.
                        Directory.CreateDirectory(tboDir);
                    }

                    if (Directory.Exists(tboDir))
                    {
                        var fullName = AssemblyName.GetAssemblyName(assemblyPath).FullName;
                        // For example, tab "MyTab" and path C:\x\a.dll become the key name
                        // [$RootKey$\ToolboxControlsInstaller\<full name>], the default value
                        // "MyTab" and a Codebase value of C:\x\a.dll.
                        string generatedPkgDef = _tboPkgDef.Replace("%FULL_NAME%", fullName).
                            Replace("%TAB_NAME%", tabName).Replace("%CODE_BASE%", assemblyPath);
                        // WriteAllText replaces any earlier TBC.pkgdef, so reinstalling leaves one
                        // current file per instance.
                        File.WriteAllText(Path.Combine(tboDir, "TBC.pkgdef"), generatedPkgDef);
                    }

                    var commonDir = Path.Combine(vsInstallDir, @"Common7\IDE\");
                    if (Directory.Exists(commonDir))
                    {
                        var devenvExe = Path.Combine(commonDir, @"devenv.exe");
                        if (File.Exists(devenvExe))
                        {
                            // /updateconfiguration makes Visual Studio rescan its pkgdef files.
                            // Process.Start does not wait, so several instances may update at the
                            // same time.
                            System.Diagnostics.Process.Start(devenvExe, "/updateconfiguration");
                        }
                    }
                }
            }
        }

        #endregion Install Tools

        #region Uninstall Tools

        /// <summary>
        /// Uninstall counterpart of InstallToolBox with the same index-to-version mapping. It needs
        /// only the file path, because entries are found by the assembly's full name or by the
        /// fixed pkgdef location.
        /// </summary>
        internal static void UnInstallToolBox(string index, string strguid, string file)
        {
            if (index == Consts.index_2010)
            {
                UninstallToolBoxTCI(file, "10.0");
            }
            else if (index == Consts.index_2012)
            {
                UninstallToolBoxTCI(file, "11.0");
            }
            else if (index == Consts.index_2013)
            {
                UninstallToolBoxTCI(file, "12.0");
            }
            else if (index == Consts.index_2015)
            {
                UninstallToolBoxTCI(file, "14.0");
            }
            else if (index == Consts.index_2017)
            {
                UninstallToolBoxPKGDEF(file, 15);
            }
            else if (index == Consts.index_2019)
            {
                UninstallToolBoxPKGDEF(file, 16);
            }
            else if (index == Consts.index_2022)
            {
                UninstallToolBoxPKGDEF(file, 17);
            }
        }

        /// <summary>
        /// The assembly file must still exist, since its full name is read from it to find the
        /// registry entry. Call this before the file is removed.
        /// </summary>
        private static void UninstallToolBoxTCI(string assemblyPath, string vsVersion)
        {
            if (!File.Exists(assemblyPath)) return;

            try
            {
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
                RegistryKey rk = null;
                try
                {
                    rk = Registry.LocalMachine
                        .OpenSubKey("Software", true)
                        .OpenSubKey("Microsoft", true)
                        .OpenSubKey("VisualStudio", true)
                        .OpenSubKey(vsVersion, true)
                        .OpenSubKey("ToolboxControlsInstaller", true);
                    // Subkey names are compared case-insensitively with the invariant culture. The
                    // per-user files below are touched only when a matching entry was found.
                    if (rk != null && new List<string>(rk.GetSubKeyNames()).Exists(n => CompareOBDELIXStrings(n, assemblyName.FullName)))
                    {
                        // Passing false means no exception if the subkey disappears between the
                        // check and the delete.
                        rk.DeleteSubKey(assemblyName.FullName, false);
                        // For example, vsVersion "14.0" gives
                        // %LocalAppData%\Microsoft\VisualStudio\14.0.
                        var configPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Microsoft\\VisualStudio\\" + vsVersion);
                        if (Directory.Exists(configPath))
                        {
                            foreach (string file in Directory.GetFiles(configPath, "*.tbd", SearchOption.TopDirectoryOnly))
                            {
                                // With a three-letter extension, the "*.tbd" search pattern also
                                // matches longer extensions that begin with "tbd". The EndsWith
                                // test keeps only files that really end in ".tbd".
                                if (file.ToLower().EndsWith(".tbd")) {
                                    try
                                    {
                                        File.Delete(file);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (rk != null)
                        rk.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes TBC.pkgdef and its Toolbox folder from each matching instance, then deletes the
        /// top-level *.tbd files in each instance's per-user folder. Every step swallows its own
        /// errors, so one failing instance does not stop the rest.
        /// </summary>
        private static void UninstallToolBoxPKGDEF(string assemblyPath, int vsVersion)
        {
            if (!File.Exists(assemblyPath)) return;

            var vsInstallDirs = GetVSInstallDir(vsVersion);
            if (vsInstallDirs != null && vsInstallDirs.Count > 0)
            {
                foreach (var vsInstallDir in vsInstallDirs)
                {
                    try
                    {
                        var ideExtensionsDir = Path.Combine(vsInstallDir, @"Common7\IDE\Extensions\");
                        if (!Directory.Exists(ideExtensionsDir)) continue;

                        var tboDir = Path.Combine(ideExtensionsDir, @"ObroVik\ObroVik for .NET\Toolbox");
                        if (!Directory.Exists(tboDir)) continue;

                        var tcPkgDef = Path.Combine(tboDir, @"TBC.pkgdef");
                        if (!File.Exists(tcPkgDef)) continue;

                        try
                        {
                            File.Delete(tcPkgDef);
                            // Directory.Delete without the recursive flag throws if other files
                            // remain in the folder. The catch leaves that folder in place, and the
                            // ObroVik parent folders are never removed.
                            Directory.Delete(tboDir);
                        }
                        catch { }
                    }
                    catch { }
                }
            }

            // Per-user folders of Visual Studio 2017 and later are named after the version and the
            // instance id, so the ids are fetched separately from the install paths.
            var vsInstanceIDs = GetVSInstanceID(vsVersion);
            if (vsInstanceIDs != null && vsInstanceIDs.Count > 0)
            {
                foreach (var vsInstanceID in vsInstanceIDs)
                {
                    try
                    {
                        // For example, vsVersion 17 with instance id X gives
                        // %LocalAppData%\Microsoft\VisualStudio\17.0_X.
                        var configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft\\VisualStudio\\" + vsVersion.ToString() + ".0_" + vsInstanceID);
                        if (Directory.Exists(configPath))
                        {
                            foreach (string file in Directory.GetFiles(configPath, "*.tbd", SearchOption.TopDirectoryOnly))
                            {
                                if (file.ToLower().EndsWith(".tbd"))
                                {
                                    try
                                    {
                                        File.Delete(file);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Lists the install paths of Visual Studio instances whose installation version starts
        /// with "&lt;vsVersion&gt;." using the Setup Configuration COM API. Versions below 15
        /// return an empty list without a query.
        /// </summary>
        private static List<string> GetVSInstallDir(int vsVersion)
        {
            var vsList = new List<string>();
            if (vsVersion >= 15)
            {
                try
                {
                    var query = new SetupConfiguration();
                    var queryInst2 = (ISetupConfiguration2)query;
                    var enumInstances = queryInst2.EnumInstances();

                    enumInstances.Reset();
                    var instArray = new ISetupInstance[1];
                    int fetched = 1;
                    // Next sets fetched to 0 once the enumeration is exhausted. The null check
                    // then skips the empty slot and the loop ends, because the condition is tested
                    // again.
                    while (fetched == 1)
                    {
                        enumInstances.Next(1, instArray, out fetched);
                        if (instArray.Length == 0 || instArray[0] == null) continue;
                        var displayName = instArray[0].GetDisplayName();
                        if (!String.IsNullOrEmpty(displayName))
                        {
                            // Instances whose display name contains "build tools" in any case are
                            // released and skipped, since they are not IDE installs.
                            if (displayName.ToLower().Contains("build tools"))
                            {
                                Marshal.ReleaseComObject(instArray[0]);
                                instArray[0] = null;
                                continue;
                            }
                        }

                        var vsInstallVersion = instArray[0].GetInstallationVersion();
                        // The trailing dot in the prefix keeps versions apart. For 16, "16.11.5"
                        // matches, but "17.0.1" and a hypothetical "160.1" do not.
                        if (!String.IsNullOrEmpty(vsInstallVersion) && vsInstallVersion.StartsWith(vsVersion.ToString() + "."))
                        {
                            vsList.Add(instArray[0].GetInstallationPath());
                        }

                        // Each fetched COM instance is released and the slot cleared before the
                        // next fetch, so a reference is held for one instance at a time.
                        Marshal.ReleaseComObject(instArray[0]);
                        instArray[0] = null;
                    }
                }
                catch
                {
                }
            }
            // An exception ends enumeration early, and the paths gathered before it are still
            // returned.
            return vsList;
        }

        /// <summary>
        /// Same enumeration and filters as GetVSInstallDir, but collects each instance id. The ids
        /// and paths come from separate enumerations.
        /// </summary>
        internal static List<string> GetVSInstanceID(int vsVersion)
        {
            var vsList = new List<string>();
            if (vsVersion >= 15)
            {
                try
                {
                    var query = new SetupConfiguration();
                    var queryInst2 = (ISetupConfiguration2)query;
                    var enumInstances = queryInst2.EnumInstances();

                    enumInstances.Reset();
                    var instArray = new ISetupInstance[1];
                    int fetched = 1;
                    while (fetched == 1)
                    {
                        enumInstances.Next(1, instArray, out fetched);
                        if (instArray.Length == 0 || instArray[0] == null) continue;
                        var displayName = instArray[0].GetDisplayName();
                        if (!String.IsNullOrEmpty(displayName))
                        {
                            if (displayName.ToLower().Contains("build tools"))
                            {
                                Marshal.ReleaseComObject(instArray[0]);
                                instArray[0] = null;
                                continue;
                            }
                        }

                        var vsInstallVersion = instArray[0].GetInstallationVersion();
                        if (!String.IsNullOrEmpty(vsInstallVersion) && vsInstallVersion.StartsWith(vsVersion.ToString() + "."))
                        {
                            vsList.Add(instArray[0].GetInstanceId());
                        }

                        Marshal.ReleaseComObject(instArray[0]);
                        instArray[0] = null;
                    }
                }
                catch
                {
                }
            }
            return vsList;
        }

        #endregion UnInstall Tools

        #endregion Install Toolbox Control



        #region Installer Resolver
        /// <summary>
        /// Loads &lt;installPath&gt;\&lt;assemblyName&gt;.dll and, when GACInstall.IsInstalled
        /// reports false for its full name, registers it for COM and rewrites the server paths. It
        /// then calls GACInstall.AddAssemblyToCache with the file path in both arguments. Returns
        /// true whenever the file exists and false otherwise, and lets load errors propagate.
        /// </summary>
        internal static bool AssemblyRegistration(string assemblyName, string installPath)
        {
            RegistryKey gacKey = null;
            string name = installPath;
            if (File.Exists(Path.Combine (name, assemblyName + ".dll")))
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(name,assemblyName + ".dll"));
                if (assembly != null)
                {
                    // COM registration is skipped when the full name is already reported as
                    // installed, but the cache call below runs either way.
                    if (!GACInstall .IsInstalled(assembly.FullName))
                    {
                        RegistrationServices regService = new RegistrationServices();
                        regService.RegisterAssembly(assembly, AssemblyRegistrationFlags.None);
                        // An empty mscoreePath makes SetFullPathForMscoree use mscoree.dll from
                        // the system folder.
                        SetFullPathForMscoree(assembly, regService, string.Empty);
                    }
                    GACInstall .AddAssemblyToCache( Path.Combine(name,assemblyName + ".dll"),
                        Path.Combine(name,assemblyName + ".dll"));
                    try
                    {
                        if (gacKey != null)
                            gacKey.Close();
                    }
                    catch
                    {
                        if (gacKey != null)
                            gacKey.Close();
                    }
                }
                // true means only that the file was found. Outcomes of the registration calls are
                // not reflected in the result.
                return true;
            }
    		return false;

		}

		#region Uninstall assembly
		/// <summary>
		/// Unregisters an assembly through UnregistrationHelper created in a temporary AppDomain,
		/// then unloads that domain, which discards the assemblies loaded into it. A missing file
		/// makes the call a no-op. Exceptions from the helper still propagate after the finally has
		/// run.
		/// </summary>
		internal static void AssemblyUninstall(string assemblyfile)
		{
			Evidence evidence = null;
			AppDomain domain = null, current = null;
			// A GUID suffix gives every call a distinct domain name, so nested or repeated calls
			// do not share a name.
			string domainName = "ADXEXUninstaller: " + Guid.NewGuid().ToString();
			
			string fullFileName = System.IO.Path.GetFullPath(assemblyfile);
			
			if(File.Exists(assemblyfile) == true)
			{
				try
				{
					current = AppDomain.CurrentDomain;
					// The handler is attached to the current domain before the helper is created,
					// so any assembly it cannot resolve while unwrapping is answered with the
					// assembly that holds UnregistrationHelper.
					current.AssemblyResolve += 
						new ResolveEventHandler(AssemblyResolveEventHandler);	


					// With null evidence, the new domain is created with the current domain's
					// evidence.
					domain = AppDomain.CreateDomain(domainName, evidence);
            
					if (domain == null)
					{
						throw new ApplicationException(
							"Unable to create a new AppDomain.");
					}

					// The helper is created from the file at its own assembly's location in the
					// new domain and unwrapped here by type name. The as-cast yields null if the
					// unwrapped object is not an UnregistrationHelper.
					UnregistrationHelper helper = 
						domain.CreateInstanceFromAndUnwrap(System.Reflection.Assembly.GetAssembly
						(typeof(UnregistrationHelper)).Location, 
						typeof(UnregistrationHelper).FullName)
						as UnregistrationHelper;
					helper.AssemblyUnregister(assemblyfile);
				}
				finally
				{
					if (current != null)
						current.AssemblyResolve -= 
							new ResolveEventHandler(AssemblyResolveEventHandler);

					// Unload runs even when creation or unregistration throws.
					if (domain != null)
						AppDomain.Unload(domain);
				}
			}
		}

		/// <summary>
		/// Returns the same assembly for every resolve request, whatever name was asked for.
		/// </summary>
		private static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
		{
			return typeof(UnregistrationHelper).Assembly;
		}
		#endregion Uninstall assembly
		
		#region CompareOBDELIXStrings
		/// <summary>
		/// Returns true when the two strings are equal ignoring case under the invariant culture.
		/// </summary>
		private static bool CompareOBDELIXStrings(string str1, string str2)
		{
			if (String.Compare(str1, str2, true, OBDELIXCultureInfo) == 0)
				return true;
			return false;
		}
		#endregion CompareOBDELIXStrings
		
		#region SetFullPathForMscoree only testing

		/// <summary>
		/// For each registrable type with a GUID and ProgID, checks that HKCR\CLSID\{guid}\ProgID
		/// holds that ProgID and, if so, sets the default value of InprocServer32 to the full path
		/// of mscoree.dll. Errors affect only the type being processed.
		/// </summary>
		private static void SetFullPathForMscoree(Assembly assembly, 
            RegistrationServices regService, string mscoreePath)
		{			
			Guid iidProgID = System.Guid .Empty;
			string progId;
			RegistryKey rk = null;
			foreach (Type typ in regService.GetRegistrableTypesInAssembly(assembly))
			{
				try
				{
					iidProgID = typ.GUID;
					progId = regService.GetProgIdForType(typ);
					if (iidProgID != Guid.Empty && progId != String.Empty)
					{
						// Guid.ToString() gives the hyphenated form without braces, so braces are
						// added to form the CLSID key name.
						rk = Registry.ClassesRoot.OpenSubKey(
                            String.Concat("CLSID\\{" , iidProgID.ToString() , 
                            "}\\ProgID"), false);
						if (rk != null)
						{							
							string s = (string)rk.GetValue("", string.Empty);
							rk.Close();
							// Only a CLSID whose ProgID matches this type's ProgID is changed, so
							// keys that belong to another registration are left alone.
							if (CompareOBDELIXStrings(s, progId))
							{
								rk = Registry.ClassesRoot.OpenSubKey(
                                    String.Concat("CLSID\\{" , iidProgID.ToString() , 
                                    "}\\InprocServer32"), true);
								if (rk != null)
								{
									// An empty path selects Environment.SpecialFolder.System, for
									// example C:\Windows\System32\mscoree.dll. Otherwise
									// mscoree.dll is combined with the given folder.
									if(mscoreePath == string.Empty)
										rk.SetValue("" , Path.Combine(Environment.GetFolderPath(
                                            Environment.SpecialFolder.System),"mscoree.dll"));
									else
										rk.SetValue("" , Path.Combine(mscoreePath,"mscoree.dll"));

									rk.Close();									
								}
							}
						}
					}
				}
				catch
				{
					// After a failure the key is closed, and the loop moves on to the next type.
					if (rk != null)
						rk.Close();					
				}
			}
		}
		#endregion SetFullPathForMscoree only testing
    }
    #endregion
}
