// Stand-in for the service provider Visual Studio passes to IVsPackage.SetSite
// (Microsoft.VisualStudio.OLE.Interop.IServiceProvider): it answers the services the package asks for.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;

namespace VisualStudio.Stubs
{
    public partial class ServiceProvider : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
    {
        private readonly Dictionary<Guid, object> services = new Dictionary<Guid, object>();

        // The services Visual Studio hands the package through SetSite: DTE (SDTE), the shell, the
        // status bar, the threaded wait dialog factory, the solution (SVsSolution), the Error List
        // (SVsErrorList), the UI service and the activity log; the DTE answers them too. As in Visual
        // Studio, they are also the Visual Studio SDK's global services (Package.GetGlobalService).
        public ServiceProvider(Dte dte)
        {
            services[typeof(EnvDTE.DTE).GUID] = dte;   // SDTE and _DTE share this GUID
            services[typeof(Microsoft.VisualStudio.Shell.Interop.SVsUIShell).GUID] = new UIShell();
            services[typeof(Microsoft.VisualStudio.Shell.Interop.SVsStatusbar).GUID] = new Statusbar();
            services[typeof(Microsoft.VisualStudio.Shell.Interop.SVsThreadedWaitDialogFactory).GUID] = new ThreadedWaitDialogFactory();
            services[typeof(Microsoft.VisualStudio.Shell.Interop.SVsSolution).GUID] = new VsSolution(dte);
            services[typeof(Microsoft.VisualStudio.Shell.Interop.SVsErrorList).GUID] = new ErrorListService();
            services[typeof(System.Windows.Forms.Design.IUIService).GUID] = new UIService();
            services[typeof(Microsoft.VisualStudio.Shell.Interop.SVsActivityLog).GUID] = new ActivityLog();
            dte.Services = this;
            Microsoft.VisualStudio.Shell.ServiceProvider.CreateFromSetSite(this);
        }

        public object Service(Type serviceType) => services.TryGetValue(serviceType.GUID, out var s) ? s : null;

        // Gives the service as an IUnknown pointer; an unknown service is E_NOINTERFACE.
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if (!services.TryGetValue(guidService, out var service))
                return unchecked((int)0x80004002);
            var unknown = Marshal.GetIUnknownForObject(service);
            if (riid == IID_IUnknown)
            {
                ppvObject = unknown;
                return 0;
            }
            try
            {
                return Marshal.QueryInterface(unknown, ref riid, out ppvObject);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        // Not called by the product: the real Visual Studio object would answer these.

    }
}
