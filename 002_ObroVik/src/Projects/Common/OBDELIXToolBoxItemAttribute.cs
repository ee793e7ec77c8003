/*
 * Selects which toolbox bitmap a designer class shows. The third constructor picks one icon
 * resource name from a list before the base constructor runs. It matches each name's last
 * dash-separated part against the Visual Studio version of the host process. Versions 12 to 17 are
 * all treated as 11.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
namespace ObroVik.Projects.Common
{
    [AttributeUsage(AttributeTargets.Class)]
    internal class OBDELIXToolBoxItemAttribute : ToolboxBitmapAttribute
    {
        public OBDELIXToolBoxItemAttribute(string imageFile) : base(imageFile) { }
        public OBDELIXToolBoxItemAttribute(Type t) : base(t) { }
        public OBDELIXToolBoxItemAttribute(Type T, string[] iconNames) : base(T, SelectIconName(iconNames)) { }

        /// <summary>
        /// Returns the main module's major file version only when the helper reports "devenv" at
        /// position 0 of the module name. In any other case, or if reading the process throws, it
        /// falls back to "8".
        /// </summary>
        private static string GetDTEVersion()
        {
            try
            {
                ProcessModule pm = Process.GetCurrentProcess().MainModule;
                if (pm != null && Utilities.IndexOfOBDELIXString(pm.ModuleName, "devenv") == 0)
                    return pm.FileVersionInfo.FileMajorPart.ToString();
            }
            catch
            {
            }

            return "8";
        }
        private static string GetCompatibleVSVersion(string vsVersion)
        {
            // For example, a host reporting 15 maps to "11", so an icon named "-11" serves it; any
            // other value is compared as it is.
            if (vsVersion == "12" || 
                vsVersion == "14" ||
                vsVersion == "15" ||
                vsVersion == "16" ||
                vsVersion == "17")
                    return "11";
            return vsVersion;
        }
        private static string SelectIconName(string[] iconNames)
        {
            string sSelectedName = string.Empty;
            try
            {
                if (iconNames != null && iconNames.Length > 0)
                {
                    // The first name is the default when nothing matches. A null or empty array
                    // returns the empty string.
                    sSelectedName = iconNames[0];
                    string sCurrVSVersion = GetDTEVersion();
                    foreach (string name in iconNames)
                    {
                        // For example, "Tool-11.bmp" splits into "Tool" and "11" and matches under
                        // a 15 host. A name with no dash gives a single part and is skipped.
                        string[] nameParts =
                            Path.GetFileNameWithoutExtension(name).Split(new char[] { '-' });
                        if (nameParts.Length > 1 && 
                            nameParts[nameParts.Length - 1] == GetCompatibleVSVersion(sCurrVSVersion))
                        {
                            sSelectedName = name;
                            break;
                        }
                    }
                }
            }
            catch (Exception ) { }
            return sSelectedName;
        }
    }
}
