// Stand-in for a solution configuration in Visual Studio (EnvDTE.SolutionConfiguration): its name.
// Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public class SolutionConfiguration : EnvDTE.SolutionConfiguration
    {
        public SolutionConfiguration(string name)
        {
            Name = name;
        }

        public string Name { get; }

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.DTE global::EnvDTE.SolutionConfiguration.DTE { get { throw new NotImplementedException(); } }
        global::EnvDTE.SolutionConfigurations global::EnvDTE.SolutionConfiguration.Collection { get { throw new NotImplementedException(); } }
        global::EnvDTE.SolutionContexts global::EnvDTE.SolutionConfiguration.SolutionContexts { get { throw new NotImplementedException(); } }
        void global::EnvDTE.SolutionConfiguration.Delete() { throw new NotImplementedException(); }
        void global::EnvDTE.SolutionConfiguration.Activate() { throw new NotImplementedException(); }
    }
}
