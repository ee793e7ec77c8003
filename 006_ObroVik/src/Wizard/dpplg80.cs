// The namespace dpplg80 (the Delphi Prism language interop), which OBDELIXWizard.Templates.cs imports with
// `using` and uses no type of.
namespace dpplg80
{
}
