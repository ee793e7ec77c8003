// The namespace ObroVik.Projects.SolutionManagement, which OBDELIXWizard17.4.cs imports with
// `using` and uses no type of.
namespace ObroVik.Projects.SolutionManagement
{
}
