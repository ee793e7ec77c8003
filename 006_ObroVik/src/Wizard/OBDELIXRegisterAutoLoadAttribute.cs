/*
 * Each instance adds one UI context, and AllowMultiple lets a class carry several; unregistering
 * removes only this package's value, leaving the shared context key to other packages.
 */
namespace ObroVik.Wizard
{
  using System;

  /// <summary>
  /// Makes Visual Studio load the package when a UI context becomes active:
  /// AutoLoadPackages\{context}\{package guid} = 0.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
  public sealed class OBDELIXRegisterAutoLoadAttribute : ADXVSPackageRegistrationAttribute
  {
    public OBDELIXRegisterAutoLoadAttribute(string cmdUiContextGuid)
    {
      // The Guid constructor throws on a string that is not a GUID, so a bad context fails when
      // the attribute is built.
      LoadGuid = new Guid(cmdUiContextGuid);
    }

    public Guid LoadGuid { get; }

    private string KeyName
    {
      get { return "AutoLoadPackages\\" + LoadGuid.ToString("B"); }
    }

    public override void Register(OBDELIXRegistrationContext context)
    {
      context.Log.WriteLine("Auto load: " + LoadGuid.ToString("B"));
      using (Key key = context.CreateKey(KeyName))
        key.SetValue(context.ComponentType.GUID.ToString("B"), 0);
    }

    public override void Unregister(OBDELIXRegistrationContext context)
    {
      context.RemoveValue(KeyName, context.ComponentType.GUID.ToString("B"));
    }
  }
}
