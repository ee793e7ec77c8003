namespace ObroVik.Wizard
{
  /// <summary>
  /// The Office interop version a project targets. Unknown through Office2016_2021 follow the
  /// wizard dialog's version list (0 is the version-neutral first entry); OfficeXP and later are
  /// one more than their index in the OBDELIXConstants PIA tables. A loader manifest without a
  /// minimum Office version reads as VersionNeutral.
  /// </summary>
  internal enum SupportedOfficeVersion
  {
    VersionNeutral = -1,
    Office_Version_Neutral = VersionNeutral,
    Unknown = 0,
    OfficeXP = 1,
    Office2003 = 2,
    Office2007 = 3,
    Office2010 = 4,
    Office2013 = 5,
    Office2016_2021 = 6,
    PIAFree = 7
  }
}
