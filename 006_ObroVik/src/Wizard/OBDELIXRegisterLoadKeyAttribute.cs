namespace ObroVik.Wizard
{
  using System;

  /// <summary>
  /// The package load key values Visual Studio checks before it loads the package: minimum edition,
  /// product version, product and company names and the resource ID of the key, written under the
  /// package's key.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
  public sealed class OBDELIXRegisterLoadKeyAttribute : ADXVSPackageRegistrationAttribute
  {
    public OBDELIXRegisterLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, short resourceId)
    {
      MinimumEdition = minimumEdition;
      ProductVersion = productVersion;
      ProductName = productName;
      CompanyName = companyName;
      ResourceId = resourceId;
    }

    public string MinimumEdition { get; }

    public string ProductVersion { get; }

    public string ProductName { get; }

    public string CompanyName { get; }

    public short ResourceId { get; }

    public override void Register(OBDELIXRegistrationContext context)
    {
      context.Log.WriteLine("Load key: " + ProductName);
      using (Key key = context.CreateKey(PackageKeyName(context)))
      {
        key.SetValue("MinEdition", MinimumEdition);
        key.SetValue("ProductVersion", ProductVersion);
        key.SetValue("ProductName", ProductName);
        key.SetValue("CompanyName", CompanyName);
        key.SetValue("ID", ResourceId);
      }
    }

    public override void Unregister(OBDELIXRegistrationContext context)
    {
      string name = PackageKeyName(context);
      context.RemoveValue(name, "MinEdition");
      context.RemoveValue(name, "ProductVersion");
      context.RemoveValue(name, "ProductName");
      context.RemoveValue(name, "CompanyName");
      context.RemoveValue(name, "ID");
    }
  }
}
