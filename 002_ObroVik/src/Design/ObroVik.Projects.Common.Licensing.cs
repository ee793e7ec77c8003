// The namespace ObroVik.Projects.Common.Licensing, which ExcelAddinModuleDesigner imports; no type of it is used
// (its trial check is ObroVik.Projects.Common's EvaluationChecker).
namespace ObroVik.Projects.Common.Licensing
{
}
