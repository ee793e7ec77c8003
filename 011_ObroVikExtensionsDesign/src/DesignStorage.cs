/*
 * Saves and restores a form's position and size in the current user's registry, under a
 * product-named key with one subkey per form caption. SaveFormSetings writes the normal-state
 * bounds. LoadFormSetings reads them back, falling back to the form's current values for anything
 * missing.
 */
using System.Windows.Forms;
using System.ComponentModel.Design;
using EnvDTE;
using Microsoft.Win32;
using System.Drawing;
using System;

namespace ObroVik.Extensions.Design
{
    class DesignStorage
    {

        /// <summary>
        /// Creates any missing level of the path on the way down. Any failure, such as access being
        /// denied, returns null, and both callers then do nothing.
        /// </summary>
        internal static RegistryKey GetRootKey()
        {
            try
            {
                // SOFTWARE is opened writable because CreateSubKey needs write access on the
                // parent key.
                return Registry.CurrentUser.OpenSubKey("SOFTWARE", true)
                    .CreateSubKey("ObroVik")
                    .CreateSubKey("User Settings")
                    .CreateSubKey(ProductName)
                    .CreateSubKey("Task Panes");
            }
            catch
            {
                return null;
            }
        }
        internal static void SaveFormSetings(Form form)
        {
            RegistryKey rk = GetRootKey();
            if(rk != null)
            {
                // The key name is the form's caption, so forms that share a caption share one
                // saved entry.
                RegistryKey key = rk.OpenSubKey(form.Text, true);
                if (key == null)
                    key = rk.CreateSubKey(form.Text);                    
                if(key != null)
                {
                    // When the form is minimized or maximized, RestoreBounds is saved, so the
                    // stored rectangle is always the normal-state one.
                    Rectangle b = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
                    key.SetValue("Top", b.Top);
                    key.SetValue("Left", b.Left);
                    key.SetValue("Width", b.Width);
                    key.SetValue("Height", b.Height);
                    key.Close();
                    key = null;
                }
                rk.Close();
                rk = null;
            }
        }

        internal static void LoadFormSetings(Form form)
        {
            RegistryKey rk = GetRootKey();
            if(rk != null)
            {
                RegistryKey key = rk.OpenSubKey(form.Text, true);
                if(key != null)
                {
                    // Manual start position makes the form keep the Top and Left set below instead
                    // of positioning itself.
                    form.StartPosition = FormStartPosition.Manual;
                    // A missing value falls back to the form's current size or position, so a
                    // partly written key still loads.
                    int w = Convert.ToInt32(key.GetValue("Width", form.Size.Width));
                    int h = Convert.ToInt32(key.GetValue("Height", form.Size.Height));
                    form.Size = new Size(w, h);
                    form.Top = Convert.ToInt32(key.GetValue("Top", form.Top));
                    form.Left = Convert.ToInt32(key.GetValue("Left", form.Left));
                    key.Close();
                    key = null;                    
                }
                rk.Close();
                rk = null;
            }
        }
        /// <summary>
        /// Used as one segment of the registry path in GetRootKey.
        /// </summary>
        public const string ProductName = "ObroVik for Microsoft Office and .NET";

    }
}
