namespace ObroVik.Projects.Common
{
  using System;

  /// <summary>
  /// Command status flags a command target reports from QueryStatus (the OLE OLECMDF values).
  /// </summary>
  [Flags]
  internal enum OLECMDF : uint
  {
    OLECMDF_SUPPORTED = 0x1,
    OLECMDF_ENABLED = 0x2,
    OLECMDF_LATCHED = 0x4,
    OLECMDF_NINCHED = 0x8,
    OLECMDF_INVISIBLE = 0x10,
    OLECMDF_DEFHIDEONCTXTMENU = 0x20
  }
}
