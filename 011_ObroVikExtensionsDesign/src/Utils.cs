/*
 * Static helpers that open writable registry keys for add-in registration, per host application
 * and per hive, plus two bulk-delete helpers. Each lookup chains OpenSubKey calls. A missing level
 * returns null, and the next call on it throws; the catch turns that into null. So every helper
 * returns either the full key or null, never a partial path.
 */
using System;
using Microsoft.Win32;

namespace ObroVik.Extensions.Design
{
    /// <summary>
    ///   Utils contains a number of static methods that are used within the designers to locate and clean up
    ///the registry keys of the add-ins.
    /// </summary>
    internal class Utils
    {
        /// <summary>
        /// CurrentUser selects HKEY_CURRENT_USER, otherwise HKEY_LOCAL_MACHINE. Software is created
        /// if missing, and only the last key, VSTOUserData, is opened writable.
        /// </summary>
        internal static RegistryKey VSTOUserData(bool CurrentUser)
        {
            try
            {
                RegistryKey rk = null;
                if (CurrentUser)
                    rk = Registry.CurrentUser;
                else
                    rk = Registry.LocalMachine;

                if (rk != null)
                    rk = rk.CreateSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Office").OpenSubKey("Common").OpenSubKey("VSTOUserData", true);
                return rk;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The path is VSTOUserData, then AssemblyName, then "ADXXOL". The Excel, Word and
        /// PowerPoint variants below follow the same pattern with their own form subkey names.
        /// </summary>
        internal static RegistryKey VstoOutlookFormAddinModuleRegistryKey(bool CurrentUser, string AssemblyName)
        {
            try
            {
                return Utils.VSTOUserData(CurrentUser).OpenSubKey(AssemblyName, true).OpenSubKey(Globals.ADXOLForm(false), true);
            }
            catch
            {
                return null;
            }
        }
        
        internal static RegistryKey VstoExcelFormAddinModuleRegistryKey(bool CurrentUser, string AssemblyName)
        {
            try
            {
                return Utils.VSTOUserData(CurrentUser).OpenSubKey(AssemblyName, true).OpenSubKey(Globals.ADXXLForm, true);
            }
            catch
            {
                return null;
            }
        }

        internal static RegistryKey VstoWordFormAddinModuleRegistryKey(bool CurrentUser, string AssemblyName)
        {
            try
            {
                return Utils.VSTOUserData(CurrentUser).OpenSubKey(AssemblyName, true).OpenSubKey(Globals.ADXWDForm, true);
            }
            catch
            {
                return null;
            }
        }

        internal static RegistryKey VstoPowerPointFormAddinModuleRegistryKey(bool CurrentUser, string AssemblyName)
        {
            try
            {
                return Utils.VSTOUserData(CurrentUser).OpenSubKey(AssemblyName, true).OpenSubKey(Globals.ADXPPForm, true);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens the Outlook AddIns key of the chosen hive, writable, creating only Software if it
        /// is missing.
        /// </summary>
        internal static RegistryKey OutlookAddinsRegistryKey(bool CurrentUser)
        {
            try
            {
                RegistryKey rk = null;
                if (CurrentUser)
                    rk = Registry.CurrentUser;
                else
                    rk = Registry.LocalMachine;

                if (rk != null)
                    rk = rk.CreateSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Office").OpenSubKey("Outlook").OpenSubKey("AddIns", true);
                return rk;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens "OBDELIXForm" directly under the Outlook AddIns key.
        /// </summary>
        internal static RegistryKey OutlookFormAddinsRegistryKey(bool CurrentUser)
        {
            try
            {
                return Utils.OutlookAddinsRegistryKey(CurrentUser).OpenSubKey(Globals.ADXOLForm(true), true);
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// The path is AddIns, then ProgID, then "ADXXOL". A null ProgID makes OpenSubKey throw,
        /// which also ends in null.
        /// </summary>
        internal static RegistryKey OutlookFormAddinModuleRegistryKey(bool CurrentUser, string ProgID)
        {
            try
            {
                return Utils.OutlookAddinsRegistryKey(CurrentUser).OpenSubKey(ProgID, true).OpenSubKey(Globals.ADXOLForm(false), true);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same shape as the Outlook lookup, rooted at the Excel AddIns key.
        /// </summary>
        internal static RegistryKey ExcelAddinsRegistryKey(bool CurrentUser)
        {
            try
            {
                RegistryKey rk = null;
                if (CurrentUser)
                    rk = Registry.CurrentUser;
                else
                    rk = Registry.LocalMachine;

                if (rk != null)
                    rk = rk.CreateSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Office").OpenSubKey("Excel").OpenSubKey("AddIns", true);
                return rk;
            }
            catch
            {
                return null;
            }
        }

        internal static RegistryKey ExcelFormAddinsRegistryKey(bool CurrentUser)
        {
            try
            {
                return Utils.ExcelAddinsRegistryKey(CurrentUser).OpenSubKey(Globals.ADXXLForm, true);
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// The path is Excel AddIns, then ProgID, then ADXXLForm.
        /// </summary>
        internal static RegistryKey ExcelFormAddinModuleRegistryKey(bool CurrentUser, string ProgID)
        {
            try
            {
                return Utils.ExcelAddinsRegistryKey(CurrentUser).OpenSubKey(ProgID, true).OpenSubKey(Globals.ADXXLForm, true);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same shape again, rooted at the Word AddIns key.
        /// </summary>
        internal static RegistryKey WordAddinsRegistryKey(bool CurrentUser)
        {
            try
            {
                RegistryKey rk = null;
                if (CurrentUser)
                    rk = Registry.CurrentUser;
                else
                    rk = Registry.LocalMachine;

                if (rk != null)
                    rk = rk.CreateSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Office").OpenSubKey("Word").OpenSubKey("AddIns", true);
                return rk;
            }
            catch
            {
                return null;
            }
        }

        internal static RegistryKey WordFormAddinsRegistryKey(bool CurrentUser)
        {
            try
            {
                return Utils.WordAddinsRegistryKey(CurrentUser).OpenSubKey(Globals.ADXWDForm, true);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The path is Word AddIns, then ProgID, then ADXWDForm.
        /// </summary>
        internal static RegistryKey WordFormAddinModuleRegistryKey(bool CurrentUser, string ProgID)
        {
            try
            {
                return Utils.WordAddinsRegistryKey(CurrentUser).OpenSubKey(ProgID, true).OpenSubKey(Globals.ADXWDForm, true);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same shape again, rooted at the PowerPoint AddIns key.
        /// </summary>
        internal static RegistryKey PowerPointAddinsRegistryKey(bool CurrentUser)
        {
            try
            {
                RegistryKey rk = null;
                if (CurrentUser)
                    rk = Registry.CurrentUser;
                else
                    rk = Registry.LocalMachine;

                if (rk != null)
                    rk = rk.CreateSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Office").OpenSubKey("PowerPoint").OpenSubKey("AddIns", true);
                return rk;
            }
            catch
            {
                return null;
            }
        }

        internal static RegistryKey PowerPointFormAddinsRegistryKey(bool CurrentUser)
        {
            try
            {
                return Utils.PowerPointAddinsRegistryKey(CurrentUser).OpenSubKey(Globals.ADXPPForm, true);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The path is PowerPoint AddIns, then ProgID, then ADXPPForm.
        /// </summary>
        internal static RegistryKey PowerPointFormAddinModuleRegistryKey(bool CurrentUser, string ProgID)
        {
            try
            {
                return Utils.PowerPointAddinsRegistryKey(CurrentUser).OpenSubKey(ProgID, true).OpenSubKey(Globals.ADXPPForm, true);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The value names are read once up front. The first value that fails to delete ends the
        /// loop silently, leaving the remaining values in place.
        /// </summary>
        public static void DeleteAllValuesForTheRegistryKey(RegistryKey regKey)
        {
            try
            {
                if (regKey != null)
                {
                    String[] values = regKey.GetValueNames();
                    for (int i = 0; i < values.Length; i++)
                        regKey.DeleteValue(values[i]);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes every subkey whose name contains filter; with the filter "ADX", "ADXXLForm" goes
        /// and "Other" stays. A subkey that has children of its own makes DeleteSubKey throw, which
        /// stops the loop. A null filter throws before any deletion, and nothing is removed.
        /// </summary>
        public static void DeleteAllKeysForTheRegistryKey(RegistryKey regKey, string filter)
        {
            try
            {
                if (regKey != null)
                {
                    String[] values = regKey.GetSubKeyNames();
                    for (int i = 0; i < values.Length; i++)
                        if (values[i].IndexOf(filter) > -1 || filter.Length == 0)
                            regKey.DeleteSubKey(values[i]);
                }
            }
            catch
            {
            }
        }

    }
}
