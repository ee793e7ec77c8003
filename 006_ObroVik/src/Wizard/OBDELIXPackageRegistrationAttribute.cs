namespace ObroVik.Wizard
{
  using System;
  using System.IO;

  /// <summary>
  /// Registers the package class under Packages\{guid}: its name, the in-process server, the class
  /// and where the assembly is, and the satellite DLL that holds its UI resources.
  /// SatelliteDllPath is set per hive by PackageRegister: empty means the satellite sits beside the
  /// assembly (1033\&lt;assembly&gt;UI.dll); otherwise it is a path relative to the assembly folder
  /// whose file name names the satellite (..\..\VS11\ObroVik.Wizard.dll -> ObroVik.WizardUI.dll).
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
  public sealed class OBDELIXPackageRegistrationAttribute : ADXVSPackageRegistrationAttribute
  {
    public string SatelliteDllPath { get; set; } = string.Empty;

    public override void Register(OBDELIXRegistrationContext context)
    {
      Type t = context.ComponentType;
      context.Log.WriteLine("Package: " + t.FullName);

      string satelliteDir;
      string satelliteName;
      if (string.IsNullOrEmpty(SatelliteDllPath))
      {
        satelliteDir = context.ComponentPath;
        satelliteName = Path.GetFileNameWithoutExtension(t.Assembly.ManifestModule.Name) + "UI.dll";
      }
      else
      {
        string path = Path.GetFullPath(Path.Combine(context.ComponentPath, SatelliteDllPath.Replace('\\', Path.DirectorySeparatorChar)));
        satelliteDir = context.EscapePath(Path.GetDirectoryName(path));
        satelliteName = Path.GetFileNameWithoutExtension(path) + "UI.dll";
      }

      using (Key packageKey = context.CreateKey(PackageKeyName(context)))
      {
        packageKey.SetValue(string.Empty, context.ComponentShortName);
        packageKey.SetValue("InprocServer32", context.InprocServerPath);
        packageKey.SetValue("Class", t.FullName);
        if (context.RegistrationMethod == RegistrationMethod.Assembly)
          packageKey.SetValue("Assembly", t.Assembly.FullName);
        else
          packageKey.SetValue("CodeBase", context.CodeBase);

        using (Key satelliteKey = packageKey.CreateSubkey("SatelliteDll"))
        {
          satelliteKey.SetValue("Path", satelliteDir + Path.DirectorySeparatorChar);
          satelliteKey.SetValue("DllName", satelliteName);
        }
      }
    }

    public override void Unregister(OBDELIXRegistrationContext context)
    {
      context.RemoveKey(PackageKeyName(context));
    }
  }
}
