namespace ObroVik.Wizard
{
  /// <summary>
  /// The language of a project the wizards create or add items to. The value is stored as the
  /// "LastLanguage" user setting; the order is the one the design library's private copies use.
  /// VBNET is another name of VB (the item template writer names it, the VB callers pass VB); CS is
  /// another name of CSharp (the old wizard's item template writer names it).
  /// </summary>
  internal enum DallaRenLang
  {
    Unknown = 0,
    CSharp = 1,
    VB = 2,
    CPP = 3,
    JSharp = 4,
    Chrome = 5,
    VBNET = VB,
    CS = CSharp,
    FSharp = 6
  }
}
