// The assemblies that use PelteLor's internal classes: ToolbarControls unregisters through
// UnregistrationHelper, which stays here beside the InstallWorkflow it calls; the tests call Globals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ObroVik.ToolbarControls")]
[assembly: InternalsVisibleTo("ObroVik.Tests")]
[assembly: InternalsVisibleTo("Scratch")]
