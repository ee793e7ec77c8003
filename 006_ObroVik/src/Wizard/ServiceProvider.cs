namespace ObroVik.Wizard
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Managed view of Visual Studio's OLE service provider: GetService(Type) queries the service by
  /// the type's GUID and gives the object behind the returned IUnknown. Disposing it lets the OLE
  /// provider go. (The package's own counterpart of the SDK shell's ServiceProvider, whose thread
  /// checks need WPF.)
  /// </summary>
  internal sealed class ServiceProvider : System.IServiceProvider, IDisposable
  {
    private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
    private Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider;

    public ServiceProvider(Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp)
    {
      if (sp == null)
        throw new ArgumentNullException("sp");
      serviceProvider = sp;
    }

    public object GetService(Type serviceType)
    {
      if (serviceType == null)
        throw new ArgumentNullException("serviceType");
      return GetService(serviceType.GUID);
    }

    public object GetService(Guid guid)
    {
      if (serviceProvider == null || guid == Guid.Empty)
        return null;
      if (guid == typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider).GUID)
        return serviceProvider;

      IntPtr unknown;
      Guid iid = IID_IUnknown;
      if (serviceProvider.QueryService(ref guid, ref iid, out unknown) < 0 || unknown == IntPtr.Zero)
        return null;
      try
      {
        return Marshal.GetObjectForIUnknown(unknown);
      }
      finally
      {
        Marshal.Release(unknown);
      }
    }

    public void Dispose()
    {
      serviceProvider = null;
    }
  }
}
