namespace ObroVik.Wizard
{
  using System;
  using ObroVik.Projects.Common;

  /// <summary>
  /// GUIDs of the package: the package itself, its command set (the menu commands QueryStatus and
  /// Exec answer) and the resource GUID that the .vsdir template lists carry in place of the
  /// satellite DLL path until registration puts the path in.
  /// </summary>
  internal static class GuidList
  {
    public const string guidOBDELIXPackagePkgString = "5F3E14E2-C83A-47D7-9679-ACD08147E061";
    public const string guidOBDELIXPackageResString = "A7D3F0B2-5C1E-4E8A-9B6D-2F4C8E1A3D57";

    public static readonly Guid guidOBDELIXPackagePkg = OBDELIXConstants.guidOBDELIXPackagePkg;
    public static readonly Guid guidOBDELIXPackageCmdSet = OBDELIXConstants.guidOBDELIXPackageCmdSet;
    public static readonly Guid guidOBDELIXPackageRes = new Guid(guidOBDELIXPackageResString);
  }
}
