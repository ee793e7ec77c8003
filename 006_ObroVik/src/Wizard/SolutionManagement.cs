// The namespace ObroVik.Projects.SolutionManagement, which OBDELIXWizard17.CSharpItems.cs imports with
// `using` and uses no type of.
namespace ObroVik.Projects.SolutionManagement
{
}
