namespace ObroVik.Wizard
{
  using System;
  using System.ComponentModel.Design;
  using System.IO;
  using EnvDTE;
  using Microsoft.VisualStudio.Shell.Interop;
  using ObroVik.Projects.Common;

  public partial class OBDELIXPackage
  {
    /// <summary>
    /// The package's start-up, once Visual Studio has sited it: the trial state, the IDE services
    /// the commands use, the satellite DLL with the About-box resources, the registrar's hook into
    /// the build, and the licence and update timers.
    /// </summary>
    protected override void Initialize()
    {
      base.Initialize();

      // The evaluation period was started by the package's registration (PackageRegister).
      trialPeriodExpired = !EvaluationChecker.ValidateLicense();

      application = GetService(typeof(SDTE)) as _DTE;
      designerService = GetService(typeof(IDesignerEventService)) as IDesignerEventService;
      uiShell = GetService(typeof(SVsUIShell)) as IVsUIShell;
      dialogFactory = GetService(typeof(SVsThreadedWaitDialogFactory)) as IVsThreadedWaitDialogFactory;
      vsStatusBar = GetService(typeof(SVsStatusbar)) as IVsStatusbar;

      // The satellite sits in the language folder beside the package assembly; without it the
      // resource readers give their empty results.
      rootPath = Path.GetDirectoryName(GetType().Assembly.Location);
      fullDllName = Path.Combine(Path.Combine(rootPath, relativePath), dllName);
      if (File.Exists(fullDllName))
        hDllModule = LoadLibraryEx(fullDllName, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);

      if (application != null)
        regHelper.ConnectToDTE(application, dialogFactory, uiShell, vsStatusBar);

      if (trialPeriodExpired)
      {
        licenseTimer.Tick += new EventHandler(licenseTimer_Tick);
        licenseTimer.Enabled = true;
      }

      // The user can turn the update check off ("don't show it again" writes CheckForUpdates=0).
      if (allowCheckForUpdates)
      {
        using (OBDELIXRegistry key = OBDELIXRegistry.CurrentUser.OpenKey(OBDELIXConstants.obdelixProductSettingsRegKey, false))
        {
          if (key.CurrentKey != null && Convert.ToInt32(key.CurrentKey.GetValue("CheckForUpdates", 1)) == 0)
            allowCheckForUpdates = false;
        }
      }

      if (allowCheckForUpdates)
      {
        updateTimer = new System.Windows.Forms.Timer();
        updateTimer.Interval = 10000;
        updateTimer.Tick += new EventHandler(updateTimer_Tick);
        updateTimer.Enabled = true;
      }
    }
  }
}
