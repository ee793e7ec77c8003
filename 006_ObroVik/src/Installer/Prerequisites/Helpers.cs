using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace ObroVik.Installer.Prerequisites
{
    /// <summary>
    /// Path and culture helpers of the prerequisites editor.
    /// </summary>
    internal static class Helpers
    {
        /// <summary>
        /// The path relative to baseDir when it lies below it; else the path as it is.
        /// </summary>
        public static string RelativizePathIfPossible(string path, string baseDir)
        {
            string full = Path.GetFullPath(path);
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return full.Substring(root.Length);
            if (string.Equals(full.TrimEnd(Path.DirectorySeparatorChar), root.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            return path;
        }

        public static string AbsolutePathFromRelative(string path, string baseDir)
        {
            return Path.IsPathRooted(path) ? path : Path.GetFullPath(Path.Combine(baseDir, path));
        }

        /// <summary>
        /// Lists the specific cultures and selects the given one.
        /// </summary>
        public static void FillLanguageCombo(ComboBox combo, CultureInfo selected)
        {
            combo.Items.Clear();
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                combo.Items.Add(culture);
            combo.SelectedItem = selected;
        }
    }
}
