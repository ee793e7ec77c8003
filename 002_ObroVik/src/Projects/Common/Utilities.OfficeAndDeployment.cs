/*
 * Probes the registry, the file system and Windows Installer to find which Office host versions,
 * interop assemblies and .NET Framework folders are present, and reads deployment settings from an
 * adxloader.dll.manifest file beside a module's assembly. The registry probes share one pattern:
 * open the ClassesRoot TypeLib\{id} key through OBDELIXRegistry, walk its version subkeys, read
 * the default value under 0\win32 or 0\win64 and test that the named file exists.
 * GetInstalledHostDirectories feeds GetLatestExePath, which calls GetFileVersion for each
 * directory and keeps the highest four-part version. The manifest readers each load the file
 * afresh with no XML resolver and look only at the first element with the relevant name, while
 * ParseFilePathTemplate expands a folder token in a log directory into a real path. Several probes
 * swallow exceptions and report false or an empty result, while others, including the manifest
 * readers, let them reach the caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Security.Policy;

namespace ObroVik.Projects.Common
{
    internal partial class Utilities : MarshalByRefObject, IDisposable
    {
        #region Shared module methods

        /// <summary>
        /// Builds a list of int Excel major versions from two sources. The first is the version
        /// subkeys of the typeLibID type library, each kept only when its registered win32 or win64
        /// file exists. The second is the ActivatableClasses\Package subkeys whose names start with
        /// the Excel desktop package prefix. Each entry is a plain major version. With
        /// detectArchitecture, each entry is instead a packed value whose high 16 bits hold 64 for
        /// a 64-bit build, or NORMAL_PRIORITY_CLASS otherwise, and whose low 16 bits hold the
        /// version. No duplicates are removed, so one install can appear from both sources.
        /// </summary>
        public static System.Collections.ArrayList GetInstalledExcelVersions(bool detectArchitecture)
        {
            string tlbPath = string.Empty;
            string version;
            System.Collections.ArrayList installedVersions = new ArrayList();
            // The name stored under this type library's version keys is treated as an Excel object
            // library name, as the string edits below show.
            const string typeLibID = "{00020813-0000-0000-C000-000000000046}";
            try
            {

                // Each level tests CurrentKey for null, so a missing key is skipped rather than
                // read.
                using (OBDELIXRegistry tlbKey = OBDELIXRegistry.ClassesRoot.OpenKey("TypeLib\\" + typeLibID, false))
                {
                    if (tlbKey.CurrentKey != null)
                    {
                        string[] versions = tlbKey.CurrentKey.GetSubKeyNames();
                        for (int i = 0; i < versions.Length; i++)
                        {
                            // win32 is tried before win64, and the first one that names an
                            // existing file settles that version key.
                            string[] architectures = new string[2] { "win32", "win64" };
                            for (int i2 = 0; i2 < architectures.Length; i2++)
                            {
                                using (OBDELIXRegistry pathKey = OBDELIXRegistry.OpenSubKey(tlbKey, versions[i] + "\\0\\" + architectures[i2], false))
                                {
                                    if (pathKey.CurrentKey != null)
                                    {
                                        // The default (unnamed) value holds the registered file
                                        // path; an absent value reads as an empty string and that
                                        // architecture is skipped.
                                        tlbPath = (string)pathKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                        if (tlbPath != string.Empty && File.Exists(tlbPath))
                                        {
                                            // Setting i2 to the array length ends the architecture
                                            // loop after this pass, so each version key
                                            // contributes at most one entry even when both win32
                                            // and win64 files exist.
                                            i2 = architectures.Length;
                                            using (OBDELIXRegistry nameKey = OBDELIXRegistry.OpenSubKey(tlbKey, versions[i], false))
                                            {
                                                if (nameKey.CurrentKey != null)
                                                {
                                                    // The version key's default value is the library's
                                                    // display name; a nameless 1.9 key is given the 16.0
                                                    // name so it still yields a version.
                                                    version = (string)nameKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                                    if (string.IsNullOrEmpty(version) && versions[i] == "1.9")
                                                        version = "Microsoft Excel 16.0 Object Library";

                                                    // Stripping the product words leaves only the
                                                    // number: "Microsoft Excel 16.0 Object Library"
                                                    // becomes "16.0" after Trim.
                                                    version = version.Replace("Microsoft Excel", string.Empty);
                                                    version = version.Replace("Object Library", string.Empty);
                                                    version = version.Trim();

                                                    if (!string.IsNullOrEmpty(version))
                                                    {
                                                        int versionInt = 0;
                                                        // A bare major such as "9" gets ".0" appended so the
                                                        // split below always has a numeric first part; the
                                                        // invariant decimal separator is a dot.
                                                        if (IndexOfOBDELIXString(version, NumberFormatInfo.InvariantInfo.NumberDecimalSeparator) == -1)
                                                        {
                                                            version = version + NumberFormatInfo.InvariantInfo.NumberDecimalSeparator + "0";
                                                        }

                                                        string[] strVersion = version.Split(NumberFormatInfo.InvariantInfo.NumberDecimalSeparator[0]);
                                                        try
                                                        {
                                                            // A non-numeric first part throws, the exception is
                                                            // ignored, and versionInt stays 0, which the check
                                                            // below then drops.
                                                            versionInt = Convert.ToInt32(strVersion[0]);
                                                        }
                                                        catch { }

                                                        // Only majors of 9 or above are recorded; everything
                                                        // else, including failed parses, is ignored.
                                                        if (versionInt >= 9)
                                                        {
                                                            if (detectArchitecture)
                                                            {
                                                                // x64 starts as the NORMAL_PRIORITY_CLASS constant
                                                                // and becomes 64 only when the binary-type check
                                                                // below reports a 64-bit image.
                                                                int x64 = NORMAL_PRIORITY_CLASS;
                                                                // excel.exe is looked for in the same folder as the
                                                                // registered type library file.
                                                                string excelExe = Path.Combine(Path.GetDirectoryName(tlbPath), "excel.exe");
                                                                // Found whatever the case of its name, as on Windows (an
                                                                // installed Excel's file is EXCEL.EXE).
                                                                if (Array.Exists(Directory.GetFiles(Path.GetDirectoryName(excelExe)), f => CompareOBDELIXStrings(Path.GetFileName(f), "excel.exe")))
                                                                {
                                                                    uint binaryType = UInt32.MaxValue;
                                                                    // GetBinaryType returns false for a file it cannot
                                                                    // classify, which leaves x64 at its starting value.
                                                                    if (GetBinaryType(excelExe, ref binaryType))
                                                                    {
                                                                        if (binaryType == 6)
                                                                        {
                                                                            // SCS_64BIT_BINARY
                                                                            x64 = 64;
                                                                        }
                                                                    }
                                                                }
                                                                // Operator precedence makes this (x64 << 16) |
                                                                // (versionInt & 0xFFFF). For a 64-bit version 16 it
                                                                // gives 64 * 65536 + 16 = 4194320, and a caller
                                                                // recovers 64 with >> 16 and 16 with & 0xFFFF.
                                                                installedVersions.Add(x64 << 16 | versionInt & 0xFFFF);
                                                            }
                                                            else
                                                                installedVersions.Add(versionInt);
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
                }
                // This second source, package registrations under ActivatableClasses\Package, is
                // scanned even when the type library pass already found entries.
                using (OBDELIXRegistry tlbKey = OBDELIXRegistry.ClassesRoot.OpenKey("ActivatableClasses\\" + "Package", false))
                {
                    if (tlbKey.CurrentKey != null)
                    {
                        string[] keys = tlbKey.CurrentKey.GetSubKeyNames();
                        for (int i = 0; i < keys.Length; i++)
                        {
                            // The package prefix is matched ignoring case.
                            if (keys[i].StartsWith("Microsoft.Office.Desktop.Excel_", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Splitting on '_' needs at least three parts. For a name shaped
                                // like Microsoft.Office.Desktop.Excel_16xyz_x64_rest, part 1
                                // starts with the major digits and part 2 names the architecture.
                                string[] verInfo = keys[i].Split(new char[] { '_' });
                                if (verInfo.Length >= 3 && verInfo[1].Length >= 2)
                                {
                                    int removeVer;
                                    if (detectArchitecture)
                                    {
                                        int x64 = NORMAL_PRIORITY_CLASS;
                                        // Only the exact, case-sensitive text x64 marks a 64-bit
                                        // package; anything else keeps the NORMAL_PRIORITY_CLASS
                                        // marker.
                                        if (verInfo[2] == "x64")
                                            x64 = 64;

                                        // Only the first two characters are parsed, so a two-digit
                                        // major is assumed: "16xyz" gives 16, while a part
                                        // starting with a non-digit fails TryParse and is skipped.
                                        bool found = Int32.TryParse(verInfo[1].Substring(0, 2), out removeVer);
                                        if (found)
                                            installedVersions.Add((x64 << 16) | (removeVer & 0xFFFF));
                                    }
                                    else
                                    {
                                        bool found = Int32.TryParse(verInfo[1].Substring(0, 2), out removeVer);
                                        if (found)
                                            installedVersions.Add(removeVer);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }
            // An exception in either pass ends the scan and returns whatever was collected before
            // it.
            return installedVersions;
        }



        /// <summary>
        /// Returns the folder of the registered type library file for each version subkey of
        /// typeLibID, preferring the win32 entry. Versions whose files are missing add nothing, two
        /// versions sharing a folder add it twice, and any exception returns the list gathered so
        /// far.
        /// </summary>
        public static System.Collections.ArrayList GetInstalledHostDirectories(string typeLibID)
        {
            string tlbPath = string.Empty;
            System.Collections.ArrayList installedPaths = new ArrayList();
            try
            {
                using (OBDELIXRegistry tlbKey = OBDELIXRegistry.ClassesRoot.OpenKey("TypeLib\\" + typeLibID, false))
                {
                    if (tlbKey.CurrentKey != null)
                    {
                        bool found;
                        string[] versions = tlbKey.CurrentKey.GetSubKeyNames();
                        for (int i = 0; i < versions.Length; i++)
                        {
                            // found is reset for each version so the win64 fallback is judged for
                            // each version on its own.
                            found = false;
                            using (OBDELIXRegistry pathKey = OBDELIXRegistry.OpenSubKey(tlbKey, versions[i] + "\\0\\win32", false))
                            {
                                if (pathKey.CurrentKey != null)
                                {
                                    tlbPath = (string)pathKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                    if (tlbPath != string.Empty && File.Exists(tlbPath))
                                    {
                                        found = true;
                                        installedPaths.Add(Path.GetDirectoryName(tlbPath));
                                    }
                                }
                            }

                            // win64 is consulted only when win32 gave no existing file, so each
                            // version adds at most one folder.
                            if (!found)
                            {
                                using (OBDELIXRegistry pathKey = OBDELIXRegistry.OpenSubKey(tlbKey, versions[i] + "\\0\\win64", false))
                                {
                                    if (pathKey.CurrentKey != null)
                                    {
                                        tlbPath = (string)pathKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                        if (tlbPath != string.Empty && File.Exists(tlbPath))
                                        { installedPaths.Add(Path.GetDirectoryName(tlbPath)); }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }

            return installedPaths;
        }



        /// <summary>
        /// Reads the FileVersion string from the file's version resource through the Win32 version
        /// API and parses it into versionInfo. It returns true only when the string splits into
        /// three or four numeric parts. Otherwise, or on any exception, it returns false, and
        /// fields assigned before a failing conversion keep their new values.
        /// </summary>
        public static bool GetFileVersion(string filePath, ref FileVersionInfo versionInfo)
        {
            uint dwDummy = 0;
            // A size of 0 means the file has no version resource or cannot be read, so nothing is
            // allocated and false is returned.
            uint dwFVISize = GetFileVersionInfoSize(filePath, out dwDummy);

            if (dwFVISize != 0)
            {
                IntPtr pVersionInfo = IntPtr.Zero;

                try
                {
                    uint uLen = 0;
                    uint dwBlockSize = 0;
                    IntPtr pBlock = IntPtr.Zero;
                    IntPtr pValue = IntPtr.Zero;

                    // The unmanaged buffer is sized by the call above; the finally block frees it
                    // on every path, including the returns inside the try.
                    pVersionInfo = Marshal.AllocHGlobal((int)dwFVISize);

                    // Get file version information.
                    if (GetFileVersionInfo(filePath, 0, dwFVISize, pVersionInfo))
                    {
                        // Get language info and compute strings keys.
                        if (VerQueryValue(pVersionInfo, @"\VarFileInfo\Translation", out pValue, out dwBlockSize))
                        {
                            // The Translation value is an array of pairs of 16-bit words, language
                            // then code page, and only the first pair is used.
                            ushort wLangID = (ushort)Marshal.ReadInt16(pValue);
                            ushort wCodePage = (ushort)Marshal.ReadInt16(new IntPtr(pValue.ToInt64() + 2));
                            // Each word is formatted as four upper-case hex digits, so language
                            // 0x0001 and code page 0x0002 form the key
                            // \StringFileInfo\00010002\FileVersion.
                            if (VerQueryValue(pVersionInfo, string.Format(@"\StringFileInfo\{0,4:X4}{1,4:X4}\FileVersion", wLangID, wCodePage), out pBlock, out uLen))
                            {
                                string[] sVersions = Marshal.PtrToStringAuto(pBlock).Split(',');
                                if (sVersions.Length < 3)
                                {
                                    sVersions = Marshal.PtrToStringAuto(pBlock).Split('.');
                                }
                                // Three parts leave Revision untouched, four parts set it too, and
                                // any other count falls through to false.
                                if (sVersions.Length == 3)
                                {
                                    versionInfo.Major = Convert.ToInt32(sVersions[0].Trim());
                                    versionInfo.Minor = Convert.ToInt32(sVersions[1].Trim());
                                    versionInfo.Build = Convert.ToInt32(sVersions[2].Trim());
                                    return true;
                                }
                                else if (sVersions.Length == 4)
                                {
                                    versionInfo.Major = Convert.ToInt32(sVersions[0].Trim());
                                    versionInfo.Minor = Convert.ToInt32(sVersions[1].Trim());
                                    versionInfo.Build = Convert.ToInt32(sVersions[2].Trim());
                                    versionInfo.Revision = Convert.ToInt32(sVersions[3].Trim());
                                    return true;
                                }
                            }
                        }

                    }
                }
                catch
                {
                }
                finally
                {
                    if (pVersionInfo != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pVersionInfo);
                    }
                }
            }

            return false;
        }




        /// <summary>
        /// Finds, among the directories from GetInstalledHostDirectories, the one whose exeName
        /// file has the highest version. Versions are compared as major, then minor, build and
        /// revision. It returns that file's full path, or an empty string when no directory beats
        /// version 0.0.0.0.
        /// </summary>
        public static string GetLatestExePath(string typeLibID, string exeName)
        {
            System.Collections.ArrayList hostPaths = Utilities.GetInstalledHostDirectories(typeLibID);
            if (hostPaths.Count > 0)
            {
                int indOfLatest = -1;
                // One FileVersionInfo receives each directory's version in turn, and the running
                // best starts at 0.0.0.0.
                Utilities.FileVersionInfo verInfo = new Utilities.FileVersionInfo();
                int major = 0;
                int minor = 0;
                int build = 0;
                int revision = 0;

                for (int i = 0; i < hostPaths.Count; i++)
                {
                    Utilities.GetFileVersion(Path.Combine((string)hostPaths[i], exeName), ref verInfo);
                    if (major < verInfo.Major)
                        indOfLatest = i;
                    else if (major == verInfo.Major)
                    {
                        if (minor < verInfo.Minor)
                            indOfLatest = i;
                        else if (minor == verInfo.Minor)
                        {
                            if (build < verInfo.Build)
                                indOfLatest = i;
                            else if (build == verInfo.Build)
                            {
                                if (revision < verInfo.Revision)
                                    indOfLatest = i;
                            }
                        }
                    }
                    // The best-so-far numbers are copied only when this directory has just won,
                    // which keeps them in step with indOfLatest.
                    if (indOfLatest == i)
                    {
                        major = verInfo.Major;
                        minor = verInfo.Minor;
                        build = verInfo.Build;
                        revision = verInfo.Revision;
                    }
                }
                // indOfLatest stays -1 only when no directory's version rose above 0.0.0.0.
                if (indOfLatest != -1)
                    return Path.Combine((string)hostPaths[indOfLatest], exeName);
            }

            return String.Empty;
        }

        /// <summary>
        /// Maps each of twelve OBDELIXHostApplication host constants to a fixed index, from 1 for
        /// OfficeExcel to 12 for OfficeOneNote; any other value gives 0.
        /// </summary>
        public static int IndexOfApp(int host)
        {
            switch (host)
            {
                case OBDELIXHostApplication.OfficeExcel:
                    return 1;
                case OBDELIXHostApplication.OfficeWord:
                    return 2;
                case OBDELIXHostApplication.OfficePowerPoint:
                    return 3;
                case OBDELIXHostApplication.OfficeFrontPage:
                    return 4;
                case OBDELIXHostApplication.OfficeOutlook:
                    return 5;
                case OBDELIXHostApplication.OfficeAccess:
                    return 6;
                case OBDELIXHostApplication.OfficePublisher:
                    return 7;
                case OBDELIXHostApplication.OfficeProject:
                    return 8;
                case OBDELIXHostApplication.OfficeInfoPath:
                    return 9;
                case OBDELIXHostApplication.OfficeVisio:
                    return 10;
                case OBDELIXHostApplication.OfficeSharePointDesigner:
                    return 11;
                case OBDELIXHostApplication.OfficeOneNote:
                    return 12;
                default:
                    return 0;
            }
        }


        /// <summary>
        /// Scans the version subkeys of typeLibID and stops at the first version whose registered
        /// file exists. The file is the win32 entry, or the win64 entry when no win32 key exists.
        /// It then stores that file's full path in tlbPath and returns true. tlbPath is left
        /// unchanged whenever false is returned, and an empty typeLibID returns false without
        /// touching the registry.
        /// </summary>
        public static bool IsValidHostInstalled(string typeLibID, ref string tlbPath)
        {
            string path = string.Empty;
            try
            {
                path = string.Empty;
                if (typeLibID != string.Empty)
                {
                    using (OBDELIXRegistry tlbKey = OBDELIXRegistry.ClassesRoot.OpenKey("TypeLib\\" + typeLibID, false))
                    {
                        if (tlbKey.CurrentKey != null)
                        {
                            string[] versions = tlbKey.CurrentKey.GetSubKeyNames();
                            for (int i = 0; i < versions.Length; i++)
                            {
                                // 1,0
                                if (versions[i].IndexOf(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator) == -1)
                                    versions[i] = versions[i] + CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator + "0";
                                // The subkey opened is the name after the ".0" step above, so a
                                // key named "1" is looked up as "1.0".
                                using (OBDELIXRegistry nameKey = OBDELIXRegistry.OpenSubKey(tlbKey, versions[i], false))
                                {
                                    if (nameKey.CurrentKey != null)
                                    {
                                        using (OBDELIXRegistry pathKey = OBDELIXRegistry.OpenSubKey(nameKey, "0\\win32", false))
                                        {
                                            // win64 is consulted only when the win32 key is
                                            // absent, not when it exists but names a missing file.
                                            if (pathKey.CurrentKey != null)
                                            {
                                                path = (string)pathKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                                // Path.GetFullPath throws on an empty value; that
                                                // and any other exception reach the outer catch,
                                                // which ends the whole scan with false.
                                                path = Path.GetFullPath(path);
                                            }
                                            else
                                            {
                                                using (OBDELIXRegistry pathKey64 = OBDELIXRegistry.OpenSubKey(nameKey, "0\\win64", false))
                                                {
                                                    if (pathKey64.CurrentKey != null)
                                                    {
                                                        path = (string)pathKey64.CurrentKey.GetValue(string.Empty, string.Empty);
                                                        path = Path.GetFullPath(path);
                                                    }
                                                }
                                            }
                                        }
                                        if (File.Exists(path))
                                        {
                                            tlbPath = path;
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Runs the same version scan as IsValidHostInstalled but only reports whether some
        /// version's registered file exists, without returning its path.
        /// </summary>
        public static bool IsMSAppInstalled(string typeLibID)
        {
            string tlbPath = string.Empty;
            try
            {
                if (typeLibID != string.Empty)
                {
                    using (OBDELIXRegistry tlbKey = OBDELIXRegistry.ClassesRoot.OpenKey("TypeLib\\" + typeLibID, false))
                    {
                        if (tlbKey.CurrentKey != null)
                        {
                            string[] versions = tlbKey.CurrentKey.GetSubKeyNames();
                            for (int i = 0; i < versions.Length; i++)
                            {
                                // 1,0
                                if (versions[i].IndexOf(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator) == -1)
                                    versions[i] = versions[i] + CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator + "0";
                                using (OBDELIXRegistry nameKey = OBDELIXRegistry.OpenSubKey(tlbKey, versions[i], false))
                                {
                                    if (nameKey.CurrentKey != null)
                                    {
                                        using (OBDELIXRegistry pathKey = OBDELIXRegistry.OpenSubKey(nameKey, "0\\win32", false))
                                        {
                                            if (pathKey.CurrentKey != null)
                                            {
                                                tlbPath = (string)pathKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                                tlbPath = Path.GetFullPath(tlbPath);
                                            }
                                            else
                                            {
                                                using (OBDELIXRegistry pathKey64 = OBDELIXRegistry.OpenSubKey(nameKey, "0\\win64", false))
                                                {
                                                    if (pathKey64.CurrentKey != null)
                                                    {
                                                        tlbPath = (string)pathKey64.CurrentKey.GetValue(string.Empty, string.Empty);
                                                        tlbPath = Path.GetFullPath(tlbPath);
                                                    }
                                                }
                                            }
                                        }
                                        if (File.Exists(tlbPath))
                                            return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// Looks under HKEY_LOCAL_MACHINE at vsRootKey plus \Packages\{package id} and returns true
        /// only when that key has a non-empty ProductVersion value. There is no catch here, so
        /// registry errors, or a ProductVersion that is not a string, surface as exceptions.
        /// </summary>
        public static bool IsADXNETInstalled(string vsRootKey)
        {
            string appKey = vsRootKey + @"\Packages\{5F3E14E2-C83A-47D7-9679-ACD08147E061}";

            // OpenSubKey returns null for a missing key, and a using statement accepts null, so
            // the null test below is what guards the read.
            using (RegistryKey nk = Registry.LocalMachine.OpenSubKey(appKey, false))
            {
                if (nk != null)
                {
                    string val = (string)nk.GetValue("ProductVersion", string.Empty);
                    return !string.IsNullOrEmpty(val);
                }
            }

            return false;
        }

        /// <summary>
        /// Checks one given version of a fixed type library by opening that version subkey exactly
        /// as passed, with no ".0" step. It reads the win32 file path, or the win64 path when the
        /// win32 key is absent, and returns whether the file exists. With no catch, an empty path
        /// value makes Path.GetFullPath throw to the caller.
        /// </summary>
        public static bool IsOfficeInstalled(string tlbVersion)
        {
            string tlbPath = string.Empty;
            using (OBDELIXRegistry tlbKey = OBDELIXRegistry.ClassesRoot.OpenKey("TypeLib\\" + "{2DF8D04C-5BFA-101B-BDE5-00AA0044DE52}", false))
            {
                if (tlbKey.CurrentKey != null)
                {
                    using (OBDELIXRegistry nameKey = OBDELIXRegistry.OpenSubKey(tlbKey, tlbVersion, false))
                    {
                        if (nameKey.CurrentKey != null)
                        {
                            using (OBDELIXRegistry pathKey = OBDELIXRegistry.OpenSubKey(nameKey, "0\\win32", false))
                            {
                                if (pathKey.CurrentKey != null)
                                {
                                    tlbPath = (string)pathKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                    tlbPath = Path.GetFullPath(tlbPath);
                                }
                                else
                                {
                                    using (OBDELIXRegistry pathKey64 = OBDELIXRegistry.OpenSubKey(nameKey, "0\\win64", false))
                                    {
                                        if (pathKey64.CurrentKey != null)
                                        {
                                            tlbPath = (string)pathKey64.CurrentKey.GetValue(string.Empty, string.Empty);
                                            tlbPath = Path.GetFullPath(tlbPath);
                                        }
                                    }
                                }
                            }
                            if (File.Exists(tlbPath))
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks for the version subkey of typeLibID equal to tlbVersion after the ".0" step, so
        /// tlbVersion must be in major.minor form such as "1.0". At that key it reads
        /// PrimaryInteropAssemblyName and returns true when Assembly.ReflectionOnlyLoad can load
        /// that name. A missing name or a load failure gives false.
        /// </summary>
        public static bool IsPIAInstalled(string typeLibID, string tlbVersion)
        {
            if (typeLibID != string.Empty)
            {
                using (OBDELIXRegistry tlbKey = OBDELIXRegistry.ClassesRoot.OpenKey("TypeLib\\" + typeLibID, false))
                {
                    if (tlbKey.CurrentKey != null)
                    {
                        string[] versions = tlbKey.CurrentKey.GetSubKeyNames();
                        for (int i = 0; i < versions.Length; i++)
                        {
                            // 1,0
                            if (versions[i].IndexOf(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator) == -1)
                                versions[i] = versions[i] + CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator + "0";

                            // The comparison is exact and case-sensitive against the normalised
                            // version name.
                            if (versions[i] == tlbVersion)
                            {
                                using (OBDELIXRegistry nameKey = OBDELIXRegistry.OpenSubKey(tlbKey, versions[i], false))
                                {
                                    if (nameKey.CurrentKey != null)
                                    {
                                        // An absent PrimaryInteropAssemblyName value reads as an
                                        // empty string and leads to false.
                                        string piaName = (string)nameKey.CurrentKey.GetValue("PrimaryInteropAssemblyName", string.Empty);
                                        if (!string.IsNullOrEmpty(piaName))
                                        {
                                            try
                                            {
                                                // ReflectionOnlyLoad loads into the reflection-only
                                                // context of the current application domain and
                                                // throws, rather than returning null, when the
                                                // assembly cannot be found; the catch turns that
                                                // into false.
                                                return Assembly.ReflectionOnlyLoad(piaName) != null;
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    // The first matching version decides the result, and later
                                    // version keys are not examined.
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        #region Framework publics
        /// <summary>
        /// Reads the InstallRoot path from HKLM\SOFTWARE\Microsoft\.NETFramework and returns the
        /// bare names, not full paths, of its subfolders that match v?.* and contain
        /// CONFIG\machine.config. A missing key or empty InstallRoot gives an empty list, and any
        /// exception returns the list gathered so far.
        /// </summary>
        public static System.Collections.ArrayList GetFrameworkVersions()
        {
            System.Collections.ArrayList fwVers = new ArrayList();
            try
            {
                string[] subDirectories;
                using (OBDELIXRegistry frameworkKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false))
                {
                    if ((frameworkKey.CurrentKey != null))
                    {
                        string frameworkRootPath = (string)frameworkKey.CurrentKey.GetValue("InstallRoot", string.Empty);
                        if (frameworkRootPath != string.Empty)
                        {
                            subDirectories = Directory.GetDirectories(frameworkRootPath, "v?.*");
                            for (int i = 0; i < subDirectories.Length; i++)
                            {
                                if (File.Exists(Path.Combine(subDirectories[i], "CONFIG\\machine.config")))
                                {
                                    fwVers.Add(Path.GetFileName(subDirectories[i]));
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }
            return fwVers;
        }

        /// <summary>
        /// Builds the Microsoft.NET folder beside the system folder. With a system folder of
        /// C:\Windows\System32, the result is C:\Windows\Microsoft.NET\, with the "..\" resolved by
        /// GetFullPath and the trailing separator kept.
        /// </summary>
        public static string GetRootFrameworkFolder()
        {
            return Path.GetFullPath(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "..\\"), "Microsoft.NET\\"));
        }

        #region FW2.0 or better
        /// <summary>
        /// Returns the integer before the first separator of hostVersion: "16.0" gives 16, and in a
        /// culture that uses commas, "16,0" gives 16. A string with neither separator, a null
        /// string, or an empty or non-numeric prefix throws inside the try and yields 0.
        /// </summary>
        internal static int GetMajorHostVersion(string hostVersion)
        {
            int ver = 0;
            try
            {
                // '.' is tried first whatever the culture, so the culture separator matters only
                // for strings with no dot.
                int idx = hostVersion.IndexOf('.');
                if (idx < 0)
                    idx = hostVersion.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                ver = Convert.ToInt32(hostVersion.Substring(0, idx));
            }
            catch
            { }
            return ver;
        }
        #endregion

        #endregion

        /// <summary>
        /// Resolves the folder of the module's assembly from its CodeBase via
        /// GetLocalPathFromCodeBase and applies the directory overload; the other object overloads
        /// below use the same step.
        /// </summary>
        public static bool IsNetworkDeployed(object module)
        {
            return IsNetworkDeployed(Path.GetDirectoryName(GetLocalPathFromCodeBase(module.GetType().Assembly.CodeBase)));
        }

        /// <summary>
        /// Returns true when adxloader.dll.manifest exists in appDir and the first element named by
        /// installerAttributeName has an installationUrl child element. The file is read without an
        /// XmlResolver, so external references in it are not fetched. The reader is closed even
        /// when loading fails, but malformed XML is not caught and throws to the caller.
        /// </summary>
        public static bool IsNetworkDeployed(string appDir)
        {
            string machineConfig = Path.Combine(appDir, "adxloader.dll.manifest");
            if (File.Exists(machineConfig))
            {
                XmlDocument rxConfig = new XmlDocument();
                XmlTextReader rxReader = null;
                try
                {
                    rxReader = new XmlTextReader(machineConfig);
                    rxReader.XmlResolver = null;
                    rxConfig.Load(rxReader);
                }
                finally
                {
                    if (rxReader != null)
                        rxReader.Close();
                }
                XmlNodeList appListUpd = rxConfig.GetElementsByTagName(installerAttributeName);
                if (appListUpd.Count > 0)
                {
                    // The node indexer returns the first child element with that name, or null
                    // when there is none; the element's content is not checked.
                    XmlElement appConf = (XmlElement)appListUpd[0]["installationUrl"];
                    if (appConf != null)
                        return true;
                }
            }
            return false;
        }

        public static bool IsAutoUpdateEnabled(object module)
        {
            return IsAutoUpdateEnabled(Path.GetDirectoryName(GetLocalPathFromCodeBase(module.GetType().Assembly.CodeBase)));
        }

        /// <summary>
        /// Returns true only when the installer element has an installationUrl child and an
        /// autoUpdateEnabled child whose first child node's value is "true" in any letter case. If
        /// that first child is an element rather than text, its Value is null and the result is
        /// false.
        /// </summary>
        public static bool IsAutoUpdateEnabled(string appDir)
        {
            string machineConfig = Path.Combine(appDir, "adxloader.dll.manifest");
            if (File.Exists(machineConfig))
            {
                XmlDocument rxConfig = new XmlDocument();
                XmlTextReader rxReader = null;
                try
                {
                    rxReader = new XmlTextReader(machineConfig);
                    rxReader.XmlResolver = null;
                    rxConfig.Load(rxReader);
                }
                finally
                {
                    if (rxReader != null)
                        rxReader.Close();
                }
                // The same first installer element is used as in IsNetworkDeployed, so a manifest
                // without installationUrl reports auto-update off whatever autoUpdateEnabled says.
                XmlNodeList appListUpd = rxConfig.GetElementsByTagName(installerAttributeName);
                if (appListUpd.Count > 0)
                {
                    XmlNode appNode = appListUpd[0];
                    XmlElement appConf = (XmlElement)appNode["installationUrl"];
                    if (appConf != null)
                    {
                        appConf = (XmlElement)appNode["autoUpdateEnabled"];
                        if (appConf != null && appConf.FirstChild != null && appConf.FirstChild.Value != null)
                        {
                            return appConf.FirstChild.Value.Equals("true", StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }
            }
            return false;
        }

        public static bool IsLoaderLogEnabled(object module)
        {
            return IsLoaderLogEnabled(Path.GetDirectoryName(GetLocalPathFromCodeBase(module.GetType().Assembly.CodeBase)));
        }

        /// <summary>
        /// Reads the generateLogFile attribute of the first loaderSettings element. Only the exact
        /// lower-case text "true" enables the log, so "True" gives false, unlike the
        /// case-insensitive checks elsewhere in this file.
        /// </summary>
        public static bool IsLoaderLogEnabled(string appDir)
        {
            string machineConfig = Path.Combine(appDir, "adxloader.dll.manifest");
            if (File.Exists(machineConfig))
            {
                XmlDocument rxConfig = new XmlDocument();
                XmlTextReader rxReader = null;
                try
                {
                    rxReader = new XmlTextReader(machineConfig);
                    rxReader.XmlResolver = null;
                    rxConfig.Load(rxReader);
                }
                finally
                {
                    if (rxReader != null)
                        rxReader.Close();
                }
                XmlNodeList appListUpd = rxConfig.GetElementsByTagName("loaderSettings");
                if (appListUpd.Count > 0)
                {
                    XmlAttribute appConf = appListUpd[0].Attributes["generateLogFile"];
                    if (appConf != null)
                    {
                        return appConf.Value == "true";
                    }
                }
            }
            return false;
        }

        public static string GetLoaderLogLocation(object module)
        {
            return GetLoaderLogLocation(Path.GetDirectoryName(GetLocalPathFromCodeBase(module.GetType().Assembly.CodeBase)));
        }

        /// <summary>
        /// Returns the value of the first child node of the logFileLocation element under the first
        /// loaderSettings element. A missing file or element gives an empty string. When that first
        /// child is an element rather than text, its Value is null and null is returned.
        /// </summary>
        public static string GetLoaderLogLocation(string appDir)
        {
            string machineConfig = Path.Combine(appDir, "adxloader.dll.manifest");
            if (File.Exists(machineConfig))
            {
                XmlDocument rxConfig = new XmlDocument();
                XmlTextReader rxReader = null;
                try
                {
                    rxReader = new XmlTextReader(machineConfig);
                    rxReader.XmlResolver = null;
                    rxConfig.Load(rxReader);
                }
                finally
                {
                    if (rxReader != null)
                        rxReader.Close();
                }
                // Only the first loaderSettings element is read, and later ones are ignored.
                XmlNodeList appListUpd = rxConfig.GetElementsByTagName("loaderSettings");
                if (appListUpd.Count > 0)
                {
                    XmlNode loaderNode = appListUpd[0];
                    if (loaderNode.HasChildNodes)
                    {
                        XmlNode logPathNode = loaderNode["logFileLocation"];
                        if (logPathNode != null && logPathNode.FirstChild != null)
                        {
                            return logPathNode.FirstChild.Value;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Expands a log directory that may hold one folder token into a full file path. The token
        /// starts at the first of &lt; % [ $ and ends at the first of &gt; % ] $ ) after it, and
        /// any '(' inside is dropped. So "$(Temp)\x" gives token Temp and sub-path x, and
        /// "[LocalAppDataFolder]\Logs" gives the local application data folder plus Logs. Text
        /// before the opening character is discarded.
        /// </summary>
        public static string ParseFilePathTemplate(string logDir, string logFileName, string additionalSubDir)
        {
            string logPath = string.Empty;
            int i = logDir.IndexOfAny(new char[] { '<', '%', '[', '$' });
            if (i >= 0)
            {
                string specialFolder = logDir.Substring(i + 1);
                i = specialFolder.IndexOfAny(new char[] { '>', '%', ']', '$', ')' });
                if (i >= 0)
                {
                    string subPath = string.Empty;
                    string partialPath = string.Empty;

                    // IndexOfAny never returns an index past the end, so this test holds whenever
                    // a closing character was found; a token at the very end leaves subPath empty.
                    if (i < specialFolder.Length)
                    {
                        subPath = specialFolder.Substring(i + 1);
                        // One leading backslash is removed so that Path.Combine below does not
                        // treat the sub-path as rooted and discard the expanded folder.
                        if (subPath.StartsWith(@"\"))
                            subPath = subPath.Substring(@"\".Length);
                    }
                    specialFolder = specialFolder.Substring(0, i);
                    specialFolder = specialFolder.Replace("(", string.Empty);
                    // Token names are compared ignoring case; an unlisted name leaves partialPath
                    // empty, and the raw template is then used by the fallback at the end.
                    if (specialFolder.Equals("ProgramFilesX64Folder", StringComparison.OrdinalIgnoreCase))
                    {
                        // Removing " (x86)" turns the Program Files path a 32-bit process sees
                        // into the 64-bit one, so C:\Program Files (x86) becomes C:\Program Files;
                        // a path without it is kept as is.
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        if (partialPath.IndexOf(" (x86)") > 0)
                            partialPath = partialPath.Replace(" (x86)", string.Empty);
                    }
                    else if (specialFolder.Equals("RoamingAppDataFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    else if (specialFolder.Equals("DesktopFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    else if (specialFolder.Equals("PersonalFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    else if (specialFolder.Equals("InternetCacheFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                    else if (specialFolder.Equals("LocalAppDataFolder", StringComparison.OrdinalIgnoreCase) || specialFolder.Equals("AppDataFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    else if (specialFolder.Equals("DocumentsFolder", StringComparison.OrdinalIgnoreCase) || specialFolder.Equals("MyDocumentsFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    else if (specialFolder.Equals("ProfileFolder", StringComparison.OrdinalIgnoreCase) || specialFolder.Equals("UserProfileFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    else if (specialFolder.Equals("ProgramFilesFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    else if (specialFolder.Equals("CommonProgramDataFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    else if (specialFolder.Equals("PublicDesktopFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    else if (specialFolder.Equals("ProgramFilesX64CommonFolder", StringComparison.OrdinalIgnoreCase))
                    {
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                        if (partialPath.IndexOf(" (x86)") > 0)
                            partialPath = partialPath.Replace(" (x86)", string.Empty);
                    }
                    else if (specialFolder.Equals("ProgramFilesCommonFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                    else if (specialFolder.Equals("Temp", StringComparison.OrdinalIgnoreCase) || specialFolder.Equals("TempFolder", StringComparison.OrdinalIgnoreCase))
                        partialPath = Path.GetTempPath();

                    // The result is laid out as folder\subPath\additionalSubDir\logFileName, with
                    // the additionalSubDir level left out when it is null or empty.
                    if (!string.IsNullOrEmpty(partialPath))
                    {
                        partialPath = Path.Combine(partialPath, subPath);
                        logPath = Path.Combine(partialPath, string.IsNullOrEmpty(additionalSubDir) ? logFileName : additionalSubDir + "\\" + logFileName);
                    }
                }
            }
            else if (!Path.IsPathRooted(logDir))
            {
                // A relative directory with no token is taken relative to the folder of the
                // running executable from Application.ExecutablePath; this branch ignores
                // additionalSubDir.
                logPath = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), logDir);
                logPath = Path.Combine(logPath, logFileName);
            }
            // This fallback covers a rooted directory without a token, or a token that could not
            // be expanded: logDir is combined as given, with additionalSubDir when present.
            if (string.IsNullOrEmpty(logPath))
                logPath = Path.Combine(logDir, string.IsNullOrEmpty(additionalSubDir) ? logFileName : additionalSubDir + "\\" + logFileName);
            return logPath;
        }

        /// <summary>
        /// Reads the deployment settings from adxloader.dll.manifest in the folder of the module's
        /// assembly by delegating to the file overload.
        /// </summary>
        public static bool GetDeploymentProperties(object module, out string application, out string url, out string language, out string version, out string productCode, out string appId, out bool autoUpdates, out bool updaterAutoDownload, out bool silentUpdates, out string appDataDir)
        {
            return GetDeploymentProperties(Path.Combine(Path.GetDirectoryName(GetLocalPathFromCodeBase(module.GetType().Assembly.CodeBase)), "adxloader.dll.manifest"), out application, out url, out language, out version, out productCode, out appId, out autoUpdates, out updaterAutoDownload, out silentUpdates, out appDataDir);
        }

        /// <summary>
        /// Fills the out values from the first installer element of the manifest. It returns true
        /// only when every element in the chain from application through appDataDirectory is
        /// present. id and autoUpdateEnabled are optional. The rest are read in a fixed nesting:
        /// installationUrl, language, version, productCode, updaterAutoDownload, silent,
        /// appDataDirectory. One missing element stops the reading, so later outputs keep their
        /// defaults while earlier ones keep the values already read.
        /// </summary>
        public static bool GetDeploymentProperties(string manifestFile, out string application, out string url, out string language, out string version, out string productCode, out string appId, out bool autoUpdates, out bool updaterAutoDownload, out bool silentUpdates, out string appDataDir)
        {
            application = string.Empty;
            url = string.Empty;
            language = string.Empty;
            version = string.Empty;
            productCode = string.Empty;
            appId = string.Empty;
            autoUpdates = false;
            // updaterAutoDownload defaults to true and below turns false only on the text "false"
            // in any case; any other value, or a missing element, keeps it true.
            updaterAutoDownload = true;
            silentUpdates = false;
            appDataDir = string.Empty;

            // A missing file returns false with all the defaults above; a malformed one throws
            // from Load after the reader is closed.
            if (File.Exists(manifestFile))
            {
                XmlDocument machineConfigDocument = new XmlDocument();
                XmlTextReader manifestReader = null;
                try
                {
                    manifestReader = new XmlTextReader(manifestFile);
                    manifestReader.XmlResolver = null;
                    machineConfigDocument.Load(manifestReader);
                }
                finally
                {
                    if (manifestReader != null)
                        manifestReader.Close();
                }
                XmlNodeList appListUpd = machineConfigDocument.GetElementsByTagName(installerAttributeName);
                if (appListUpd.Count > 0)
                {
                    XmlNode appNode = appListUpd[0];
                    // Without an application element nothing else is read, and every output keeps
                    // its default.
                    XmlElement appConf = (XmlElement)appNode["application"];
                    if (appConf != null && appConf.FirstChild != null)
                    {
                        application = appConf.FirstChild.InnerText;
                        appConf = (XmlElement)appNode["id"];
                        if (appConf != null && appConf.FirstChild != null)
                        {
                            appId = appConf.FirstChild.InnerText;
                        }
                        appConf = (XmlElement)appNode["autoUpdateEnabled"];
                        if (appConf != null && appConf.FirstChild != null)
                        {
                            // autoUpdateEnabled is read before installationUrl is checked, so it
                            // can come back true even when the method returns false.
                            autoUpdates = appConf.FirstChild.InnerText.Equals("true", StringComparison.OrdinalIgnoreCase);
                        }
                        appConf = (XmlElement)appNode["installationUrl"];
                        if (appConf != null && appConf.FirstChild != null)
                        {
                            url = appConf.FirstChild.InnerText;

                            appConf = (XmlElement)appNode["language"];
                            if (appConf != null && appConf.FirstChild != null)
                            {
                                language = appConf.FirstChild.InnerText;

                                appConf = (XmlElement)appNode["version"];
                                if (appConf != null && appConf.FirstChild != null)
                                {
                                    version = appConf.FirstChild.InnerText;

                                    appConf = (XmlElement)appNode["productCode"];
                                    if (appConf != null && appConf.FirstChild != null)
                                    {
                                        productCode = appConf.FirstChild.InnerText;

                                        appConf = (XmlElement)appNode["updaterAutoDownload"];
                                        if (appConf != null && appConf.FirstChild != null)
                                        {
                                            updaterAutoDownload = !appConf.FirstChild.InnerText.Equals("false", StringComparison.OrdinalIgnoreCase);

                                            appConf = (XmlElement)appNode["silent"];
                                            if (appConf != null && appConf.FirstChild != null)
                                            {
                                                silentUpdates = appConf.FirstChild.InnerText.Equals("true", StringComparison.OrdinalIgnoreCase);

                                                appConf = (XmlElement)appNode["appDataDirectory"];
                                                if (appConf != null && appConf.FirstChild != null)
                                                {
                                                    appDataDir = appConf.FirstChild.InnerText;
                                                    return true;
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
            return false;
        }

        /// <summary>
        /// Asks Windows Installer for the VersionString property of productCode and treats a
        /// successful call as proof of installation. The buffer holds 255 characters plus one, and
        /// lngValueSize passes that capacity in and receives the length back. Any other result
        /// code, including one for an unknown product, gives false.
        /// </summary>
        private static bool IsProductInstalled(string productCode)
        {
            uint lngValueSize = 0xFF;
            System.Text.StringBuilder value = new System.Text.StringBuilder((int)lngValueSize + 1);
            if (MsiGetProductInfo(productCode, "VersionString", value, ref lngValueSize) == MsiError.ERROR_SUCCESS)
                return true;
            return false;
        }

        /// <summary>
        /// Resolves the folder of the module's assembly and passes it, with the elevated flag by
        /// reference, to the overload that takes a directory.
        /// </summary>
        private static string GetProductCode(object module, ref bool elevated)
        {
            return GetProductCode(Path.GetDirectoryName(GetLocalPathFromCodeBase(module.GetType().Assembly.CodeBase)), ref elevated);
        }

        #endregion
    }
}
