// Stand-in for WPF's application object (System.Windows.Application in PresentationFramework), the member
// the Visual Studio SDK calls: the stand-in IDE runs no WPF application, so there is no current one and
// the SDK takes the UI thread it was given (ThreadHelper.SetUIThread).
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public class Application : System.Windows.Threading.DispatcherObject
    {
        public static Application Current => null;
    }
}
