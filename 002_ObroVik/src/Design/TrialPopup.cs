/*
 * Holds one static flag shared across the process; the class has no other members or logic.
 */
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using ObroVik.Projects.Common;
using VSLangProj;
using VSProject = VSLangProj.VSProject;

namespace ObroVik.Design
{
    internal class TrialPopup
    {
        public static bool IsTrialPopupShown;
    }
}
