namespace ObroVik.Wizard
{
  using System;
  using System.Runtime.InteropServices;
  using Microsoft.VisualStudio;
  using Microsoft.VisualStudio.OLE.Interop;
  using Microsoft.VisualStudio.Shell.Interop;

  using Constants = Microsoft.VisualStudio.OLE.Interop.Constants;

  /// <summary>
  /// Base of the product's Visual Studio package. Visual Studio creates the package through COM,
  /// sites it with SetSite (which starts it through Initialize), routes the menu commands through
  /// IOleCommandTarget, and asks QueryClose/Close on shutdown. SetSite(null) disposes it.
  /// </summary>
  [ComVisible(true)]
  public abstract class VSPackage : IVsPackage, IOleCommandTarget, System.IServiceProvider, IDisposable
  {
    private Microsoft.VisualStudio.OLE.Interop.IServiceProvider site;
    private bool disposed;

    #region IVsPackage Members

    int IVsPackage.SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
    {
      if (psp != null)
      {
        if (site != null)
          return VSConstants.E_UNEXPECTED;

        site = psp;
        Initialize();
      }
      else if (site != null)
      {
        Dispose();
      }
      return VSConstants.S_OK;
    }

    int IVsPackage.QueryClose(out int pfCanClose)
    {
      pfCanClose = QueryClose() ? 1 : 0;
      return VSConstants.S_OK;
    }

    int IVsPackage.Close()
    {
      Dispose();
      return VSConstants.S_OK;
    }

    int IVsPackage.GetAutomationObject(string pszPropName, out object ppDisp)
    {
      ppDisp = null;
      return VSConstants.E_NOTIMPL;
    }

    int IVsPackage.CreateTool(ref Guid rguidPersistenceSlot)
    {
      return CreateTool(ref rguidPersistenceSlot);
    }

    int IVsPackage.ResetDefaults(uint grfFlags)
    {
      ResetDefaults(grfFlags);
      return VSConstants.S_OK;
    }

    int IVsPackage.GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage)
    {
      return VSConstants.E_NOTIMPL;
    }

    #endregion

    #region IOleCommandTarget Members

    int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
    {
      return QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
    }

    int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
    {
      return Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
    }

    #endregion

    /// <summary>
    /// Called once the package is sited; the services of Visual Studio are available from here on.
    /// </summary>
    protected virtual void Initialize()
    {
    }

    protected virtual int QueryStatus(ref Guid guidCmdGroup, uint cmds, OLECMD[] prgCmds, IntPtr pCmdText)
    {
      return (int)Constants.OLECMDERR_E_UNKNOWNGROUP;
    }

    protected virtual int Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
    {
      return (int)Constants.OLECMDERR_E_UNKNOWNGROUP;
    }

    protected virtual void ResetDefaults(uint flags)
    {
    }

    protected virtual int CreateTool(ref Guid guidPersistenceSlot)
    {
      return VSConstants.E_NOTIMPL;
    }

    protected virtual bool QueryClose()
    {
      return true;
    }

    /// <summary>
    /// Gives a service of the site. Asked for the OLE IServiceProvider itself, it gives the site;
    /// otherwise the service is queried by the type's GUID. Null before SetSite or after Dispose.
    /// </summary>
    public object GetService(Type serviceType)
    {
      if (serviceType == null)
        throw new ArgumentNullException("serviceType");
      if (site == null)
        return null;
      if (serviceType == typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider))
        return site;

      using (var serviceProvider = new ServiceProvider(site))
        return serviceProvider.GetService(serviceType);
    }

    public void Dispose()
    {
      if (disposed)
        return;
      disposed = true;
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      site = null;
    }
  }
}
