namespace ObroVik.Wizard
{
  using System;
  using System.IO;

  /// <summary>
  /// Base of the package's registration attributes. PackageRegister/PackageUnregister read them
  /// from the package type and let each one write or remove its keys in a Visual Studio registry
  /// hive through the context.
  /// </summary>
  public abstract class ADXVSPackageRegistrationAttribute : Attribute
  {
    public abstract void Register(OBDELIXRegistrationContext context);

    public abstract void Unregister(OBDELIXRegistrationContext context);

    /// <summary>
    /// A registry key of the hive being written.
    /// </summary>
    public abstract class Key : IDisposable
    {
      public abstract Key CreateSubkey(string name);

      public abstract void SetValue(string valueName, object value);

      public abstract void Close();

      public void Dispose()
      {
        Close();
      }
    }

    /// <summary>
    /// What the attributes write: the component's type, its paths, how it is located, and the
    /// hive's keys.
    /// </summary>
    public abstract class OBDELIXRegistrationContext
    {
      public abstract string ComponentPath { get; }

      public abstract Type ComponentType { get; }

      public abstract string InprocServerPath { get; }

      public abstract string CodeBase { get; }

      public abstract RegistrationMethod RegistrationMethod { get; }

      public abstract TextWriter Log { get; }

      public abstract string ComponentShortName { get; }

      public abstract Key CreateKey(string name);

      public abstract void RemoveKey(string name);

      public abstract void RemoveValue(string name, string valuename);

      public abstract string EscapePath(string path);
    }

    /// <summary>
    /// The package's key under the hive: Packages\{guid}.
    /// </summary>
    protected static string PackageKeyName(OBDELIXRegistrationContext context)
    {
      return "Packages\\" + context.ComponentType.GUID.ToString("B");
    }
  }
}
