// The namespace ObroVik.Projects.Templating, which OBDELIXWizard.3.cs imports with `using` and uses
// no type of.
namespace ObroVik.Projects.Templating
{
}
