/*
 * Writes and removes Windows registry entries and does file, process and interop-assembly work for
 * a managed add-in setup. RegisterManagedType and UnregisterManagedType build or delete the ProgID
 * and CLSID trees through which COM creates a managed class. The four elevation-policy methods
 * write or delete one subkey under the Low Rights ElevationPolicy key, and run a second pass in
 * the other registry view when CheckSystemWow64Support reports a WOW64 system. Culture-fixed
 * string helpers compare, search and change case through OBDELIXCultureInfo. FindInterops reads
 * TypeLib version subkeys into a SortedList of PIAInfo, and CreateInterops picks the highest
 * version from that list and either copies a registered assembly from the GAC folder or runs an
 * importer to build one.
 */
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.ComponentModel;
using System;
using System.Threading;
using System.Security;
using System.Resources;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
    internal partial class Utilities : MarshalByRefObject, IDisposable
    {
        #region Managed type registration

        /// <summary>
        /// Builds two trees under rootKey: ProgID\CLSID, which points back to the class GUID, and
        /// CLSID\{GUID}, which holds the type name, an InprocServer32 key with the runtime host and
        /// assembly data, an optional version subkey, a ProgId back-link and an Implemented
        /// Categories entry. Each CreateSubKey result is checked for null, so one failed key skips
        /// only the branch beneath it. Every key is disposed by its using block before the method
        /// returns.
        /// </summary>
        private void RegisterManagedType(OBDELIXRegistryKey rootKey, Type type, string strAsmName, string strAsmVersion, string strAsmCodeBase, string strRuntimeVersion, OBDELIXTargetRegistryHive targetHive, bool createVersionKey, string customGuid)
        {
            string strFullTypeName = (type.FullName) ?? "";
            // A non-empty customGuid replaces the GUID that Marshal would derive from the type. A
            // string that is not a valid GUID makes the Guid constructor throw before any key is
            // written.
            Guid typeGuid = (String.IsNullOrEmpty(customGuid)) ? Marshal.GenerateGuidForType(type) : new Guid(customGuid);
            // Registry CLSID names use braces and upper-case hex, so a GUID that prints as
            // "a1b2c3d4-…" is written as "{A1B2C3D4-…}". The invariant culture keeps that casing
            // independent of the user's locale.
            string strTypeGuid = "{" + typeGuid.ToString().ToUpper(CultureInfo.InvariantCulture) + "}";
            string strProgID = Marshal.GenerateProgIdForType(type);
            // GenerateProgIdForType can return an empty string, and in that case no ProgID key and
            // no ProgId back-link are written.
            if (strProgID != String.Empty)
            {
                using (OBDELIXRegistryKey keyProgID = rootKey.CreateSubKey(strProgID))
                {
                    if (keyProgID != null)
                    {
                        keyProgID.SetValue("", strFullTypeName);
                        using (OBDELIXRegistryKey keyProgIDCLSID = keyProgID.CreateSubKey("CLSID"))
                        {
                            if (keyProgIDCLSID != null)
                                keyProgIDCLSID.SetValue("", strTypeGuid);
                        }
                    }
                }
            }
            using (OBDELIXRegistryKey keyCLSID = rootKey.CreateSubKey("CLSID"))
            {
                if (keyCLSID != null)
                {
                    using (OBDELIXRegistryKey keyClsidTypeGuid = keyCLSID.CreateSubKey(strTypeGuid))
                    {
                        if (keyClsidTypeGuid != null)
                        {
                            keyClsidTypeGuid.SetValue("", strFullTypeName);
                            // The default value names the runtime host file held in
                            // strMsCorEEFileName, not the managed assembly. Class, Assembly and
                            // RuntimeVersion then tell the host which type to load. CodeBase is
                            // written only when a path was supplied.
                            using (OBDELIXRegistryKey keyClsidTypeGuidInproc = keyClsidTypeGuid.CreateSubKey("InprocServer32"))
                            {
                                if (keyClsidTypeGuidInproc != null)
                                {
                                    // values
                                    string mscoreeFullPath =
                                      strMsCorEEFileName;
                                    keyClsidTypeGuidInproc.SetValue("", mscoreeFullPath);
                                    keyClsidTypeGuidInproc.SetValue("ThreadingModel", strManagedTypeThreadingModel);
                                    keyClsidTypeGuidInproc.SetValue("Class", type.FullName);
                                    keyClsidTypeGuidInproc.SetValue("Assembly", strAsmName);
                                    keyClsidTypeGuidInproc.SetValue("RuntimeVersion", strRuntimeVersion);
                                    if (strAsmCodeBase != null)
                                        keyClsidTypeGuidInproc.SetValue("CodeBase", strAsmCodeBase);
                                    // create version subkey
                                    if (createVersionKey)
                                    {
                                        // The subkey is named by strAsmVersion and repeats Class,
                                        // Assembly, RuntimeVersion and CodeBase, so the same data
                                        // is also stored under that version.
                                        using (OBDELIXRegistryKey keyClsidTypeGuidInprocVersion = keyClsidTypeGuidInproc.CreateSubKey(strAsmVersion))
                                        {
                                            if (keyClsidTypeGuidInprocVersion != null)
                                            {
                                                keyClsidTypeGuidInprocVersion.SetValue("Class", type.FullName);
                                                keyClsidTypeGuidInprocVersion.SetValue("Assembly", strAsmName);
                                                keyClsidTypeGuidInprocVersion.SetValue("RuntimeVersion", strRuntimeVersion);
                                                if (strAsmCodeBase != null)
                                                    keyClsidTypeGuidInprocVersion.SetValue("CodeBase", strAsmCodeBase);
                                            }
                                        }
                                    }
                                    // ProgID, if it exists
                                    if (strProgID != String.Empty)
                                    {
                                        // The ProgId back-link is written only under the same
                                        // non-empty ProgID condition that created the ProgID tree
                                        // at the top of the method.
                                        using (OBDELIXRegistryKey keyClsidProgId = keyClsidTypeGuid.CreateSubKey("ProgId"))
                                        {
                                            if (keyClsidProgId != null)
                                                keyClsidProgId.SetValue("", strProgID);
                                        }
                                    }
                                    // managed category implementation
                                    using (OBDELIXRegistryKey key = keyClsidTypeGuid.CreateSubKey("Implemented Categories"))
                                    {
                                        if (key != null)
                                        {
                                            // After the category subkey named
                                            // strManagedCategoryGuid is created under the class,
                                            // EnsureManagedCategoryExists is called with rootKey
                                            // so that the category itself is present at the root
                                            // as well.
                                            using (OBDELIXRegistryKey keyCategories = key.CreateSubKey(strManagedCategoryGuid))
                                            {
                                                if (keyCategories != null)
                                                    EnsureManagedCategoryExists(rootKey);

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes what RegisterManagedType wrote. The GUID is derived in the same way, so the same
        /// type and customGuid find the same CLSID key. The ProgID tree is removed only when
        /// removeProgID is true, which lets a caller keep a ProgID shared with another class.
        /// </summary>
        private void UnregisterManagedType(OBDELIXRegistryKey rootKey, Type type, string strAsmVersion, OBDELIXTargetRegistryHive targetHive, bool removeProgID, string customGuid)
        {
            Guid typeGuid = (String.IsNullOrEmpty(customGuid)) ? Marshal.GenerateGuidForType(type) : new Guid(customGuid);
            string strTypeGuid = "{" + typeGuid.ToString().ToUpper() + "}";
            string strProgID = Marshal.GenerateProgIdForType(type);
            // delete the CLSID key and its subkeys
            using (OBDELIXRegistryKey key = rootKey.OpenSubKey("CLSID", true))
            {
                // When the CLSID key cannot be opened for writing, nothing under it is touched and
                // the method goes on to the ProgID step.
                if (key != null)
                {
                    // The class key is first opened read-only to test that it exists, so
                    // DeleteSubKey is reached only for a key that is present.
                    bool keyExists = false;
                    using (OBDELIXRegistryKey key2 = key.OpenSubKey(strTypeGuid, false))
                    {
                        if (key2 != null)
                            keyExists = true;
                    }
                    if (keyExists)
                        key.DeleteSubKey(strTypeGuid, true);
                }
            }
            // delete the registry entries for the ProgID
            if ((strProgID != String.Empty) && removeProgID)
            {
                // The same test comes before deleting the ProgID key, and the existence check is
                // closed by its using block before the delete runs.
                bool keyExists = false;
                using (OBDELIXRegistryKey key1 = rootKey.OpenSubKey(strProgID, false))
                {
                    if (key1 != null)
                        keyExists = true;
                }
                if (keyExists)
                    rootKey.DeleteSubKey(strProgID, true);
            }
        }

        #endregion Managed type registration

        #region Elevation policy

        // Internet Explorer\Low Rights\ElevationPolicy

        public static void RegisterBrokerApp(string brokerGuid, string appName, string appDir)
        {
            // Adds a subkey named brokerGuid with AppName, AppPath and Policy values under the
            // machine-wide ElevationPolicy key. Any exception is swallowed, so a caller gets no
            // sign that registration failed.
            OBDELIXRegistryKey policiesKey = null;

            try
            {
                bool firstPlatform = true;
                // The check reports whether a WOW64 system directory exists (x2) and whether this
                // process runs under WOW64 (firstPlatform). A WOW64 process, or any process on a
                // system without WOW64, starts with the 32-bit machine key. A native 64-bit
                // process starts with the 64-bit key.
                bool x2 = CheckSystemWow64Support(ref firstPlatform);
                if (firstPlatform)
                    policiesKey = OBDELIXRegistry.LocalMachine32;
                else
                    policiesKey = OBDELIXRegistry.LocalMachine64;

                // The loop body runs once when x2 is false. When x2 is true it runs twice: after
                // the first pass finish becomes true and SwapPlatform is called on the key; after
                // the second pass x2 && !finish is false, finish resets to false and the loop
                // ends.
                bool finish = false;  
                do
                {
                    using (OBDELIXRegistryKey keyLowRights = policiesKey.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", true))
                    {
                        if (keyLowRights != null)
                        {
                            using (OBDELIXRegistryKey broker = keyLowRights.CreateSubKey(brokerGuid))
                            {
                                if (broker != null)
                                {
                                    broker.SetValue("AppName", appName);
                                    broker.SetValue("AppPath", appDir);
                                    broker.SetValue("Policy", 3);
                                }
                            }           
                        }
                    }
                    // Because finish is set to true only on the first pass, the else branch always
                    // ends the loop on the second pass. That caps the work at two views even
                    // though finish is reused as the loop condition.
                    if (x2 && !finish)
                    {
                        finish = true;
                        policiesKey.SwapPlatform();
                    }
                    else
                        finish = false;
                } while (finish);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // policiesKey is disposed here on both the success path and the exception path,
                // once both views have been handled.
                if (policiesKey != null)
                    policiesKey.Dispose();
            }
        }

        /// <summary>
        /// Deletes the brokerGuid subkey from the machine-wide ElevationPolicy key, in one or both
        /// registry views as in RegisterBrokerApp. Errors are swallowed.
        /// </summary>
        public static void UnregisterBrokerApp(string brokerGuid)
        {
            OBDELIXRegistryKey policiesKey = null;

            try
            {
                bool firstPlatform = true;
                bool x2 = CheckSystemWow64Support(ref firstPlatform);
                if (firstPlatform)
                    policiesKey = OBDELIXRegistry.LocalMachine32;
                else  
                    policiesKey = OBDELIXRegistry.LocalMachine64;

                bool finish = false;
                do
                {
                    using (OBDELIXRegistryKey keyLowRights = policiesKey.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", true))
                    {
                        // DeleteSubKey is passed false, which on the registry API this wraps means
                        // an absent subkey is not an error, so unregistering twice is harmless in
                        // either view.
                        if (keyLowRights != null)
                            keyLowRights.DeleteSubKey(brokerGuid, false);
                    }

                    if (x2 && !finish)
                    {
                        finish = true;
                        policiesKey.SwapPlatform();
                    }
                    else
                        finish = false;
                } while (finish);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                if (policiesKey != null)
                    policiesKey.Dispose();
            }
        }

        /// <summary>
        /// Works like RegisterBrokerApp, but the admin flag chooses between the machine hive and
        /// the current-user hive. Failures are reported and not swallowed: the method returns
        /// false, and error carries an ApplicationException that wraps the original exception. On
        /// success it returns true and error stays null.
        /// </summary>
        public static bool RegisterUpdaterApp(bool admin, string appId, string appName, string appDir, out Exception error) 
        {
            error = null;
            bool retVal = true;
            OBDELIXRegistryKey policiesKey = null;

            try
            {
                bool firstPlatform = true;
                bool x2 = CheckSystemWow64Support(ref firstPlatform);
                // admin true writes under LocalMachine, admin false under CurrentUser. Within
                // either hive, the process bitness from CheckSystemWow64Support picks the view
                // visited first.
                if (admin)
                {
                    if (firstPlatform) 
                        policiesKey = OBDELIXRegistry.LocalMachine32;
                    else
                        policiesKey = OBDELIXRegistry.LocalMachine64;
                }
                else
                {
                    if (firstPlatform)
                        policiesKey = OBDELIXRegistry.CurrentUser32;
                    else
                        policiesKey = OBDELIXRegistry.CurrentUser64;
                }

                bool finish = false;
                do
                {
                    using (OBDELIXRegistryKey keyLowRights = policiesKey.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", true))
                    {
                        if (keyLowRights != null)
                        {
                            using (OBDELIXRegistryKey updater = keyLowRights.CreateSubKey(appId))
                            {
                                if (updater != null)
                                {
                                    updater.SetValue("AppName", appName);
                                    updater.SetValue("AppPath", appDir);
                                    updater.SetValue("Policy", 3);
                                }
                            }           
                        }
                    }
                    if (x2 && !finish)
                    {
                        finish = true;
                        policiesKey.SwapPlatform();
                    }
                    else
                        finish = false;
                } while (finish);
            }
            catch (Exception exn)
            {
                // Any exception, whether from the WOW64 check, from opening keys or from
                // SwapPlatform, ends both passes at once. A write already made in the first view
                // is left in place.
                retVal = false;
                error = new ApplicationException("Failed to register the updater application for PM Elevation Policy.", exn);
            }
            finally
            {
                if (policiesKey != null)
                    policiesKey.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Undoes RegisterUpdaterApp for the same admin and appId, visiting the same hive and views
        /// in the same order. Errors are swallowed, and a missing appId subkey is not treated as
        /// one.
        /// </summary>
        public static void UnregisterUpdaterApp(bool admin, string appId)
        {
            OBDELIXRegistryKey policiesKey = null;

            try
            {
                bool firstPlatform = true;
                bool x2 = CheckSystemWow64Support(ref firstPlatform); 
                // admin must match the value used at registration, because a machine-hive entry is
                // never looked for under CurrentUser, and a current-user entry is never looked for
                // under LocalMachine.
                if (admin)
                {
                    if (firstPlatform)
                        policiesKey = OBDELIXRegistry.LocalMachine32;
                    else
                        policiesKey = OBDELIXRegistry.LocalMachine64;
                }
                else
                {
                    if (firstPlatform)
                        policiesKey = OBDELIXRegistry.CurrentUser32;
                    else
                        policiesKey = OBDELIXRegistry.CurrentUser64;
                }

                bool finish = false;
                do
                {
                    using (OBDELIXRegistryKey keyLowRights = policiesKey.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Low Rights\\ElevationPolicy", true))
                    {
                        if (keyLowRights != null)
                            keyLowRights.DeleteSubKey(appId, false);
                    }

                    if (x2 && !finish)
                    {
                        finish = true;
                        policiesKey.SwapPlatform();
                    }
                    else
                        finish = false;
                } while (finish);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                if (policiesKey != null)
                    policiesKey.Dispose();
            }
        }

        #endregion Elevation policy

        #region String helpers

        /// <summary>
        /// Case-insensitive equality in OBDELIXCultureInfo rather than the current culture, so the
        /// results do not change with the user's locale.
        /// </summary>
        public static bool CompareOBDELIXStrings(string str1, string str2)
        {
            // String.Compare treats two null strings as equal, so two nulls give true, while null
            // against any non-null string gives false.
            if (String.Compare(str1, str2, true, OBDELIXCultureInfo) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Case-sensitive counterpart of CompareOBDELIXStrings: "Key" and "KEY" compare unequal
        /// here, but the comparison is still linguistic, in OBDELIXCultureInfo.
        /// </summary>
        public static bool CompareSensitiveOBDELIXStrings(string str1, string str2)
        {
            if (String.Compare(str1, str2, false, OBDELIXCultureInfo) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// ignorCase chooses between the two behaviours above in one call. true matches
        /// CompareOBDELIXStrings and false matches CompareSensitiveOBDELIXStrings.
        /// </summary>
        public static bool CompareOBDELIXStrings(string str1, string str2, bool ignorCase)
        {
            if (String.Compare(str1, str2, ignorCase, OBDELIXCultureInfo) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the index in source of str, ignoring case, in OBDELIXCultureInfo, or -1 when it is not
        /// found.
        /// </summary>
        public static int IndexOfOBDELIXString(string source, string str)
        {
            CompareInfo inf = OBDELIXCultureInfo.CompareInfo;
            return inf.IndexOf(source, str, CompareOptions.IgnoreCase);
        }

        /// <summary>
        /// The search starts at startIndex and runs to the end of source, and the index returned is
        /// still counted from the start of source. For example, searching "a.b.c" for "." from
        /// index 2 gives 3.
        /// </summary>
        public static int IndexOfOBDELIXString(string source, int startIndex, string str)
        {
            CompareInfo inf = OBDELIXCultureInfo.CompareInfo;
            return inf.IndexOf(source, str, startIndex, CompareOptions.IgnoreCase);
        }

        /// <summary>
        /// Same search as the overload above, with the start position as the last argument. The two
        /// overloads are told apart only by where the int parameter sits.
        /// </summary>
        public static int IndexOfOBDELIXString(string source, string str, int startPos)
        {
            CompareInfo inf = OBDELIXCultureInfo.CompareInfo;
            return inf.IndexOf(source, str, startPos, CompareOptions.IgnoreCase);
        }

        /// <summary>
        /// Case mapping in OBDELIXCultureInfo keeps results the same on every user locale. A null
        /// source throws when ToUpper is called.
        /// </summary>
        public static string ToUpperOBDELIXString(string source)
        {
            return source.ToUpper(OBDELIXCultureInfo);
        }

        public static char ToUpperOBDELIXChar(char ch)
        {
            return System.Char.ToUpper(ch, OBDELIXCultureInfo);
        }

        /// <summary>
        /// Lower-case counterpart of ToUpperOBDELIXString, with the same culture and the same
        /// behaviour on null.
        /// </summary>
        public static string ToLowerOBDELIXString(string source)
        {
            return source.ToLower(OBDELIXCultureInfo);
        }

        public static char ToLowerOBDELIXChar(char ch)
        {
            return System.Char.ToLower(ch, OBDELIXCultureInfo);
        }

        #endregion String helpers

        #region OS helpers

        /// <summary>
        /// Reads the version that Environment.OSVersion reports. Any major version of 6 or more
        /// passes, as does major 5 with minor 1 or more.
        /// </summary>
        public static bool IsXPAndAbove()
        {
            // Worked cases: 5.0 gives false, 5.1 and 5.2 give true, and 6.0 or 10.0 give true
            // through the first test alone.
            if (Environment.OSVersion.Version.Major >= 6 ||
                (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries Directory.Delete up to three times with half-second pauses. The last failure is
        /// rethrown to the caller.
        /// </summary>
        public static void SafelyDeleteDirectory(string dirPath, bool recursive)
        {
            // Some smart folders don't want to delete. Duhh!
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            // Trace: retries goes 3→2 on the first try and 2→1 on the second, and each failure
            // sleeps 500 ms and continues. The third try brings it to 0, so a third failure
            // rethrows. Any success hits the break and leaves at once.
            int retries = 3;
            do
            {
                retries--;
                try
                {
                    dirInfo.Delete(recursive);
                }
                catch (Exception)
                {
                    // throw with no operand keeps the original exception and its stack trace for
                    // the caller.
                    if (retries == 0)
                        throw;
                    Thread.Sleep(500);
                    continue;
                }
                break;
            }
            while (retries > 0);
        }

        /// <summary>
        /// Clears the tree in stages and does nothing when dirPath does not exist. File deletions
        /// are not guarded, so one locked file throws and stops the method. Directory deletions are
        /// guarded and their failures are ignored.
        /// </summary>
        public static void SafelyDeleteDirectory2(string dirPath, bool recursive)
        {
            // Some smart folders don't want to delete. Duhh!
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            if (dirInfo.Exists)
            {
                FileInfo[] files = null;
                DirectoryInfo[] dirs = null;
                // With recursive true, files and subdirectories at every depth are listed. With
                // false, only the top-level files are listed, dirs stays null, and the final
                // Delete(false) fails silently if subdirectories remain.
                if (recursive)
                {
                    files = dirInfo.GetFiles("*", SearchOption.AllDirectories);
                    dirs = dirInfo.GetDirectories("*", SearchOption.AllDirectories);
                }
                else
                {
                    files = dirInfo.GetFiles("*");
                }
                // Files go first so that each directory is empty when its own Delete() runs,
                // because the parameterless Delete() removes only empty directories.
                foreach (FileInfo file in files)
                {
                    file.Delete();
                }
                if (dirs != null)
                {
                    // The subdirectories are walked from the end of the array backwards, so a
                    // child listed after its parent is deleted before that parent. A failure on
                    // one entry does not stop the rest.
                    for (int i = dirs.Length - 1; i >= 0; i--)
                    {
                        try
                        {
                            dirs[i].Delete();
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }
                // The final delete of dirPath itself is also guarded, so a directory that stays
                // behind is left in place without an error.
                try
                {
                    dirInfo.Delete(recursive);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Brings hwnd to the foreground even when another thread owns the current foreground
        /// window. An invalid handle returns at once with nothing changed.
        /// </summary>
        public static void SetActiveWindow(IntPtr hwnd)
        {
            if (!IsWindow(hwnd))
                return; // not a window, return
            uint procId;
            uint lockTimeOut = 0;
            IntPtr hCurWnd = GetForegroundWindow();
            uint dwThisTID = GetCurrentThreadId();
            uint dwCurrTID = GetWindowThreadProcessId(hCurWnd, out procId);
            // When the foreground window belongs to a different thread, this thread attaches its
            // input to that thread and changes a system setting, keeping the old value in
            // lockTimeOut. It also calls AllowSetForegroundWindow before SetForegroundWindow is
            // tried.
            if (dwThisTID != dwCurrTID)
            {
                AttachThreadInput(dwThisTID, dwCurrTID, true);
                // The out argument fills lockTimeOut with the current setting, so the call that
                // follows can change it temporarily and the saved value can be put back later.
                SystemParametersInfo(0x2000, 0, out lockTimeOut, 0);
                SystemParametersInfo(0x2001, 0, IntPtr.Zero, 3);
                AllowSetForegroundWindow(ASFW_ANY);
            }
            // This call is made in both cases. Without the attach and the setting change, a window
            // belonging to another thread's foreground can refuse to come forward.
            SetForegroundWindow(hwnd);
            if (dwThisTID != dwCurrTID)
            {
                // The steps are undone in reverse order: the value saved in lockTimeOut is written
                // back first, and then the thread input is detached.
                SystemParametersInfo(0x2001, 0, (IntPtr)(int)lockTimeOut, 3);
                AttachThreadInput(dwThisTID, dwCurrTID, false);
            }
        }

        /// <summary>
        /// Returns true only when the OS is version 5.1 or later and GetSystemWow64Directory
        /// succeeds, which marks a 64-bit Windows. x86Process then tells whether the current
        /// process runs under WOW64. On older or 32-bit systems the result is false, with
        /// x86Process left true.
        /// </summary>
        public static bool CheckSystemWow64Support(ref bool x86Process)
        {
            bool retVal = false;
            // The default of true sends callers to the 32-bit view whenever no WOW64 check is
            // made.
            x86Process = true;
            if (Environment.OSVersion.Version.Major >= 6 ||
                (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1))
            {
                StringBuilder buffer = new StringBuilder(256);
                // The 256-character buffer only receives the directory path. Only a non-zero
                // return, which means success, is used from this call.
                retVal = WinAPI.GetSystemWow64Directory(buffer, (uint)buffer.Capacity) != 0;
                if (retVal)
                {
                    // On builds that have IsWow64Process2, the process machine it reports is
                    // non-zero only for a WOW64 process, and that becomes x86Process. Older
                    // systems use IsWow64Process, which writes the flag directly.
                    if (WinAPI.IsWindows10StartedWith1803())
                    {
                        ushort processMachine1 = 0;
                        ushort procMachine2 = 0;
                        WinAPI.IsWow64Process2(WinAPI.GetCurrentProcess(), ref processMachine1, ref procMachine2);
                        x86Process = (processMachine1 != 0);
                    }
                    else
                        WinAPI.IsWow64Process(WinAPI.GetCurrentProcess(), ref x86Process);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Turns an assembly CodeBase URI into a local file path. Text after "#" is kept, because
        /// Uri would otherwise split it off as a fragment.
        /// </summary>
        public static string GetLocalPathFromCodeBase(string codebase)
        {
            if (codebase.StartsWith("file:///", StringComparison.OrdinalIgnoreCase))
                codebase = codebase.Substring(Path.DirectorySeparatorChar == '/' ? "file://".Length : "file:///".Length);
            Uri path = new Uri(codebase);
            // Example: "C:/App/#1/a.dll" parses as LocalPath "C:\App\" with Fragment "#1/a.dll".
            // Joining the two and turning "/" into "\" gives back "C:\App\#1\a.dll".
            if (!string.IsNullOrEmpty(path.Fragment))
                return path.LocalPath + path.Fragment.Replace("/", "\\");
            else
                return path.LocalPath;
        }

        #endregion OS helpers

        #region Add-in project

        /// <summary>
        /// Points an existing InprocServer32 key at a loader DLL found next to the add-in assembly,
        /// and only when that DLL exists. retVal reports whether a loader was found and the key
        /// rewritten. The ProgId timestamp step further down runs whether or not a loader was
        /// found.
        /// </summary>
        public static bool SetInprocServer(OBDELIXRegistryKey key, Type t, string defaultValue, string objectTypeValue, bool x86Process, string timestamp)
        {
            bool retVal = false;
            using (OBDELIXRegistryKey keyIS = key.OpenSubKey("InprocServer32", true))
            {
                if (keyIS != null)
                {
                    object x = string.Empty;
                    string codeBase = string.Empty;
                    // An existing CodeBase value takes priority over the assembly's own CodeBase.
                    // The type's assembly location is used only when the registry value is empty.
                    keyIS.GetValue("CodeBase", ref x);
                    codeBase = (string) x;
                    if (codeBase == string.Empty)
                        codeBase = t.Assembly.CodeBase;
                    // remove the file:///
                    codeBase = Path.GetDirectoryName(GetLocalPathFromCodeBase(codeBase));
                    // The loader name depends on the target hive: the 64-bit hive looks for the
                    // "64" file name, and every other hive for the plain one. Only the directory
                    // part of the code base is used.
                    string obdelixFile;
                    if (key.TargetRegistryHive == OBDELIXTargetRegistryHive.trh64Bits)
                        obdelixFile = Path.Combine(codeBase, "adxloader64.dll");
                    else
                        obdelixFile = Path.Combine(codeBase, "adxloader.dll");
                    retVal = File.Exists(obdelixFile);
                    // When the shared loader name is not found, a name carrying the assembly name
                    // is tried. For an assembly named MyAddin on the 64-bit hive that is
                    // "adxloader64.MyAddin.dll".
                    if (!retVal)
                    {
                        if (key.TargetRegistryHive == OBDELIXTargetRegistryHive.trh64Bits)
                            obdelixFile = Path.Combine(codeBase, "adxloader64." + t.Assembly.GetName().Name + ".dll");
                        else
                            obdelixFile = Path.Combine(codeBase, "adxloader." + t.Assembly.GetName().Name + ".dll");
                        retVal = File.Exists(obdelixFile);
                    }
                    // The rest of this block runs only when a loader file was found, so a failed
                    // lookup leaves InprocServer32, the default value and ObjectType as they were.
                    if (retVal)
                    {
                        keyIS.SetValue("", obdelixFile);
                        keyIS.SetValue("ThreadingModel", "Apartment");
                        // key public token
                        string keyPublicToken = string.Empty;
                        // Each token byte is written as two upper-case hex digits. For example,
                        // bytes 0x0A and 0xF3 give "0AF3". An unsigned assembly has no token, and
                        // the Assembly value then holds the simple name alone.
                        byte[] token = t.Assembly.GetName().GetPublicKeyToken();
                        if (token != null)
                        {
                            for (int i = 0; i < token.GetLength(0); i++)
                            {
                                keyPublicToken += String.Format("{0:X2}", token[i]);
                            }
                        }
                        if (keyPublicToken != string.Empty)
                            keyIS.SetValue("Assembly", t.Assembly.GetName().Name + ", PublicKeyToken=" + keyPublicToken);
                        else
                            keyIS.SetValue("Assembly", t.Assembly.GetName().Name);
                        // clean up folders of versions
                        keyIS.DeleteSubKey(t.Assembly.GetName().Version.ToString(4), false);

                        // The class key's own default value and ObjectType are set only after
                        // InprocServer32 has been pointed at the loader. An empty or null
                        // objectTypeValue leaves ObjectType as it is.
                        key.SetValue("", defaultValue);
                        if (objectTypeValue != null &&
                            objectTypeValue != string.Empty)
                            key.SetValue("ObjectType", objectTypeValue);
                    }
                }
            }

            // When a timestamp is given, the ProgId back-link gets "." plus the timestamp
            // appended. For example, "Co.Addin" with timestamp "42" becomes "Co.Addin.42".
            if (!string.IsNullOrEmpty(timestamp))
            {
                using (OBDELIXRegistryKey keyIS = key.OpenSubKey("ProgId", true))
                {
                    if (keyIS != null)
                    {
                        object value = null;
                        if (keyIS.GetValue(String.Empty, ref value))
                        {
                            string strVal = (string) value;
                            // The EndsWith test makes the step repeatable: a second call finds
                            // "Co.Addin.42" already ending in "42" and leaves it. An empty ProgId
                            // value is never changed.
                            if (!string.IsNullOrEmpty(strVal) && !strVal.EndsWith(timestamp))
                            {
                                strVal = strVal + "." + timestamp;
                                keyIS.SetValue(String.Empty, strVal);
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Case-insensitive substring tests on the main module name: any of DEVENV, MSBUILD,
        /// VCSEXPRESS or VBEXPRESS appearing anywhere in it gives true. A null MainModule gives
        /// false.
        /// </summary>
        public static bool IsDTEProcess()
        {
            ProcessModule procModule = Process.GetCurrentProcess().MainModule;
            return ((procModule != null) && (Utilities.IndexOfOBDELIXString(procModule.ModuleName, "DEVENV") > -1 ||   
                                         Utilities.IndexOfOBDELIXString(procModule.ModuleName, "MSBUILD") > -1 ||
                                         Utilities.IndexOfOBDELIXString(procModule.ModuleName, "VCSEXPRESS") > -1 ||
                                         Utilities.IndexOfOBDELIXString(procModule.ModuleName, "VBEXPRESS") > -1));
        }

        /// <summary>
        /// Stricter than IsDTEProcess: the module name must start with "devenv" (index 0), and the
        /// file's major version must be 17 or more. An exception, such as one from reading
        /// MainModule, gives false.
        /// </summary>
        public static bool IsDTE17OrAboveProcess() 
        {
            try
            {
                ProcessModule procModule = Process.GetCurrentProcess().MainModule;
                if (procModule != null)
                    return ((Utilities.IndexOfOBDELIXString(procModule.ModuleName, "devenv") == 0) &&
                            (procModule.FileVersionInfo.FileMajorPart >= 17));
            }
            catch
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// When VS17OrAbove is true, the type's current description provider is wrapped in
        /// OBDELIXCustomTypeDescriptionProvider. Any failure is ignored, and the type then keeps
        /// its existing provider.
        /// </summary>
        public static void UpdateTypeAttributes(Type t)
        {
            if (VS17OrAbove)
            {
                try
                {
                    // AddProvider places the wrapper above the provider fetched here, so later
                    // TypeDescriptor lookups for t go through the wrapper first and it can pass
                    // calls on to the original.
                    TypeDescriptionProvider provider = TypeDescriptor.GetProvider(t);
                    if (provider != null)
                        TypeDescriptor.AddProvider(new OBDELIXCustomTypeDescriptionProvider(provider), t);
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Copies a byte-array resource out of assembly into fileName, replacing any existing file.
        /// </summary>
        public static void ExtractResource(Assembly assembly, string resource, string name, string fileName)
        {
            FileStream fs = null;
            ResourceManager mgr = new ResourceManager(resource, assembly);
            // The cast needs the resource to be stored as a byte array. A name that is not found
            // gives null, and the write in the try block then throws.
            byte[] buf = (byte[])mgr.GetObject(name);
            try
            {
                // FileMode.Create truncates an existing file, so no old bytes remain after a
                // shorter resource.
                fs = new FileStream(fileName, FileMode.Create);
                fs.Write(buf, 0, buf.Length);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Writes each string as one line, replacing the file. A null strings array throws inside
        /// the try, and the finally block still closes whatever was opened.
        /// </summary>
        public static void WriteStrings(string fileName, string[] strings)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                // Encoding.Default is the system's default code page on .NET Framework, so
                // characters outside that code page are not kept as written.
                sw = new StreamWriter(fs, Encoding.Default);
                for (int i = 0; i < strings.Length; ++i)
                    sw.WriteLine(strings[i]);
            }
            finally
            {
                // The writer is closed before the stream so that its buffered text is flushed to
                // the file first. Closing the stream afterwards is allowed even though the writer
                // has already closed it.
                if (sw != null)
                    sw.Close();
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Writes text as the whole file content in the default encoding, with no line break added,
        /// replacing any existing file.
        /// </summary>
        public static void SaveItem(string fileName, string text)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(fs, Encoding.Default);
                sw.Write(text);
            }
            finally
            {
                if (sw != null)
                    sw.Close();
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Same as the overload above, but the caller picks the encoding. For some encodings, such
        /// as UTF8Encoding with a byte-order mark, the mark is written at the start of the file.
        /// </summary>
        public static void SaveItem(string fileName, string text, Encoding encoding)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(fs, encoding);
                sw.Write(text);
            }
            finally
            {
                if (sw != null)
                    sw.Close();
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Replaces fileName with exactly the bytes in data. An empty array leaves an empty file.
        /// </summary>
        public static void SaveDataItem(string fileName, byte[] data)
        {
            FileStream fs = null;
            try
            {
                // The stream is opened for reading as well as writing, though only the write is
                // done here.
                fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                fs.Write(data, 0, data.Length);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Creates a strong-name key file at snkFullPath. It first tries in-process with the crypto
        /// API and falls back to running the tool at snPath with "-k". When the in-process attempt
        /// fails and snPath does not exist, the original exception is rethrown.
        /// </summary>
        public static void CreateSNKFile(string snPath, string snkFullPath)
        {
            try
            {
                CspParameters parms = new CspParameters();
                parms.KeyNumber = (int)KeyNumber.Signature;
                // A new 1024-bit RSA key is created for the signature key number. The export below
                // includes the private part whenever the key is not public-only.
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024, parms);
                // ExportCspBlob gives the CSP key blob, and those bytes are written unchanged as
                // the key file.
                byte[] pkpair = rsa.ExportCspBlob(!rsa.PublicOnly);
                using (FileStream output = new FileStream(snkFullPath, FileMode.Create, FileAccess.Write))
                {
                    output.Write(pkpair, 0, pkpair.Length);
                }
            }
            catch
            {
                // The catch has no exception filter, so any failure in the first attempt,
                // including the file write, sends control to the external tool.
                if (File.Exists(snPath))
                {
                    Process snProcess = null;
                    try
                    {
                        snProcess = new Process();
                        snProcess.StartInfo.FileName = snPath;
                        // The output path is quoted so that a path containing spaces reaches the
                        // tool as one argument.
                        snProcess.StartInfo.Arguments = "-k " + "\"" + snkFullPath + "\"";
                        snProcess.StartInfo.UseShellExecute = true;
                        snProcess.StartInfo.RedirectStandardOutput = false;
                        snProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        snProcess.Start();
                        snProcess.WaitForExit();
                        // A non-zero exit code is raised as a Win32Exception carrying that code.
                        // The finally block still closes and disposes the process.
                        if (snProcess.ExitCode != 0)
                            throw new Win32Exception(snProcess.ExitCode);
                    }
                    finally
                    {
                        if (snProcess != null)
                        {
                            snProcess.Close();
                            snProcess.Dispose();
                        }
                    }
                }
                else
                {
                    // Rethrows the exception from the in-process attempt, because no tool was
                    // found to fall back on.
                    throw;
                }
            }
        }
        #endregion Add-in project

        #region PIAs

        private static string BuildFullPIAPath(string fullName)
        {
            string relativePIADir = string.Empty;
            // Spaces are removed first, so the parts after the split have no leading blanks and
            // the text after '=' can be used directly.
            fullName = fullName.Replace(" ", string.Empty);
            string[] s1 = fullName.Split(',');
            string[] sVersion = s1[1].Split('=');
            string[] sToken = s1[3].Split('=');
            relativePIADir = sVersion[1] + "__" + sToken[1];
            // The GAC root is found relative to the system folder ("..\assembly\GAC"), and
            // GetFullPath resolves the ".." before the name, version and file parts are added.
            return Path.Combine(Path.Combine(Path.Combine(Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "..\\assembly\\GAC")), s1[0]), relativePIADir), s1[0] + ".dll");
        }

        /// <summary>
        /// Returns the part before the first comma, with spaces removed. For the example above that
        /// is "Name".
        /// </summary>
        private static string GetDisplayName(string fullName)
        {
            fullName = fullName.Replace(" ", string.Empty);
            string[] s1 = fullName.Split(',');
            return s1[0];
        }

        /// <summary>
        /// Collects every registered version of a type library into a SortedList keyed by
        /// "major.minor" text, with one PIAInfo per version. tlbID receives the type library GUID
        /// used, or stays empty when none was found, and the list is then empty.
        /// </summary>
        public static SortedList FindInterops(string progID, out string tlbID)
        {
            tlbID = string.Empty; 
            string tlbFullPath;
            string PIA;
            tlbFullPath = string.Empty;

            SortedList sorted = new SortedList();
            string strClsid = string.Empty;
            string sTLB = string.Empty;

            // A dot after the first character marks a ProgID, which is resolved through
            // ProgID\CLSID and then CLSID\{guid}\Typelib. Any other input, such as a bare type
            // library GUID, is used as the type library id directly.
            if (IndexOfOBDELIXString(progID, ".") > 0)
            {
                using (OBDELIXRegistry progIdKey = OBDELIXRegistry.ClassesRoot.OpenKey(progID, false))
                {
                    // Each registry step is guarded by a CurrentKey null check, so a missing
                    // ProgID, CLSID or Typelib key leaves sTLB empty and the method returns an
                    // empty list.
                    if (progIdKey.CurrentKey != null)
                    {
                        using (OBDELIXRegistry clsidKey = OBDELIXRegistry.OpenSubKey(progIdKey, "CLSID", false))
                        {
                            if (clsidKey.CurrentKey != null)
                                strClsid = (string)clsidKey.CurrentKey.GetValue(string.Empty, string.Empty);
                        }
                    }
                }
                if (strClsid != string.Empty)
                {
                    using (OBDELIXRegistry classesKey = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\" + strClsid, false))
                    {
                        if (classesKey.CurrentKey != null)
                        {
                            using (OBDELIXRegistry classesKeytyplib = OBDELIXRegistry.OpenSubKey(classesKey, "Typelib", false))
                            {
                                if (classesKeytyplib.CurrentKey != null)
                                {
                                    sTLB = (string)classesKeytyplib.CurrentKey.GetValue(string.Empty, string.Empty);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A string with no dot after its first character is taken to be the type library
                // GUID itself.
                sTLB = progID;
            }

            if (sTLB != string.Empty)
            {
                tlbID = sTLB;
                using (OBDELIXRegistry classesKeytypelibid = OBDELIXRegistry.ClassesRoot.OpenKey("TypeLib\\" + sTLB, false))
                {
                    if (classesKeytypelibid.CurrentKey != null)
                    {
                        int tMj;
                        int tMn;
                        // A new PIAInfo is created for each version subkey.
                        Utilities.PIAInfo inf;
                        // Each subkey of TypeLib\{id} is read as a version, such as "1.0" or
                        // "8.a".
                        string[] su = classesKeytypelibid.CurrentKey.GetSubKeyNames();
                        for (int i = 0; i < su.Length; i++)
                        {
                            tMj = 0;
                            tMn = 0;
                            inf = new Utilities.PIAInfo();
                            // A version without a decimal point gets ".0" added, so "9" becomes
                            // "9.0". The changed text is also the sort key and the subkey name
                            // opened below.
                            if (IndexOfOBDELIXString(su[i], NumberFormatInfo.InvariantInfo.NumberDecimalSeparator) == -1)
                            {
                                // minor version not specified
                                su[i] += NumberFormatInfo.InvariantInfo.NumberDecimalSeparator + "0";
                            }
                            // The invariant decimal separator is always '.', so "8.a" splits into
                            // "8" and "a".
                            string[] subV = su[i].Split(NumberFormatInfo.InvariantInfo.NumberDecimalSeparator[0]);
                            try
                            {
                                // Each part is parsed as decimal first and as hex if that fails:
                                // "8" gives 8, while "a" fails as decimal and gives 10 as hex. A
                                // part that fails both ways leaves Major or Minor at the value
                                // PIAInfo starts with.
                                tMj = Convert.ToInt32(subV[0]);
                                inf.Major = tMj;
                            }
                            catch
                            {
                                try
                                {
                                    tMj = Int32.Parse(subV[0], NumberStyles.AllowHexSpecifier);
                                    inf.Major = tMj;
                                }
                                catch
                                {
                                }
                            }
                            try
                            {
                                tMn = Convert.ToInt32(subV[1]);
                                inf.Minor = tMn;
                            }
                            catch
                            {
                                try
                                {
                                    tMn = Int32.Parse(subV[1], NumberStyles.AllowHexSpecifier);
                                    inf.Minor = tMn;
                                }
                                catch
                                {
                                }
                            }

                            using (OBDELIXRegistry classesKeynum = OBDELIXRegistry.OpenSubKey(classesKeytypelibid, su[i], false))
                            {
                                if (classesKeynum.CurrentKey != null)
                                {
                                    // PrimaryInteropAssemblyName is read with an empty default, so
                                    // a version with no PIA gets an empty PiaFullName.
                                    // CreateInterops uses that to choose importing over copying.
                                    PIA = (string)classesKeynum.CurrentKey.GetValue("PrimaryInteropAssemblyName", string.Empty);
                                    inf.PiaFullName = PIA;
                                    // The type library file path comes from the "0\win32" subkey
                                    // of the version key. When that subkey is missing, TlbFullPath
                                    // is not set for that version.
                                    using (OBDELIXRegistry classesNumWin32 = OBDELIXRegistry.OpenSubKey(classesKeynum, "0\\win32", false))
                                    {
                                        if (classesNumWin32.CurrentKey != null)
                                        {
                                            tlbFullPath = (string)classesNumWin32.CurrentKey.GetValue(string.Empty, string.Empty);
                                            tlbFullPath = Path.GetFullPath(tlbFullPath);
                                            inf.TlbFullPath = tlbFullPath;
                                        }
                                    }
                                }
                            }
                            // The list is keyed by the normalised version text, so entries are in
                            // string order, not numeric order; "10.0" sorts before "9.0".
                            sorted.Add(su[i], inf);
                        }
                    }
                }
            }
            return sorted;
        }

        /// <summary>
        /// Fills newProjectLocation\Interops with interop assemblies and returns their paths. The
        /// versionNeutral path copies ready-made files listed in interopList. The other path
        /// resolves each entry of interopIDs through FindInterops, using the same index into
        /// interopNamespaces and interopList, so those arrays must be at least as long as
        /// interopIDs.
        /// </summary>
        public static ArrayList CreateInterops(string newProjectLocation, string obdelixBinDir, string importerPath, 
                                               bool versionNeutral, string[] interopIDs, string[] interopNamespaces, 
                                               string[] interopList, string snkFile, bool sigh)
        {
            ArrayList retVal = new ArrayList();
            // The Interops folder is created if missing. Existing files in it are overwritten by
            // the copies, and an existing importer output is kept as it is.
            string pathInterops = Path.Combine(newProjectLocation, "Interops");
            if (!Directory.Exists(pathInterops))
                Directory.CreateDirectory(pathInterops);

            if (versionNeutral)
            {
                // Files are looked for in the Redistributables\Interop Assemblies folder one level
                // above obdelixBinDir. A listed file that is not there is skipped without error.
                string pathInterops2 = Path.GetFullPath(Path.Combine(obdelixBinDir, "..\\Redistributables\\Interop Assemblies"));
                string pathInterop;
                for (int i = 0; i < interopList.Length; i++)
                {
                    pathInterop = Path.Combine(pathInterops2, interopList[i]);
                    if (File.Exists(pathInterop))
                    {
                        File.Copy(pathInterop, Path.Combine(pathInterops, interopList[i]), true);
                        retVal.Add(Path.Combine(pathInterops, interopList[i]));
                    }
                }
            }
            else
            {
                Utilities.PIAInfo inf;
                string tlbID;
                // Each id gives at most one file. An id with no registered versions adds nothing
                // and raises no error.
                for (int i = 0; i < interopIDs.Length; i++)
                {
                    tlbID = string.Empty;
                    SortedList sl = FindInterops(interopIDs[i], out tlbID);
                    // Starting from the last entry and scanning every entry fixes the string order
                    // of SortedList. With keys "10.0" and "9.0", the last entry is "9.0", and the
                    // scan replaces it with 10.0 because 10 > 9.
                    if (sl.Count > 0)
                    {
                        // Takes the entry with the highest numeric major and minor version.
                        inf = (Utilities.PIAInfo)sl.GetValueList()[sl.Count - 1];
                        foreach (Utilities.PIAInfo cand in sl.GetValueList())
                        {
                            if (cand.Major > inf.Major || (cand.Major == inf.Major && cand.Minor > inf.Minor))
                                inf = cand;
                        }
                        if (!IsNullOrEmpty(inf.PiaFullName))
                        {
                            string dispName = Utilities.GetDisplayName(inf.PiaFullName);
                            string filePath = BuildFullPIAPath(inf.PiaFullName);
                            string tmpFile = Path.Combine(pathInterops, Path.GetFileName(filePath));
                            // A PIA that is named in the registry but missing from the GAC folder
                            // stops the whole method with an ApplicationException. Files copied
                            // for earlier ids stay in the Interops folder.
                            if (!File.Exists(filePath))
                                throw new ApplicationException("The '" + inf.PiaFullName + "' PIA is registered in the system registry but it doesn't exist in the GAC folder.");
                            File.Copy(filePath, tmpFile, true);
                            retVal.Add(tmpFile);
                        }
                        else if (!sigh || File.Exists(snkFile))
                        {
                            // Importing runs only when signing is off or the key file exists. When
                            // signing is on and snkFile is missing, the id is skipped without
                            // error.
                            string outFile = Path.Combine(pathInterops, interopList[i]);
                            // An output file that already exists is neither rebuilt nor added to
                            // the returned list.
                            if (!File.Exists(outFile))
                            {
                                Process importProcess = null;
                                try
                                {
                                    importProcess = new Process();
                                    importProcess.StartInfo.FileName = importerPath;
                                    // The two argument forms differ only in the /keyfile option.
                                    // Paths are quoted so that spaces survive, and the namespace
                                    // is passed unquoted.
                                    if (sigh)
                                    {
                                        importProcess.StartInfo.Arguments = "/nologo /silent " + "\"" + inf.TlbFullPath +
                                                                     "\" " + @"/keyfile:" + "\"" + snkFile + "\"" +
                                                                     " /out:" + "\"" + outFile + "\"" +
                                                                     " /namespace:" + interopNamespaces[i];

                                    }
                                    else 
                                    {
                                        importProcess.StartInfo.Arguments = "/nologo /silent " + "\"" + inf.TlbFullPath +
                                                                     "\"" + " /out:" + "\"" + outFile + "\"" +
                                                                     " /namespace:" + interopNamespaces[i];
                                    }
                                    importProcess.StartInfo.UseShellExecute = true;
                                    importProcess.StartInfo.RedirectStandardOutput = false;
                                    importProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    importProcess.Start();
                                    // The importer is given up to 300000 ms, that is five minutes,
                                    // to finish.
                                    importProcess.WaitForExit(300000);
                                    // A non-zero exit code becomes a Win32Exception, which ends
                                    // the method after the process is closed. The output is added
                                    // to the list only after a zero exit code.
                                    if (importProcess.ExitCode != 0)
                                        throw new Win32Exception(importProcess.ExitCode);
                                    retVal.Add(outFile);
                                }
                                finally
                                {
                                    if (importProcess != null)
                                    {
                                        importProcess.Close();
                                        importProcess.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        #endregion PIAs
    }
}
