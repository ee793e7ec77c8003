using EnvDTE;

namespace ObroVik.Extensions.Design
{
    /// <summary>Project helpers of the X-Forms editors.</summary>
    internal static class OBDELIXSolutionUtilites
    {
        /// <summary>The project's default namespace (its "DefaultNamespace" property).</summary>
        public static string GetDefaultNameSpace(Project project)
        {
            return project.Properties.Item("DefaultNamespace").Value as string;
        }
    }
}
