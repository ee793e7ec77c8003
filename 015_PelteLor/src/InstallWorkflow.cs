/*
 * Registers and removes a set of add-in assemblies with COM, the GAC, the Visual Studio help
 * catalogs and each selected Visual Studio instance during setup. AfterInstall checks the MSO
 * library and then registers the assemblies through AssemblyRegistration and WizardRegistration.
 * It then unpacks the interop packages through ExtractInterops, installs help through ProcessFile
 * and refreshes each selected IDE. BeforeUninstall first waits until no selected Visual Studio is
 * running, then reverses most of those steps. A version is acted on only when its vstudioNNN flag
 * compares equal to "1" through CompareOBDELIXStrings. The static latestVSVersion is set from the
 * 15/16 flags by both entry points and read by the assembly resolver.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.VisualStudio.Setup.Configuration;
using ComTypes = System.Runtime.InteropServices.ComTypes;
using Projects = ObroVik.Projects;
using ObroVik.Projects.Common;

namespace PelteLor
{
  /// <summary>
  /// Every member is static, so the empty instance constructor gives no state to work with; both
  /// setup entry points are called on the type directly.
  /// </summary>
  class InstallWorkflow
  {
    const string resSubDir = "Bin\\Packages\\VS2005\\1033\\ObroVik.WizardUI.dll";
    /// <summary>
    /// PreserveSig = false makes the marshaller turn a failing HRESULT from oleaut32 into a thrown
    /// exception instead of a return code, so a failed type library registration aborts
    /// AssemblyRegistration and, through it, AfterInstall.
    /// </summary>
    [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void RegisterTypeLib(ComTypes.ITypeLib ptlib,
      [MarshalAs(UnmanagedType.LPWStr)]string szFullPath,
      [MarshalAs(UnmanagedType.LPWStr)]string szHelpDir);

    public InstallWorkflow()
    {
    }

    /// <summary>
    /// Returns the installation folders of every Visual Studio instance whose major version equals
    /// vsVersion, as reported by the Setup Configuration COM API. For vsVersion below 15 the list
    /// comes back empty without any query, since that API covers only 2017 and later. Any exception
    /// ends enumeration, and the paths gathered so far are still returned because retVal is shared
    /// by both return statements.
    /// </summary>
    internal static List<string> GetVSInstallDir(int vsVersion)
    {
      List<string> retVal = new List<string>();
      if (vsVersion >= 15)
      {
        try
        {
          int n;
          SetupConfiguration setupConfiguration = new SetupConfiguration();
          var instanceEnumerator = setupConfiguration.EnumInstances();
          instanceEnumerator.Reset();
          // Next fills a one-slot array. fetched starts at 1 so the loop body runs at least once,
          // and Next sets it to 0 when no instance is left, which ends the loop.
          ISetupInstance[] instance = new ISetupInstance[1];
          int fetched = 1;
          while (fetched == 1)
          {
            instanceEnumerator.Next(1, instance, out fetched);
            // The slot is nulled after each use, so when Next fetches nothing this check skips the
            // body instead of reusing the previous instance.
            if (instance.Length > 0 && instance[0] != null)
            {
              var d = instance[0].GetInstallationPath();
              // Only the part before the first dot is compared. A version string beginning "16."
              // yields v[0] = "16", which matches vsVersion 16; a string whose first part does not
              // parse as an int is skipped.
              var v = instance[0].GetInstallationVersion().Split('.');
              // The COM instance is released as soon as both values are read, so no reference
              // outlives an iteration even when a later call throws.
              Marshal.ReleaseComObject(instance[0]);
              instance[0] = null;

              if ((v.Length > 0) && int.TryParse(v[0], out n) && (vsVersion == n))
              {
                // A trailing separator is trimmed so callers see one form. "C:\VS\BuildTools\"
                // becomes "C:\VS\BuildTools", which lets their EndsWith("BuildTools") test match.
                if (d.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                  retVal.Add(d.TrimEnd(Path.DirectorySeparatorChar));
                }
                else
                {
                  retVal.Add(d);
                }
              }
            }
          }

          return retVal;
        }
        catch (Exception)
        { }
      }

      return retVal;
    }

    /// <summary>
    /// Reads a byte[] named name from the resource set resource in the assembly that contains
    /// MainClass, and writes it to fileName. FileMode.Create overwrites and truncates any existing
    /// file. The finally block closes the stream even when Write throws.
    /// </summary>
    public static void ExtractResource(string resource, string name, string fileName)
    {
      FileStream binFile = null;
      byte[] bytes = (byte[])new ResourceManager(resource, typeof(MainClass).Assembly).GetObject(name);
      try
      {
        binFile = new FileStream(fileName, FileMode.Create);
        binFile.Write(bytes, 0, bytes.Length);
      }
      finally
      {
        if (binFile != null)
          binFile.Close();
      }
    }

    /// <summary>
    /// Starts exeFile with the given arguments in a hidden window and blocks until it exits; the
    /// exit code is not examined. When setWorkingFolder is true the working directory becomes the
    /// executable's own folder. A failure to start propagates to the caller; the help steps below
    /// catch it and write it to Trace.
    /// </summary>
    public static void ProcessFile(string exeFile, string commandLine, bool setWorkingFolder)
    {
      Process process = null;
      try
      {
        process = new Process();
        process.StartInfo.FileName = exeFile;
        if (setWorkingFolder)
        {
          process.StartInfo.WorkingDirectory = Path.GetDirectoryName(exeFile);
        }
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        process.StartInfo.Arguments = commandLine;
        process.Start();
        process.WaitForExit();
      }
      finally
      {
        // Close and then Dispose release the process handle whether Start or WaitForExit succeeded
        // or threw.
        if (process != null)
        {
          process.Close();
          process.Dispose();
        }
      }
    }

    /// <summary>
    /// Deletes only the files directly inside installPath\Redistributables\Interop
    /// Assemblies\interopDir; subfolders and the folder itself stay. A missing folder is a no-op,
    /// and each failed delete is ignored so one locked file does not stop the rest.
    /// </summary>
    private static void RemoveInterops(string installPath, string interopDir)
    {
      string interopPath = Path.Combine(installPath, "Redistributables\\Interop Assemblies");
      interopPath = Path.Combine(interopPath, interopDir);
      if (Directory.Exists(interopPath))
      {
        string[] files = Directory.GetFiles(interopPath);
        for (int i = 0; i < files.Length; i++)
        {
          try
          {
            System.IO.File.Delete(files[i]);
          }
          catch
          {
          }
        }
      }
    }

    public static string[] rtdSourceFiles = new string[] {};

    public static string[] stSourceFiles = new string[] {};

    public static string[] msoSourceFiles = new string[] {};

    /// <summary>
    /// Runs in a fixed order. It waits for running IDEs to close, clears the interop folders and
    /// sets latestVSVersion, then unregisters the wizard and assemblies. After that it deletes
    /// their GAC folders, removes help and finally refreshes each IDE. Every later step catches its
    /// own errors so the uninstall keeps going; only Cancel in the running-IDE prompt stops it, by
    /// throwing.
    /// </summary>
    public static void BeforeUninstall(string installPath,
      string vstudio100, string vstudio110, string vstudio120, string vstudio140, string vstudio150, string vstudio160)
    {
      string defInstallFolder = string.Empty;
      string binPath = Path.Combine(installPath, "Bin");

      // Make sure Visual Studio .NET is unloaded
      bool vsUnloaded;
      // Each pass probes the running object table for the DTE of each selected version in turn and
      // stops at the first one found. The loop repeats until no selected IDE is found or the user
      // cancels.
      do
      {
        vsUnloaded = true;
        object vsEnvironment = null;
        if (vsEnvironment == null)
        {
          try
          {
            // GetActiveObject throws when no object with that ProgID is registered as running; the
            // empty catch turns that into "not running" and lets the next version be probed.
            if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio100, "1"))
              vsEnvironment = Marshal.GetActiveObject(@"VisualStudio.DTE.10.0");
          }
          catch
          {
          }
        }
        if (vsEnvironment == null)
        {
          try
          {
            if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio110, "1"))
              vsEnvironment = Marshal.GetActiveObject(@"VisualStudio.DTE.11.0");
          }
          catch
          {
          }
        }
        if (vsEnvironment == null)
        {
          try
          {
            if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio120, "1"))
              vsEnvironment = Marshal.GetActiveObject(@"VisualStudio.DTE.12.0");
          }
          catch
          {
          }
        }
        if (vsEnvironment == null)
        {
          try
          {
            if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio140, "1"))
              vsEnvironment = Marshal.GetActiveObject(@"VisualStudio.DTE.14.0");
          }
          catch
          {
          }
        }
        if (vsEnvironment == null)
        {
          try
          {
            if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio150, "1"))
              vsEnvironment = Marshal.GetActiveObject(@"VisualStudio.DTE.15.0");
          }
          catch
          {
          }
        }
        if (vsEnvironment == null)
        {
          try
          {
            if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio160, "1"))
              vsEnvironment = Marshal.GetActiveObject(@"VisualStudio.DTE.16.0");
          }
          catch
          {
          }
        }
        // The found reference is released before prompting so this process does not hold the IDE
        // open. Retry leaves vsUnloaded false, so every version is probed again.
        if (vsEnvironment != null)
        {
          vsUnloaded = false;
          Marshal.ReleaseComObject(vsEnvironment);
          if (MessageBox.Show("You have Visual Studio .NET running at the moment. Please close the application.",
            "ObroVik for Office and .NET", MessageBoxButtons.RetryCancel,
            MessageBoxIcon.Warning) == DialogResult.Cancel)
          {
            // The exception leaves BeforeUninstall before anything is removed, so cancelling
            // leaves the installation untouched.
            throw new ApplicationException("The uninstallation process has been canceled.");
          }
        }
      } while (!vsUnloaded);

      // These folder names match the interopDir arguments that AfterInstall passes to
      // ExtractInterops, so the files unpacked there are removed here.
      RemoveInterops(installPath, "Office 2003");
      RemoveInterops(installPath, "Office 2007");
      RemoveInterops(installPath, "Office 2010");
      RemoveInterops(installPath, "Office 2013");
      RemoveInterops(installPath, "Office 2016");
      RemoveInterops(installPath, "VersionNeutral");
      RemoveInterops(installPath, "Office XP");

      // When both flags are set, 16 overrides 15. When neither is set the field keeps its current
      // value, which is 0 unless an earlier call in this process set it. The value is passed to
      // each uninstaller call below.
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio150, "1"))
      {
        latestVSVersion = 15;
      }
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio160, "1"))
      {
        latestVSVersion = 16;
      }
      // Unregistration
      try
      {
        // The path matches where WizardRegistration loads the wizard from during install.
        string wizardInstalled = Path.Combine(binPath, "Packages\\VS2005\\ObroVik.Wizard.dll");
        OBDELIXUninstaller.WizardUninstall(wizardInstalled, latestVSVersion);
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }

      // Each library gets its own try, so a failure shows a message box and the next library is
      // still attempted. Missing files are skipped. The second argument is true for every library
      // except ObroVik.Deployment.
      try
      {
        if (File.Exists(Path.Combine(binPath, "ObroVik.Design.2005.dll")))
        {
          OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.Design.2005.dll"), true, latestVSVersion);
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
          OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.MSO.2005.dll"), true, latestVSVersion);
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
          OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.RTD.2005.dll"), true, latestVSVersion);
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
          OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.SmartTag.2005.dll"), true, latestVSVersion);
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
          OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.VisualDesigner.dll"), true, latestVSVersion);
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
          OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.Design.BstgDesigner.dll"), true, latestVSVersion);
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
          OBDELIXUninstaller.AssemblyUninstall(Path.Combine(binPath, "ObroVik.Deployment.dll"), false, latestVSVersion);
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
      // The system folder plus "..\assembly\GAC_MSIL" is normalised by GetFullPath; for example
      // C:\Windows\System32 becomes C:\Windows\assembly\GAC_MSIL. The whole GAC clean-up is
      // skipped when that folder does not exist.
      string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
      windowsPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(windowsPath, "..\\assembly\\GAC_MSIL"));
      if (Directory.Exists(windowsPath))
      {
        // Uninstall GAC
        string pathDesign2005 = Path.Combine(windowsPath, "ObroVik.Design.2005");
        // Deleting the folder named after the assembly removes every cached version of it at once;
        // failures such as a locked file are ignored.
        if (Directory.Exists(pathDesign2005))
        {
          try
          {
            Directory.Delete(pathDesign2005, true);
          }
          catch (Exception)
          {
          }
        }
        pathDesign2005 = Path.Combine(windowsPath, "ObroVik.MSO.2005");
        if (Directory.Exists(pathDesign2005))
        {
          try
          {
            Directory.Delete(pathDesign2005, true);
          }
          catch (Exception)
          {
          }
        }
        pathDesign2005 = Path.Combine(windowsPath, "ObroVik.RTD.2005");
        if (Directory.Exists(pathDesign2005))
        {
          try
          {
            Directory.Delete(pathDesign2005, true);
          }
          catch (Exception)
          {
          }
        }
        pathDesign2005 = Path.Combine(windowsPath, "ObroVik.SmartTag.2005");
        if (Directory.Exists(pathDesign2005))
        {
          try
          {
            Directory.Delete(pathDesign2005, true);
          }
          catch (Exception)
          {
          }
        }
        pathDesign2005 = Path.Combine(windowsPath, "ObroVik.VisualDesigner");
        if (Directory.Exists(pathDesign2005))
        {
          try
          {
            Directory.Delete(pathDesign2005, true);
          }
          catch (Exception)
          {
          }
        }
        pathDesign2005 = Path.Combine(windowsPath, "ObroVik.Design.BstgDesigner");
        if (Directory.Exists(pathDesign2005))
        {
          try
          {
            Directory.Delete(pathDesign2005, true);
          }
          catch (Exception)
          {
          }
        }
        pathDesign2005 = Path.Combine(windowsPath, "ObroVik.Deployment");
        // The Deployment folder is removed only when it holds no .dll at any depth, so a copy
        // still present after AssemblyUninstall keeps the folder in place.
        if (Directory.Exists(pathDesign2005) && (0 == Directory.GetFiles(pathDesign2005, "*.dll", SearchOption.AllDirectories).Length))
        {
          try
          {
            Directory.Delete(pathDesign2005, true);
          }
          catch (Exception)
          {
          }
        }
      }

      // unregister help
      string docsPath = Path.Combine(installPath, "Docs");
      // Help is unregistered only when both the Docs folder and its helpcontentsetup.msha are
      // present.
      if (Directory.Exists(docsPath) && File.Exists(Path.Combine(docsPath, "helpcontentsetup.msha")))
      {
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio100, "1"))
        {
          // For version 10 the Help v1.0 key's AppRoot value names the folder of
          // HelpLibManager.exe, which takes /product and /version switches. Versions 11 to 16 use
          // HlpCtntMgr.exe with /operation and /catalogName instead.
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v1.0", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HelpLibManager.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio10
                    ProcessFile(fileName, "/silent /product \"VS\" /version 100 /locale en-US /uninstall /vendor \"ObroVik\" /productName \"ObroVik for Office and .NET\" /mediaBookList \"ObroVik for Office and .NET Reference\"", false);
                  }
                  catch (Exception ex)
                  {
                    Trace.WriteLine("ObroVik Help installation error (VS2010): " + ex.Message);
                  }
                }
              }
            }
          }
        }
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio110, "1"))
        {
          // From version 11 onward each version reads a different Help v2.x key (11 → v2.0, 12 →
          // v2.1, 14 → v2.2, 15 and 16 → v2.3). The catalog name follows the version number, and
          // the .msha path is passed as sourceUri.
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.0", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HlpCtntMgr.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio11
                    ProcessFile(fileName, "/silent /operation uninstall /catalogName VisualStudio11 /locale en-US /vendor \"ObroVik\" /productName \"ObroVik for Office and .NET\" /sourceUri \"" + docsPath + "\\helpcontentsetup.msha\"", false);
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
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio120, "1"))
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.1", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HlpCtntMgr.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio12
                    ProcessFile(fileName, "/silent /operation uninstall /catalogName VisualStudio12 /locale en-US /vendor \"ObroVik\" /productName \"ObroVik for Office and .NET\" /sourceUri \"" + docsPath + "\\helpcontentsetup.msha\"", false);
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
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio140, "1"))
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.2", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HlpCtntMgr.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio14
                    ProcessFile(fileName, "/silent /operation uninstall /catalogName VisualStudio14 /locale en-US /vendor \"ObroVik\" /productName \"ObroVik for Office and .NET\" /sourceUri \"" + docsPath + "\\helpcontentsetup.msha\"", false);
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
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio150, "1"))
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.3", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HlpCtntMgr.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio15
                    ProcessFile(fileName, "/silent /operation uninstall /catalogName VisualStudio15 /locale en-US /vendor \"ObroVik\" /productName \"ObroVik for Office and .NET\" /sourceUri \"" + docsPath + "\\helpcontentsetup.msha\"", false);
                  }
                  catch (Exception ex)
                  {
                    Trace.WriteLine("ObroVik Help installation error (VS 2017): " + ex.Message);
                  }
                }
              }
            }
          }
        }
        // Version 16 shares Help v2.3 and the VisualStudio15 catalog, so this block runs only when
        // 15 is not also selected; otherwise the same uninstall would run twice.
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio160, "1") && !Projects.Common.Utilities.CompareOBDELIXStrings(vstudio150, "1"))
        {
          // Visual Studio 16 reuses catalog VisualStudio15
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.3", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HlpCtntMgr.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio15
                    ProcessFile(fileName, "/silent /operation uninstall /catalogName VisualStudio15 /locale en-US /vendor \"ObroVik\" /productName \"ObroVik for Office and .NET\" /sourceUri \"" + docsPath + "\\helpcontentsetup.msha\"", false);
                  }
                  catch (Exception ex)
                  {
                    Trace.WriteLine("ObroVik Help installation error (VS 2019): " + ex.Message);
                  }
                }
              }
            }
          }
        }
      }

      // defInstallFolder is passed by ref and reused for each version. devenv.exe in that folder
      // is run only when the check succeeds and the folder is non-empty. /setup makes the IDE
      // rebuild its package configuration, and any failure to run it is ignored.
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio100, "1") && Projects.Common.Utilities.CheckInstalledVSVersion("10.0", ref defInstallFolder) && (defInstallFolder != string.Empty))
      {
        string devenvFile = Path.Combine(defInstallFolder, "devenv.exe");
        if (File.Exists(devenvFile))
        {
          try
          {
            Process process = new Process();
            process.StartInfo.FileName = devenvFile;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.Arguments = "/setup";
            process.Start();
            process.WaitForExit();
          }
          catch
          {
          }
        }
      }
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio110, "1") && Projects.Common.Utilities.CheckInstalledVSVersion("11.0", ref defInstallFolder) && (defInstallFolder != string.Empty))
      {
        string devenvFile = Path.Combine(defInstallFolder, "devenv.exe");
        if (File.Exists(devenvFile))
        {
          try
          {
            Process process = new Process();
            process.StartInfo.FileName = devenvFile;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.Arguments = "/setup";
            process.Start();
            process.WaitForExit();
          }
          catch
          {
          }
        }
      }
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio120, "1") && Projects.Common.Utilities.CheckInstalledVSVersion("12.0", ref defInstallFolder) && (defInstallFolder != string.Empty))
      {
        string devenvFile = Path.Combine(defInstallFolder, "devenv.exe");
        if (File.Exists(devenvFile))
        {
          try
          {
            Process process = new Process();
            process.StartInfo.FileName = devenvFile;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.Arguments = "/setup";
            process.Start();
            process.WaitForExit();
          }
          catch
          {
          }
        }
      }
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio140, "1") && Projects.Common.Utilities.CheckInstalledVSVersion("14.0", ref defInstallFolder) && (defInstallFolder != string.Empty))
      {
        string devenvFile = Path.Combine(defInstallFolder, "devenv.exe");
        if (File.Exists(devenvFile))
        {
          try
          {
            Process process = new Process();
            process.StartInfo.FileName = devenvFile;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.Arguments = "/setup";
            process.Start();
            process.WaitForExit();
          }
          catch
          {
          }
        }
      }
      // Versions 15 and 16 have no single registry install folder, so every instance from
      // GetVSInstallDir is refreshed with /updateconfiguration. BuildTools instances are skipped
      // because the EndsWith test sees them without a trailing separator. Each instance has its
      // own try, so one failure does not stop the rest.
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio150, "1"))
      {
        foreach (var instDir in GetVSInstallDir(15))
        {
          if (instDir.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
            continue;

          try
          {
            var devenvFile = Path.Combine(instDir, "Common7\\IDE\\devenv.exe");
            if (File.Exists(devenvFile))
            {
              Process process = new Process();
              process.StartInfo.FileName = devenvFile;
              process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
              process.StartInfo.Arguments = "/updateconfiguration";
              process.Start();
              process.WaitForExit();
            }
          }
          catch
          {
          }
        }
      }

      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio160, "1"))
      {
        foreach (var instDir in GetVSInstallDir(16))
        {
          if (instDir.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
            continue;

          try
          {
            var devenvFile = Path.Combine(instDir, "Common7\\IDE\\devenv.exe");
            if (File.Exists(devenvFile))
            {
              Process process = new Process();
              process.StartInfo.FileName = devenvFile;
              process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
              process.StartInfo.Arguments = "/updateconfiguration";
              process.Start();
              process.WaitForExit();
            }
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Checks the MSO library first, then registers the assemblies and wizard, unpacks interops,
    /// installs help and refreshes each selected IDE. The msoExists, rtdExists and stExists flags
    /// skip the matching library entirely. Exceptions from the header check, AssemblyRegistration,
    /// WizardRegistration and ExtractInterops propagate to the caller; the help and IDE steps
    /// swallow theirs.
    /// </summary>
    public static void AfterInstall(string installPath, 
      string vstudio100, string vstudio110, string vstudio120, string vstudio140, string vstudio150, string vstudio160,
      bool msoExists, bool rtdExists, bool stExists)
    {
      // FileMode.Open makes a missing Bin\ObroVik.MSO.2005.dll throw before anything is
      // registered. The first three bytes are compared with fixed values, and any mismatch throws
      // the "not activated" exception, stopping the install at this point.
      using (FileStream fs = new FileStream(Path.Combine(Path.Combine(installPath, "Bin"), "ObroVik.MSO.2005.dll"), FileMode.Open))
      {
        byte[] data = new byte[3];
        // The buffer starts zeroed, so a file shorter than three bytes, where Read returns fewer
        // bytes, fails the comparison instead of passing it.
        fs.Read(data, 0, 3);
        fs.Close();
        if ((data[0] != 77) || (data[1] != 90) || (data[2] != 144))
        {
          throw new Exception("ObroVik for Microsoft Office and .NET library is not activated!");
        }
      }

      // The resolver is hooked only when 15 or 16 is selected. It lets assemblies loaded from Bin
      // find dependencies in that IDE's folders during the registration below, so it must be
      // attached before AssemblyRegistration runs. Each call adds another handler, and none is
      // removed.
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio150, "1")
        ||
        Projects.Common.Utilities.CompareOBDELIXStrings(vstudio160, "1")
        )
      {
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio150, "1"))
        {
          latestVSVersion = 15;
        }
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio160, "1"))
        {
          latestVSVersion = 16;
        }
        AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
      }

      // When a flag is true that library gets no COM, GAC or marker-key registration from this
      // call.
      if (!msoExists)
      {
        AssemblyRegistration("ObroVik.MSO.2005", installPath, true);
      }
      if (!rtdExists)
      {
        AssemblyRegistration("ObroVik.RTD.2005", installPath, true);
      }
      if (!stExists)
      {
        AssemblyRegistration("ObroVik.SmartTag.2005", installPath, true);
      }

      // Passing false skips COM and type library registration; these four still go into the GAC
      // and get a marker key. Only ObroVik.Design.2005 among them is COM-registered.
      AssemblyRegistration("ObroVik.Deployment", installPath, false);
      AssemblyRegistration("ObroVik.Design.BstgDesigner", installPath, false);
      AssemblyRegistration("ObroVik.VisualDesigner", installPath, false);
      AssemblyRegistration("ObroVik.Design.2005", installPath, true);

      // The wizard is registered with its code base from Bin\Packages\VS2005 rather than through
      // the GAC.
      WizardRegistration("ObroVik.Wizard", installPath);

      // Install Interop Assemblies
      ExtractInterops(installPath, "2003", "Office 2003");
      // Each call unpacks the embedded "PelteLor.<versionName>.exe" into the matching interop
      // folder, runs it and deletes it. A folder that does not exist is skipped, so only interop
      // sets laid down by the installer are processed.
      ExtractInterops(installPath, "2007", "Office 2007");
      ExtractInterops(installPath, "2010", "Office 2010");
      ExtractInterops(installPath, "2013", "Office 2013");
      ExtractInterops(installPath, "2016", "Office 2016");
      ExtractInterops(installPath, "Neutral", "VersionNeutral");
      ExtractInterops(installPath, "XP", "Office XP");

      // register help
      string instDir = string.Empty;
      string sourceMediaPath = Path.Combine(installPath, "Docs");
      if (Directory.Exists(sourceMediaPath) && File.Exists(Path.Combine(sourceMediaPath, "helpcontentsetup.msha")))
      {
        // Mirrors the uninstall: same registry keys and tools, but with an install operation that
        // points at the .msha in the Docs folder. Errors are only traced, so a help failure never
        // stops setup.
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio100, "1"))
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v1.0", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HelpLibManager.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio10
                    ProcessFile(fileName, "/silent /product \"VS\" /version 100 /locale en-US /sourceMedia \"" + sourceMediaPath + "\\helpcontentsetup.msha\"", false);
                  }
                  catch (Exception ex)
                  {
                    Trace.WriteLine("ObroVik Help installation error (VS2010): " + ex.Message);
                  }
                }
              }
            }
          }
        }
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio110, "1"))
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.0", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HlpCtntMgr.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio11
                    ProcessFile(fileName, "/silent /operation install /catalogName VisualStudio11 /locale en-US /sourceUri \"" + sourceMediaPath + "\\helpcontentsetup.msha\"", false);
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
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio120, "1"))
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.1", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HlpCtntMgr.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio12
                    ProcessFile(fileName, "/silent /operation install /catalogName VisualStudio12 /locale en-US /sourceUri \"" + sourceMediaPath + "\\helpcontentsetup.msha\"", false);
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
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio140, "1"))
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.2", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HlpCtntMgr.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio14
                    ProcessFile(fileName, "/silent /operation install /catalogName VisualStudio14 /locale en-US /sourceUri \"" + sourceMediaPath + "\\helpcontentsetup.msha\"", false);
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
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio150, "1"))
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.3", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HlpCtntMgr.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio15
                    ProcessFile(fileName, "/silent /operation install /catalogName VisualStudio15 /locale en-US /sourceUri \"" + sourceMediaPath + "\\helpcontentsetup.msha\"", false);
                  }
                  catch (Exception ex)
                  {
                    Trace.WriteLine("ObroVik Help installation error (VS 2017): " + ex.Message);
                  }
                }
              }
            }
          }
        }
        // Version 16 installs into the VisualStudio15 catalog only when 15 is not selected, so the
        // catalog is not installed twice.
        if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio160, "1") && !Projects.Common.Utilities.CompareOBDELIXStrings(vstudio150, "1"))
        {
          // Visual Studio 16 reuses catalog VisualStudio15
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.3", false))
          {
            if (Key.CurrentKey != null)
            {
              string fileName = (string)Key.CurrentKey.GetValue("AppRoot", (object)string.Empty);
              if (!string.IsNullOrEmpty(fileName))
              {
                fileName = Path.Combine(fileName, "HlpCtntMgr.exe");
                if (File.Exists(fileName))
                {
                  try
                  {
                    // CATALOG VisualStudio15
                    ProcessFile(fileName, "/silent /operation install /catalogName VisualStudio15 /locale en-US /sourceUri \"" + sourceMediaPath + "\\helpcontentsetup.msha\"", false);
                  }
                  catch (Exception ex)
                  {
                    Trace.WriteLine("ObroVik Help installation error (VS 2019): " + ex.Message);
                  }
                }
              }
            }
          }
        }
      }

      // Versions 10 to 14 read InstallDir from HKLM\SOFTWARE\Microsoft\VisualStudio\<version> and
      // run devenv.exe /setup from there, unlike the uninstall path, which uses
      // CheckInstalledVSVersion. instDir is shared across these blocks and overwritten by each
      // one.
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio100, "1"))
      {
        try
        {
          // The whole lookup and run sits in one try per version, so a missing key, an unreadable
          // value or a failure to start devenv is skipped silently.
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\10.0", false))
          {
            if (Key.CurrentKey != null)
            {
              instDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)string.Empty);
              if (instDir != string.Empty)
              {
                string exePath = Path.Combine(instDir, "devenv.exe");
                if (File.Exists(exePath))
                {
                  Process process = new Process();
                  process.StartInfo.FileName = exePath;
                  process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                  process.StartInfo.Arguments = "/setup";
                  process.Start();
                  process.WaitForExit();
                }
              }
            }
          }
        }
        catch
        {
        }
      }
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio110, "1"))
      {
        try
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\11.0", false))
          {
            if (Key.CurrentKey != null)
            {
              instDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)string.Empty);
              if (instDir != string.Empty)
              {
                string exePath = Path.Combine(instDir, "devenv.exe");
                if (File.Exists(exePath))
                {
                  Process process = new Process();
                  process.StartInfo.FileName = exePath;
                  process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                  process.StartInfo.Arguments = "/setup";
                  process.Start();
                  process.WaitForExit();
                }
              }
            }
          }
        }
        catch
        {
        }
      }
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio120, "1"))
      {
        try
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\12.0", false))
          {
            if (Key.CurrentKey != null)
            {
              instDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)string.Empty);
              if (instDir != string.Empty)
              {
                string exePath = Path.Combine(instDir, "devenv.exe");
                if (File.Exists(exePath))
                {
                  Process process = new Process();
                  process.StartInfo.FileName = exePath;
                  process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                  process.StartInfo.Arguments = "/setup";
                  process.Start();
                  process.WaitForExit();
                }
              }
            }
          }
        }
        catch
        {
        }
      }
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio140, "1"))
      {
        try
        {
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\14.0", false))
          {
            if (Key.CurrentKey != null)
            {
              instDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)string.Empty);
              if (instDir != string.Empty)
              {
                string exePath = Path.Combine(instDir, "devenv.exe");
                if (File.Exists(exePath))
                {
                  Process process = new Process();
                  process.StartInfo.FileName = exePath;
                  process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                  process.StartInfo.Arguments = "/setup";
                  process.Start();
                  process.WaitForExit();
                }
              }
            }
          }
        }
        catch
        {
        }
      }
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio150, "1"))
      {
        // Same per-instance /updateconfiguration refresh as in BeforeUninstall; BuildTools
        // instances are skipped and each failure is ignored.
        foreach (var instDir1 in GetVSInstallDir(15))
        {
          if (instDir1.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
            continue;

          try
          {
            var exePath = Path.Combine(instDir1, "Common7\\IDE\\devenv.exe");
            if (File.Exists(exePath))
            {
              Process process = new Process();
              process.StartInfo.FileName = exePath;
              process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
              process.StartInfo.Arguments = "/updateconfiguration";
              process.Start();
              process.WaitForExit();
            }
          }
          catch
          {
          }
        }
      }
      if (Projects.Common.Utilities.CompareOBDELIXStrings(vstudio160, "1"))
      {
        foreach (var instDir1 in GetVSInstallDir(16))
        {
          if (instDir1.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
            continue;

          try
          {
            var exePath = Path.Combine(instDir1, "Common7\\IDE\\devenv.exe");
            if (File.Exists(exePath))
            {
              Process process = new Process();
              process.StartInfo.FileName = exePath;
              process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
              process.StartInfo.Arguments = "/updateconfiguration";
              process.Start();
              process.WaitForExit();
            }
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Handles AssemblyResolve for the current AppDomain using the shared latestVSVersion. When no
    /// file is found in the IDE folders it returns this installer's own assembly rather than null.
    /// </summary>
    private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
      Assembly assembly = ResolveAssembly(args.Name, latestVSVersion);
      if (null == assembly)
      {
        assembly = typeof(InstallWorkflow).Assembly;
      }
      return assembly;
    }

    /// <summary>
    /// Searches Common7\IDE\PrivateAssemblies and then PublicAssemblies in each non-BuildTools
    /// instance of vsVersion and loads the first file found. An empty name or vsVersion 0 returns
    /// null without searching, and any exception also yields null.
    /// </summary>
    public static Assembly ResolveAssembly(string assemblyName, int vsVersion)
    {
      Assembly assembly = null;
      try
      {
        if (!string.IsNullOrEmpty(assemblyName) && (vsVersion != 0))
        {
          foreach (var instDir in GetVSInstallDir(vsVersion))
          {
            if (instDir.EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
              continue;

            string privateAssembliesPath = Path.Combine(instDir, "Common7\\IDE");
            if (Directory.Exists(privateAssembliesPath))
            {
              string fileName = assemblyName;
              int index = fileName.IndexOf(",");
              if (index > 0)
              {
                fileName = fileName.Substring(0, index);
              }
              fileName += ".dll";
              string fullPath = Path.Combine(privateAssembliesPath, "PrivateAssemblies\\" + fileName);
              if (File.Exists(fullPath))
              {
                // LoadFile loads from this exact path, and break ends the search at the first
                // instance that has the file.
                assembly = Assembly.LoadFile(fullPath);
                break;
              }
              else
              {
                fullPath = Path.Combine(privateAssembliesPath, "PublicAssemblies\\" + fileName);
                if (File.Exists(fullPath))
                {
                  assembly = Assembly.LoadFile(fullPath);
                  break;
                }
              }
            }
          }
        }
      }
      catch (Exception)
      {
      }

      return assembly;
    }

    static CultureInfo wizardLocalization = CultureInfo.InvariantCulture;

    /// <summary>
    /// The embedded bytes are read before the folder check, so a missing resource fails even when
    /// the folder is absent. Otherwise nothing is written unless the interop folder exists. The
    /// executable is written as &lt;folder&gt;\&lt;versionName&gt;.exe, run hidden from that folder
    /// and awaited.
    /// </summary>
    private static void ExtractInterops(string installPath, string versionName, string interopDir)
    {
      byte[] bytes = Projects.Common.Utilities.GetEmbeddedStream("PelteLor." + versionName + ".exe");
      string interopPath = Path.Combine(installPath, "Redistributables\\Interop Assemblies");
      interopPath = Path.Combine(interopPath, interopDir);
      if (Directory.Exists(interopPath))
      {
        interopPath = Path.Combine(interopPath, versionName + ".exe");
        try
        {
          Projects.Common.Utilities.SaveDataItem(interopPath, bytes);
          Process process = null;
          try
          {
            process = new Process();
            process.StartInfo.FileName = interopPath;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(interopPath);
            process.Start();
            process.WaitForExit();
          }
          finally
          {
            if (process != null)
            {
              process.Close();
              process.Dispose();
            }
          }
        }
        finally
        {
          // The outer finally deletes the extracted executable whether saving or running
          // succeeded. Any exception still propagates to AfterInstall after the clean-up, while a
          // failure of the delete itself is ignored.
          if (File.Exists(interopPath))
          {
            try
            {
              File.Delete(interopPath);
            }
            catch
            {
            }
          }
        }
      }
    }

    /// <summary>
    /// With force the folder is deleted recursively. Without force it is removed only when it has
    /// no files at its top level; Directory.Delete is still recursive, so any subfolders go with
    /// it. A missing folder and any deletion error are ignored.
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
          else if (Directory.GetFiles(dirPath).Length == 0)
          {
            Directory.Delete(dirPath, true);
          }
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Probes HKLM registry keys from 14.0 down to 7.0 and returns the first version whose
    /// InstallDir is non-empty, leaving installDir set to that folder. If none matches it returns
    /// the empty string. installDir may hold "" from a key that exists with an empty value. Each
    /// probe has its own try, so an error moves on to the next older version.
    /// </summary>
    private static string GetVSLatestVersion(ref string installDir)
    {
      try
      {
        using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\14.0", false))
        {
          if (Key.CurrentKey != null)
          {
            installDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)"");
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
        using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\12.0", false))
        {
          if (Key.CurrentKey != null)
          {
            installDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)"");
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
        using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\11.0", false))
        {
          if (Key.CurrentKey != null)
          {
            installDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)"");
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
        using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\10.0", false))
        {
          if (Key.CurrentKey != null)
          {
            installDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)"");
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
        using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\9.0", false))
        {
          if (Key.CurrentKey != null)
          {
            installDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)"");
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
        using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\8.0", false))
        {
          if (Key.CurrentKey != null)
          {
            installDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)"");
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
        using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.1", false))
        {
          if (Key.CurrentKey != null)
          {
            installDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)"");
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
        using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.0", false))
        {
          if (Key.CurrentKey != null)
          {
            installDir = (string)Key.CurrentKey.GetValue("InstallDir", (object)"");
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
    /// Returns true when the key for fullName under the InstalledProducts key has any value whose
    /// data equals frameworkVersion through CompareOBDELIXStrings. A missing key gives false. A
    /// non-string value makes the cast throw, and the outer catch then returns false even if a
    /// later value would have matched.
    /// </summary>
    private static bool IsProductInstalled(string frameworkVersion, string fullName)
    {
      try
      {
        using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.OpenKey(
          "SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\" + fullName, false))
        {
          if (Key.CurrentKey != null)
          {
            string[] valueNames = Key.CurrentKey.GetValueNames();
            for (int i = 0; i < valueNames.Length; i++)
            {
              if (Projects.Common.Utilities.CompareOBDELIXStrings((string)Key.CurrentKey.GetValue(valueNames[i], (object)string.Empty), frameworkVersion))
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
    /// For each registrable type with a GUID and ProgID, the InprocServer32 default value is
    /// rewritten to a full path to mscoree.dll. This happens only when the CLSID's ProgID entry
    /// matches, so classes owned by other registrations are left alone. An empty mscoreePath
    /// selects the system folder, which is what every caller here passes.
    /// </summary>
    private static void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath)
    {
      Guid tempGuid = Guid.Empty;
      string progId;
      Type[] types = regService.GetRegistrableTypesInAssembly(assembly);
      foreach (Type type in types)
      {
        try
        {
          tempGuid = type.GUID;
          progId = regService.GetProgIdForType(type);
          if ((tempGuid != Guid.Empty) && (progId != string.Empty))
          {
            // Guid.ToString() gives the hyphenated form without braces, so the braces are added to
            // match the CLSID key name.
            using (OBDELIXRegistry Key = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + tempGuid.ToString() + "}\\ProgID", false))
            {
              if (Key.CurrentKey != null)
              {
                if (Projects.Common.Utilities.CompareOBDELIXStrings((string)Key.CurrentKey.GetValue("", (object)string.Empty), progId))
                {
                  using (OBDELIXRegistry InprocServer32Key = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + tempGuid.ToString() + "}\\InprocServer32", true))
                  {
                    if (InprocServer32Key.CurrentKey != null)
                    {
                      if (mscoreePath == string.Empty)
                      {
                        InprocServer32Key.CurrentKey.SetValue("", (object)Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
                      }
                      else
                      {
                        InprocServer32Key.CurrentKey.SetValue("", (object)Path.Combine(mscoreePath, "mscoree.dll"));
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
    /// Loads the wizard from Bin\Packages\VS2005 and COM-registers it with SetCodeBase, so the
    /// registry records its file location rather than relying on the GAC, then pins the
    /// InprocServer32 path. A load or registration failure propagates to AfterInstall.
    /// </summary>
    private static void WizardRegistration(string aseemblyName, string installPath)
    {
      Assembly asbl = Assembly.LoadFrom(Path.Combine(Path.Combine(installPath, @"Bin\Packages\VS2005"), aseemblyName + ".dll"));
      RegistrationServices regAsm = new RegistrationServices();
      regAsm.RegisterAssembly(asbl, AssemblyRegistrationFlags.SetCodeBase);
      SetFullPathForMscoree(asbl, regAsm, string.Empty);
    }

    /// <summary>
    /// 0 means no version 15 or 16 was selected; ResolveAssembly skips its search for 0. It is
    /// written by both setup entry points and read by the resolve handler.
    /// </summary>
    static int latestVSVersion = 0;

    /// <summary>
    /// Loads the library from Bin. COM and type library registration happen only when regAsm is
    /// true and GACInstall reports the assembly as not yet installed. Adding it to the GAC then
    /// happens in every case. Last, an empty marker key named by the assembly's full name is
    /// created under the same InstalledProducts path that IsProductInstalled reads; a failure to
    /// create it is ignored.
    /// </summary>
    private static void AssemblyRegistration(string aseemblyName, string installPath, bool regAsm)
    {
      string binPath = Path.Combine(installPath, "Bin");
      Assembly asbl = Assembly.LoadFrom(Path.Combine(binPath, aseemblyName + ".dll"));
      if (asbl != null)
      {
        if (!GACInstall.IsInstalled(asbl.FullName))
        {
          if (regAsm)
          {
            // COM registration
            RegistrationServices registrationServices = new RegistrationServices();
            // AssemblyRegistrationFlags.None records no code base, unlike the wizard registration,
            // so COM finds this assembly through the GAC entry added below.
            registrationServices.RegisterAssembly(asbl, AssemblyRegistrationFlags.None);
            SetFullPathForMscoree(asbl, registrationServices, string.Empty);

            // Type library registration
            TypelibExporter tlbExporter = new TypelibExporter();
            // ExportAssembly builds a type library from the loaded assembly. RegisterTypeLib then
            // records it under the exporter's TLBName with that file's folder as the help
            // directory; a failure throws through PreserveSig = false.
            ComTypes.ITypeLib typeLib = tlbExporter.ExportAssembly(asbl);
            if (typeLib != null)
            {
              RegisterTypeLib(typeLib, tlbExporter.TLBName, Path.GetDirectoryName(tlbExporter.TLBName));
            }
          }
        }

        // Add to GAC
        GACInstall.AddAssemblyToCache(Path.Combine(binPath, aseemblyName + ".dll"), Path.Combine(binPath, aseemblyName + ".dll"));

        try
        {
          // obrovik registration
          using (OBDELIXRegistry Key = OBDELIXRegistry.LocalMachine.CreateKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\" + asbl.FullName))
          {
          }
        }
        catch
        {
        }
      }
    }
  }
}
