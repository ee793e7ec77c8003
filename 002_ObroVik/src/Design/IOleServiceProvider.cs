// The designers name Visual Studio's OLE service provider IOleServiceProvider; this alias gives
// that name to Microsoft.VisualStudio.OLE.Interop.IServiceProvider for the whole design library.
global using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
