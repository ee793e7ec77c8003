// Stand-in for Visual Studio's solution build (EnvDTE.SolutionBuild).
// Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public partial class SolutionBuild : EnvDTE.SolutionBuild
    {
        private readonly Dte dte;
        private readonly Projects projects;

        public SolutionBuild(Dte dte, Projects projects)
        {
            this.dte = dte;
            this.projects = projects;
        }

        public EnvDTE.DTE DTE => dte;
        public EnvDTE.Solution Parent => dte.Solution;
        // Number of projects that failed in the last build.
        public int LastBuildInfo => 0;

        // The stand-in compiles nothing: the projects come already built. It raises the build
        // events for each project of the solution (Debug|Any CPU) as Visual Studio does.
        public void Build(bool WaitForBuildToFinish)
        {
            var events = (BuildEvents)dte.Events.BuildEvents;
            events.RaiseBuildBegin();
            foreach (EnvDTE.Project p in projects)
            {
                events.RaiseProjConfigBegin(p.UniqueName, "Debug", "Any CPU", "Debug|Any CPU");
                events.RaiseProjConfigDone(p.UniqueName, "Debug", "Any CPU", "Debug|Any CPU", true);
            }
            events.RaiseBuildDone();
        }

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.BuildDependencies global::EnvDTE.SolutionBuild.BuildDependencies { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsBuildState global::EnvDTE.SolutionBuild.BuildState { get { throw new NotImplementedException(); } }
        object global::EnvDTE.SolutionBuild.StartupProjects { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.SolutionConfigurations global::EnvDTE.SolutionBuild.SolutionConfigurations { get { throw new NotImplementedException(); } }
        void global::EnvDTE.SolutionBuild.Debug() { throw new NotImplementedException(); }
        void global::EnvDTE.SolutionBuild.Deploy(bool WaitForDeployToFinish) { throw new NotImplementedException(); }
        void global::EnvDTE.SolutionBuild.Clean(bool WaitForCleanToFinish) { throw new NotImplementedException(); }
        void global::EnvDTE.SolutionBuild.Run() { throw new NotImplementedException(); }
    }
}
