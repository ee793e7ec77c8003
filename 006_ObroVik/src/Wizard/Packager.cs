// The namespace ObroVik.Projects.Packager, which OBDELIXWizard.CSharpItems.cs imports with `using` and uses
// no type of.
namespace ObroVik.Projects.Packager
{
}
