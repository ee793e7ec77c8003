// Stand-in for Visual Studio's build events (EnvDTE.BuildEvents), raised by SolutionBuild.Build.
using System;

namespace VisualStudio.Stubs
{
    public partial class BuildEvents : EnvDTE.BuildEvents
    {
        public event EnvDTE._dispBuildEvents_OnBuildBeginEventHandler OnBuildBegin;
        public event EnvDTE._dispBuildEvents_OnBuildDoneEventHandler OnBuildDone;
        public event EnvDTE._dispBuildEvents_OnBuildProjConfigBeginEventHandler OnBuildProjConfigBegin;
        public event EnvDTE._dispBuildEvents_OnBuildProjConfigDoneEventHandler OnBuildProjConfigDone;

        // Raised by SolutionBuild.Build in the order Visual Studio raises them.
        internal void RaiseBuildBegin() => OnBuildBegin?.Invoke(EnvDTE.vsBuildScope.vsBuildScopeSolution, EnvDTE.vsBuildAction.vsBuildActionBuild);
        internal void RaiseProjConfigBegin(string project, string config, string platform, string solutionConfig) => OnBuildProjConfigBegin?.Invoke(project, config, platform, solutionConfig);
        internal void RaiseProjConfigDone(string project, string config, string platform, string solutionConfig, bool success) => OnBuildProjConfigDone?.Invoke(project, config, platform, solutionConfig, success);
        internal void RaiseBuildDone() => OnBuildDone?.Invoke(EnvDTE.vsBuildScope.vsBuildScopeSolution, EnvDTE.vsBuildAction.vsBuildActionBuild);

        // Not called by the product: the real Visual Studio object would answer these.

    }
}
