// The assemblies that use the base library's internal classes.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ObroVik.Design.2005")]
[assembly: InternalsVisibleTo("ObroVik.Design.BstgDesigner")]
[assembly: InternalsVisibleTo("PelteLor")]
[assembly: InternalsVisibleTo("ObroVik.ToolbarControls")]
[assembly: InternalsVisibleTo("ObroVik.Deployment.Vista")]
[assembly: InternalsVisibleTo("ObroVik.Deployment.UpdaterService")]
[assembly: InternalsVisibleTo("ObroVik.Deployment.Updater")]
[assembly: InternalsVisibleTo("VsHost")]
[assembly: InternalsVisibleTo("VisualStudio.Stubs")]
[assembly: InternalsVisibleTo("ObroVik.Tests")]
[assembly: InternalsVisibleTo("Scratch")]
