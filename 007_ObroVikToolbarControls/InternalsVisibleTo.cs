// The test assemblies that call the installer's internal classes.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ObroVik.Tests")]
[assembly: InternalsVisibleTo("Scratch")]
