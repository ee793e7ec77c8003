// Stand-in for a project configuration in Visual Studio (EnvDTE.Configuration): its name and the
// properties Visual Studio gives for it (OutputPath, IntermediatePath, RegisterForComInterop), on the
// platform Any CPU. Called members only; the rest throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public class Configuration : EnvDTE.Configuration
    {
        private readonly Properties properties;

        public Configuration(string name, string outputPath)
        {
            ConfigurationName = name;
            properties = new Properties(this);
            properties.Add("OutputPath", outputPath);
            properties.Add("IntermediatePath", @"obj\" + name + @"\");
            properties.Add("RegisterForComInterop", false);
        }

        public string ConfigurationName { get; }
        public string PlatformName => "Any CPU";
        public EnvDTE.Properties Properties => properties;

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.ConfigurationManager global::EnvDTE.Configuration.Collection { get { throw new NotImplementedException(); } }
        global::EnvDTE.DTE global::EnvDTE.Configuration.DTE { get { throw new NotImplementedException(); } }
        string global::EnvDTE.Configuration.ExtenderCATID { get { throw new NotImplementedException(); } }
        object global::EnvDTE.Configuration.ExtenderNames { get { throw new NotImplementedException(); } }
        object global::EnvDTE.Configuration.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
        bool global::EnvDTE.Configuration.IsBuildable { get { throw new NotImplementedException(); } }
        bool global::EnvDTE.Configuration.IsDeployable { get { throw new NotImplementedException(); } }
        bool global::EnvDTE.Configuration.IsRunable { get { throw new NotImplementedException(); } }
        object global::EnvDTE.Configuration.Object { get { throw new NotImplementedException(); } }
        global::EnvDTE.OutputGroups global::EnvDTE.Configuration.OutputGroups { get { throw new NotImplementedException(); } }
        object global::EnvDTE.Configuration.Owner { get { throw new NotImplementedException(); } }
        global::EnvDTE.vsConfigurationType global::EnvDTE.Configuration.Type { get { throw new NotImplementedException(); } }
    }
}
