// A namespace that WebPublicationForm imports and that holds no type the form uses.
namespace ObroVik.MSI.Bootstrapper
{
}
