// Stand-in for Visual Studio's automation root object (EnvDTE.DTE), the members the wizards call: the
// IDE's windows, and the files opened in an editor or designer (in the order they were opened).
using System.Collections.Generic;

namespace VisualStudio.Stubs
{
    public partial class Dte
    {
        public EnvDTE.Windows Windows => new Windows(this);
        public List<string> Opened { get; } = new List<string>();
    }
}
