// The namespace ObroVik.Projects.Templating, which OBDELIXWizard.CSharpItems.cs imports with `using` and uses
// no type of.
namespace ObroVik.Projects.Templating
{
}
