// Stand-in for a project's configuration manager in Visual Studio (EnvDTE.ConfigurationManager): the
// project's one configuration, Debug, is the active one. Called members only; the rest throw
// NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public class ConfigurationManager : EnvDTE.ConfigurationManager
    {
        private readonly Configuration active;

        public ConfigurationManager(string outputPath)
        {
            active = new Configuration("Debug", outputPath);
        }

        public EnvDTE.Configuration ActiveConfiguration => active;
        // The project's one configuration, whatever name and platform are asked for.
        public EnvDTE.Configuration Item(object index, string Platform) => active;

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.Configurations global::EnvDTE.ConfigurationManager.AddConfigurationRow(string NewName, string ExistingName, bool Propagate) { throw new NotImplementedException(); }
        global::EnvDTE.Configurations global::EnvDTE.ConfigurationManager.AddPlatform(string NewName, string ExistingName, bool Propagate) { throw new NotImplementedException(); }
        global::EnvDTE.Configurations global::EnvDTE.ConfigurationManager.ConfigurationRow(string Name) { throw new NotImplementedException(); }
        object global::EnvDTE.ConfigurationManager.ConfigurationRowNames { get { throw new NotImplementedException(); } }
        int global::EnvDTE.ConfigurationManager.Count { get { throw new NotImplementedException(); } }
        global::EnvDTE.DTE global::EnvDTE.ConfigurationManager.DTE { get { throw new NotImplementedException(); } }
        void global::EnvDTE.ConfigurationManager.DeleteConfigurationRow(string Name) { throw new NotImplementedException(); }
        void global::EnvDTE.ConfigurationManager.DeletePlatform(string Name) { throw new NotImplementedException(); }
        System.Collections.IEnumerator global::EnvDTE.ConfigurationManager.GetEnumerator() { throw new NotImplementedException(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { throw new NotImplementedException(); }
        object global::EnvDTE.ConfigurationManager.Parent { get { throw new NotImplementedException(); } }
        global::EnvDTE.Configurations global::EnvDTE.ConfigurationManager.Platform(string Name) { throw new NotImplementedException(); }
        object global::EnvDTE.ConfigurationManager.PlatformNames { get { throw new NotImplementedException(); } }
        object global::EnvDTE.ConfigurationManager.SupportedPlatforms { get { throw new NotImplementedException(); } }
    }
}
