/*
 * Installs and uninstalls an add-on library and its design-time parts for Visual Studio versions
 * 11.0 to 17.0. Each public workflow takes one flag string per version and acts only for flags
 * that compare equal to "1". AfterInstall checks the header bytes of the MSO library and derives
 * the target versions. It then registers assemblies (COM, type library, GAC and a marker registry
 * key) and wizards, runs embedded interop extractors, installs help content and refreshes each
 * IDE. BeforeUninstall waits until no selected IDE is running, then reverses these steps. The
 * static version fields at the end are set by both workflows; the AssemblyResolve handler reads
 * currentVSVersion, so it must be set before any assembly is loaded for registration.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ObroVik.Projects.Common;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.VisualStudio.Setup.Configuration;

namespace PelteLor
{
    /// <summary>
    /// Holds only static members; all shared state is kept in the static fields at the end, so
    /// values left by one workflow call are still there for the next call in the same process.
    /// </summary>
    internal class InstallWorkflow
    {
        #region Internal objects
        const string resSubDir = "Bin\\Packages\\VS2005\\1033\\ObroVik.WizardUI.dll";

        /// <summary>
        /// Returns the install folders of every Visual Studio instance whose major version equals
        /// vsVersion, found through the Setup Configuration COM API. For vsVersion below 15 it
        /// returns an empty list without any lookup. Any exception during enumeration is swallowed,
        /// and the folders collected up to that point are returned.
        /// </summary>
        internal static List<string> GetVSInstallDir(int vsVersion)
        {
            List<string> result = new List<string>();
            if (vsVersion >= 15)
            {
                try
                {
                    SetupConfiguration configs = new SetupConfiguration();
                    IEnumSetupInstances enumerator = configs.EnumInstances();
                    // Reset puts the enumerator before the first instance, so the loop below
                    // starts from the beginning.
                    enumerator.Reset();
                    int quantity;
                    // A one-element buffer: Next is asked for one instance per call.
                    ISetupInstance[] instances = new ISetupInstance[1];
                    // Next writes the number of instances it fetched into this variable. Starting
                    // at 1 makes the loop run at least once, and it ends when Next reports 0
                    // fetched.
                    int isSetInstancedReturned = 1;
                    while (isSetInstancedReturned == 1)
                    {
                        enumerator.Next(1, instances, out isSetInstancedReturned);
                        // The slot is null when nothing was fetched, because it is cleared after
                        // each instance is processed.
                        if ((instances.Length > 0) && (instances[0] != null))
                        {
                            string installDir = instances[0].GetInstallationPath();
                            string[] installVersions = instances[0].GetInstallationVersion().Split('.');
                            if ((installVersions.Length > 0) && (int.TryParse(installVersions[0], out quantity)))
                            {
                                if (vsVersion == quantity)
                                {
                                    // A trailing separator is trimmed so that callers'
                                    // EndsWith("BuildTools") checks and Path.Combine results work
                                    // the same for every instance. For example, "...\BuildTools\"
                                    // becomes "...\BuildTools".
                                    if (installDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                                    {
                                        result.Add(installDir.TrimEnd(System.IO.Path.DirectorySeparatorChar));
                                    }
                                    else
                                    {
                                        result.Add(installDir);
                                    }
                                }
                            }
                            // Each instance's COM reference is released, whether or not it
                            // matched. The slot is set to null so that a later call that fetches
                            // nothing is not mistaken for another instance.
                            Marshal.ReleaseComObject(instances[0]);
                            instances[0] = null;
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
            // The list is empty for versions below 15, when no instance has the requested major
            // version, or when enumeration failed before the first match.
            return result;
        }
        /// <summary>
        /// Reads the named object from the resource set "resource" in the assembly that contains
        /// MainClass, casts it to a byte array and writes it to fileName. FileMode.Create replaces
        /// any existing file of that name. The finally block closes the stream even when the write
        /// throws.
        /// </summary>
        public static void ExtractResource(string resource, string name, string fileName)
        {
            FileStream destFile = null;
            ResourceManager resManager = new ResourceManager(resource,
                typeof(MainClass).Assembly);
            byte[] fle;
            fle = (byte[])resManager.GetObject(name);
            try
            {
                destFile = new FileStream(fileName, FileMode.Create);
                destFile.Write(fle, 0, fle.Length);
            }
            finally
            {
                if (destFile != null)
                {
                    destFile.Close();
                }
            }
        }
        /// <summary>
        /// Starts exeFile with commandLine and blocks until the process exits; the exit code is not
        /// checked. Exceptions from Start propagate to the caller. The help-content callers catch
        /// them and write them to Trace.
        /// </summary>
        public static void ProcessFile(string exeFile, string commandLine, bool setWorkingFolder, bool hidden = true)
        {
            Process regexProcess = null;
            try
            {
                regexProcess = new Process();
                regexProcess.StartInfo.FileName = exeFile;
                if (setWorkingFolder)
                {
                    // When setWorkingFolder is true, the child runs from its own folder, so any
                    // paths it resolves relative to its working directory point next to the
                    // executable.
                    regexProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(exeFile);
                }
                if (hidden)
                {
                    regexProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                else
                {
                    regexProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                }
                regexProcess.StartInfo.Arguments = commandLine;
                regexProcess.Start();
                regexProcess.WaitForExit();
            }
            finally
            {
                // The Process object is closed and disposed whether or not Start or WaitForExit
                // threw.
                if (regexProcess != null)
                {
                    regexProcess.Close();
                    regexProcess.Dispose();
                }
            }
        }
        /// <summary>
        /// Declares oleaut32's RegisterTypeLib. With PreserveSig false, a failing HRESULT is raised
        /// as an exception instead of being returned. AssemblyRegistration calls it after it
        /// exports a type library.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void RegisterTypeLib(ITypeLib ptlib,
                                                   [MarshalAs(UnmanagedType.LPWStr)] string szFullPath,
                                                   [MarshalAs(UnmanagedType.LPWStr)] string szHelpDir);
        #endregion
        #region Helpers for BeforeUninstall
        /// <summary>
        /// Deletes each file directly inside installPath\Redistributables\Interop
        /// Assemblies\interopDir. Subfolders and the folder itself are left in place. A file that
        /// cannot be deleted is skipped silently, and a missing folder is a no-op. The folder
        /// naming matches the interopDir argument of ExtractInterops, so each call undoes what the
        /// matching extraction left there.
        /// </summary>
        private static void RemoveInterops(string installPath, string interopDir)
        {
            string interopInstallDirPath = Path.Combine(installPath, @"Redistributables\Interop Assemblies");
            interopInstallDirPath = Path.Combine(interopInstallDirPath, interopDir);
            if (Directory.Exists(interopInstallDirPath))
            {
                string[] dllFiles = Directory.GetFiles(interopInstallDirPath);
                for (int i = 0; i < dllFiles.Length; i++)
                {
                    try
                    {
                        File.Delete(dllFiles[i]);
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion
        #region Internal methods
        /// <summary>
        /// Runs the uninstall in a fixed order: wait until no selected IDE is running, remove the
        /// interop files, uninstall the wizards and assemblies, delete their GAC_MSIL folders,
        /// remove help content, then refresh each IDE. Only the Cancel choice in the shutdown
        /// prompt aborts the run. It throws before anything is removed. Later failures are shown or
        /// ignored step by step, and the run continues.
        /// </summary>
        public static void BeforeUninstall(string installPath, string vstudio110, string vstudio120, string vstudio140, string vstudio150, string vstudio160, string vstudio170)
        {
            string binPath = Path.Combine(installPath, "Bin");

            #region Private helpers (.NET processes shutdown)
            // Each pass of this loop looks for one running IDE among the selected versions, in
            // order from 11.0 to 17.0, and stops at the first one found. The loop repeats until a
            // pass finds none.
            bool shutdownCompleted;
            object dteObject;
            do
            {
                shutdownCompleted = true;
                dteObject = null;
                if (dteObject == null)
                {
                    try
                    {
                        if (Utilities.CompareOBDELIXStrings(vstudio110, "1"))
                        {
                            // GetActiveObject looks the ProgID up in the Running Object Table and
                            // throws when no such instance is running. The empty catch turns that
                            // into "not running".
                            dteObject = Marshal.GetActiveObject("VisualStudio.DTE.11.0");
                        }
                    }
                    catch
                    {
                    }
                }
                if (dteObject == null)
                {
                    try
                    {
                        if (Utilities.CompareOBDELIXStrings(vstudio120, "1"))
                        {
                            dteObject = Marshal.GetActiveObject("VisualStudio.DTE.12.0");
                        }
                    }
                    catch
                    {
                    }
                }
                if (dteObject == null)
                {
                    try
                    {
                        if (Utilities.CompareOBDELIXStrings(vstudio140, "1"))
                        {
                            dteObject = Marshal.GetActiveObject("VisualStudio.DTE.14.0");
                        }
                    }
                    catch
                    {
                    }
                }
                if (dteObject == null)
                {
                    try
                    {
                        if (Utilities.CompareOBDELIXStrings(vstudio150, "1"))
                        {
                            dteObject = Marshal.GetActiveObject("VisualStudio.DTE.15.0");
                        }
                    }
                    catch
                    {
                    }
                }
                if (dteObject == null)
                {
                    try
                    {
                        if (Utilities.CompareOBDELIXStrings(vstudio160, "1"))
                        {
                            dteObject = Marshal.GetActiveObject("VisualStudio.DTE.16.0");
                        }
                    }
                    catch
                    {
                    }
                }
                if (dteObject == null)
                {
                    try
                    {
                        if (Utilities.CompareOBDELIXStrings(vstudio170, "1"))
                        {
                            dteObject = Marshal.GetActiveObject("VisualStudio.DTE.17.0");
                        }
                    }
                    catch
                    {
                    }
                }

                // A running IDE was found. Its reference is released at once, because it was
                // needed only to detect the IDE. The user is asked to close it. Retry runs another
                // pass; Cancel throws ApplicationException before any file is touched.
                if (dteObject != null)
                {
                    shutdownCompleted = false;
                    Marshal.ReleaseComObject(dteObject);
                    if (MessageBox.Show("You have Visual Studio .NET running at the moment. Please close the application.", "ObroVik for Office and .NET", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                    {
                        throw new ApplicationException("The uninstallation process has been canceled.");
                    }
                }
            } while (!shutdownCompleted);
            #endregion Private helpers (.NET processes shutdown)

            // The seven folder names are the same ones AfterInstall passes to ExtractInterops.
            RemoveInterops(installPath, "Office 2003");
            RemoveInterops(installPath, "Office 2007");
            RemoveInterops(installPath, "Office 2010");
            RemoveInterops(installPath, "Office 2013");
            RemoveInterops(installPath, "Office 2016");
            RemoveInterops(installPath, "VersionNeutral");
            RemoveInterops(installPath, "Office XP");

            // Uses the same version logic as AfterInstall. Because the flags are checked in
            // ascending order, latestOldVSVersion ends as the highest selected version from 11 to
            // 16. For example, flags set for 11.0 and 14.0 give 14. Only the 17.0 flag sets
            // latestNewVSVersion and newVersionInstalling. These static fields are not reset here,
            // so values from an earlier call in the same process remain when the matching flags
            // are not set.
            bool newVersionInstalling = false;
            bool oldVersionInstalling = false;
            string versionsToRegister = string.Empty;
            if (Utilities.CompareOBDELIXStrings(vstudio110, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "11.0";
                latestOldVSVersion = 11;
                oldVersionInstalling = true;
            }
            if (Utilities.CompareOBDELIXStrings(vstudio120, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "12.0";
                latestOldVSVersion = 12;
                oldVersionInstalling = true;
            }
            if (Utilities.CompareOBDELIXStrings(vstudio140, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "14.0";
                latestOldVSVersion = 14;
                oldVersionInstalling = true;
            }
            if (Utilities.CompareOBDELIXStrings(vstudio150, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "15.0";
                latestOldVSVersion = 15;
                oldVersionInstalling = true;
            }
            if (Utilities.CompareOBDELIXStrings(vstudio160, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "16.0";
                latestOldVSVersion = 16;
                oldVersionInstalling = true;
            }
            if (Utilities.CompareOBDELIXStrings(vstudio170, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "17.0";
                latestNewVSVersion = 17;
                newVersionInstalling = true;
            }

            // The shared wizard under Packages\VS2005 is uninstalled once, using the highest
            // selected version from 11 to 16.
            if (oldVersionInstalling)
            {
                try
                {
                    OBDELIXUninstaller.WizardUninstall(Path.Combine(binPath, "Packages\\VS2005\\ObroVik.Wizard.dll"), latestOldVSVersion, newVersionInstalling);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            // Only the 17.0 flag, in this call or an earlier one in the same process, reaches this
            // branch. It removes the VS2022 wizard and the 2022 design assembly. Each step has its
            // own try, so a failure is shown and the next step still runs.
            if (latestNewVSVersion >= 17)
            {
                try
                {
                    OBDELIXUninstaller.WizardUninstall(Path.Combine(binPath, "Packages\\VS2022\\ObroVik.Wizard17.dll"), latestNewVSVersion, newVersionInstalling);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                try
                {
                    if (File.Exists(Path.Combine(binPath, "ObroVik.Design.2022.dll")))
                    {
                        OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.Design.2022.dll"), false, latestNewVSVersion, newVersionInstalling);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            // Each assembly is uninstalled only if its DLL is still in Bin, and each has its own
            // try and message box, so one failure does not stop the rest. The version passed is
            // latestOldVSVersion when any of 11 to 16 is selected, otherwise latestNewVSVersion.
            // For example, with 14.0 and 17.0 selected, 14 is used.
            try
            {
                if (File.Exists(Path.Combine(binPath, "ObroVik.Design.2005.dll")))
                {
                    OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.Design.2005.dll"), false, (oldVersionInstalling ? latestOldVSVersion : latestNewVSVersion), newVersionInstalling);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            try
            {
                if (File.Exists(Path.Combine(binPath, "ObroVik.MSO.2005.dll")))
                {
                    // The second argument is true for MSO, RTD and SmartTag, the same three that
                    // AfterInstall registers with regAsm true, and false for the others.
                    OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.MSO.2005.dll"), true, (oldVersionInstalling ? latestOldVSVersion : latestNewVSVersion), newVersionInstalling);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            try
            {
                if (File.Exists(Path.Combine(binPath, "ObroVik.RTD.2005.dll")))
                {
                    OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.RTD.2005.dll"), true, (oldVersionInstalling ? latestOldVSVersion : latestNewVSVersion), newVersionInstalling);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            try
            {
                if (File.Exists(Path.Combine(binPath, "ObroVik.SmartTag.2005.dll")))
                {
                    OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.SmartTag.2005.dll"), true, (oldVersionInstalling ? latestOldVSVersion : latestNewVSVersion), newVersionInstalling);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            try
            {
                if (File.Exists(Path.Combine(binPath, "ObroVik.VisualDesigner.dll")))
                {
                    OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.VisualDesigner.dll"), false, (oldVersionInstalling ? latestOldVSVersion : latestNewVSVersion), newVersionInstalling);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            try
            {
                if (File.Exists(Path.Combine(binPath, "ObroVik.Design.BstgDesigner.dll")))
                {
                    OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.Design.BstgDesigner.dll"), false, (oldVersionInstalling ? latestOldVSVersion : latestNewVSVersion), newVersionInstalling);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            try
            {
                if (File.Exists(Path.Combine(binPath, "ObroVik.Deployment.dll")))
                {
                    OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.Deployment.dll"), false, (oldVersionInstalling ? latestOldVSVersion : latestNewVSVersion), newVersionInstalling);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            // Builds the GAC_MSIL path from the system folder's parent. For example,
            // C:\Windows\System32 becomes C:\Windows\Microsoft.NET\assembly\GAC_MSIL; GetFullPath
            // collapses the "..". Each assembly's GAC folder is then deleted recursively, and a
            // failure to delete is ignored.
            string gacDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
            gacDir = Path.GetFullPath(Path.Combine(gacDir, @"..\Microsoft.NET\assembly\GAC_MSIL"));
            if (Directory.Exists(gacDir))
            {
                string obdelixWizDir = Path.Combine(gacDir, "ObroVik.Design.2005");
                if (Directory.Exists(obdelixWizDir))
                {
                    try
                    {
                        Directory.Delete(obdelixWizDir, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                obdelixWizDir = Path.Combine(gacDir, "ObroVik.Design.2022");
                if (Directory.Exists(obdelixWizDir))
                {
                    try
                    {
                        Directory.Delete(obdelixWizDir, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                obdelixWizDir = Path.Combine(gacDir, "ObroVik.MSO.2005");
                if (Directory.Exists(obdelixWizDir))
                {
                    try
                    {
                        Directory.Delete(obdelixWizDir, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                obdelixWizDir = Path.Combine(gacDir, "ObroVik.RTD.2005");
                if (Directory.Exists(obdelixWizDir))
                {
                    try
                    {
                        Directory.Delete(obdelixWizDir, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                obdelixWizDir = Path.Combine(gacDir, "ObroVik.SmartTag.2005");
                if (Directory.Exists(obdelixWizDir))
                {
                    try
                    {
                        Directory.Delete(obdelixWizDir, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                obdelixWizDir = Path.Combine(gacDir, "ObroVik.VisualDesigner");
                if (Directory.Exists(obdelixWizDir))
                {
                    try
                    {
                        Directory.Delete(obdelixWizDir, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                obdelixWizDir = Path.Combine(gacDir, "ObroVik.Design.BstgDesigner");
                if (Directory.Exists(obdelixWizDir))
                {
                    try
                    {
                        Directory.Delete(obdelixWizDir, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                // The Deployment folder is the only one removed conditionally: only when no .dll
                // file remains anywhere below it.
                obdelixWizDir = Path.Combine(gacDir, "ObroVik.Deployment");
                if (Directory.Exists(obdelixWizDir))
                {
                    if (Directory.GetFiles(obdelixWizDir, "*.dll", SearchOption.AllDirectories).Length == 0)
                    {
                        try
                        {
                            Directory.Delete(obdelixWizDir, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            #region Common helpers for the Help native system

            // Help content is removed only when Docs\helpcontentsetup.msha exists. Each version
            // maps to a help-viewer registry key and catalog: v2.0 for VisualStudio11, v2.1 for
            // VisualStudio12, v2.2 for VisualStudio14, and v2.3 with catalog VisualStudio15 for
            // any of 15.0, 16.0 or 17.0. The AppRoot value gives the folder that holds
            // HlpCtntMgr.exe.
            string docsDir = Path.Combine(installPath, @"Docs");
            if ((Directory.Exists(docsDir)) && 
                (File.Exists(Path.Combine(docsDir, "helpcontentsetup.msha")))
                )
            {
                if (Utilities.CompareOBDELIXStrings(vstudio110, "1"))
                {
                    // The code treats a null CurrentKey as an absent key and skips the version.
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.0", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            string filePath = (string)regKey.CurrentKey.GetValue("AppRoot", string.Empty);
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                filePath = Path.Combine(filePath, "HlpCtntMgr.exe");
                                if (File.Exists(filePath))
                                {
                                    try
                                    {
                                        // The manager runs with a visible window (hidden is false)
                                        // and the call waits until it exits. This uninstall
                                        // command line names the vendor and product, which the
                                        // install command line in AfterInstall does not. The
                                        // source URI is wrapped in quotes because docsDir may
                                        // contain spaces.
                                        ProcessFile(filePath, @"/silent /operation uninstall /catalogName VisualStudio11 /locale en-US /vendor ""ObroVik"" /productName ""ObroVik for Office and .NET"" /sourceUri """ + docsDir + @"\helpcontentsetup.msha""", false);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Help failures are only written to Trace, so the
                                        // uninstall continues without telling the user.
                                        Trace.WriteLine("ObroVik Help installation error (VS 2012): " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                if (Utilities.CompareOBDELIXStrings(vstudio120, "1"))
                {
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.1", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            string filePath = (string)regKey.CurrentKey.GetValue("AppRoot", string.Empty);
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                filePath = Path.Combine(filePath, "HlpCtntMgr.exe");
                                if (File.Exists(filePath))
                                {
                                    try
                                    {
                                        ProcessFile(filePath, @"/silent /operation uninstall /catalogName VisualStudio12 /locale en-US /vendor ""ObroVik"" /productName ""ObroVik for Office and .NET"" /sourceUri """ + docsDir + @"\helpcontentsetup.msha""", false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine("ObroVik Help installation error (VS 2013): " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                if (Utilities.CompareOBDELIXStrings(vstudio140, "1"))
                {
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.2", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            string filePath = (string)regKey.CurrentKey.GetValue("AppRoot", string.Empty);
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                filePath = Path.Combine(filePath, "HlpCtntMgr.exe");
                                if (File.Exists(filePath))
                                {
                                    try
                                    {
                                        ProcessFile(filePath, @"/silent /operation uninstall /catalogName VisualStudio14 /locale en-US /vendor ""ObroVik"" /productName ""ObroVik for Office and .NET"" /sourceUri """ + docsDir + @"\helpcontentsetup.msha""", false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine("ObroVik Help installation error (VS 2015): " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                // The three newest versions share one help-viewer key and one catalog, so this
                // branch runs at most once even if all three flags are set.
                if ((Utilities.CompareOBDELIXStrings(vstudio150, "1")) || (Utilities.CompareOBDELIXStrings(vstudio160, "1")) || (Utilities.CompareOBDELIXStrings(vstudio170, "1")))
                {
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.3", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            string filePath = (string)regKey.CurrentKey.GetValue("AppRoot", string.Empty);
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                filePath = Path.Combine(filePath, "HlpCtntMgr.exe");
                                if (File.Exists(filePath))
                                {
                                    try
                                    {
                                        ProcessFile(filePath, @"/silent /operation uninstall /catalogName VisualStudio15 /locale en-US /vendor ""ObroVik"" /productName ""ObroVik for Office and .NET"" /sourceUri """ + docsDir + @"\helpcontentsetup.msha""", false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine("ObroVik Help installation error (VS 2017-2022): " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // For 11.0, 12.0 and 14.0, CheckInstalledVSVersion supplies the IDE folder, and
            // devenv.exe /setup is run hidden, waiting for it to finish. idePath is shared across
            // the three blocks and filled by each check in turn.
            string idePath = string.Empty;
            if (Utilities.CompareOBDELIXStrings(vstudio110, "1"))
            {
                if (Utilities.CheckInstalledVSVersion("11.0", ref idePath))
                {
                    if (idePath != string.Empty)
                    {
                        string filePath = Path.Combine(idePath, "devenv.exe");
                        if (File.Exists(filePath))
                        {
                            Process regProcess = null;
                            try
                            {
                                regProcess = new Process();
                                regProcess.StartInfo.FileName = filePath;
                                regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                regProcess.StartInfo.Arguments = "/setup";
                                regProcess.Start();
                                regProcess.WaitForExit();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            if (Utilities.CompareOBDELIXStrings(vstudio120, "1"))
            {
                if (Utilities.CheckInstalledVSVersion("12.0", ref idePath))
                {
                    if (idePath != string.Empty)
                    {
                        string filePath = Path.Combine(idePath, "devenv.exe");
                        if (File.Exists(filePath))
                        {
                            Process regProcess = null;
                            try
                            {
                                regProcess = new Process();
                                regProcess.StartInfo.FileName = filePath;
                                regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                regProcess.StartInfo.Arguments = "/setup";
                                regProcess.Start();
                                regProcess.WaitForExit();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            if (Utilities.CompareOBDELIXStrings(vstudio140, "1"))
            {
                if (Utilities.CheckInstalledVSVersion("14.0", ref idePath))
                {
                    if (idePath != string.Empty)
                    {
                        string filePath = Path.Combine(idePath, "devenv.exe");
                        if (File.Exists(filePath))
                        {
                            Process regProcess = null;
                            try
                            {
                                regProcess = new Process();
                                regProcess.StartInfo.FileName = filePath;
                                regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                regProcess.StartInfo.Arguments = "/setup";
                                regProcess.Start();
                                regProcess.WaitForExit();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            // For 15.0 and later, every installed instance of that major version is refreshed with
            // devenv /updateconfiguration. Instances whose folder ends in "BuildTools" are
            // skipped. Each instance has its own try, so one failure does not stop the others.
            if (Utilities.CompareOBDELIXStrings(vstudio150, "1"))
            {
                foreach (string instDir in GetVSInstallDir(15))
                {
                    if (!instDir.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            string filePath = Path.Combine(instDir, @"Common7\IDE\devenv.exe");
                            if (File.Exists(filePath))
                            {
                                Process regProcess = new Process();
                                regProcess.StartInfo.FileName = filePath;
                                regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                regProcess.StartInfo.Arguments = "/updateconfiguration";
                                regProcess.Start();
                                regProcess.WaitForExit();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            if (Utilities.CompareOBDELIXStrings(vstudio160, "1"))
            {
                foreach (string instDir in GetVSInstallDir(16))
                {
                    if (!instDir.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            string filePath = Path.Combine(instDir, @"Common7\IDE\devenv.exe");
                            if (File.Exists(filePath))
                            {
                                Process regProcess = new Process();
                                regProcess.StartInfo.FileName = filePath;
                                regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                regProcess.StartInfo.Arguments = "/updateconfiguration";
                                regProcess.Start();
                                regProcess.WaitForExit();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            if (Utilities.CompareOBDELIXStrings(vstudio170, "1"))
            {
                foreach (string instDir in GetVSInstallDir(17))
                {
                    if (!instDir.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            string filePath = Path.Combine(instDir, @"Common7\IDE\devenv.exe");
                            if (File.Exists(filePath))
                            {
                                Process regProcess = new Process();
                                regProcess.StartInfo.FileName = filePath;
                                regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                regProcess.StartInfo.Arguments = "/updateconfiguration";
                                regProcess.Start();
                                regProcess.WaitForExit();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Installs in a fixed order: check the MSO library, derive the versions, hook assembly
        /// resolution, register assemblies and wizards, extract interops, install help, then
        /// refresh each IDE. When msoExists, rtdExists or stExists is true, registration of that
        /// library is skipped.
        /// </summary>
        public static void AfterInstall(string installPath, string vstudio110, string vstudio120, string vstudio140, string vstudio150, string vstudio160, string vstudio170, 
            bool msoExists, bool rtdExists, bool stExists)
        {
            #region Check ObroVik activation
            // FileMode.Open throws if the MSO library is missing. That exception, like a header
            // mismatch, stops the install before anything is registered.
            FileStream fleCheck = new FileStream(Path.Combine(Path.Combine(installPath, "Bin"), @"ObroVik.MSO.2005.dll"), FileMode.Open);
            byte[] arrByte = new byte[3];
            // The first three bytes are compared with fixed values. If Read returns fewer bytes,
            // the remaining entries stay zero and fail the comparison.
            fleCheck.Read(arrByte, 0, 3);
            fleCheck.Close();
            if (((arrByte[0] != 0x4D) || (arrByte[1] != 0x5A) || (arrByte[2] != 0x90)))
            {
                throw new Exception("ObroVik for Microsoft Office and .NET library is not activated!");
            }
            #endregion

            #region Common helpers for the Wizards registration
            // Same derivation as in BeforeUninstall. The highest selected version from 11 to 16
            // goes to latestOldVSVersion, and only the 17.0 flag sets latestNewVSVersion and
            // newVersionInstalling.
            bool oldVersionInstalling = false;
            string versionsToRegister = string.Empty;
            bool newVersionInstalling = false;
            if (Utilities.CompareOBDELIXStrings(vstudio110, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "11.0";
                latestOldVSVersion = 11;
                oldVersionInstalling = true;
            }
            if (Utilities.CompareOBDELIXStrings(vstudio120, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "12.0";
                latestOldVSVersion = 12;
                oldVersionInstalling = true;
            }
            if (Utilities.CompareOBDELIXStrings(vstudio140, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "14.0";
                latestOldVSVersion = 14;
                oldVersionInstalling = true;
            }
            if (Utilities.CompareOBDELIXStrings(vstudio150, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "15.0";
                latestOldVSVersion = 15;
                oldVersionInstalling = true;
            }
            if (Utilities.CompareOBDELIXStrings(vstudio160, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "16.0";
                latestOldVSVersion = 16;
                oldVersionInstalling = true;
            }
            if (Utilities.CompareOBDELIXStrings(vstudio170, "1"))
            {
                if (versionsToRegister != string.Empty)
                {
                    versionsToRegister = versionsToRegister + ";";
                }
                versionsToRegister = versionsToRegister + "17.0";
                latestNewVSVersion = 17;
                newVersionInstalling = true;
            }

            // The handler is attached before the first Assembly.LoadFrom below. Dependencies that
            // cannot be loaded otherwise are then looked up in the IDE folders for
            // currentVSVersion. It is not detached in this method.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            if (oldVersionInstalling)
            {
                // Old versions take precedence for the shared assemblies. For example, with 14.0
                // and 17.0 selected, currentVSVersion is 14 here and is switched to 17 before the
                // 2022 parts are registered.
                currentVSVersion = latestOldVSVersion;
            }
            else
            {
                currentVSVersion = latestNewVSVersion;
            }

            if (!msoExists)
            {
                // newVersionInstalling is passed as the x64Register argument, so the 32-bit and
                // 64-bit registry registration path is taken only when 17.0 is selected.
                AssemblyRegistration("ObroVik.MSO.2005", installPath, true, newVersionInstalling);
            }
            if (!rtdExists)
            {
                AssemblyRegistration("ObroVik.RTD.2005", installPath, true, newVersionInstalling);
            }
            if (!stExists)
            {
                AssemblyRegistration("ObroVik.SmartTag.2005", installPath, true, newVersionInstalling);
            }
            // These four are registered with regAsm false, so they get only the GAC install and
            // the marker registry key, not COM registration.
            AssemblyRegistration("ObroVik.Deployment", installPath, false, newVersionInstalling);
            AssemblyRegistration("ObroVik.Design.BstgDesigner", installPath, false, newVersionInstalling);
            AssemblyRegistration("ObroVik.VisualDesigner", installPath, false, newVersionInstalling);
            AssemblyRegistration("ObroVik.Design.2005", installPath, false, newVersionInstalling);
            if (oldVersionInstalling)
            {
                WizardRegistration("ObroVik.Wizard", Path.Combine(installPath, @"Bin\Packages\VS2005"), newVersionInstalling);
            }

            // latestNewVSVersion can also still be 17 from an earlier call in the same process.
            // Setting currentVSVersion first makes the resolver search the matching IDE folders
            // while the 2022 assembly and wizard are loaded.
            if (latestNewVSVersion >= 17)
            {
                currentVSVersion = latestNewVSVersion;
                AssemblyRegistration("ObroVik.Design.2022", installPath, false, newVersionInstalling);
                WizardRegistration("ObroVik.Wizard17", Path.Combine(installPath, @"Bin\Packages\VS2022"), newVersionInstalling);
            }
            #endregion
                        
            // The second argument picks both the embedded resource "PelteLor.<name>.exe" and the
            // temporary file name. The third names the target folder under
            // Redistributables\Interop Assemblies.
            ExtractInterops(installPath, "2003", "Office 2003");
            ExtractInterops(installPath, "2007", "Office 2007");
            ExtractInterops(installPath, "2010", "Office 2010");
            ExtractInterops(installPath, "2013", "Office 2013");
            ExtractInterops(installPath, "2016", "Office 2016");
            ExtractInterops(installPath, "Neutral", "VersionNeutral");
            ExtractInterops(installPath, "XP", "Office XP");
            
            #region Common helpers for the Help native system
            // Mirrors the help removal in BeforeUninstall, with the same key-to-catalog mapping.
            // The install command line has no vendor or product name. idePath is declared here for
            // the devenv blocks that follow.
            string idePath = string.Empty;
            string docsDir = Path.Combine(installPath, @"Docs");
            if ((Directory.Exists(docsDir)) && 
                (File.Exists(Path.Combine(docsDir, "helpcontentsetup.msha")))
                )
            {
                if (Utilities.CompareOBDELIXStrings(vstudio110, "1"))
                {
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.0", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            string filePath = (string)regKey.CurrentKey.GetValue("AppRoot", string.Empty);
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                filePath = Path.Combine(filePath, "HlpCtntMgr.exe");
                                if (File.Exists(filePath))
                                {
                                    try
                                    {
                                        ProcessFile(filePath, @"/silent /operation install /catalogName VisualStudio11 /locale en-US /sourceUri """ + docsDir + @"\helpcontentsetup.msha""", false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine("ObroVik Help installation error (VS 2012): " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                if (Utilities.CompareOBDELIXStrings(vstudio120, "1"))
                {
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.1", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            string filePath = (string)regKey.CurrentKey.GetValue("AppRoot", string.Empty);
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                filePath = Path.Combine(filePath, "HlpCtntMgr.exe");
                                if (File.Exists(filePath))
                                {
                                    try
                                    {
                                        ProcessFile(filePath, @"/silent /operation install /catalogName VisualStudio12 /locale en-US /sourceUri """ + docsDir + @"\helpcontentsetup.msha""", false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine("ObroVik Help installation error (VS 2013): " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                if (Utilities.CompareOBDELIXStrings(vstudio140, "1"))
                {
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.2", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            string filePath = (string)regKey.CurrentKey.GetValue("AppRoot", string.Empty);
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                filePath = Path.Combine(filePath, "HlpCtntMgr.exe");
                                if (File.Exists(filePath))
                                {
                                    try
                                    {
                                        ProcessFile(filePath, @"/silent /operation install /catalogName VisualStudio14 /locale en-US /sourceUri """ + docsDir + @"\helpcontentsetup.msha""", false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine("ObroVik Help installation error (VS 2015): " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                if ((Utilities.CompareOBDELIXStrings(vstudio150, "1")) || (Utilities.CompareOBDELIXStrings(vstudio160, "1")) || (Utilities.CompareOBDELIXStrings(vstudio170, "1")))
                {
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.3", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            string filePath = (string)regKey.CurrentKey.GetValue("AppRoot", string.Empty);
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                filePath = Path.Combine(filePath, "HlpCtntMgr.exe");
                                if (File.Exists(filePath))
                                {
                                    try
                                    {
                                        ProcessFile(filePath, @"/silent /operation install /catalogName VisualStudio15 /locale en-US /sourceUri """ + docsDir + @"\helpcontentsetup.msha""", false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine("ObroVik Help installation error (VS 2017-2022): " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Unlike BeforeUninstall, the IDE folder for 11.0, 12.0 and 14.0 is read here from the
            // InstallDir value under SOFTWARE\Microsoft\VisualStudio\<version>. Any failure,
            // including a missing key or a failed start, is swallowed.
            if (Utilities.CompareOBDELIXStrings(vstudio110, "1"))
            {
                try
                {
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\VisualStudio\11.0", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            idePath = (string)regKey.CurrentKey.GetValue("InstallDir", string.Empty);
                            if (idePath != string.Empty)
                            {
                                string filePath = Path.Combine(idePath, "devenv.exe");
                                if (File.Exists(filePath))
                                {
                                    Process regProcess = new Process();
                                    regProcess.StartInfo.FileName = filePath;
                                    regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    regProcess.StartInfo.Arguments = "/setup";
                                    regProcess.Start();
                                    regProcess.WaitForExit();
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            if (Utilities.CompareOBDELIXStrings(vstudio120, "1"))
            {
                try
                {
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\VisualStudio\12.0", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            idePath = (string)regKey.CurrentKey.GetValue("InstallDir", string.Empty);
                            if (idePath != string.Empty)
                            {
                                string filePath = Path.Combine(idePath, "devenv.exe");
                                if (File.Exists(filePath))
                                {
                                    Process regProcess = new Process();
                                    regProcess.StartInfo.FileName = filePath;
                                    regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    regProcess.StartInfo.Arguments = "/setup";
                                    regProcess.Start();
                                    regProcess.WaitForExit();
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            if (Utilities.CompareOBDELIXStrings(vstudio140, "1"))
            {
                try
                {
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\VisualStudio\14.0", false))
                    {
                        if (regKey.CurrentKey != null)
                        {
                            idePath = (string)regKey.CurrentKey.GetValue("InstallDir", string.Empty);
                            if (idePath != string.Empty)
                            {
                                string filePath = Path.Combine(idePath, "devenv.exe");
                                if (File.Exists(filePath))
                                {
                                    Process regProcess = new Process();
                                    regProcess.StartInfo.FileName = filePath;
                                    regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    regProcess.StartInfo.Arguments = "/setup";
                                    regProcess.Start();
                                    regProcess.WaitForExit();
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            // Per-instance refresh for 15.0 and 16.0. Errors are swallowed silently here, while
            // the 17.0 block below shows them in a message box.
            if (Utilities.CompareOBDELIXStrings(vstudio150, "1"))
            {
                foreach (string instDir in GetVSInstallDir(15))
                {
                    if (!instDir.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            string filePath = Path.Combine(instDir, @"Common7\IDE\devenv.exe");
                            if (File.Exists(filePath))
                            {
                                Process regProcess = new Process();
                                regProcess.StartInfo.FileName = filePath;
                                regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                regProcess.StartInfo.Arguments = "/updateconfiguration";
                                regProcess.Start();
                                regProcess.WaitForExit();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            if (Utilities.CompareOBDELIXStrings(vstudio160, "1"))
            {
                foreach (string instDir in GetVSInstallDir(16))
                {
                    if (!instDir.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            string filePath = Path.Combine(instDir, @"Common7\IDE\devenv.exe");
                            if (File.Exists(filePath))
                            {
                                Process regProcess = new Process();
                                regProcess.StartInfo.FileName = filePath;
                                regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                regProcess.StartInfo.Arguments = "/updateconfiguration";
                                regProcess.Start();
                                regProcess.WaitForExit();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            if (Utilities.CompareOBDELIXStrings(vstudio170, "1"))
            {
                foreach (string instDir in GetVSInstallDir(17))
                {
                    if (!instDir.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            string filePath = Path.Combine(instDir, @"Common7\IDE\devenv.exe");
                            if (File.Exists(filePath))
                            {
                                Process regProcess = new Process();
                                regProcess.StartInfo.FileName = filePath;
                                regProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                regProcess.StartInfo.Arguments = "/updateconfiguration";
                                regProcess.Start();
                                regProcess.WaitForExit();
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Handles AssemblyResolve using the version currently in currentVSVersion. It never
        /// returns null: a request that is not found in the IDE folders gets the assembly that
        /// contains InstallWorkflow.
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly result = ResolveAssembly(args.Name, currentVSVersion);
            // use this installer
            if (result == null)
            {
                result = typeof(InstallWorkflow).Assembly;
            }
            return result;
        }
        /// <summary>
        /// Looks for assemblyName as a DLL in the Common7\IDE\PrivateAssemblies folder, then in
        /// PublicAssemblies, for each non-BuildTools instance of vsVersion; the first file found is
        /// loaded. Because GetVSInstallDir lists nothing below 15, versions 11 to 14 always yield
        /// null. An empty name, a version of 0, or any exception, such as a load failure, also
        /// yields null.
        /// </summary>
        public static Assembly ResolveAssembly(string assemblyName, int vsVersion)
        {
            Assembly result = null;
            try
            {
                if ((!string.IsNullOrEmpty(assemblyName)) && (vsVersion != 0))
                {
                    foreach (string instDir in GetVSInstallDir(vsVersion))
                    {
                        if (!instDir.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
                        {
                            string vsPath = Path.Combine(instDir, @"Common7\IDE");
                            if (Directory.Exists(vsPath))
                            {
                                string assemblyPath;
                                string asmName = assemblyName;
                                int assemblyFullNameDelim = asmName.IndexOf(",");
                                if (assemblyFullNameDelim > 0)
                                {
                                    asmName = asmName.Substring(0, assemblyFullNameDelim);
                                }
                                asmName = asmName + ".dll";
                                assemblyPath = Path.Combine(vsPath, @"PrivateAssemblies\" + asmName);
                                if (File.Exists(assemblyPath))
                                {
                                    result = Assembly.LoadFile(assemblyPath);
                                    break;
                                }
                                else
                                {
                                    assemblyPath = Path.Combine(vsPath, @"PublicAssemblies\" + asmName);
                                    if (File.Exists(assemblyPath))
                                    {
                                        result = Assembly.LoadFile(assemblyPath);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
        /// <summary>
        /// The embedded "PelteLor.&lt;versionName&gt;.exe" is written into the interop folder, run
        /// hidden from that folder, and deleted again in the finally block even when it fails. The
        /// folder must already exist; otherwise nothing is written or run.
        /// </summary>
        private static void ExtractInterops(string installPath, string versionName, string interopDir)
        {
            // The embedded bytes are read before the folder check, so they are fetched even when
            // the folder is absent.
            byte[] exeItem = Utilities.GetEmbeddedStream("PelteLor." + versionName + ".exe");
            string interopInstallDirPath = Path.Combine(installPath, @"Redistributables\Interop Assemblies");
            interopInstallDirPath = Path.Combine(interopInstallDirPath, interopDir);
            if (Directory.Exists(interopInstallDirPath))
            {
                // From here the variable holds the executable's path, not the folder. For example,
                // ...\Interop Assemblies\Office 2007\2007.exe. The finally block below deletes
                // this file.
                interopInstallDirPath = Path.Combine(interopInstallDirPath, versionName + ".exe");
                try
                {
                    // If saving throws, the outer finally still runs, and it deletes whatever file
                    // was written.
                    Utilities.SaveDataItem(interopInstallDirPath, exeItem);
                    Process regexProcess = null;
                    try
                    {
                        regexProcess = new Process();
                        regexProcess.StartInfo.FileName = interopInstallDirPath;
                        regexProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        regexProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(interopInstallDirPath);
                        regexProcess.Start();
                        regexProcess.WaitForExit();
                    }
                    finally
                    {
                        if (regexProcess != null)
                        {
                            regexProcess.Close();
                            regexProcess.Dispose();
                        }
                    }
                }
                finally
                {
                    if (File.Exists(interopInstallDirPath))
                    {
                        try
                        {
                            File.Delete(interopInstallDirPath);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// With force, the folder and everything in it is deleted. Without force, it is deleted
        /// only when it has no files directly inside; subfolders are not counted, and the recursive
        /// delete removes them with their contents. A missing folder, or any delete error, leaves
        /// things as they are.
        /// </summary>
        public static void DeleteDirectory(string dirPath, bool force)
        {
            if (Directory.Exists(dirPath))
            {
                try
                {
                    if (force)
                    {
                        Directory.Delete(dirPath, true);
                    }
                    else
                    {
                        if (Directory.GetFiles(dirPath).Length == 0)
                        {
                            Directory.Delete(dirPath, true);
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Registration helpers
        /// <summary>
        /// Checks the registry keys from 14.0 down to 7.0 and returns the first version whose
        /// InstallDir value is non-empty, with that value left in installDir. Each check that opens
        /// its key overwrites installDir. On an empty return it therefore holds "" or its incoming
        /// value. Failures in one check fall through to the next.
        /// </summary>
        private static string GetVSLatestVersion(ref string installDir)
        {
            try
            {
                // VS 2015
                using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\14.0", false))
                {
                    if (regKey.CurrentKey != null)
                    {
                        installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != string.Empty)
                        {
                            return "14.0";
                        }
                    }
                }
            }
            catch
            {
            }
            try
            {
                // VS 2013
                using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\12.0", false))
                {
                    if (regKey.CurrentKey != null)
                    {
                        installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != string.Empty)
                        {
                            return "12.0";
                        }
                    }
                }
            }
            catch
            {
            }
            try
            {
                // VS 2012
                using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\11.0", false))
                {
                    if (regKey.CurrentKey != null)
                    {
                        installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != string.Empty)
                        {
                            return "11.0";
                        }
                    }
                }
            }
            catch
            {
            }
            try
            {
                // VS 2010
                using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\10.0", false))
                {
                    if (regKey.CurrentKey != null)
                    {
                        installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != string.Empty)
                        {
                            return "10.0";
                        }
                    }
                }
            }
            catch
            {
            }
            try
            {
                // Microsoft Visual Studio 2008
                using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\9.0", false))
                {
                    if (regKey.CurrentKey != null)
                    {
                        installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != string.Empty)
                        {
                            return "9.0";
                        }
                    }
                }
            }
            catch
            {
            }
            try
            {
                // Microsoft Visual Studio 2005
                using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\8.0", false))
                {
                    if (regKey.CurrentKey != null)
                    {
                        installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != string.Empty)
                        {
                            return "8.0";
                        }
                    }
                }
            }
            catch
            {
            }
            try
            {
                // Microsoft Visual Studio .NET 2003
                using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\7.1", false))
                {
                    if (regKey.CurrentKey != null)
                    {
                        installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != string.Empty)
                        {
                            return "7.1";
                        }
                    }
                }
            }
            catch
            {
            }
            try
            {
                // Microsoft Visual Studio .NET 2002
                using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\7.0", false))
                {
                    if (regKey.CurrentKey != null)
                    {
                        installDir = (string)regKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != string.Empty)
                        {
                            return "7.0";
                        }
                    }
                }
            }
            catch
            {
            }
            return string.Empty;
        }
        /// <summary>
        /// Opens the marker key named after the assembly's full name and returns true when any
        /// value's data equals frameworkVersion, as judged by CompareOBDELIXStrings. A missing key,
        /// no matching value, or an exception such as a non-string value failing the cast all give
        /// false.
        /// </summary>
        private static bool IsProductInstalled(string frameworkVersion, string fullName)
        {
            try
            {
                using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\" + fullName, false))
                {
                    if (regKey.CurrentKey != null)
                    {
                        string[] valNames = regKey.CurrentKey.GetValueNames();
                        for (int i = 0; i < valNames.Length; i++)
                        {
                            if (Utilities.CompareOBDELIXStrings(((string)regKey.CurrentKey.GetValue(valNames[i], string.Empty)), frameworkVersion))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// For each type that RegistrationServices would register and that has a GUID and a ProgID,
        /// checks that HKCR\CLSID\{guid}\ProgID names this same ProgID before touching the entry.
        /// It then sets the default value of InprocServer32 to a full path to mscoree.dll: in the
        /// system folder when mscoreePath is empty, otherwise in mscoreePath. Each type has its own
        /// try, so one failure skips only that type.
        /// </summary>
        private static void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath)
        {
            System.Type[] registeredTypes = regService.GetRegistrableTypesInAssembly(assembly);
            Guid typeGuid = Guid.Empty;
            string pid;

            foreach (System.Type type in registeredTypes)
            {
                try
                {
                    typeGuid = type.GUID;
                    pid = regService.GetProgIdForType(type);
                    if ((typeGuid != Guid.Empty) && (pid != string.Empty))
                    {
                        // Guid.ToString() gives the hyphenated form without braces, so the braces
                        // are added here to match the CLSID key name.
                        using (OBDELIXRegistry regkey = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + typeGuid.ToString() + "}\\ProgID", false))
                        {
                            if (regkey.CurrentKey != null)
                            {
                                if (Utilities.CompareOBDELIXStrings(((string)regkey.CurrentKey.GetValue("", string.Empty)), pid))
                                {
                                    using (OBDELIXRegistry regkey2 = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + typeGuid.ToString() + "}\\InprocServer32", true))
                                    {
                                        if (regkey2.CurrentKey != null)
                                        {
                                            if (mscoreePath == string.Empty)
                                            {
                                                regkey2.CurrentKey.SetValue("", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"mscoree.dll"));
                                            }
                                            else
                                            {
                                                regkey2.CurrentKey.SetValue("", Path.Combine(mscoreePath, @"mscoree.dll"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Does the same as SetFullPathForMscoree, but through the given classes-root key, so the
        /// caller chooses the 32-bit or 64-bit registry view. The key wrapper returns null for a
        /// missing subkey, and the value is read through a ref argument.
        /// </summary>
        private static void SetFullPathForMscoree64(OBDELIXRegistryKey hrcr, Assembly assembly, RegistrationServices regService, string mscoreePath)
        {
            System.Type[] registeredTypes = regService.GetRegistrableTypesInAssembly(assembly);
            string pid;
            Guid typeGuid = Guid.Empty;

            foreach (System.Type type in registeredTypes)
            {
                try
                {
                    typeGuid = type.GUID;
                    pid = regService.GetProgIdForType(type);
                    if ((typeGuid != Guid.Empty) && (pid != string.Empty))
                    {
                        using (OBDELIXRegistryKey regkey = hrcr.OpenSubKey("CLSID\\{" + typeGuid.ToString() + "}\\ProgID", false))
                        {
                            if (regkey != null)
                            {
                                // oval starts as an empty string, so the comparison below works on
                                // "" if GetValue leaves it unchanged.
                                object oval = string.Empty;
                                regkey.GetValue("", ref oval);
                                if (Utilities.CompareOBDELIXStrings(((string)oval), pid))
                                {
                                    using (OBDELIXRegistryKey regkey2 = hrcr.OpenSubKey("CLSID\\{" + typeGuid.ToString() + "}\\InprocServer32", true))
                                    {
                                        if (regkey2 != null)
                                        {
                                            if (mscoreePath == string.Empty)
                                            {
                                                regkey2.SetValue("", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"mscoree.dll"));
                                            }
                                            else
                                            {
                                                regkey2.SetValue("", Path.Combine(mscoreePath, @"mscoree.dll"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Loads the wizard DLL from dllPath and registers it for COM, then fixes the mscoree path.
        /// When x64Register is true, it registers into the 32-bit hive. If CheckSystemWow64Support
        /// returns true, it registers once more into the 64-bit hive after swapping the key's
        /// platform.
        /// </summary>
        private static void WizardRegistration(string aseemblyName, string dllPath, bool x64Register)
        {
            RegistrationServices regService = new RegistrationServices();
            Assembly asm = Assembly.LoadFrom(Path.Combine(dllPath, aseemblyName + ".dll"));
            if (x64Register)
            {
                bool repeatRegister = false;
                bool inWow64 = true;
                OBDELIXRegistryKey hrcr = OBDELIXRegistry.ClassesRoot32;
                OBDELIXTargetRegistryHive regtHive = OBDELIXTargetRegistryHive.trh32Bits;
                // This loop runs at most twice. Pass one: repeatRegister is false, and the check
                // sets it to true and switches to the 64-bit hive. Pass two: repeatRegister is
                // true, so it is reset to false and the loop ends.
                do
                {
                    Utilities.Instance.RegisterAssembly(asm, true, true, regtHive, true);
                    SetFullPathForMscoree64(hrcr, asm, regService, string.Empty);
                    if (!repeatRegister)
                    {
                        if (Utilities.CheckSystemWow64Support(ref inWow64))
                        {
                            repeatRegister = true;
                            regtHive = OBDELIXTargetRegistryHive.trh64Bits;
                            hrcr.SwapPlatform();
                        }
                    }
                    else
                    {
                        repeatRegister = false;
                    }
                } while (repeatRegister);
            }
            else
            {
                // SetCodeBase records the DLL's file location in the registration. This method
                // does not add the wizard to the GAC, while AssemblyRegistration registers with
                // None and then adds its DLL to the GAC.
                regService.RegisterAssembly(asm, AssemblyRegistrationFlags.SetCodeBase);
                SetFullPathForMscoree(asm, regService, string.Empty);
            }
        }
        /// <summary>
        /// Registers installPath\Bin&lt;subFolder&gt;\&lt;name&gt;.dll, or returns silently if that
        /// file does not exist. COM registration and type-library registration happen only when
        /// regAsm is true and the assembly's full name is not yet in the GAC. The GAC install and
        /// the marker key are always done. subFolder is appended to "Bin" without a separator, so
        /// it must begin with one; for example, "\x" gives Bin\x.
        /// </summary>
        private static void AssemblyRegistration(string aseemblyName, string installPath, bool regAsm, bool x64Register, string subFolder = "")
        {
            string courseDllPath;
            courseDllPath = Path.Combine(installPath, "Bin" + subFolder);
            if (!File.Exists(Path.Combine(courseDllPath, aseemblyName + ".dll"))) { return; }
            Assembly asm = Assembly.LoadFrom(Path.Combine(courseDllPath, aseemblyName + ".dll"));
            if (asm != null)
            {
                if (!GACInstall.IsInstalled(asm.FullName))
                {
                    if (regAsm)
                    {
                        RegistrationServices regService = null;
                        TypelibExporter tli;
                        ITypeLib pITlib;
                        regService = new RegistrationServices();
                        if (x64Register)
                        {
                            bool repeatRegister = false;
                            bool inWow64 = true;
                            OBDELIXRegistryKey hrcr = OBDELIXRegistry.ClassesRoot32;
                            OBDELIXTargetRegistryHive regtHive = OBDELIXTargetRegistryHive.trh32Bits;
                            // Same two-pass pattern as in WizardRegistration: first the 32-bit
                            // hive, then the 64-bit hive only when CheckSystemWow64Support returns
                            // true.
                            do
                            {
                                Utilities.Instance.RegisterAssembly(asm, true, true, regtHive, true);
                                SetFullPathForMscoree64(hrcr, asm, regService, string.Empty);
                                if (!repeatRegister)
                                {
                                    if (Utilities.CheckSystemWow64Support(ref inWow64))
                                    {
                                        repeatRegister = true;
                                        regtHive = OBDELIXTargetRegistryHive.trh64Bits;
                                        hrcr.SwapPlatform();
                                    }
                                }
                                else
                                {
                                    repeatRegister = false;
                                }
                            } while (repeatRegister);
                        }
                        else
                        {
                            regService.RegisterAssembly(asm, AssemblyRegistrationFlags.None);
                            SetFullPathForMscoree(asm, regService, string.Empty);
                        }

                        // The exported type library is registered with TLBName as its path and
                        // that path's folder as the help folder. A null export skips this step,
                        // and a failing HRESULT from RegisterTypeLib throws out of this method.
                        tli = new TypelibExporter();
                        pITlib = tli.ExportAssembly(asm);
                        if (pITlib != null)
                        {
                            RegisterTypeLib(pITlib, tli.TLBName, Path.GetDirectoryName(tli.TLBName));
                        }
                    }
                }

                // The DLL is added to the GAC even when IsInstalled already reported it there.
                GACInstall.AddAssemblyToCache(Path.Combine(courseDllPath, aseemblyName + ".dll"),
                    Path.Combine(courseDllPath, aseemblyName + ".dll"));

                try
                {
                    // CreateKey is called only for its effect; the using block disposes the
                    // wrapper at once. The result is an empty key named after the assembly's full
                    // name, and a failure to create it is ignored.
                    using (OBDELIXRegistry regKey = OBDELIXRegistry.LocalMachine.CreateKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\" + asm.FullName))
                    {
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Private Fields
        private static CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
        public static string[] rtdSourceFiles = new string[0];
        public static string[] stSourceFiles = new string[0];
        public static string[] msoSourceFiles = new string[0];
        /// <summary>
        /// Read by CurrentDomain_AssemblyResolve. A value of 0 makes ResolveAssembly return null,
        /// so the fallback assembly is used.
        /// </summary>
        static int currentVSVersion = 0;
        /// <summary>
        /// Highest selected version from 11 to 16 in the last workflow call that set one. It stays
        /// 0 while none has been selected in this process.
        /// </summary>
        static int latestOldVSVersion = 0;
        /// <summary>
        /// Set only to 17, and only when the 17.0 flag is given. It is never cleared, so it carries
        /// over to later calls in the same process.
        /// </summary>
        static int latestNewVSVersion = 0;
        #endregion
    }
}
