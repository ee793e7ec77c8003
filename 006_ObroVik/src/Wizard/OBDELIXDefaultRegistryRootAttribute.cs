namespace ObroVik.Wizard
{
  using System;

  /// <summary>
  /// The Visual Studio registry root the package registers under; PackageRegister appends the
  /// version folder ("\8.0" ... "\14.0").
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
  public sealed class OBDELIXDefaultRegistryRootAttribute : Attribute
  {
    public OBDELIXDefaultRegistryRootAttribute(string root)
    {
      Root = root;
    }

    public string Root { get; }
  }
}
