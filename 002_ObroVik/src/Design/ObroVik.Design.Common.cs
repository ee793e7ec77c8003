// The namespace ObroVik.Design.Common, which AddinContainerDesigner imports; no type of it is used
// (the designer's shared helpers are in ObroVik.Design and ObroVik.Projects.Common).
namespace ObroVik.Design.Common
{
}
