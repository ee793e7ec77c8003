// PLACEHOLDER until the setup-wizard issue builds the real ObroVik.SetupWizard.SetupWizardForm: only
// the member OBDELIXPackage's "Create Setup" command calls, so that the package compiles. It makes
// no setup project: it reports that the setup wizard is not in this build.
namespace ObroVik.SetupWizard
{
    using System;

    internal static class SetupWizardForm
    {
        public static void CreateSetupProject(EnvDTE.Project project, uint targetFramework, ObroVik.Wizard.ServiceProvider serviceProvider)
        {
            throw new NotSupportedException("The setup wizard (SetupWizardForm) is not in this build.");
        }
    }
}
