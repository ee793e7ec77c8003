using System;

namespace ObroVik.Wizard
{
  /// <summary>
  /// The Office applications a new add-in supports; the bits are those of the runtime's
  /// OBDELIXOfficeHostApp, which the generated module names. None (no application chosen) and
  /// ohaMSFrontPage are the old wizard's names.
  /// </summary>
  [Flags]
  internal enum TargetApplications
  {
    ohaUnknown = 0x0,
    ohaNone = ohaUnknown,
    None = ohaUnknown,
    ohaExcel = 0x1,
    ohaWord = 0x2,
    ohaOutlook = 0x4,
    ohaPowerPoint = 0x8,
    ohaAccess = 0x10,
    ohaProject = 0x20,
    ohaMSProject = ohaProject,
    ohaFrontPage = 0x40,
    ohaMSFrontPage = ohaFrontPage,
    ohaMapPoint = 0x80,
    ohaVisio = 0x100,
    ohaPublisher = 0x200,
    ohaInfoPath = 0x400,
    ohaOneNote = 0x800
  }
}
