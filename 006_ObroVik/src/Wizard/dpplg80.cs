// The namespace dpplg80 (the Delphi Prism language interop), which OBDELIXWizard.8.cs imports with
// `using` and uses no type of.
namespace dpplg80
{
}
