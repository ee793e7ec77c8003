// Stand-in for Visual Studio's solution build, the members the registrar (Register/Unregister commands)
// calls: the active solution configuration, LastBuildInfo through EnvDTE80.SolutionBuild2, and building
// one project. The stand-in compiles nothing: a project is built when its output exists. As MSBuild does
// for a project with RegisterForComInterop, the build unregisters the output's COM classes and, when the
// setting is on, registers them again (regasm /codebase, 32-bit view: Visual Studio 2015 is a 32-bit
// process), through the base library's COM registration (Mono has no RegistrationServices). Called
// members only; the rest throw NotImplementedException.
using System;
using System.IO;
using System.Reflection;
using ObroVik.Projects.Common;

namespace VisualStudio.Stubs
{
    public partial class SolutionBuild : EnvDTE80.SolutionBuild2
    {
        private readonly SolutionConfiguration activeConfiguration = new SolutionConfiguration("Debug");

        public EnvDTE.SolutionConfiguration ActiveConfiguration => activeConfiguration;

        // Builds one project (Debug|Any CPU), raising the build events as Visual Studio does.
        public void BuildProject(string SolutionConfiguration, string ProjectUniqueName, bool WaitForBuildToFinish)
        {
            var project = (EnvDTE.Project)projects.Item(ProjectUniqueName);
            var configuration = project.ConfigurationManager.ActiveConfiguration;
            string output = Path.Combine(Path.GetDirectoryName(project.FullName), ((string)configuration.Properties.Item("OutputPath").Value).Replace('\\', Path.DirectorySeparatorChar),
                (string)project.Properties.Item("OutputFileName").Value);
            bool built = File.Exists(output);

            var events = (BuildEvents)dte.Events.BuildEvents;
            events.RaiseBuildBegin();
            events.RaiseProjConfigBegin(project.UniqueName, "Debug", "Any CPU", "Debug|Any CPU");
            if (built)
            {
                var assembly = Assembly.LoadFrom(output);
                Utilities.Instance.UnregisterAssembly(assembly, true, OBDELIXTargetRegistryHive.trh32Bits, true, true);
                if (Convert.ToBoolean(configuration.Properties.Item("RegisterForComInterop").Value))
                    Utilities.Instance.RegisterAssembly(assembly, true, true, OBDELIXTargetRegistryHive.trh32Bits, true);
                // Visual Studio's objects reach another AppDomain as COM objects; the stand-in's are
                // .NET objects, whose assembly Mono loads there from that domain's base folder, the
                // output folder the registrar gives its AppDomain.
                File.Copy(typeof(SolutionBuild).Assembly.Location, Path.Combine(Path.GetDirectoryName(output), Path.GetFileName(typeof(SolutionBuild).Assembly.Location)), true);
            }
            events.RaiseProjConfigDone(project.UniqueName, "Debug", "Any CPU", "Debug|Any CPU", built);
            events.RaiseBuildDone();
        }

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.BuildDependencies global::EnvDTE80.SolutionBuild2.BuildDependencies { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsBuildState global::EnvDTE80.SolutionBuild2.BuildState { get { throw new NotImplementedException(); } }
        object global::EnvDTE80.SolutionBuild2.StartupProjects { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        global::EnvDTE.SolutionConfigurations global::EnvDTE80.SolutionBuild2.SolutionConfigurations { get { throw new NotImplementedException(); } }
        int global::EnvDTE80.SolutionBuild2.LastPublishInfo { get { throw new NotImplementedException(); } }
        global::EnvDTE80.vsPublishState global::EnvDTE80.SolutionBuild2.PublishState { get { throw new NotImplementedException(); } }
        void global::EnvDTE80.SolutionBuild2.Debug() { throw new NotImplementedException(); }
        void global::EnvDTE80.SolutionBuild2.Deploy(bool WaitForDeployToFinish) { throw new NotImplementedException(); }
        void global::EnvDTE80.SolutionBuild2.Clean(bool WaitForCleanToFinish) { throw new NotImplementedException(); }
        void global::EnvDTE80.SolutionBuild2.Run() { throw new NotImplementedException(); }
        void global::EnvDTE80.SolutionBuild2.Publish(bool WaitForPublishToFinish) { throw new NotImplementedException(); }
        void global::EnvDTE80.SolutionBuild2.PublishProject(string SolutionConfiguration, string ProjectUniqueName, bool WaitForPublishToFinish) { throw new NotImplementedException(); }
        void global::EnvDTE80.SolutionBuild2.DeployProject(string SolutionConfiguration, string ProjectUniqueName, bool WaitForDeployToFinish) { throw new NotImplementedException(); }
    }
}
