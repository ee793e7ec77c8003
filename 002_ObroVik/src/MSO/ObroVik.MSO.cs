// The namespace of the add-in runtime (ObroVik.MSO), which Registrator.cs imports with
// `using ObroVik.MSO;` but uses no type of (it names the runtime's base types by string only).
// The runtime itself is written into this folder by the runtime issue; this declaration only
// lets the import resolve until then, and goes when the first runtime file lands here.
namespace ObroVik.MSO
{
}
