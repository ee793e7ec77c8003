// The namespace ObroVik.Projects.Packager, which OBDELIXWizard.3.cs imports with `using` and uses
// no type of.
namespace ObroVik.Projects.Packager
{
}
