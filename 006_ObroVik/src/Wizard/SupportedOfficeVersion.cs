namespace ObroVik.Wizard
{
  /// <summary>
  /// The Office interop version a project targets. The values follow the wizard dialog's version
  /// list: 0 is its first entry, the version-neutral interops (Unknown, VersionNeutral and
  /// Office_Version_Neutral name it); OfficeXP and later are one more than their index in the
  /// OBDELIXConstants PIA tables. The old wizard names the version-neutral entry Common (its Excel
  /// check: "zero, which is Common") and None (no minimum version in the loader manifest), and
  /// AllSupportedOfficeVersions where the VS2022 wizard tests PIAFree (bare host names, no alias).
  /// </summary>
  internal enum SupportedOfficeVersion
  {
    Unknown = 0,
    VersionNeutral = Unknown,
    Office_Version_Neutral = Unknown,
    Common = Unknown,
    None = Unknown,
    OfficeXP = 1,
    Office2003 = 2,
    Office2007 = 3,
    Office2010 = 4,
    Office2013 = 5,
    Office2016_2021 = 6,
    PIAFree = 7,
    AllSupportedOfficeVersions = PIAFree
  }
}
