// The test assemblies that call the patcher's internal classes.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ObroVik.Tests")]
[assembly: InternalsVisibleTo("Scratch")]
