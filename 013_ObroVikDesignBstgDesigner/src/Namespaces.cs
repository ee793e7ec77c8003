// The designer files name these namespaces in using directives but use no type from them; the
// declarations let those directives resolve in this assembly.
namespace ObroVik.MSO
{
}

namespace ObroVik.Design.DragDrop
{
}
