// Stand-in for a project loaded in Visual Studio (EnvDTE.Project): its configuration manager, with the
// output path the project file gives (bin\Debug\ when it gives none).
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VisualStudio.Stubs
{
    public partial class Project
    {
        private ConfigurationManager configurationManager;

        public EnvDTE.ConfigurationManager ConfigurationManager
        {
            get
            {
                if (configurationManager == null)
                {
                    var outputPath = XDocument.Load(FullName).Descendants().Where(e => e.Name.LocalName == "OutputPath").Select(e => e.Value).FirstOrDefault();
                    configurationManager = new ConfigurationManager(string.IsNullOrEmpty(outputPath) ? @"bin\Debug\" : outputPath);
                }
                return configurationManager;
            }
        }
    }
}
