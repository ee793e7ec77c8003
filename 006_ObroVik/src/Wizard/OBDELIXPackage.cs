/*
 * Adds Visual Studio menu commands that register, unregister, sign and package a single selected
 * add-in project, and installs or removes wizard template files for several Visual Studio
 * versions. The IDE calls QueryStatus to decide whether each command is hidden, shown disabled or
 * enabled, and calls Exec to run it. Both rely on IsEnabled, which inspects the one active
 * project's references, and on the shared trialPeriodExpired and wizardBusy flags. Strings, icons
 * and bitmaps are read with Win32 resource calls from the module held in hDllModule, which Dispose
 * frees. A background download compares a published version with the assembly's own version. The
 * static PackageRegister and PackageUnregister run at COM registration time: they read per-version
 * flags from the registry, write or delete registry entries through RegPkgContext and the hive
 * classes, and copy or delete template files.
 */
namespace ObroVik.Wizard
{
  using System;
  using System.Text;
  using System.Data;
  using System.Drawing;
  using System.Deployment;
  using System.Security;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Reflection;
  using System.ComponentModel.Design;
  using System.ComponentModel;
  using EnvDTE;
  using EnvDTE80;
  using System.Net;
  using System.Threading;
  using System.Resources;
  using System.Globalization;
  using System.Collections;
  using System.Collections.Generic;
  using System.Runtime.Serialization.Formatters;
  using System.Xml.Schema;
  using System.Xml.Serialization;
  using System.Windows.Forms;
  using ObroVik.Projects.Common;
  using Microsoft.VisualStudio.Shell.Interop;
  using Microsoft.VisualStudio;
  using Microsoft.VisualStudio.OLE.Interop;
  using Microsoft.VisualStudio.Setup.Configuration;
  
  using Microsoft.Win32;

  using OLECMDF = ObroVik.Projects.Common.OLECMDF;
  using Constants = Microsoft.VisualStudio.OLE.Interop.Constants;
  using Thread = System.Threading.Thread;
  using IVsInstalledProduct = ObroVik.Projects.Common.IVsInstalledProduct;

  /// <summary>
  /// This is the class that implements the package exposed by this assembly.
  /// </summary>
  [OBDELIXDefaultRegistryRoot(@"Software\Microsoft\VisualStudio")]
  [OBDELIXPackageRegistration]
  [OBDELIXInstalledProductRegistration(UseInterface = true)]
  [OBDELIXProvideMenuResource(1000, 1)]
  [OBDELIXRegisterLoadKey("Standard", "8.0", "ObroVik for Microsoft Office and .NET", "ObroVik", 207)]
  [OBDELIXRegisterAutoLoad("F1536EF8-92EC-443C-9ED7-FDADF150DA82")]
  [Guid("5F3E14E2-C83A-47D7-9679-ACD08147E061")]
  public partial class OBDELIXPackage : VSPackage, IVsInstalledProduct, IWin32Window, IApplicationContext
  {
    #region WIN32
    /// <summary>
    /// Win32 resource type identifiers, passed as integer pseudo-pointers in the pType argument of
    /// FindResource and EnumResourceNames.
    /// </summary>
    public static readonly IntPtr RT_ICON = (IntPtr)3;
    public static readonly IntPtr RT_GROUP_ICON = (IntPtr)14;
    public static readonly IntPtr RT_BITMAP = (IntPtr)2;
    public static readonly IntPtr RT_STRING = (IntPtr)6;

    /// <summary>
    /// With this flag, LoadLibraryEx maps a module only so that its resources can be read; none of
    /// its code is run.
    /// </summary>
    public static readonly uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

    /// <summary>
    /// Signature of the callback that EnumResourceNames calls once for each resource name.
    /// Returning true continues the enumeration and returning false stops it.
    /// </summary>
    public delegate bool EnumResNameProc(IntPtr hModule, IntPtr pType, IntPtr pName, IntPtr param);

    /// <summary>
    /// Declared with SetLastError, so when a call fails the Win32Exception thrown after it carries
    /// this call's error code.
    /// </summary>
    [DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
    public static extern IntPtr LoadLibraryEx([MarshalAs(UnmanagedType.LPWStr)] string strFileName, IntPtr hFile, uint ulFlags);

    /// <summary>
    /// Dispose uses this to release hDllModule.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError = true)]
    public static extern bool FreeLibrary(IntPtr hModule);

    /// <summary>
    /// The argument order is module, name, type. The callers pass an integer id as the name and one
    /// of the RT_ constants above as the type.
    /// </summary>
    [DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
    public static extern IntPtr FindResource(IntPtr hModule, IntPtr pName, IntPtr pType);

    /// <summary>
    /// Returns a handle to the resource data. The string-table walks below treat this handle
    /// directly as a pointer to the first length word.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError = true)]
    public static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResource);

    /// <summary>
    /// Size of a resource in bytes. The string walks do not use it; they rely on the fixed count of
    /// 16 entries per block.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError = true)]
    public static extern uint SizeofResource(IntPtr hModule, IntPtr hResource);

    [DllImport("Kernel32.dll")]
    public static extern IntPtr LockResource(IntPtr hGlobal);

    /// <summary>
    /// Called after each string-table walk on the handle that LoadResource returned.
    /// </summary>
    [DllImport("Kernel32.dll")]
    public static extern int FreeResource(IntPtr hglbResource);

    /// <summary>
    /// The callback runs synchronously, once per name, before this call returns. objectList is
    /// therefore complete as soon as the call finishes.
    /// </summary>
    [DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
    public static extern int EnumResourceNames(IntPtr hModule, IntPtr pType, EnumResNameProc enumFunc, IntPtr param);

    /// <summary>
    /// Takes an integer icon id from the module's icon groups and returns a handle, or zero if the
    /// id is not present.
    /// </summary>
    [DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
    public static extern IntPtr LoadIcon(IntPtr hInstance, IntPtr pName);

    /// <summary>
    /// Takes an integer bitmap id and returns an HBITMAP, or zero if the id is missing.
    /// </summary>
    [DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
    public static extern IntPtr LoadBitmap(IntPtr hInstance, IntPtr pName);

    [DllImport("Shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern IntPtr ExtractIcon(IntPtr hInstance, [MarshalAs(UnmanagedType.LPWStr)] string strFileName, uint uiIconIndex);
    #endregion WIN32

    private string fullDllName;
    private string rootPath;
    /// <summary>
    /// Handle of the module whose resources the Wizard-region getters read. While it is zero, every
    /// getter returns its empty value (false, null, an empty string or IntPtr.Zero) without calling
    /// Win32. Dispose frees it once and resets it to zero.
    /// </summary>
    private IntPtr hDllModule = IntPtr.Zero;
    private string dllName = "ObroVik.WizardUI.dll";
    private string relativePath = @"1033\";
    private string primaryOutput = string.Empty;
    private string currentProjectFolder = string.Empty;
    private string currentConfigurationName = string.Empty;
    private string currentProjectKind = string.Empty;
    /// <summary>
    /// Scratch list shared by GetIconNames, GetBitmapNames and GetStringNames and filled by their
    /// enumeration callbacks. Each call clears it first, and ToArray copies the result out, so one
    /// call cannot see another call's leftovers.
    /// </summary>
    private ArrayList objectList;
    private _DTE application;
    private SortedList shimList;
    private Registrator regHelper;
    /// <summary>
    /// Written only through RegistratorCallback. While it is true, QueryStatus shows the
    /// registration and setup commands disabled instead of enabled.
    /// </summary>
    private bool wizardBusy;
    /// <summary>
    /// Delegate type given to the registrator; see RegistratorCallback.
    /// </summary>
    private RegistratorCallback_Delegate busyCallback;
    private IDesignerEventService designerService;
    /// <summary>
    /// Culture for the case-insensitive comparisons in CompareOBDELIXStrings and
    /// IndexOfOBDELIXString.
    /// </summary>
    private CultureInfo wizardLocalization;
    /// <summary>
    /// While true, QueryStatus shows register, web-setup, setup and signing commands disabled and
    /// Exec skips them. Unregistration is not gated by it.
    /// </summary>
    private bool trialPeriodExpired;
    /// <summary>
    /// Its Tick disables it before starting the update check, so each enable leads to exactly one
    /// check.
    /// </summary>
    private System.Windows.Forms.Timer updateTimer;
    private string ftpPassword = string.Empty;
    private string certPassword = string.Empty;
    private string msiCertPassword = string.Empty;
    private IVsThreadedWaitDialogFactory dialogFactory;
    private IVsUIShell uiShell;
    private IVsStatusbar vsStatusBar;

    private System.Windows.Forms.Timer licenseTimer;
    private bool allowCheckForUpdates = true;

    /// <summary>
    /// Default constructor of the package.
    /// </summary>
    public OBDELIXPackage()
    {
      // The license timer is configured here; the start-up (Initialize) starts it when the trial has expired.
      objectList = new ArrayList();
      // Emptied in Dispose together with objectList.
      shimList = new SortedList();
      licenseTimer = new System.Windows.Forms.Timer();
      // The timer fires 5000 ms after being enabled; licenseTimer_Tick then disables it again.
      licenseTimer.Interval = 5000;

      // The invariant culture keeps case-insensitive comparisons independent of the user's locale,
      // so a reference name matches the same way on every machine.
      wizardLocalization = CultureInfo.InvariantCulture;
      regHelper = new Registrator(OBDELIXRuntimeType.Office);
      // The registrator reports busy and idle through this callback. The callback writes
      // wizardBusy, which QueryStatus reads.
      regHelper.BusyCallback = new RegistratorCallback_Delegate(RegistratorCallback);
    }

    public override string ToString()
    {
      return "ObroVik for Microsoft Office and .NET Package";
    }

    #region IWin32Window Members
    /// <summary>
    /// Owner window for dialogs that take this package as owner. hWndOwner starts at zero, so the
    /// getter always falls through to the IDE main window handle. application must therefore be set
    /// before any dialog uses the package as owner.
    /// </summary>
    public IntPtr Handle
    {
      get
      {
        // get the owner window for dialogs
        IntPtr hWndOwner = IntPtr.Zero;

        if (hWndOwner == IntPtr.Zero)
            return application.MainWindow.HWnd;

        return hWndOwner;
      }
    }
    #endregion

    #region Utilities

    /// <summary>
    /// Takes the last path segment of the DTE registry root. A root ending in \14.0 yields "14.0".
    /// </summary>
    private string GetVSVersion()
    {
      return Path.GetFileName(application.RegistryRoot);
    }

    /// <summary>
    /// Parses the part before the first dot, so "14.0" gives 14. Any exception, such as a null
    /// application or a non-numeric segment, is swallowed and the method returns 8. Callers compare
    /// the result with 10 and 11.
    /// </summary>
    private int GetMajorVSVersion()
    {
      try
      {
        var strVer = GetVSVersion().Split('.');
        if (strVer.Length > 0)
          return Convert.ToInt32(strVer[0]);
      }
      catch (Exception) { }
      return 8;
    }

    /// <summary>
    /// Uses the Visual Studio setup configuration COM API to list installed instances. It returns
    /// the install folders of instances whose major version is in vsVersions, and fills builds with
    /// their version strings at the same indices, so dirs[i] and builds[i] describe one instance.
    /// Any exception ends the enumeration and returns what was gathered so far. Neither list is
    /// ever null.
    /// </summary>
    internal static List<string> GetVSInstallDir(List<int> vsVersions, out List<string> builds)
    {
      builds = new List<string>();
      var arInstallDirs = new List<string>();
      try
      {
        int iParsedMajorVersion;
        
        var query = new SetupConfiguration();      
        var enumerator = query.EnumInstances();

        enumerator.Reset();

        // A one-slot array, because Next fetches at most one instance per call.
        ISetupInstance[] instances = new ISetupInstance[1];

        // i starts at 1 to enter the loop. Next then sets it to the number of instances fetched,
        // and the loop stops when that number is 0.
        int i = 1;
        while (i == 1)
        {
          enumerator.Next(1, instances, out i);
          if (instances.Length > 0 && instances[0] != null)
          {
            var installDir = instances[0].GetInstallationPath();
            var build = instances[0].GetInstallationVersion();
            var versionInfo = build.Split('.');
            // Only the major part is compared. A build "16.4.1" has major 16 and is kept when
            // vsVersions contains 16; a part that does not parse as an integer drops the instance.
            if (versionInfo.Length > 0 && Int32.TryParse(versionInfo[0], out iParsedMajorVersion) && vsVersions.Contains(iParsedMajorVersion))
            {
              builds.Add(build);
              // A trailing separator is removed so that later EndsWith("BuildTools") tests and
              // Path.Combine calls see a plain folder path. For example, "C:\VS\BuildTools\"
              // becomes "C:\VS\BuildTools".
              arInstallDirs.Add(installDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? installDir.TrimEnd(Path.DirectorySeparatorChar) : installDir);
            }
            // Each COM instance is released as soon as it has been read. The slot is cleared so
            // that a final Next that fetches nothing leaves null, which the null test skips.
            Marshal.ReleaseComObject(instances[0]);
            instances[0] = null;
          }
        }
      }
      catch (Exception) {}
      return arInstallDirs;
    }

    /// <summary>
    /// Returns the installation versions of every instance, whatever their major version. vsVersion
    /// acts only as a gate: any value below 15 returns an empty list without touching the setup
    /// API.
    /// </summary>
    internal static List<string> GetVSInstallBuilds(int vsVersion)
    {
      var arBuilds = new List<string>();
      if (vsVersion < 15)
        return arBuilds;

      try
      {
        var query = new SetupConfiguration();
        var enumerator = query.EnumInstances();

        enumerator.Reset();

        ISetupInstance[] instances = new ISetupInstance[1];

        int i = 1;
        while (i == 1)
        {
          enumerator.Next(1, instances, out i);
          if (instances.Length > 0 && instances[0] != null)
          {
            // No version filter is applied here, unlike GetVSInstallDir.
            var build = instances[0].GetInstallationVersion();
            arBuilds.Add(build);
            Marshal.ReleaseComObject(instances[0]);
            instances[0] = null;
          }
        }
      }
      catch (Exception) { }
      return arBuilds;
    }

    /// <summary>
    /// Same enumeration as GetVSInstallBuilds, but collects instance ids. GetVSRegistryFile uses
    /// these ids to build per-instance folder names.
    /// </summary>
    internal static List<string> GetVSInstanceID(int vsVersion)
    {
      var arIDs = new List<string>();
      if (vsVersion < 15)
        return arIDs;

      try
      {
        var query = new SetupConfiguration();
        var enumerator = query.EnumInstances();

        enumerator.Reset();

        ISetupInstance[] instances = new ISetupInstance[1];

        int i = 1;
        while (i == 1)
        {
          enumerator.Next(1, instances, out i);
          if (instances.Length > 0 && instances[0] != null)
          {
            var instanceId = instances[0].GetInstanceId();
            arIDs.Add(instanceId);
            Marshal.ReleaseComObject(instances[0]);
            instances[0] = null;
          }
        }
      }
      catch (Exception) { }
      return arIDs;
    }

    /// <summary>
    /// Returns true only when at least one matching instance was found; installDirs and builds are
    /// then parallel lists. On false, installDirs is null, while builds normally holds the empty
    /// list that GetVSInstallDir created.
    /// </summary>
    internal static bool CheckInstalledVSVersion2(List<int> versions, out List<string> installDirs, out List<string> builds)
    {
      installDirs = null;
      builds = null;
      try
      {
        var arInstallDirs = GetVSInstallDir(versions, out builds);
        if (arInstallDirs.Count > 0)
        {
          installDirs = arInstallDirs;
          return true;
        }
      }
      catch { }
      return false;
    }

    /// <summary>
    /// Returns false with builds null for versions below 15. Otherwise it succeeds when the setup
    /// API lists any instance and hands back all of their versions.
    /// </summary>
    internal static bool CheckInstalledVSBuilds(int version, out List<string> builds)
    {
      builds = null;
      if (version < 15)
        return false;

      try
      {
        var arBuilds = GetVSInstallBuilds(15);
        if (arBuilds.Count > 0)
        {
          builds = arBuilds;
          return true;
        }
      }
      catch { }
      return false;
    }

    /// <summary>
    /// For each setup instance, looks for the private registry file under the local application
    /// data folder. The folder name comes from version and instance id: version 16 with instance
    /// abc gives Microsoft\VisualStudio\16.0_abc\privateregistry.bin. Returns true whenever any
    /// instance exists, even if no file was found, in which case both lists are empty. Returns
    /// false with null lists below 15, when no instance exists, or on an exception.
    /// </summary>
    internal static bool GetVSRegistryFile(int version, out List<string> files, out List<string> instances)
    {
      files = null;
      instances = null;
      if (version < 15)
        return false;

      try
      {
        var appDataLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var arInstanceIDs = GetVSInstanceID(15);
        if (arInstanceIDs.Count > 0)
        {
          files = new List<string>();
          instances = new List<string>();
          string privateRegFile;
          foreach (var instance in arInstanceIDs)
          {
            // The version is written with ".0", so 15 gives a folder starting with "15.0_".
            privateRegFile = Path.Combine(appDataLocation, $"Microsoft\\VisualStudio\\{version}.0_{instance}\\privateregistry.bin");
            if (File.Exists(privateRegFile))
            {
              files.Add(privateRegFile);
              instances.Add(instance);
            }
          }
          // Instances whose file is missing are skipped silently, so files[i] and instances[i]
          // stay paired.
          return true;
        }
      }
      catch { }
      return false;
    }
    #endregion

    /// <summary>
    /// Disabling the timer first makes the warning one-shot. The message appears only when the IDE
    /// main window exists and is visible, and Handle makes that window its owner.
    /// </summary>
    private void licenseTimer_Tick(object sender, EventArgs e)
    {
      licenseTimer.Enabled = false;

      if (application != null)
        if (application.MainWindow != null)
          if (application.MainWindow.Visible)
            MessageBox.Show(this, "Your trial period has expired. You can either purchase a license or uninstall the ObroVik for Microsoft Office and .NET product.", "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    private void Test()
    {
      List<string> builds, dirs;      
      if (CheckInstalledVSVersion2(new List<int>() { 15 }, out dirs, out builds))
      {
        for (var i = 0; i < dirs.Count; i++)
        {
          if (dirs[i].EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
            continue;

          int major = 0;
          int minor = 0;
          var parts = builds[i].Split('.');
          if (parts.Length >= 2 && Int32.TryParse(parts[0], out major) && Int32.TryParse(parts[1], out minor))
          { 
            if (major >= 15)
            {

            }
          }
        }
      }
    }

    #region Registrator

    /// <summary>
    /// Stores the registrator's busy state. The next QueryStatus call reads it, so menu items
    /// change state on the following poll.
    /// </summary>
    private void RegistratorCallback(bool busy)
    {
      wizardBusy = busy;
    }

    private void SolutionEvents_AfterClosing()
    {
    }
    #endregion Registrator

    /////////////////////////////////////////////////////////////////////////////
    // Overriden Package Implementation
    #region Package Members

    protected override void ResetDefaults(uint flags)
    {
    }

    /// <summary>
    /// The package offers no tool windows, so every request gets E_NOTIMPL.
    /// </summary>
    protected override int CreateTool(ref Guid guidPersistenceSlot)
    {
      return VSConstants.E_NOTIMPL;
    }

    /// <summary>
    /// Frees the resource module and zeroes the handle, so a second Dispose skips FreeLibrary. It
    /// then empties the scratch lists, disposes the registrator and calls the base implementation
    /// last.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (hDllModule != IntPtr.Zero)
      {
        FreeLibrary(hDllModule);
        hDllModule = IntPtr.Zero;
      }

      objectList.Clear();
      shimList.Clear();

      if (regHelper != null)
        regHelper.Dispose();

      base.Dispose(disposing);
    }

    /// <summary>
    /// This method queries the environment about the possibility to close the package.
    /// </summary>
    /// <returns></returns>
    protected override bool QueryClose()
    {
      // Never prevents the IDE from closing or unloading the package.
      return true;
    }
    #endregion

    /// <summary>
    /// CompareVersions expects the whole text downloaded from this address to parse as a version.
    /// </summary>
    private void updateTimer_Tick(object sender, System.EventArgs e)
    {
      updateTimer.Enabled = false;
      CheckForUpdates("https://www.vendor.example/files/adxversions/obdelix-net.txt");
    }

    /// <summary>
    /// The download runs on a BackgroundWorker. Because it is started from the WinForms timer tick,
    /// RunWorkerCompleted is raised back on the UI thread, where CompareVersions can show a dialog.
    /// </summary>
    private void CheckForUpdates(string url)
    {
      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork += new DoWorkEventHandler(WorkerDoWork);
      worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerRunWorkerCompleted);
      worker.RunWorkerAsync(url);
    }

    /// <summary>
    /// versionInfo is the downloaded text. An empty string means a failed or empty download, so it
    /// is ignored. A malformed version, or one without a build part, is ignored as well.
    /// </summary>
    private void CompareVersions(string versionInfo)
    {
      if (string.IsNullOrEmpty(versionInfo))
        return;

      // Build < 0 means the text had only major.minor. For example, "9.1" is ignored and "9.1.5"
      // passes.
      if (!Version.TryParse(versionInfo, out var currentVersion) || currentVersion.Build < 0)
        return;
      var installedVersion = this.GetType().Assembly.GetName().Version;

      if (installedVersion < currentVersion)
      {
        // The description file lives in a folder named after the three-part version with dots
        // replaced, so 9.1.5 becomes 9_1_5. This second download runs in the completion handler.
        // On failure it yields an empty string, which is still passed to the message box.
        var newVersionUrl = new Uri(string.Format("https://www.vendor.example/files/adxversions/{0}/obdelix-net-description.txt", currentVersion.ToString(3).Replace(".", "_")));
        var strNewVersionInfo = DownloadVersionInfo(newVersionUrl);
        var detailText = string.Format("Version {0} of {1} is published and available for\rdownload [URL={2}]here[/URL]. You can find the complete list of fixes and improvements on [URL={3}]this page[/URL].",
          currentVersion.ToString(3),
          "ObroVik for Microsoft Office and .NET",
          "https://www.vendor.example/downloads/adxnet.php",
          "https://www.vendor.example/news-latest.php");

        try
        {          
          // dontShowIt reports the user's choice in the box. When it is set, a CheckForUpdates
          // value of 0 is written under the current user's settings key. Exceptions from the
          // dialog or the registry write are swallowed.
          ObroVik.Projects.Common.Utilities.MessageBox(this, FormStartPosition.CenterParent, null, false, detailText, "ObroVik for Microsoft Office and .NET",
            strNewVersionInfo, MessageBoxExButtons.Ok, MessageBoxExIcon.Information, MessageBoxExButtons.Ok, out bool dontShowIt);
          if (dontShowIt)
          {
            using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\"))
            {
              if (key != null)
                key.SetValue("CheckForUpdates", 0);
            }
          }
        }
        catch (Exception) { }
      }
    }

    private void WorkerDoWork(object sender, DoWorkEventArgs e)
    {
      Thread.Sleep(1000); // To avoid performance warning at the start
      // e.Argument is the URL string given to RunWorkerAsync. The downloaded text, which may be
      // empty, becomes e.Result for WorkerRunWorkerCompleted.
      e.Result = DownloadVersionInfo(new Uri((string)e.Argument));
    }

    /// <summary>
    /// Returns the body as a string, or an empty string on any failure. Callers treat an empty
    /// string as "no information".
    /// </summary>
    private string DownloadVersionInfo(Uri url)
    {
      string result = string.Empty;
      WebClient client = new WebClient();
      // NoCacheNoStore makes every call fetch from the server, so a newly published version is
      // seen on the next check.
      client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
      try
      {
        result = client.DownloadString(url);
      }
      catch
      {
      }
      finally
      {
        // Disposed in finally, so the client is released whether or not the download threw.
        client.Dispose();
      }
      
      return result;
    }

    private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // A cancelled or failed worker is ignored. Reading e.Result in those cases would throw, so
      // both checks come first.
      if (!e.Cancelled && e.Error == null)
        CompareVersions((string)e.Result);
    }

    #region Helpers

    /// <summary>
    /// Builds a sentence suffix: 5 gives " Error code is 5.".
    /// </summary>
    private string GetErrorNumber(int number)
    {
      return " Error code is " + number.ToString() + ".";
    }

    /// <summary>
    /// Case-insensitive equality under wizardLocalization. With the invariant culture, "Abc" and
    /// "aBC" are equal.
    /// </summary>
    private bool CompareOBDELIXStrings(string str1, string str2)
    {
      if (String.Compare(str1, str2, true, wizardLocalization) == 0)
        return true;

      return false;
    }

    /// <summary>
    /// Zero-based index of str in source ignoring case, or -1 if it is absent. A result of 0 means
    /// source starts with str.
    /// </summary>
    private int IndexOfOBDELIXString(string source, string str)
    {
      return wizardLocalization.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
    }

    #endregion Helpers

    /// <summary>
    /// Finds the one selected project in the IDE and decides from its reference names whether the
    /// project commands apply to it. It also returns, through the ref parameters, the DTE object,
    /// the project and the deployment flag that the callers use afterwards. Returns false whenever
    /// DTE, the selection or the reference list cannot be obtained.
    /// </summary>
    private bool IsEnabled(ref _DTE dteObj, ref Project project, ref bool vsto, ref bool deployment)
    {
      bool result = false;
      // DTE is reached through the OLE service provider wrapped in a ServiceProvider, which the
      // using block disposes before the method returns.
      var sp = GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)) as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
      if (sp != null)
      {
        using (var serviceProvider = new ServiceProvider(sp))
        {
          try
          {
            _DTE dte = null;
            try
            {
              dte = serviceProvider.GetService(typeof(_DTE)) as _DTE;
            }
            catch { }
            if (dte != null)
            {
              dteObj = dte;
              Array projectsInSolution = null;
              try
              {
                // A failure reading the active projects returns false at once.
                projectsInSolution = (dte.ActiveSolutionProjects as Array);
              }
              catch { return result; }

              // Only exactly one selected project qualifies. With several selected projects,
              // result stays false.
              if ((projectsInSolution.Length > 0) && (projectsInSolution.Length == 1))
              {
                project = (projectsInSolution.GetValue(0) as Project);

                // An empty reference list leaves result false, so a project with no references
                // never enables the commands.
                var references = Utilities.GetReferenceList(project);
                if (references.Count > 0)
                {
                  string str;
                  bool boolBroker = false;
                  bool boolCommon = false;
                  bool boolVSTO = false;
                  for (int i = 0; i < references.Count; i++)
                  {
                    str = (string)references[i];
                    // IndexOfOBDELIXString == 0 means the reference name starts with the prefix,
                    // compared case-insensitively under the wizard culture.
                    if ((Utilities.IndexOfOBDELIXString(str, "ObroVik.MSO.2005") == 0) ||
                        (Utilities.IndexOfOBDELIXString(str, "ObroVik.RTD.2005") == 0) ||
                        (Utilities.IndexOfOBDELIXString(str, "ObroVik.SmartTag.2005") == 0))
                      boolVSTO = true;
                    else if (Utilities.IndexOfOBDELIXString(str, "ObroVik.Deployment") == 0)
                      deployment = true;
                    else if (Utilities.IndexOfOBDELIXString(str, "ObroVik.IE") == 0)
                    {
                      // "ObroVik.IE.Broker" also starts with "ObroVik.IE", so the broker test
                      // has to sit inside the broader IE branch.
                      if (Utilities.IndexOfOBDELIXString(str, "ObroVik.IE.Broker") == 0)
                        boolBroker = true;
                      else
                        boolCommon = true;
                    }
                  }

                  // Example: references matching a first-group prefix and the deployment prefix
                  // give vsto and deployment both true in the loop; the code below clears
                  // deployment and returns true. Deployment alone returns true with deployment
                  // true. Deployment plus a non-broker IE reference returns false, and any broker
                  // reference returns false.
                  if (!boolBroker)
                  {
                    if (boolVSTO)
                    {
                      deployment = false;
                      result = true;
                    }
                    else if (!boolCommon)
                      result = deployment;
                  }

                }
              }
              dte = null;
            }
          }
          catch (Exception ex)
          {
            // Unexpected errors go to NativeMethods.DoError with this package as owner, and false
            // is returned.
            NativeMethods.DoError(this, ex);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Called by the IDE to learn a command's state. Only the first entry of prgCmds is examined
    /// and written. The starting state is supported but invisible, so a command whose checks do not
    /// pass stays hidden. Returns 0 for known commands, OLECMDERR_E_NOTSUPPORTED for unknown ids in
    /// this group and OLECMDERR_E_UNKNOWNGROUP for other groups.
    /// </summary>
    protected override int QueryStatus(ref Guid guidCmdGroup, uint cmds, OLECMD[] prgCmds, IntPtr pCmdText)
    {
      if (prgCmds == null)
        throw new ArgumentNullException("QueryStatus");

      OLECMDF status = OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_INVISIBLE;
      int result = 0;

      if (guidCmdGroup == GuidList.guidOBDELIXPackageCmdSet)
      {
        bool vsto = false;
        bool deployment = false;
        _DTE dte = null;
        Project project = null;

        switch (prgCmds[0].cmdID)
        {
          case PkgCmdIDList.cmdRegisterInVisualStudioCase:
          case PkgCmdIDList.cmdUnregisterFromVisualStudioCase:
          case PkgCmdIDList.cmdRegisterInVisualStudio:
          case PkgCmdIDList.cmdUnregisterFromVisualStudio:
            // Order matters. For a qualifying project, an expired trial (register only), a busy
            // registrator or a deployment-only project each show the item disabled. Otherwise the
            // item is enabled only when a Loader folder exists beside the project file, for
            // example C:\p\A\Loader for C:\p\A\A.csproj. Without that folder the item stays
            // hidden.
            if (IsEnabled(ref dte, ref project, ref vsto, ref deployment))
            {
              if (trialPeriodExpired
                && (prgCmds[0].cmdID == PkgCmdIDList.cmdRegisterInVisualStudioCase || prgCmds[0].cmdID == PkgCmdIDList.cmdRegisterInVisualStudio))
              {
                status = OLECMDF.OLECMDF_SUPPORTED;
              }
              else if (wizardBusy)
              {
                status = OLECMDF.OLECMDF_SUPPORTED;
              }
              else if ((deployment == true) && (vsto == false))
              {
                status = OLECMDF.OLECMDF_SUPPORTED;
              }
              else if (Directory.Exists(Path.Combine(Path.GetDirectoryName(project.FullName), "Loader")))
              {
                status = OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED;
              }
            }
            break;

          case PkgCmdIDList.cmdCreateWebSetupCase:
          case PkgCmdIDList.cmdSignAssembliesCase:
          case PkgCmdIDList.cmdCreateMSI:
          case PkgCmdIDList.cmdCreateWebSetup:
          case PkgCmdIDList.cmdSignAssemblies:
          case PkgCmdIDList.cmdCreateSetup4VS2017Case:
            // Same order as above, but an expired trial disables every command in this group. A
            // deployment-only project gets only the signing commands enabled.
            if (IsEnabled(ref dte, ref project, ref vsto, ref deployment))
            {
              if (trialPeriodExpired)
              {
                status = OLECMDF.OLECMDF_SUPPORTED;
                result = 0;
              }
              else if (wizardBusy)
              {
                status = OLECMDF.OLECMDF_SUPPORTED;
              }
              else if ((deployment == true) && (vsto == false))
              {
                if (prgCmds[0].cmdID == PkgCmdIDList.cmdSignAssembliesCase || prgCmds[0].cmdID == PkgCmdIDList.cmdSignAssemblies)
                  status = OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED;
                else
                  status = OLECMDF.OLECMDF_SUPPORTED;
                result = 0;
              }
              else if (Directory.Exists(Path.Combine(Path.GetDirectoryName(project.FullName), "Loader")))
              {
                status = OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED;
              }
            }
            break;

          case PkgCmdIDList.cmd_adxnet_wizard:
          case PkgCmdIDList.cmd_adxnet_wizard1:
          case PkgCmdIDList.cmd_adxnet_wizard2:
          case PkgCmdIDList.cmd_adxnet_wizard3:
          case PkgCmdIDList.cmd_adxnet_wizard4:
          case PkgCmdIDList.cmd_adxnet_wizard5:
          case PkgCmdIDList.cmd_adxnet_wizard6:
          case PkgCmdIDList.cmd_adxnet_wizard7:
          case PkgCmdIDList.cmd_adxnet_wizard8:
          case PkgCmdIDList.cmd_adxnet_wizard9:
          case PkgCmdIDList.cmd_adxnet_wizard10:
          case PkgCmdIDList.cmd_adxnet_wizard11:
          case PkgCmdIDList.cmd_adxnet_wizard12:
          case PkgCmdIDList.cmd_adxnet_wizard13:
          case PkgCmdIDList.cmd_adxnet_wizard14:
          case PkgCmdIDList.cmd_adxnet_wizard15:
          case PkgCmdIDList.cmd_adxnet_wizard16:
          case PkgCmdIDList.cmd_adxnet_wizard17:
          case PkgCmdIDList.cmd_adxnet_wizard18:
          case PkgCmdIDList.cmd_adxnet_wizard19:
          case PkgCmdIDList.cmd_adxnet_wizard20:
            // Designer commands are forwarded through reflection to a public
            // QueryCommandStatus(cmdID) on the root component's designer. A result that converts
            // to true enables the item. Without an active designer, a root component or that
            // method, the item stays hidden.
            if (designerService != null)
            {
              IDesignerHost designerHost = designerService.ActiveDesigner;
              if ((designerHost != null) && (designerHost.RootComponent != null))
              {
                IDesigner designer = designerHost.GetDesigner(designerHost.RootComponent);
                var queryCommandStatusMethod = designer.GetType().GetMethod("QueryCommandStatus");
                if (queryCommandStatusMethod != null)
                {
                  object o = queryCommandStatusMethod.Invoke(designer, new object[] { prgCmds[0].cmdID });
                  if (Convert.ToBoolean(o))
                    status = OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED;
                }
              }
            }
            break;

          default:
            result = (int)Constants.OLECMDERR_E_NOTSUPPORTED;
            break;
        }

        dte = null;
      }
      else
        result = (int)Constants.OLECMDERR_E_UNKNOWNGROUP;

      // cmdf is written for known, unknown and foreign commands alike, so the IDE always receives
      // a definite state.
      prgCmds[0].cmdf = (uint)status;
      return result;
    }

    /// <summary>
    /// Runs a command from the package's group. Each project command re-runs IsEnabled to get the
    /// DTE object and project it acts on, and does nothing when that fails. Handled commands return
    /// S_OK even when nothing was done. Unknown ids and groups get the same error codes as in
    /// QueryStatus.
    /// </summary>
    protected override int Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
    {
      int result = VSConstants.S_OK;

      if (guidCmdGroup == GuidList.guidOBDELIXPackageCmdSet)
      {
        switch (cmdID)
        {
          case PkgCmdIDList.cmdRegisterInVisualStudioCase:
          case PkgCmdIDList.cmdRegisterInVisualStudio:
            // Registration is refused after the trial expires. Unregistration below has no such
            // check, so projects can still be unregistered.
            if (!trialPeriodExpired && regHelper != null)
            {
              bool vsto = false;
              bool deployment = false;
              _DTE dte = null;
              Project project = null;

              if (IsEnabled(ref dte, ref project, ref vsto, ref deployment))
                regHelper.RegisterDallaRen(project as Project);
            }
            result = VSConstants.S_OK;
            break;

          case PkgCmdIDList.cmdUnregisterFromVisualStudioCase:
          case PkgCmdIDList.cmdUnregisterFromVisualStudio:
            if (regHelper != null)
            {
              bool vsto = false;
              bool deployment = false;
              _DTE dte = null;
              Project project = null;
              
              if (IsEnabled(ref dte, ref project, ref vsto, ref deployment))
                regHelper.UnregisterDallaRen(project as Project);
            }
            result = VSConstants.S_OK;
            break;

          case PkgCmdIDList.cmdCreateWebSetupCase:
          case PkgCmdIDList.cmdCreateWebSetup:
          {
            _DTE dte = null;
            Project project = null;
            bool vsto = false;
            bool deployment = false;
            if (trialPeriodExpired)
              break;

            if (!IsEnabled(ref dte, ref project, ref vsto, ref deployment))
              break;

            try
            {
              // The upper-cased project kind is kept in currentProjectKind.
              currentProjectKind = Utilities.ToUpperOBDELIXString(project.Kind);

              var objSolutionBuild = dte.Solution.SolutionBuild;
              // The primary output file must exist on disk. An unbuilt project only gets a warning
              // box and no form is opened.
              string objPrimaryOutput = Registrator.GetPrimaryOutput(project, out string primaryOutputDir);
              if (File.Exists(objPrimaryOutput))
              {
                WebPublicationForm pub = null;
                try
                {
                  var obdelixWorkbook = 0;
                  var fileVersion = string.Empty;
                  var clickOnceVersion = string.Empty;
                  var originalName = string.Empty;
                  var culture = string.Empty;
                  var dependencies = string.Empty;
                  var applicationName = string.Empty;
                  var publisher = string.Empty;
                  var imageRuntimeVersion = string.Empty;
                  // ExamineAssembly fills the ref variables from the built assembly. They start
                  // empty or zero, and any value it does not fill is passed on to the form as
                  // such.
                  Utilities.ExamineAssembly(
                    false, 
                    objPrimaryOutput, 
                    application.MainWindow.HWnd, 
                    ref fileVersion, 
                    ref clickOnceVersion, 
                    ref originalName, 
                    ref culture, 
                    ref dependencies, 
                    ref applicationName, 
                    ref publisher,
                    ref obdelixWorkbook, 
                    ref imageRuntimeVersion);

                  pub = new WebPublicationForm(application.MainWindow.HWnd, this);
                  uint targetFramework = 0;
                  // The target framework is read only for IDE major version 10 and later, trying
                  // TargetFramework and then TargetFrameworkVersion. A missing property, or a
                  // value that does not convert to an unsigned integer, leaves 0.
                  if (GetMajorVSVersion() >= 10)
                  {
                    EnvDTE.Property targetProp = null;
                    try
                    {
                      targetProp = project.Properties.Item("TargetFramework");
                    }
                    catch { }
                    if (targetProp == null)
                    {
                      try
                      {
                        targetProp = project.Properties.Item("TargetFrameworkVersion");
                      }
                      catch { }
                    }

                    if (targetProp != null)
                    {
                      try
                      {
                        targetFramework = Convert.ToUInt32(targetProp.Value);
                      }
                      catch { }
                    }
                  }

                  pub.Package = this;
                  pub.TargetFramework = targetFramework;
                  pub.ImageRuntimeVersion = imageRuntimeVersion;
                  pub.Processor = "x86";
                  pub.Culture = culture;
                  pub.PublicToken = string.Empty;
                  pub.ClickOnceVersion = clickOnceVersion;
                  pub.SupportedApps = obdelixWorkbook;
                  pub.ApplicationManifest = Path.GetFileNameWithoutExtension(objPrimaryOutput);
                  // The deployment manifest name is the output name without extension,
                  // lower-cased, so MyAddin.dll gives myaddin. The application manifest keeps the
                  // case: MyAddin.
                  pub.DeploymentManifest = Path.GetFileNameWithoutExtension(objPrimaryOutput).ToLower();
                  pub.Dependencies = dependencies;
                  pub.ApplicationName = applicationName;
                  pub.Publisher = publisher;
                  pub.DTEVersion = dte.Version;
                  pub.LoadData(project, objPrimaryOutput);
                  pub.ShowDialog(this);
                }
                catch (Exception ex)
                {
                  // Errors while preparing or showing the form are passed to PackageLogger. The
                  // form is disposed in finally whether or not it was shown.
                  PackageLogger.LogAndMessage(this, ex);
                }
                finally
                {
                  pub?.Dispose();
                }
              }
              else
                System.Windows.Forms.MessageBox.Show(this, "The project is not built.", "ObroVik for Office and .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            finally
            {
              dte = null;
              project = null;
            }
          }
          break;
          
          case PkgCmdIDList.cmdCreateMSI:
          case PkgCmdIDList.cmdCreateSetup4VS2017Case:
          {
            // An expired trial or a non-qualifying project makes this command do nothing.
            if (trialPeriodExpired)
              break;

            _DTE dte = null;
            Project project = null;
            bool vsto = false;
            bool deployment = false;

            if (!IsEnabled(ref dte, ref project, ref vsto, ref deployment))
              break;

            try
            {
              // Same target framework rules as the web setup branch: 0 unless an IDE of version 10
              // or later reports a convertible value.
              uint targetFramework = 0;
              var dteEdition = dte.RegistryRoot;
              var dteVersion = Path.GetFileName(dteEdition);
              if (GetMajorVSVersion() >= 10)
              {
                EnvDTE.Property targetProp = null;
                try
                {
                  targetProp = project.Properties.Item("TargetFramework");
                }
                catch { }
                if (targetProp == null)
                {
                  try
                  {
                    targetProp = project.Properties.Item("TargetFrameworkVersion");
                  }
                  catch { }
                }

                if (targetProp != null)
                  try
                  {
                    targetFramework = Convert.ToUInt32(targetProp.Value);
                  }
                  catch { }
              }

              // CreateSetupProject receives a ServiceProvider wrapper that is disposed as soon as
              // the call returns. Nothing is created when the OLE service provider cannot be
              // obtained.
              Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp = GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)) as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
              if (sp != null)
              {
                using (var serviceProvider = new ServiceProvider(sp))
                {
                  ObroVik.SetupWizard.SetupWizardForm.CreateSetupProject(project, targetFramework, serviceProvider);
                }
              }
            }
            catch (UnauthorizedAccessException ex)
            {
              // Access-denied errors are shown as a plain message box. Any other exception goes to
              // PackageLogger.
              MessageBox.Show(this, ex.Message, "ObroVik for Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
              PackageLogger.LogAndMessage(this, ex);
            }
          }
          break;

          case PkgCmdIDList.cmd_adxnet_wizard:
          case PkgCmdIDList.cmd_adxnet_wizard1:
          case PkgCmdIDList.cmd_adxnet_wizard2:
          case PkgCmdIDList.cmd_adxnet_wizard3:
          case PkgCmdIDList.cmd_adxnet_wizard4:
          case PkgCmdIDList.cmd_adxnet_wizard5:
          case PkgCmdIDList.cmd_adxnet_wizard6:
          case PkgCmdIDList.cmd_adxnet_wizard7:
          case PkgCmdIDList.cmd_adxnet_wizard8:
          case PkgCmdIDList.cmd_adxnet_wizard9:
          case PkgCmdIDList.cmd_adxnet_wizard10:
          case PkgCmdIDList.cmd_adxnet_wizard11:
          case PkgCmdIDList.cmd_adxnet_wizard12:
          case PkgCmdIDList.cmd_adxnet_wizard13:
          case PkgCmdIDList.cmd_adxnet_wizard14:
          case PkgCmdIDList.cmd_adxnet_wizard15:
          case PkgCmdIDList.cmd_adxnet_wizard16:
          case PkgCmdIDList.cmd_adxnet_wizard17:
          case PkgCmdIDList.cmd_adxnet_wizard18:
          case PkgCmdIDList.cmd_adxnet_wizard19:
          case PkgCmdIDList.cmd_adxnet_wizard20:
            // Runs a public VerbCommandExecute(cmdID), found through reflection on the root
            // component's designer. Nothing happens when there is no active designer or no such
            // method.
            if (designerService != null)
            {
              IDesignerHost designerHost = designerService.ActiveDesigner;
              if ((designerHost != null) && (designerHost.RootComponent != null))
              {
                IDesigner designer = designerHost.GetDesigner(designerHost.RootComponent);
                var verbCommandExecuteMethod = designer.GetType().GetMethod("VerbCommandExecute");
                if (verbCommandExecuteMethod != null)
                {
                  verbCommandExecuteMethod.Invoke(designer, new object[] { cmdID });
                }
              }
            }
            break;

          case PkgCmdIDList.cmdSignAssemblies:
          case PkgCmdIDList.cmdSignAssembliesCase:
            // Signing is refused after the trial expires, matching the disabled state shown by
            // QueryStatus.
            if (trialPeriodExpired)
              break;

            _DTE dte1 = null;
            Project project1 = null;
            bool vsto1 = false;
            bool deployment1 = false;

            if (!IsEnabled(ref dte1, ref project1, ref vsto1, ref deployment1))
              break;

            try
            {
              // The signing dialog is loaded with the project and shown modally, then disposed by
              // the using block even if LoadData or ShowDialog throws.
              using (ObroVik.Projects.Common.SignForm sign = new ObroVik.Projects.Common.SignForm())
              {
                sign.LoadData(project1);
                sign.ShowDialog(this);
              }
            }
            catch (UnauthorizedAccessException ex)
            {
              MessageBox.Show(this, ex.Message, "ObroVik for Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
              PackageLogger.LogAndMessage(this, ex);
            }
            break;

          default:
            result = (int)Constants.OLECMDERR_E_NOTSUPPORTED;
            break;
        }
      }
      else
      {
        result = (int)Constants.OLECMDERR_E_UNKNOWNGROUP;
      }

      return result;
    }

    #region IVsInstalledProduct Members

    /// <summary>
    /// Reports a fixed resource id for the splash bitmap. S_OK tells the IDE that the value is
    /// valid.
    /// </summary>
    public int IdBmpSplash(out uint pIdBmp)
    {
      pIdBmp = 108;
      return VSConstants.S_OK;
    }

    /// <summary>
    /// The text comes from hDllModule's string table through GetString, so it is empty while no
    /// module is loaded.
    /// </summary>
    public int ProductDetails(out string pbstrProductDetails)
    {
      pbstrProductDetails = GetString("202");
      return VSConstants.S_OK; 
    }

    public int IdIcoLogoForAboutbox(out uint pIdIco)
    {
      if (GetMajorVSVersion() >= 11)
        pIdIco = 108;
      else
        pIdIco = 108;
      return VSConstants.S_OK;
    }

    public int ProductID(out string pbstrPID)
    {
      // Read through GetString like the other product strings, so it depends on hDllModule being
      // loaded.
      pbstrPID = GetString("206");
      return VSConstants.S_OK; 
    }

    public int OfficialName(out string pbstrName)
    {
      pbstrName = GetString("201");
      return VSConstants.S_OK; 
    }

    #endregion IVsInstalledProduct Members

    #region IApplicationContext Members

    /// <summary>
    /// Only ProductName and TypeName carry values. The other members return empty strings, and
    /// ParentWindowHandle returns null.
    /// </summary>
    string IApplicationContext.ProductName
    {
      get
      {
        return "ObroVik for Office and .NET";
      }
    }

    string IApplicationContext.ProductCode
    {
      get { return string.Empty; }
    }

    string IApplicationContext.InstallationUrl
    {
      get { return string.Empty; }
    }

    string IApplicationContext.Privileges
    {
      get { return string.Empty; }
    }

    string IApplicationContext.Language
    {
      get { return string.Empty; }
    }

    string IApplicationContext.ModuleName
    {
      get { return string.Empty; }
    }

    string IApplicationContext.TypeName
    {
      // The runtime type's full name, so a derived class would report its own name.
      get { return GetType().FullName; }
    }

    System.Windows.Forms.IWin32Window IApplicationContext.ParentWindowHandle
    {
      get { return null; }
    }

    #endregion

    #region Wizard

    /// <summary>
    /// name must be a decimal integer resource id, looked up as an icon group. A non-numeric name,
    /// a missing module or a missing id all yield false without throwing.
    /// </summary>
    public bool IsIconExists(string name)
    {
      try
      {
        if (hDllModule != IntPtr.Zero && FindResource(hDllModule, new IntPtr(Convert.ToInt32(name)), RT_GROUP_ICON) != IntPtr.Zero)
          return true;
      }
      catch { }

      return false;
    }

    /// <summary>
    /// Same as IsIconExists, but the id is looked up among bitmap resources.
    /// </summary>
    public bool IsBitmapExists(string id)
    {
      try
      {
        if (hDllModule != IntPtr.Zero && FindResource(hDllModule, new IntPtr(Convert.ToInt32(id)), RT_BITMAP) != IntPtr.Zero)
          return true;
      }
      catch { }

      return false;
    }

    /// <summary>
    /// Win32 string tables store strings in blocks of 16. Id n lives in block n/16 + 1 at index n %
    /// 16. Each entry is a 16-bit length followed by that many UTF-16 characters, and an empty
    /// entry is just a zero length. Example: id 35 is in block 3 at index 3, so the walk skips
    /// entries 0 to 2 and reports whether entry 3 is non-empty.
    /// </summary>
    public bool IsStringExists(string id)
    {
      try
      {
        if (hDllModule != IntPtr.Zero)
        {
          int resId = Convert.ToInt32(id);
          int ind = resId % 16;
          IntPtr hRes = FindResource(hDllModule, new IntPtr((resId / 16) + 1), RT_STRING);
          if (hRes != IntPtr.Zero)
          {
            IntPtr hResLoaded = LoadResource(hDllModule, hRes);
            int len;
            bool found = false;
            IntPtr pRes = hResLoaded;
            for (int i = 0; i < 16; i++)
            {
              // An entry at the requested index counts only when its length is positive, so an
              // empty string in an existing block reports false.
              if (Marshal.ReadInt16(pRes) > 0)
              {
                len = Marshal.ReadInt16(pRes);
                if (i == ind)
                {
                  found = true;
                  break;
                }

                // Skips the two-byte length and len two-byte characters to reach the next entry's
                // length word.
                pRes = new IntPtr(pRes.ToInt64() + (len * 2) + 2);
              }
              else
                pRes = new IntPtr(pRes.ToInt64() + 2);
            }

            FreeResource(hResLoaded);
            return found;
          }
        }
      }
      catch { }

      return false;
    }

    /// <summary>
    /// Fills objectList through AddResourceName once per icon group and returns a copy. Returns
    /// null when no module is loaded or on error, so callers must handle null as well as an empty
    /// array.
    /// </summary>
    public Array GetIconNames()
    {
      try
      {
        objectList.Clear();
        if (hDllModule != IntPtr.Zero)
        {
          EnumResourceNames(hDllModule, RT_GROUP_ICON, new EnumResNameProc(AddResourceName), IntPtr.Zero);
          return objectList.ToArray();
        }
      }
      catch (Exception ex)
      {
        NativeMethods.DoError(this, ex);
      }

      return null;
    }

    /// <summary>
    /// Same as GetIconNames, but enumerates bitmap resources.
    /// </summary>
    public Array GetBitmapNames()
    {
      try
      {
        objectList.Clear();
        if (hDllModule != IntPtr.Zero)
        {
          EnumResourceNames(hDllModule, RT_BITMAP, new EnumResNameProc(AddResourceName), IntPtr.Zero);
          return objectList.ToArray();
        }
      }
      catch (Exception ex)
      {
        NativeMethods.DoError(this, ex);
      }

      return null;

    }

    /// <summary>
    /// Enumerates string-table blocks, not strings. AddStringName expands each block into the ids
    /// of its non-empty entries, so the array holds string ids as text.
    /// </summary>
    public Array GetStringNames()
    {
      try
      {
        objectList.Clear();
        if (hDllModule != IntPtr.Zero)
        {
          EnumResourceNames(hDllModule, RT_STRING, new EnumResNameProc(AddStringName), IntPtr.Zero);
          return objectList.ToArray();
        }
      }
      catch (Exception ex)
      {
        NativeMethods.DoError(this, ex);
      }

      return null;

    }
    /// <summary>
    /// LoadIcon returns zero for a missing id. That becomes a Win32Exception carrying the last
    /// error, which goes to DoError, and null is returned.
    /// </summary>
    public Icon GetIcon(string id)
    {
      try
      {
        if (hDllModule != IntPtr.Zero)
        {
          IntPtr hIcon = LoadIcon(hDllModule, new IntPtr(Convert.ToInt32(id)));
          if (hIcon == IntPtr.Zero)
            throw new Win32Exception();

          return Icon.FromHandle(hIcon);
        }
      }
      catch (Exception ex)
      {
        NativeMethods.DoError(this, ex);
      }

      return null;
    }

    /// <summary>
    /// Image.FromHbitmap builds a managed Bitmap from the loaded handle. A missing id ends in
    /// DoError and null, as in GetIcon.
    /// </summary>
    public Bitmap GetBitmap(string id)
    {
      try
      {
        if (hDllModule != IntPtr.Zero)
        {
          IntPtr hBitmap = LoadBitmap(hDllModule, new IntPtr(Convert.ToInt32(id)));
          if (hBitmap == IntPtr.Zero)
            throw new Win32Exception();

          return Image.FromHbitmap(hBitmap);
        }
      }
      catch (Exception ex)
      {
        NativeMethods.DoError(this, ex);
      }

      return null;
    }

    /// <summary>
    /// Uses the same block and index arithmetic as IsStringExists, but decodes the entry; id 35
    /// reads entry 3 of block 3. A missing block throws and ends in DoError with an empty result.
    /// An empty entry inside an existing block returns an empty string silently.
    /// </summary>
    public string GetString(string id)
    {
      try
      {
        if (hDllModule != IntPtr.Zero)
        {
          int resId = Convert.ToInt32(id);
          int ind = resId % 16;
          IntPtr hRes = FindResource(hDllModule, new IntPtr((resId / 16) + 1), RT_STRING);
          if (hRes != IntPtr.Zero)
          {
            IntPtr hResLoaded = LoadResource(hDllModule, hRes);
            int len;
            string result = string.Empty;
            IntPtr pRes = hResLoaded;
            for (int i = 0; i < 16; i++)
            {
              if (Marshal.ReadInt16(pRes) > 0)
              {
                len = Marshal.ReadInt16(pRes);
                // Moves past the length word, so pRes now points at the first character.
                pRes = new IntPtr(pRes.ToInt64() + 2);
                if (i == ind)
                {
                  // len counts UTF-16 characters, so the byte count is twice that. String-table
                  // entries are not null-terminated, so the length alone bounds the copy.
                  byte[] buffer = new byte[len * 2];
                  Marshal.Copy(pRes, buffer, 0, buffer.Length);
                  result = Encoding.Unicode.GetString(buffer, 0, buffer.Length);
                  break;
                }

                // Skips the characters of an entry that is not the requested one.
                pRes = new IntPtr(pRes.ToInt64() + (len * 2));
              }
              else
                pRes = new IntPtr(pRes.ToInt64() + 2);
            }

            FreeResource(hResLoaded);
            return result;
          }
          else
            throw new Win32Exception();
        }
      }
      catch (Exception ex)
      {
        NativeMethods.DoError(this, ex);
      }

      return string.Empty;

    }

    /// <summary>
    /// Records the resource name as text. For integer ids the pointer value is the id itself, so
    /// 101 is stored as "101". Returning true continues the enumeration.
    /// </summary>
    private bool AddResourceName(IntPtr hModule, IntPtr pType, IntPtr pName, IntPtr param)
    {
      objectList.Add(pName.ToString());
      return true;
    }

    /// <summary>
    /// Called once per string block. Block numbers start at 1, so block b holds ids (b-1)*16 to
    /// (b-1)*16+15. Example: block 3 with entries 0 and 2 non-empty adds "32" and "34". Returning
    /// false on failure stops the enumeration.
    /// </summary>
    private bool AddStringName(IntPtr hModule, IntPtr pType, IntPtr pName, IntPtr param)
    {
      try
      {
        if (hDllModule != IntPtr.Zero)
        {
          IntPtr hRes = FindResource(hDllModule, pName, RT_STRING);
          if (hRes != IntPtr.Zero)
          {
            IntPtr hResLoaded = LoadResource(hDllModule, hRes);
            int len;
            IntPtr pRes = hResLoaded;
            for (int i = 0; i < 16; i++)
            {
              if (Marshal.ReadInt16(pRes) > 0)
              {
                len = Marshal.ReadInt16(pRes);
                objectList.Add(((pName.ToInt32() - 1) * 16 + i).ToString());
                pRes = new IntPtr(pRes.ToInt64() + (len * 2) + 2);
              }
              else
                pRes = new IntPtr(pRes.ToInt64() + 2);
            }

            FreeResource(hResLoaded);
            return true;
          }
        }
      }
      catch { }

      return false;
    }

    /// <summary>
    /// Returns the raw HBITMAP without wrapping it in a managed Bitmap. Returns IntPtr.Zero when
    /// there is no module or the id is missing; the latter is also passed to DoError.
    /// </summary>
    private IntPtr GetHBitmap(string id)
    {
      try
      {
        if (hDllModule != IntPtr.Zero)
        {
          IntPtr hBitmap = LoadBitmap(hDllModule, new IntPtr(Convert.ToInt32(id)));
          if (hBitmap == IntPtr.Zero)
            throw new Win32Exception();

          return hBitmap;
        }
      }
      catch (Exception ex)
      {
        NativeMethods.DoError(this, ex);
      }

      return IntPtr.Zero;
    }

    #endregion Wizard

    #region obdelixNET Code
    /// <summary>
    /// Runs during COM registration of the assembly, with the package type. It collects six
    /// registration attributes from the type and continues only when all of them are present and
    /// the registry root is non-empty. Each flagged version up to 14 receives registry entries and
    /// wizard templates in its hive. Versions 15 and 16 get extension folders holding a manifest
    /// and a pkgdef file, plus templates in every installed instance.
    /// </summary>
    [ComRegisterFunction]
    public static void PackageRegister(Type t)
    {
      string rootSuffix = string.Empty;
      OBDELIXRegisterLoadKeyAttribute regLoadKeyAttribute = null;
      OBDELIXProvideMenuResourceAttribute menuRes = null;
      OBDELIXPackageRegistrationAttribute pkgRegistration = null;
      OBDELIXRegisterAutoLoadAttribute autoLoadAttribute = null;
      OBDELIXInstalledProductRegistrationAttribute installedProductRegistration = null;

      EvaluationChecker.Initialize(15);

      // true includes inherited attributes. If an attribute type appears more than once, the last
      // one seen in the loop is kept.
      object[] objAttributes = t.GetCustomAttributes(true);
      foreach (object attrData in objAttributes)
      {
        if (attrData is OBDELIXInstalledProductRegistrationAttribute)
          installedProductRegistration = (attrData as OBDELIXInstalledProductRegistrationAttribute);
        else if (attrData is OBDELIXRegisterLoadKeyAttribute)
          regLoadKeyAttribute = attrData as OBDELIXRegisterLoadKeyAttribute;
        else if (attrData is OBDELIXDefaultRegistryRootAttribute)
          rootSuffix = (attrData as OBDELIXDefaultRegistryRootAttribute).Root;
        else if (attrData is OBDELIXPackageRegistrationAttribute)
          pkgRegistration = attrData as OBDELIXPackageRegistrationAttribute;
        else if (attrData is OBDELIXProvideMenuResourceAttribute)
          menuRes = attrData as OBDELIXProvideMenuResourceAttribute;
        else if (attrData is OBDELIXRegisterAutoLoadAttribute)
          autoLoadAttribute = attrData as OBDELIXRegisterAutoLoadAttribute;
      }

      if (rootSuffix != string.Empty &&
          pkgRegistration != null &&
          installedProductRegistration != null &&
          regLoadKeyAttribute != null &&
          menuRes != null &&
          autoLoadAttribute != null)
      {
        var use2005 = false;
        var use2008 = false;
        var use2010 = false;
        var use11 = false;
        var use12 = false;
        var use14 = false;
        var use15 = false;
        var use16 = false;
        // Folder of the package assembly's local file, used to find the UI satellite assembly.
        var assemblyDir = Path.GetDirectoryName(Utilities.GetLocalPathFromCodeBase(t.Assembly.CodeBase));
        // Per-version opt-in flags are read from the machine-wide product key. A flag counts only
        // when stored as the integer 1, and missing values read as 0, so nothing is registered for
        // that version.
        using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.CreateKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and .NET\"))
        {
          if (key.CurrentKey != null)
          {
            use2005 = ((int)key.CurrentKey.GetValue("VS2005", 0) == 1);
            use2008 = ((int)key.CurrentKey.GetValue("VS2008", 0) == 1);
            use2010 = ((int)key.CurrentKey.GetValue("VS2010", 0) == 1);
            use11 = ((int)key.CurrentKey.GetValue("VS11", 0) == 1);
            use12 = ((int)key.CurrentKey.GetValue("VS12", 0) == 1);
            use14 = ((int)key.CurrentKey.GetValue("VS14", 0) == 1);
            use15 = ((int)key.CurrentKey.GetValue("VS15", 0) == 1);
            use16 = ((int)key.CurrentKey.GetValue("VS16", 0) == 1);
          }
        }

        if (use2005)
        {
          RegHive hive = null;

          string vsPath = string.Empty;
          try
          {
            if (Utilities.CheckInstalledVSVersion("8.0", ref vsPath))
            {
              // In the full IDE, all five attributes register into the root suffix plus the
              // version, for example Software\Microsoft\VisualStudio\8.0.
              hive = new RegHive(rootSuffix + @"\8.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              // pkgRegistration is one object shared by every version block, and its
              // SatelliteDllPath keeps its value between blocks. It is therefore set before each
              // full-IDE registration.
              pkgRegistration.SatelliteDllPath = string.Empty;
              pkgRegistration.Register(context);
              installedProductRegistration.Register(context);
              regLoadKeyAttribute.Register(context);
              menuRes.Register(context);
              autoLoadAttribute.Register(context);
            }

            // Express editions receive only the package registration, each in its own hive.
            if (Utilities.CheckInstalledVCSExpressVersion("8.0", ref vsPath))
            {
              hive = new RegHive(@"Software\Microsoft\VCSExpress\8.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.Register(context);
            }

            if (Utilities.CheckInstalledVBExpressVersion("8.0", ref vsPath))
            {
              hive = new RegHive(@"Software\Microsoft\VBExpress\8.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.Register(context);
            }

            // The satellite path is the subfolder 1033 beside this assembly plus the first
            // module's name with UI appended. A module named Wizard.dll gives
            // ...\1033\WizardUI.dll.
            var satelliteAssemblyFullPath = Path.Combine(assemblyDir, @"1033\" + string.Format("{0}UI.dll", Path.GetFileNameWithoutExtension(t.Assembly.GetModules()[0].Name)));
            RegisterWizards(rootSuffix + @"\8.0", "8.0", satelliteAssemblyFullPath);
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }

        if (use2008)
        {
          RegHive hive = null;

          string vsPath = string.Empty;
          try
          {
            if (Utilities.CheckInstalledVSVersion("9.0", ref vsPath))
            {
              hive = new RegHive(rootSuffix + @"\9.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.SatelliteDllPath = string.Empty;
              pkgRegistration.Register(context);
              installedProductRegistration.Register(context);
              regLoadKeyAttribute.Register(context);
              menuRes.Register(context);
              autoLoadAttribute.Register(context);
            }

            if (Utilities.CheckInstalledVCSExpressVersion("9.0", ref vsPath))
            {
              hive = new RegHive(@"Software\Microsoft\VCSExpress\9.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.Register(context);
            }

            if (Utilities.CheckInstalledVBExpressVersion("9.0", ref vsPath))
            {
              hive = new RegHive(@"Software\Microsoft\VBExpress\9.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.Register(context);
            }

            var satelliteAssemblyFullPath = Path.Combine(assemblyDir, @"1033\" + string.Format("{0}UI.dll", Path.GetFileNameWithoutExtension(t.Assembly.GetModules()[0].Name)));
            RegisterWizards(rootSuffix + @"\9.0", "9.0", satelliteAssemblyFullPath);
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }

        if (use2010)
        {
          RegHive hive = null;
          string vsPath = string.Empty;
          try
          {
            if (Utilities.CheckInstalledVSVersion("10.0", ref vsPath))
            {
              hive = new RegHive(rootSuffix + @"\10.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.SatelliteDllPath = string.Empty;
              pkgRegistration.Register(context);
              installedProductRegistration.Register(context);
              regLoadKeyAttribute.Register(context);
              menuRes.Register(context);
              autoLoadAttribute.Register(context);
            }

            if (Utilities.CheckInstalledVCSExpressVersion("10.0", ref vsPath))
            {
              hive = new RegHive(@"Software\Microsoft\VCSExpress\10.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.Register(context);
            }

            if (Utilities.CheckInstalledVBExpressVersion("10.0", ref vsPath))
            {
              hive = new RegHive(@"Software\Microsoft\VBExpress\10.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.Register(context);
            }

            var satelliteAssemblyFullPath = Path.Combine(assemblyDir, @"1033\" + string.Format("{0}UI.dll", Path.GetFileNameWithoutExtension(t.Assembly.GetModules()[0].Name)));
            RegisterWizards(rootSuffix + @"\10.0", "10.0", satelliteAssemblyFullPath);
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }

        if (use11)
        {
          RegHive hive = null;
          string vsPath = string.Empty;
          try
          {
            if (Utilities.CheckInstalledVSVersion("11.0", ref vsPath))
            {
              hive = new RegHive(rootSuffix + @"\11.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              // From version 11 on, the satellite DLL path is relative instead of empty.
              pkgRegistration.SatelliteDllPath = @"..\..\VS11\ObroVik.Wizard.dll";
              pkgRegistration.Register(context);
              installedProductRegistration.Register(context);
              regLoadKeyAttribute.Register(context);
              menuRes.Register(context);
              autoLoadAttribute.Register(context);
            }

            // Versions 11 to 14 check for an express edition through
            // CheckInstalledVSExpressVersion and register into the WDExpress hive.
            if (Utilities.CheckInstalledVSExpressVersion("11.0", ref vsPath))
            {
              hive = new RegHive(@"Software\Microsoft\WDExpress\11.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.SatelliteDllPath = @"..\..\VS11\ObroVik.Wizard.dll";
              pkgRegistration.Register(context);
            }

            // The UI assembly is looked up in a VS11 folder next to this assembly's folder,
            // normalized by GetFullPath. An assembly in C:\P\Bin gives
            // C:\P\VS11\1033\WizardUI.dll.
            var satelliteAssemblyFullPath = Path.GetFullPath(Path.Combine(assemblyDir, @"..\VS11\1033\" + string.Format("{0}UI.dll", Path.GetFileNameWithoutExtension(t.Assembly.GetModules()[0].Name))));
            RegisterWizards(rootSuffix + @"\11.0", "11.0", satelliteAssemblyFullPath);
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }

        if (use12)
        {
          RegHive hive = null;
          string vsPath = string.Empty;
          try
          {
            if (Utilities.CheckInstalledVSVersion("12.0", ref vsPath))
            {
              hive = new RegHive(rootSuffix + @"\12.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.SatelliteDllPath = @"..\..\VS11\ObroVik.Wizard.dll";
              pkgRegistration.Register(context);
              installedProductRegistration.Register(context);
              regLoadKeyAttribute.Register(context);
              menuRes.Register(context);
              autoLoadAttribute.Register(context);
            }

            if (Utilities.CheckInstalledVSExpressVersion("12.0", ref vsPath))
            {
              hive = new RegHive(@"Software\Microsoft\WDExpress\12.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.SatelliteDllPath = @"..\..\VS11\ObroVik.Wizard.dll";
              pkgRegistration.Register(context);
            }

            var satelliteAssemblyFullPath = Path.GetFullPath(Path.Combine(assemblyDir, @"..\VS11\1033\" + string.Format("{0}UI.dll", Path.GetFileNameWithoutExtension(t.Assembly.GetModules()[0].Name))));
            RegisterWizards(rootSuffix + @"\12.0", "12.0", satelliteAssemblyFullPath);
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }
        
        if (use14)
        {
          RegHive hive = null;
          string vsPath = string.Empty;
          try
          {
            if (Utilities.CheckInstalledVSVersion("14.0", ref vsPath))
            {
              hive = new RegHive(rootSuffix + @"\14.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.SatelliteDllPath = @"..\..\VS11\ObroVik.Wizard.dll";
              pkgRegistration.Register(context);
              installedProductRegistration.Register(context);
              regLoadKeyAttribute.Register(context);
              menuRes.Register(context);
              autoLoadAttribute.Register(context);
            }

            if (Utilities.CheckInstalledVSExpressVersion("14.0", ref vsPath))
            {
              hive = new RegHive(@"Software\Microsoft\WDExpress\14.0");
              RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
              context.SetType(t, "ObroVik for Microsoft Office and .NET");
              pkgRegistration.SatelliteDllPath = @"..\..\VS11\ObroVik.Wizard.dll";
              pkgRegistration.Register(context);
            }

            var satelliteAssemblyFullPath = Path.GetFullPath(Path.Combine(assemblyDir, @"..\VS11\1033\" + string.Format("{0}UI.dll", Path.GetFileNameWithoutExtension(t.Assembly.GetModules()[0].Name))));
            RegisterWizards(rootSuffix + @"\14.0", "14.0", satelliteAssemblyFullPath);
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }

        // Versions 15 and 16 are found through the setup configuration API. Each requested version
        // number is collected first so that one enumeration covers both.
        if (use15 || use16)
        {
          List<string> members;
          var versions = new List<int>();
          if (use15)
            versions.Add(15);
          if (use16)
            versions.Add(16);

          if (CheckInstalledVSVersion2(versions, out var cfgDirs, out members))
          {
            for (var i = 0; i < cfgDirs.Count; i++)
            {
              // BuildTools instances are recognized by the folder name suffix and skipped.
              if (cfgDirs[i].EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
                continue;

              // Files go under the instance's Common7\IDE\Extensions folder, which is created if
              // needed.
              var satelliteDestDir = Path.Combine(Path.Combine(cfgDirs[i], @"Common7\IDE\Extensions"), @"ObroVik\ObroVik for .NET\Wizard");
              if (!Directory.Exists(satelliteDestDir))
                Directory.CreateDirectory(satelliteDestDir);

              int major = 0;
              int minor = 0;
              var parts = members[i].Split('.');
              // Files are written only for builds whose first two parts parse as integers. For
              // example, "16.4.1" gives major 16 and minor 4.
              if (parts.Length >= 2 && Int32.TryParse(parts[0], out major) && Int32.TryParse(parts[1], out minor))
              {
                if (major >= 15)
                {
                  // $Version$ in the manifest becomes the four-part assembly version, such as
                  // 9.1.5.0. The pkgdef gets the three-part version with a v prefix, such as
                  // v9.1.5, plus the product bin directory.
                  Utilities.SaveItem(Path.Combine(satelliteDestDir, @"extension.vsixmanifest"), Resources.extension2.Replace("$Version$", typeof(OBDELIXPackage).Assembly.GetName().Version.ToString(4)), Encoding.UTF8);

                  var pkgdefContent = Resources.pkgdef2;
                  pkgdefContent = pkgdefContent.Replace("$OBDELIXInstallationBinDir$", Utilities.GetOBDELIXProductBinDirectory());
                  pkgdefContent = pkgdefContent.Replace("$Version$", "v" + typeof(OBDELIXPackage).Assembly.GetName().Version.ToString(3));
                  Utilities.SaveItem(Path.Combine(satelliteDestDir, "ObroVik.VSPackage.pkgdef"), pkgdefContent, Encoding.UTF8);
                }
                else
                {
                  Utilities.SaveItem(Path.Combine(satelliteDestDir, @"extension.vsixmanifest"), Resources.extension.Replace("$Version$", typeof(OBDELIXPackage).Assembly.GetName().Version.ToString(4)), Encoding.UTF8);

                  var pkgdefContent = Resources.pkgdef;
                  pkgdefContent = pkgdefContent.Replace("$OBDELIXInstallationBinDir$", Utilities.GetOBDELIXProductBinDirectory());
                  pkgdefContent = pkgdefContent.Replace("$AllowsBackgroundLoad$", String.Empty);
                  pkgdefContent = pkgdefContent.Replace("$PackageAutoLoadFlags$", "00000000");
                  Utilities.SaveItem(Path.Combine(satelliteDestDir, "ObroVik.OBDELIXWizard.pkgdef"), pkgdefContent, Encoding.UTF8);                  
                }
              }
            }
            
            // Templates for each requested version are then written into all of that version's
            // instances by RegisterWizards2, with no ProgID suffix.
            var satelliteAssemblyFullPath = Path.GetFullPath(Path.Combine(assemblyDir, @"..\VS11\1033\" + string.Format("{0}UI.dll", Path.GetFileNameWithoutExtension(t.Assembly.GetModules()[0].Name))));
            versions.ForEach(vsVersion =>
            {
              RegisterWizards2(vsVersion, satelliteAssemblyFullPath, string.Empty);
            });
          }
        }
      }
    }

    /// <summary>
    /// COM-unregistration counterpart of PackageRegister, with the same attribute and flag checks.
    /// For versions up to 14 it unregisters from every hive without first checking that the IDE or
    /// an express edition is installed. For versions 15 and 16 it deletes the extension folders and
    /// removes the templates in each instance.
    /// </summary>
    [ComUnregisterFunction]
    public static void PackageUnregister(Type t)
    {
      string rootSuffix = string.Empty;
      OBDELIXRegisterLoadKeyAttribute regLoadKeyAttribute = null;
      OBDELIXProvideMenuResourceAttribute menuRes = null;
      OBDELIXPackageRegistrationAttribute pkgRegistration = null;
      OBDELIXRegisterAutoLoadAttribute autoLoadAttribute = null;
      OBDELIXInstalledProductRegistrationAttribute installedProductRegistration = null;

      object[] objAttributes = t.GetCustomAttributes(true);
      foreach (object attrData in objAttributes)
      {
        if (attrData is OBDELIXInstalledProductRegistrationAttribute)
          installedProductRegistration = (attrData as OBDELIXInstalledProductRegistrationAttribute);
        else if (attrData is OBDELIXRegisterLoadKeyAttribute)
          regLoadKeyAttribute = attrData as OBDELIXRegisterLoadKeyAttribute;
        else if (attrData is OBDELIXDefaultRegistryRootAttribute)
          rootSuffix = (attrData as OBDELIXDefaultRegistryRootAttribute).Root;
        else if (attrData is OBDELIXPackageRegistrationAttribute)
          pkgRegistration = attrData as OBDELIXPackageRegistrationAttribute;
        else if (attrData is OBDELIXProvideMenuResourceAttribute)
          menuRes = attrData as OBDELIXProvideMenuResourceAttribute;
        else if (attrData is OBDELIXRegisterAutoLoadAttribute)
          autoLoadAttribute = attrData as OBDELIXRegisterAutoLoadAttribute;
      }

      if (rootSuffix != string.Empty &&
          pkgRegistration != null &&
          installedProductRegistration != null &&
          regLoadKeyAttribute != null &&
          menuRes != null &&
          autoLoadAttribute != null)
      {
        var use2005 = false;
        var use2008 = false;
        var use2010 = false;
        var use11 = false;
        var use12 = false;
        var use14 = false;
        var use15 = false;
        var use16 = false;
        using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.CreateKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 9 for Microsoft Office and .NET\"))
        {
          if (key.CurrentKey != null)
          {
            use2005 = ((int)key.CurrentKey.GetValue("VS2005", 0) == 1);
            use2008 = ((int)key.CurrentKey.GetValue("VS2008", 0) == 1);
            use2010 = ((int)key.CurrentKey.GetValue("VS2010", 0) == 1);
            use11 = ((int)key.CurrentKey.GetValue("VS11", 0) == 1);
            use12 = ((int)key.CurrentKey.GetValue("VS12", 0) == 1);
            use14 = ((int)key.CurrentKey.GetValue("VS14", 0) == 1);
            use15 = ((int)key.CurrentKey.GetValue("VS15", 0) == 1);
            use16 = ((int)key.CurrentKey.GetValue("VS16", 0) == 1);
          }
        }

        if (use2005)
        {
          RegHive hive = null;

          try
          {
            // For a full IDE version, all five attributes unregister from rootSuffix plus the
            // version. The express hives that follow get only the package registration removed.
            hive = new RegHive(rootSuffix + @"\8.0");
            RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);
            installedProductRegistration.Unregister(context);
            regLoadKeyAttribute.Unregister(context);
            menuRes.Unregister(context);
            autoLoadAttribute.Unregister(context);

            hive = new RegHive(@"Software\Microsoft\VCSExpress\8.0");
            context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);

            hive = new RegHive(@"Software\Microsoft\VBExpress\8.0");
            context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);

            // Template files are removed after the registry entries.
            UnregisterWizards(rootSuffix + @"\8.0", "8.0");
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }

        if (use2008)
        {
          RegHive hive = null;

          try
          {
            hive = new RegHive(rootSuffix + @"\9.0");
            RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);
            installedProductRegistration.Unregister(context);
            regLoadKeyAttribute.Unregister(context);
            menuRes.Unregister(context);
            autoLoadAttribute.Unregister(context);

            hive = new RegHive(@"Software\Microsoft\VCSExpress\9.0");
            context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);

            hive = new RegHive(@"Software\Microsoft\VBExpress\9.0");
            context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);

            UnregisterWizards(rootSuffix + @"\9.0", "9.0");
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }

        if (use2010)
        {
          RegHive hive = null;

          try
          {
            hive = new RegHive(rootSuffix + @"\10.0");
            RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);
            installedProductRegistration.Unregister(context);
            regLoadKeyAttribute.Unregister(context);
            menuRes.Unregister(context);
            autoLoadAttribute.Unregister(context);

            hive = new RegHive(@"Software\Microsoft\VCSExpress\10.0");
            context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);

            hive = new RegHive(@"Software\Microsoft\VBExpress\10.0");
            context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);

            UnregisterWizards(rootSuffix + @"\10.0", "10.0");
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }

        if (use11)
        {
          RegHive hive = null;

          try
          {
            hive = new RegHive(rootSuffix + @"\11.0");
            RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);
            installedProductRegistration.Unregister(context);
            regLoadKeyAttribute.Unregister(context);
            menuRes.Unregister(context);
            autoLoadAttribute.Unregister(context);

            hive = new RegHive(@"Software\Microsoft\WDExpress\11.0");
            context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);

            UnregisterWizards(rootSuffix + @"\11.0", "11.0");
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }

        if (use12)
        {
          RegHive hive = null;

          try
          {
            hive = new RegHive(rootSuffix + @"\12.0");
            RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);
            installedProductRegistration.Unregister(context);
            regLoadKeyAttribute.Unregister(context);
            menuRes.Unregister(context);
            autoLoadAttribute.Unregister(context);

            hive = new RegHive(@"Software\Microsoft\WDExpress\12.0");
            context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);

            UnregisterWizards(rootSuffix + @"\12.0", "12.0");
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }

        if (use14)
        {
          RegHive hive = null;

          try
          {
            hive = new RegHive(rootSuffix + @"\14.0");
            RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);
            installedProductRegistration.Unregister(context);
            regLoadKeyAttribute.Unregister(context);
            menuRes.Unregister(context);
            autoLoadAttribute.Unregister(context);

            hive = new RegHive(@"Software\Microsoft\WDExpress\14.0");
            context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
            context.SetType(t, "ObroVik for Microsoft Office and .NET");
            pkgRegistration.Unregister(context);

            UnregisterWizards(rootSuffix + @"\14.0", "14.0");
          }
          finally
          {
            if (hive != null)
              hive.Close();
          }
        }
        
        if (use15 || use16)
        {
          List<string> members;
          var versions = new List<int>();
          if (use15)
            versions.Add(15);
          if (use16)
            versions.Add(16);

          // Any instance of version 15 or 16 is cleaned, including BuildTools instances; the
          // registration path skips those.
          if (CheckInstalledVSVersion2(versions, out var cfgDirs, out members))
          {
            string satelliteDestDir;
            for (var i = 0; i < cfgDirs.Count; i++)
            {
              var dllInstallDir = cfgDirs[i];
              var configurationDir = Path.Combine(dllInstallDir, @"Common7\IDE\Extensions");
              satelliteDestDir = Path.Combine(configurationDir, @"ObroVik\ObroVik for .NET");
              // Unregistration deletes the whole product folder. The parent "ObroVik"
              // folder is removed only if no files remain anywhere under it.
              if (Directory.Exists(satelliteDestDir))
                Directory.Delete(satelliteDestDir, true);

              satelliteDestDir = Path.Combine(configurationDir, @"ObroVik");
              if (Directory.Exists(satelliteDestDir) && Directory.GetFiles(satelliteDestDir, "*", SearchOption.AllDirectories).Length == 0)
                Directory.Delete(satelliteDestDir, true);
            }

            // Template removal runs per version through UnregisterWizards2, which re-enumerates
            // that version's instances.
            versions.ForEach(vsVersion =>
            {
              UnregisterWizards2(vsVersion);
            });
          }
        }
      }
    }

    /// <summary>
    /// Writes project and item templates for one version up to 14. In the full IDE it uses the
    /// Extensibility Projects folder and the item folders for each language. Installed express
    /// editions get their own C#, VB and WDExpress folders. Item folders come from Utilities path
    /// getters and are skipped when the getter returns nothing.
    /// </summary>
    public static void RegisterWizards(string rootKey, string vsVersion, string satelliteAssemblyFullPath)
    {
      var vsPath = string.Empty;
      if (Utilities.CheckInstalledVSVersion(vsVersion, ref vsPath))
      {
        string templatesDir =  Path.Combine(vsPath, "Extensibility Projects");
        if (!Directory.Exists(templatesDir))
          Directory.CreateDirectory(templatesDir);
        // The satellite path is empty here, so adxnet.vsdir is written byte for byte as embedded.
        RegisterWizardTemplates(templatesDir, true, string.Empty);

        templatesDir = Utilities.GetVCSharpItemsTemplatesPath(vsVersion);
        // ext is the language's source extension ("cs", "vb", "h", "jsl" or "pas"). It replaces
        // $ext$ in the item vsdir files.
        if (!Utilities.IsNullOrEmpty(templatesDir))
          RegisterItemTemplates(templatesDir, "cs", string.Empty);

        templatesDir = Utilities.GetVBItemsTemplatesPath(vsVersion);
        if (!Utilities.IsNullOrEmpty(templatesDir))
          RegisterItemTemplates(templatesDir, "vb", string.Empty);

        templatesDir = Utilities.GetVCItemsTemplatesPath(vsVersion);
        if (!Utilities.IsNullOrEmpty(templatesDir))
          RegisterItemTemplates(templatesDir, "h", string.Empty);

        templatesDir = Utilities.GetVJSharpItemsTemplatesPath(vsVersion);
        if (!Utilities.IsNullOrEmpty(templatesDir))
          RegisterItemTemplates(templatesDir, "jsl", string.Empty);
        
        templatesDir = Utilities.GetChromeItemsTemplatesPath(vsVersion);
        if (!Utilities.IsNullOrEmpty(templatesDir))
          RegisterItemTemplates(templatesDir, "pas", string.Empty);
      }

      if (Utilities.CheckInstalledVCSExpressVersion(vsVersion, ref vsPath))
      {
        var templatesDir = Path.GetFullPath(Utilities.GetVCSharpExpressProjectsTemplatesPath(vsVersion));
        RegisterWizardTemplates(templatesDir, true, string.Empty);
        
        templatesDir = Utilities.GetVCSharpExpressItemsTemplatesPath(vsVersion);
        if (!Utilities.IsNullOrEmpty(templatesDir))
          RegisterItemTemplates(templatesDir, "cs", string.Empty);
      }

      if (Utilities.CheckInstalledVBExpressVersion(vsVersion, ref vsPath))
      {
        var templatesDir = Path.GetFullPath(Utilities.GetVBExpressProjectsTemplatesPath(vsVersion));
        RegisterWizardTemplates(templatesDir, true, string.Empty);

        templatesDir = Utilities.GetVBExpressItemsTemplatesPath(vsVersion);
        if (!Utilities.IsNullOrEmpty(templatesDir))
          RegisterItemTemplates(templatesDir, "vb", string.Empty);
      }

      if (Utilities.CheckInstalledVSExpressVersion(vsVersion, ref vsPath))
      {
        // WDExpress folders sit two levels above the express install path: vsPath C:\X\A\B gives
        // C:\X\VC#\CSharpProjects_WDExpress. These templates receive the satellite path, so the
        // resource GUID in each vsdir is replaced by it.
        var templatesDir = System.IO.Path.GetFullPath(vsPath + @"\..\..\VC#\CSharpProjects_WDExpress");
        if (!System.IO.Directory.Exists(templatesDir))
          System.IO.Directory.CreateDirectory(templatesDir);
        RegisterWizardTemplates(templatesDir, true, satelliteAssemblyFullPath);

        templatesDir = System.IO.Path.GetFullPath(vsPath + @"\..\..\VC#\CSharpProjectItems_WDExpress");
        if (!System.IO.Directory.Exists(templatesDir))
          System.IO.Directory.CreateDirectory(templatesDir);
        RegisterItemTemplates(templatesDir, "cs", satelliteAssemblyFullPath);

        templatesDir = System.IO.Path.GetFullPath(vsPath + @"\..\..\VB\VBProjects_WDExpress");
        if (!System.IO.Directory.Exists(templatesDir))
          System.IO.Directory.CreateDirectory(templatesDir);
        RegisterWizardTemplates(templatesDir, true, satelliteAssemblyFullPath);

        templatesDir = System.IO.Path.GetFullPath(vsPath + @"\..\..\VB\VBProjectItems_WDExpress");
        if (!System.IO.Directory.Exists(templatesDir))
          System.IO.Directory.CreateDirectory(templatesDir);
        RegisterItemTemplates(templatesDir, "vb", satelliteAssemblyFullPath);
      }
    }

    /// <summary>
    /// Setup-API counterpart of RegisterWizards for one major version. For every non-BuildTools
    /// instance it writes project templates under Common7\IDE\Extensibility Projects, plus C#, VB
    /// and C++ item templates, creating any missing folder. progIdSuffix is appended to the wizard
    /// ProgID in each .vsz file.
    /// </summary>
    public static void RegisterWizards2(int vsVersion, string satelliteAssemblyFullPath, string progIdSuffix)
    {
      if (CheckInstalledVSVersion2(new List<int>() { vsVersion }, out var dirs, out var builds))
      {
        for (var i = 0; i < dirs.Count; i++)
        {
          if (dirs[i].EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
            continue;

          string templatesDir;
          var vsPath = dirs[i];
          templatesDir = Path.Combine(vsPath, "Common7\\IDE\\Extensibility Projects");
          if (!Directory.Exists(templatesDir))
            Directory.CreateDirectory(templatesDir);
          RegisterWizardTemplates(templatesDir, true, string.Empty, progIdSuffix);

          templatesDir = Utilities.GetVCSharpItemsTemplatesPath2(vsVersion, vsPath);
          if (!Utilities.IsNullOrEmpty(templatesDir))
          {
            if (!System.IO.Directory.Exists(templatesDir))
              System.IO.Directory.CreateDirectory(templatesDir);
            RegisterItemTemplates(templatesDir, "cs", string.Empty, progIdSuffix);
          }

          templatesDir = Utilities.GetVBItemsTemplatesPath2(vsVersion, vsPath);
          if (!Utilities.IsNullOrEmpty(templatesDir))
          {
            if (!System.IO.Directory.Exists(templatesDir))
              System.IO.Directory.CreateDirectory(templatesDir);
            RegisterItemTemplates(templatesDir, "vb", string.Empty, progIdSuffix);
          }

          templatesDir = Utilities.GetVCItemsTemplatesPath2(vsVersion, vsPath);
          if (!Utilities.IsNullOrEmpty(templatesDir))
          {
            if (!System.IO.Directory.Exists(templatesDir))
              System.IO.Directory.CreateDirectory(templatesDir);
            RegisterItemTemplates(templatesDir, "h", string.Empty, progIdSuffix);
          }
        }
      }
    }

    /// <summary>
    /// Writes four project .vsz files and adxnet.vsdir into an existing folder; if the folder is
    /// missing, nothing is written. In each .vsz the ProgID gets progIdSuffix appended: the suffix
    /// ".2" turns ADXNET.ADXNETWizard into ADXNET.ADXNETWizard.2. When satelliteAssemblyFullPath is
    /// given, the package resource GUID in the vsdir text is replaced by that path. Otherwise the
    /// embedded bytes are written as they are.
    /// </summary>
    public static void RegisterWizardTemplates(string templatesDir, bool express, string satelliteAssemblyFullPath, string progIdSuffix = "")
    {
      if (System.IO.Directory.Exists(templatesDir))
      {
        var str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Projects.ADXCOMAddin.vsz");
        str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
        Utilities.SaveItem(Path.Combine(templatesDir, "ADXCOMAddin.vsz"), str);
        str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Projects.ADXRTDServer.vsz");
        str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
        Utilities.SaveItem(Path.Combine(templatesDir, "ADXRTDServer.vsz"), str);
        str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Projects.OBDELIXSmartTag.vsz");
        str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
        Utilities.SaveItem(Path.Combine(templatesDir, "OBDELIXSmartTag.vsz"), str);
        str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Projects.ADXXLLAddin.vsz");
        str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
        Utilities.SaveItem(Path.Combine(templatesDir, "ADXXLLAddin.vsz"), str);

        var data = Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Projects.adxnet.vsdir");
        if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
        {
          var s = Encoding.UTF8.GetString(data);
          // The GUID is matched in the "B" format with braces and upper-cased, so the embedded
          // vsdir must contain it in exactly that form for the replacement to happen.
          s = s.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
          Utilities.SaveItem(Path.Combine(templatesDir, "adxnet.vsdir"), s);
        }
        else
          Utilities.SaveDataItem(Path.Combine(templatesDir, "adxnet.vsdir"), data);
      }
    }

    /// <summary>
    /// Picks the target folder first. If the subfolder without a space exists and templatesDir
    /// itself holds files, templates go into that subfolder. Otherwise that subfolder is deleted if
    /// present, and the spaced "Items" folder is used, created if needed. Module .vsz files follow,
    /// then adxnet.vsdir and four category subfolders, each with a vsdir whose $ext$ becomes ext.
    /// </summary>
    private static void RegisterItemTemplates(string templatesDir, string ext, string satelliteAssemblyFullPath, string progIdSuffix = "")
    {
      bool existsSubfolder = false;
      var subfolder = Path.Combine(templatesDir, "ObroVikItems");
      if (Directory.Exists(subfolder))
      {
        if (Directory.GetFiles(templatesDir, "*").Length > 0)
        {
          existsSubfolder = true;
          templatesDir = subfolder;
        }
        else try
          {
            Directory.Delete(subfolder, true);
          }
          catch { }
      }

      if (!existsSubfolder)
      {
        templatesDir = Path.Combine(templatesDir, @"ObroVik Items");
        if (!Directory.Exists(templatesDir))
          Directory.CreateDirectory(templatesDir);
      }

      var str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.AddinAdditionalModuleWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "AddinAdditionalModuleWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.AddinModuleWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "AddinModuleWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.ExcelAddinModuleWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "ExcelAddinModuleWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.ExcelSheetModuleWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "ExcelSheetModuleWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.ExcelWorksheetEventsClassWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "ExcelWorksheetEventsClassWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.OutlookFoldersEventsClassWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "OutlookFoldersEventsClassWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.OutlookItemEventsClassWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "OutlookItemEventsClassWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.OutlookItemsEventsClassWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "OutlookItemsEventsClassWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.OutlookPropertyPageWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "OutlookPropertyPageWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.RTDServerModuleWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "RTDServerModuleWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.SmartTagModuleWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "SmartTagModuleWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.WordDocumentModuleWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "WordDocumentModuleWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.ClickOnceModuleWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "ClickOnceModuleWiz.vsz"), str);

      str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.ClickTwiceModuleWiz.vsz");
      str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
      Utilities.SaveItem(Path.Combine(templatesDir, "ClickTwiceModuleWiz.vsz"), str);

      // For ext "pas" the two XLL templates are not written.
      if (!ext.Equals("pas"))
      {
        str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.XLLAdditionalModuleWiz.vsz");
        str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
        Utilities.SaveItem(Path.Combine(templatesDir, "XLLAdditionalModuleWiz.vsz"), str);

        str = Utilities.GetEmbeddedStream_s("ObroVik.Wizard.Wizards.Items.XLLModuleWiz.vsz");
        str = str.Replace("ADXNET.ADXNETWizard", "ADXNET.ADXNETWizard" + progIdSuffix);
        Utilities.SaveItem(Path.Combine(templatesDir, "XLLModuleWiz.vsz"), str);
      }

      byte[] data = Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Items.adxnet.vsdir");
      var rs = Encoding.UTF8.GetString(data);
      // $ext$ is replaced in every vsdir written here, so "cs" turns each $ext$ placeholder into
      // cs.
      rs = rs.Replace("$ext$", ext);
      if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
        rs = rs.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
      Utilities.SaveItem(Path.Combine(templatesDir, "adxnet.vsdir"), rs);

      // Each category subfolder is created if missing and receives its own vsdir, with the same
      // $ext$ and GUID substitutions as adxnet.vsdir.
      var subDir = Path.Combine(templatesDir, "Excel");
      if (!Directory.Exists(subDir))
        Directory.CreateDirectory(subDir);
      data = Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Items.excel.vsdir");
      rs = Encoding.UTF8.GetString(data);
      rs = rs.Replace("$ext$", ext);
      if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
        rs = rs.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
      Utilities.SaveItem(Path.Combine(subDir, "excel.vsdir"), rs);

      subDir = Path.Combine(templatesDir, "Modules");
      if (!Directory.Exists(subDir))
        Directory.CreateDirectory(subDir);
      data = Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Items.modules.vsdir");
      rs = Encoding.UTF8.GetString(data);
      rs = rs.Replace("$ext$", ext);
      if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
        rs = rs.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
      Utilities.SaveItem(Path.Combine(subDir, "modules.vsdir"), rs);

      subDir = Path.Combine(templatesDir, "Outlook");
      if (!Directory.Exists(subDir))
        Directory.CreateDirectory(subDir);
      data = Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Items.outlook.vsdir");
      rs = Encoding.UTF8.GetString(data);
      rs = rs.Replace("$ext$", ext);
      if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
        rs = rs.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
      Utilities.SaveItem(Path.Combine(subDir, "outlook.vsdir"), rs);

      subDir = Path.Combine(templatesDir, "Word");
      if (!Directory.Exists(subDir))
        Directory.CreateDirectory(subDir);
      data = Utilities.GetEmbeddedStream("ObroVik.Wizard.Wizards.Items.word.vsdir");
      rs = Encoding.UTF8.GetString(data);
      rs = rs.Replace("$ext$", ext);
      if (!string.IsNullOrEmpty(satelliteAssemblyFullPath))
        rs = rs.Replace(GuidList.guidOBDELIXPackageRes.ToString("B").ToUpper(), satelliteAssemblyFullPath);
      Utilities.SaveItem(Path.Combine(subDir, "word.vsdir"), rs);      
    }

    /// <summary>
    /// Removes what RegisterWizards wrote for one version up to 14. The Extensibility Projects
    /// folder is deleted only when no files remain anywhere under it, and errors there are ignored.
    /// Item and express folders are cleaned whenever their path getters return a path.
    /// </summary>
    public static void UnregisterWizards(string rootKey, string vsVersion)
    {
      string vsPath = "";
      Utilities.CheckInstalledVSVersion(vsVersion, ref vsPath);
      if (!Utilities.IsNullOrEmpty(vsPath))
      {
        string templatesDir = Path.Combine(vsPath, "Extensibility Projects");
        UnregisterWizardTemplates(templatesDir);
        try
        {
          if (Directory.GetFiles(templatesDir, "*", SearchOption.AllDirectories).Length == 0)
            Directory.Delete(templatesDir);
        }
        catch (Exception) { }
      }

      string templatesPath = Utilities.GetVCSharpItemsTemplatesPath(vsVersion);
      if (!Utilities.IsNullOrEmpty(templatesPath))
        UnregisterItemTemplates(templatesPath);

      templatesPath = Utilities.GetVBItemsTemplatesPath(vsVersion);
      if (!Utilities.IsNullOrEmpty(templatesPath))
        UnregisterItemTemplates(templatesPath);

      templatesPath = Utilities.GetVCItemsTemplatesPath(vsVersion);
      if (!Utilities.IsNullOrEmpty(templatesPath))
        UnregisterItemTemplates(templatesPath);

      templatesPath = Utilities.GetVJSharpItemsTemplatesPath(vsVersion);
      if (!Utilities.IsNullOrEmpty(templatesPath))
        UnregisterItemTemplates(templatesPath);

      templatesPath = Utilities.GetChromeItemsTemplatesPath(vsVersion);
      if (!Utilities.IsNullOrEmpty(templatesPath))
        UnregisterItemTemplates(templatesPath);
      
      templatesPath = Utilities.GetVCSharpExpressProjectsTemplatesPath(vsVersion);
      if (!Utilities.IsNullOrEmpty(templatesPath))
      {
        templatesPath = Path.GetFullPath(templatesPath);
        UnregisterWizardTemplates(templatesPath);
      }

      templatesPath = Utilities.GetVCSharpExpressItemsTemplatesPath(vsVersion);
      if (!Utilities.IsNullOrEmpty(templatesPath))
        UnregisterItemTemplates(templatesPath);

      templatesPath = Utilities.GetVBExpressProjectsTemplatesPath(vsVersion);
      if (!Utilities.IsNullOrEmpty(templatesPath))
      {
        templatesPath = Path.GetFullPath(templatesPath);
        UnregisterWizardTemplates(templatesPath);
      }

      templatesPath = Utilities.GetVBExpressItemsTemplatesPath(vsVersion);
      if (!Utilities.IsNullOrEmpty(templatesPath))
        UnregisterItemTemplates(templatesPath);
      
      Utilities.CheckInstalledVSExpressVersion(vsVersion, ref vsPath);
      if (!Utilities.IsNullOrEmpty(vsPath))
      {
        templatesPath = Path.GetFullPath(vsPath + @"\..\..\VC#\CSharpProjects_WDExpress");
        if (!Utilities.IsNullOrEmpty(templatesPath))
          UnregisterWizardTemplates(templatesPath);

        templatesPath = Path.GetFullPath(vsPath + @"\..\..\VB\VBProjects_WDExpress");
        if (!Utilities.IsNullOrEmpty(templatesPath))
          UnregisterWizardTemplates(templatesPath);

        templatesPath = Path.GetFullPath(vsPath + @"\..\..\VC#\CSharpProjectItems_WDExpress");
        if (!Utilities.IsNullOrEmpty(templatesPath))
          UnregisterItemTemplates(templatesPath);

        templatesPath = Path.GetFullPath(vsPath + @"\..\..\VB\VBProjectItems_WDExpress");
        if (!Utilities.IsNullOrEmpty(templatesPath))
          UnregisterItemTemplates(templatesPath);
      }
    }

    /// <summary>
    /// Setup-API counterpart of UnregisterWizards for one major version. It cleans every
    /// non-BuildTools instance, and removes the Extensibility Projects folder when no files remain
    /// under it.
    /// </summary>
    public static void UnregisterWizards2(int vsVersion)
    {
      if (CheckInstalledVSVersion2(new List<int>() { vsVersion }, out var dirs, out var builds))
      {
        for (var i = 0; i < dirs.Count; i++)
        {
          if (dirs[i].EndsWith("BuildTools", StringComparison.OrdinalIgnoreCase))
            continue;

          var dllInstallDir = dirs[i];

          string templatesDir = Path.Combine(dllInstallDir, "Common7\\IDE\\Extensibility Projects");
          UnregisterWizardTemplates(templatesDir);

          try
          {
            if (Directory.GetFiles(templatesDir, "*", SearchOption.AllDirectories).Length == 0)
              Directory.Delete(templatesDir);
          }
          catch (Exception) { }

          string templatesPath = Utilities.GetVCSharpItemsTemplatesPath2(vsVersion, dllInstallDir);
          if (!Utilities.IsNullOrEmpty(templatesPath))
            UnregisterItemTemplates(templatesPath);

          templatesPath = Utilities.GetVBItemsTemplatesPath2(vsVersion, dllInstallDir);
          if (!Utilities.IsNullOrEmpty(templatesPath))
            UnregisterItemTemplates(templatesPath);

          templatesPath = Utilities.GetVCItemsTemplatesPath2(vsVersion, dllInstallDir);
          if (!Utilities.IsNullOrEmpty(templatesPath))
            UnregisterItemTemplates(templatesPath);
        }
      }
    }

    /// <summary>
    /// Deletes only the five files that RegisterWizardTemplates writes, leaving other files and the
    /// folder itself in place. A missing folder is skipped.
    /// </summary>
    private static void UnregisterWizardTemplates(string templatesDir)
    {
      if (System.IO.Directory.Exists(templatesDir))
      {
        Utilities.DeleteFile(Path.Combine(templatesDir, "ADXCOMAddin.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "ADXRTDServer.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "OBDELIXSmartTag.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "ADXXLLAddin.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "adxnet.vsdir"));
      }
    }

    /// <summary>
    /// Repeats the folder choice of RegisterItemTemplates. If the subfolder without a space
    /// contains the spaced folder, the whole subfolder is deleted and nothing else is done. If it
    /// holds files, it becomes the target; otherwise the spaced folder is. In the target, the known
    /// .vsz and vsdir files and the four category subfolders are removed.
    /// </summary>
    private static void UnregisterItemTemplates(string templatesDir)
    {
      bool existsSubfolder = false;
      var subfolder = Path.Combine(templatesDir, "ObroVikItems");
      if (Directory.Exists(subfolder))
      {
        if (Directory.Exists(Path.Combine(subfolder, "ObroVik Items")))
        {
          try
          {
            Directory.Delete(subfolder, true);
          }
          catch { }
          return;
        }

        if (Directory.GetFiles(subfolder, "*").Length > 0)
        {
          existsSubfolder = true;
          templatesDir = subfolder;
        }
      }
      
      if (!existsSubfolder)
      {
        templatesDir = Path.Combine(templatesDir, @"ObroVik Items");
      }

      if (Directory.Exists(templatesDir))
      {
        Utilities.DeleteFile(Path.Combine(templatesDir, "AddinAdditionalModuleWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "AddinModuleWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "ClickOnceModuleWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "ClickTwiceModuleWiz.vsz"));

        Utilities.DeleteFile(Path.Combine(templatesDir, "ExcelAddinModuleWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "ExcelSheetModuleWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "ExcelWorksheetEventsClassWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "OutlookFoldersEventsClassWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "OutlookItemEventsClassWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "OutlookItemsEventsClassWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "OutlookPropertyPageWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "RTDServerModuleWiz.vsz"));

        Utilities.DeleteFile(Path.Combine(templatesDir, "SmartTagModuleWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "WordDocumentModuleWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "XLLAdditionalModuleWiz.vsz"));
        Utilities.DeleteFile(Path.Combine(templatesDir, "XLLModuleWiz.vsz"));

        Utilities.DeleteFile(Path.Combine(templatesDir, "adxnet.vsdir"));
      
        var subDir = Path.Combine(templatesDir, "Excel");
        if (Directory.Exists(subDir))
          try
          {
            Directory.Delete(subDir, true);
          }
          catch { }
        subDir = Path.Combine(templatesDir, "Modules");
        if (Directory.Exists(subDir))
          try
          {
            Directory.Delete(subDir, true);
          }
          catch { }

        subDir = Path.Combine(templatesDir, "Outlook");
        if (Directory.Exists(subDir))
          try
          {
            Directory.Delete(subDir, true);
          }
          catch { }

        subDir = Path.Combine(templatesDir, "Word");
        if (Directory.Exists(subDir))
          try
          {
            Directory.Delete(subDir, true);
          }
          catch { }

        // GetFiles here looks only at the top level. A non-recursive Delete still fails if
        // subfolders remain, and that error is ignored, leaving the folder in place.
        if (Directory.GetFiles(templatesDir).Length == 0)
        {
          try
          {
            Directory.Delete(templatesDir);
          }
          catch { }
        }
      }
    }

    /// <summary>
    /// Registry target used by RegPkgContext. Registration attributes create keys, remove keys and
    /// remove values through it without knowing which registry backs it.
    /// </summary>
    private abstract class Hive
    {
      public abstract string Root { get; }
      public abstract bool UseMsi { get; }

      public abstract ADXVSPackageRegistrationAttribute.Key CreateKey(string name);
      public abstract void RemoveKey(string name);
      public abstract void RemoveValue(string name, string valuename);
    }

    /// <summary>
    /// Hive rooted at a key opened through OBDELIXRegistry.LocalMachine.CreateKey when the object
    /// is constructed, for example the root suffix plus \10.0.
    /// </summary>
    private sealed class RegHive : Hive
    {
      private OBDELIXRegistry root;
      private string regRoot;

      public RegHive(string regRoot)
      {
        this.regRoot = regRoot;
        this.root = OBDELIXRegistry.LocalMachine.CreateKey(regRoot);
      }

      public override string Root
      {
        get { return regRoot; }
      }

      public override bool UseMsi
      {
        get { return false; }
      }

      /// <summary>
      /// Closes only the root key. Keys handed out by CreateKey are closed through their own
      /// RegKey.Close.
      /// </summary>
      public void Close()
      {
        root.CurrentKey.Close();
      }

      public override ADXVSPackageRegistrationAttribute.Key CreateKey(string name)
      {
        return new RegKey(OBDELIXRegistry.CreateSubKey(root, name));
      }

      /// <summary>
      /// Probes with a read-only open first, so a missing subkey does nothing. The probe handle is
      /// closed before DeleteSubKeyTree removes the subkey and everything under it.
      /// </summary>
      public override void RemoveKey(string name)
      {
        using (OBDELIXRegistry key = OBDELIXRegistry.OpenSubKey(root, name, false))
        {
          if (key.CurrentKey != null)
          {
            key.CurrentKey.Close();
            root.CurrentKey.DeleteSubKeyTree(name);
          }
        }
      }

      /// <summary>
      /// Opens the subkey writable. DeleteValue with false ignores a value that does not exist, so
      /// removing twice is harmless.
      /// </summary>
      public override void RemoveValue(string name, string valuename)
      {
        using (OBDELIXRegistry key = OBDELIXRegistry.OpenSubKey(root, name, true))
        {
          if (key.CurrentKey != null)
            key.CurrentKey.DeleteValue(valuename, false);
        }
      }
    }

    /// <summary>
    /// Hive inside a private registry file loaded through OBDELIXRegistry.AppPrivateKey, with
    /// regRoot created beneath it. When the file cannot be loaded, root stays null: CreateKey
    /// returns null, and the remove and read methods do nothing.
    /// </summary>
    private sealed class RegHive32 : Hive
    {
      private OBDELIXRegistryKey root;
      private OBDELIXRegistryKey appRoot;
      private string regRoot;

      public RegHive32(string regRoot, string hiveFilePath)
      {
        this.regRoot = regRoot;
        appRoot = OBDELIXRegistry.AppPrivateKey(hiveFilePath);
        if (appRoot != null)
          root = OBDELIXRegistry.CreateKey(appRoot, this.regRoot);
      }

      public override string Root
      {
        get { return regRoot; }
      }

      public string[] SubKeyNames
      {
        get { return root.GetSubKeyNames(); }
      }

      public string[] KeyValueNames
      {
        get { return root.GetValueNames(); }
      }

      public override bool UseMsi
      {
        get { return false; }
      }

      /// <summary>
      /// Disposes the inner key before the file root and sets both to null, so a second Close does
      /// nothing.
      /// </summary>
      public void Close()
      {
        if (root != null)
        {
          root.Dispose();
          root = null;
        }

        if (appRoot != null)
        {
          appRoot.Dispose();
          appRoot = null;
        }
      }

      public override ADXVSPackageRegistrationAttribute.Key CreateKey(string name)
      {
        if (root != null)
          return new RegKey32(OBDELIXRegistry.CreateKey(root, name));
        return null;
      }

      /// <summary>
      /// Deletes the subkey only when it can be opened first, so a missing name does nothing.
      /// </summary>
      public override void RemoveKey(string name)
      {
        if (root != null)
        {
          using (OBDELIXRegistryKey key = OBDELIXRegistry.OpenKey(root, name, false))
          {
            if (key != null)
              root.DeleteSubKey(name, true);
          }
        }
      }

      public override void RemoveValue(string keyName, string valueName)
      {
        if (root != null)
        {
          using (OBDELIXRegistryKey key = OBDELIXRegistry.OpenKey(root, keyName, true))
          {
            if (key != null)
              key.DeleteValue(valueName);
          }
        }
      }

      /// <summary>
      /// Returns null when root or the subkey is missing. Otherwise it returns whatever GetValue
      /// stores into value.
      /// </summary>
      public object ReadValue(string keyName, string valueName)
      {
        object value = null;
        if (root != null)
        {
          using (OBDELIXRegistryKey key = OBDELIXRegistry.OpenKey(root, keyName, true))
          {
            if (key != null)
              key.GetValue(valueName, ref value);
          }
        }
        return value;
      }

    }

    /// <summary>
    /// Key adapter over OBDELIXRegistry that is handed to the registration attributes. Each
    /// CreateSubkey wraps the new subkey in another adapter.
    /// </summary>
    private sealed class RegKey : ADXVSPackageRegistrationAttribute.Key
    {
      private OBDELIXRegistry key;

      internal RegKey(OBDELIXRegistry key)
      {
        this.key = key;
      }

      public override ADXVSPackageRegistrationAttribute.Key CreateSubkey(string name)
      {
        return new RegKey(OBDELIXRegistry.CreateSubKey(key, name));
      }

      /// <summary>
      /// A short is widened to int before writing, so the key receives an int. Other values pass
      /// through unchanged.
      /// </summary>
      public override void SetValue(string valueName, object value)
      {
        if (value is short)
          value = (int)(short)value;
        key.CurrentKey.SetValue(valueName, value);
      }

      public override void Close()
      {
        key.CurrentKey.Close();
      }
    }

    /// <summary>
    /// Key adapter over OBDELIXRegistryKey. It is used by RegHive32, and Close may be called more
    /// than once.
    /// </summary>
    private sealed class RegKey32 : ADXVSPackageRegistrationAttribute.Key
    {
      private OBDELIXRegistryKey key;

      internal RegKey32(OBDELIXRegistryKey key)
      {
        this.key = key;
      }

      public string[] SubKeyNames
      {
        get { return key.GetSubKeyNames(); }
      }

      public override ADXVSPackageRegistrationAttribute.Key CreateSubkey(string name)
      {
        return new RegKey32(OBDELIXRegistry.CreateKey(key, name));
      }

      public override void SetValue(string valueName, object value)
      {
        // Same short-to-int widening as RegKey.SetValue.
        if (value is short)
          value = (int)(short)value;
        key.SetValue(valueName, value);
      }

      public override void Close()
      {
        if (key != null)
        {
          key.Dispose();
          key = null;
        }
      }
    }

    /// <summary>
    /// Registration context passed to each attribute's Register and Unregister. It exposes paths
    /// for the component set by SetType and forwards key operations to its hive. Paths are computed
    /// on first read and cached in the fields, and EscapePath returns paths unchanged.
    /// </summary>
    private sealed class RegPkgContext : ADXVSPackageRegistrationAttribute.OBDELIXRegistrationContext
    {
      private string componentPath = string.Empty;
      private string inprocServerPath = string.Empty;
      private string codeBase = string.Empty;
      private Hive hive;
      private string componentShortName = string.Empty;
      private Type componentType;
      private RegistrationMethod registrationMethod;


      internal RegPkgContext(Hive hive, RegistrationMethod registraterUsing)
      {
        this.hive = hive;
        registrationMethod = registraterUsing;
      }

      /// <summary>
      /// The directory of the local path that GetLocalPathFromCodeBase derives from the assembly
      /// code base. It stays empty until SetType provides a type, and is recomputed after each
      /// SetType.
      /// </summary>
      public override string ComponentPath
      {
        get
        {
          if (componentPath == string.Empty && componentType != null)
          {
            string cp = componentType.Assembly.CodeBase;
            cp = Utilities.GetLocalPathFromCodeBase(cp);
            cp = Path.GetDirectoryName(cp);
            componentPath = EscapePath(cp);
          }
          return componentPath;
        }
      }

      public override Type ComponentType
      {
        get { return componentType; }
      }

      /// <summary>
      /// mscoree.dll in the Windows system folder, the runtime loader that serves managed classes
      /// registered as in-process COM servers.
      /// </summary>
      public override string InprocServerPath
      {
        get
        {
          if (inprocServerPath == string.Empty)
          {
            inprocServerPath = EscapePath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
          }
          return inprocServerPath;
        }
      }


      /// <summary>
      /// Full local file path of the component assembly, computed once when first read after a type
      /// is set.
      /// </summary>
      public override string CodeBase
      {
        get
        {
          if (codeBase == string.Empty && componentType != null)
          {
            codeBase = EscapePath(Utilities.GetLocalPathFromCodeBase(componentType.Assembly.CodeBase));
          }
          return codeBase;
        }
      }

      public override RegistrationMethod RegistrationMethod
      {
        get { return registrationMethod; }
      }

      System.IO.TextWriter log;
      /// <summary>
      /// Created on first use. Text written to it by the attributes stays in memory.
      /// </summary>
      public override TextWriter Log
      {
        get
        {
          if (log == null)
            log = new StringWriter(System.Globalization.CultureInfo.CurrentUICulture);

          return log;
        }
      }

      public override ADXVSPackageRegistrationAttribute.Key CreateKey(string name)
      {
        return hive.CreateKey(name);
      }

      public override void RemoveKey(string name)
      {
        hive.RemoveKey(name);
      }

      public override void RemoveValue(string name, string valuename)
      {
        hive.RemoveValue(name, valuename);
      }

      public override string EscapePath(string path)
      {
        return path;
      }

      /// <summary>
      /// Sets the component type and short name and clears the cached ComponentPath, so the next
      /// read computes it for the new type.
      /// </summary>
      internal void SetType(Type t, string shortName)
      {
        componentType = t;
        componentPath = string.Empty;
        componentShortName = shortName;
      }

      public override string ComponentShortName
      {
        get { return componentShortName; }
      }
    }
    #endregion obdelixNET Code


  }


}
