// Stand-in for a project loaded in Visual Studio (EnvDTE.Project): the registrar hands the project to its
// own AppDomain, which reaches it by reference.
using System;

namespace VisualStudio.Stubs
{
    public partial class Project : MarshalByRefObject
    {
    }
}
