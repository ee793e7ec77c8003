// The assemblies that use the design library's internal classes.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("VsHost")]
[assembly: InternalsVisibleTo("ObroVik.Tests")]
[assembly: InternalsVisibleTo("Scratch")]
