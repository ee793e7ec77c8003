namespace ObroVik.Wizard
{
  using System;

  /// <summary>
  /// Lists the product in Visual Studio's About box: InstalledProducts\&lt;product&gt; names the
  /// package, and with UseInterface the About box asks the package's IVsInstalledProduct for the
  /// name, details, product ID and icon.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
  public sealed class OBDELIXInstalledProductRegistrationAttribute : ADXVSPackageRegistrationAttribute
  {
    public bool UseInterface { get; set; }

    private static string KeyName(OBDELIXRegistrationContext context)
    {
      return "InstalledProducts\\" + context.ComponentShortName;
    }

    public override void Register(OBDELIXRegistrationContext context)
    {
      context.Log.WriteLine("Installed product: " + context.ComponentShortName);
      using (Key key = context.CreateKey(KeyName(context)))
      {
        key.SetValue("Package", context.ComponentType.GUID.ToString("B"));
        key.SetValue("UseInterface", UseInterface ? 1 : 0);
      }
    }

    public override void Unregister(OBDELIXRegistrationContext context)
    {
      context.RemoveKey(KeyName(context));
    }
  }
}
