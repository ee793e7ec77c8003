// Stand-in for a Visual Studio window (EnvDTE.Window), the members the wizards call: activating and
// closing do nothing visible (the stand-in IDE has no windows); a tool window holds no object.
namespace VisualStudio.Stubs
{
    public partial class Window
    {
        public object Object => null;

        public void Activate()
        {
        }

        public void Close(EnvDTE.vsSaveChanges SaveChanges)
        {
        }
    }
}
