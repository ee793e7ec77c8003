namespace ObroVik.Wizard
{
  using System;

  /// <summary>
  /// Tells Visual Studio where the package's menus are: Menus\{package guid} = ", resourceID, version"
  /// (the menu resource of the satellite DLL).
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
  public sealed class OBDELIXProvideMenuResourceAttribute : ADXVSPackageRegistrationAttribute
  {
    public OBDELIXProvideMenuResourceAttribute(int resourceID, int version)
    {
      ResourceID = resourceID;
      Version = version;
    }

    public int ResourceID { get; }

    public int Version { get; }

    public override void Register(OBDELIXRegistrationContext context)
    {
      context.Log.WriteLine("Menu resource: " + ResourceID);
      using (Key key = context.CreateKey("Menus"))
        key.SetValue(context.ComponentType.GUID.ToString("B"), string.Format(", {0}, {1}", ResourceID, Version));
    }

    public override void Unregister(OBDELIXRegistrationContext context)
    {
      context.RemoveValue("Menus", context.ComponentType.GUID.ToString("B"));
    }
  }
}
