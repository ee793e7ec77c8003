using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
$UsingSection$
namespace $RootNamespace$
{
    [GuidAttribute("$ClassGuid$"), ProgId("$ProgId$")]
    public partial class AddinModule : ObroVik.MSO.OBDELIXAddinModule
    {
        public AddinModule()
        {
            InitializeComponent();
        }

        public AddinModule(IContainer container)
            : this()
        {
            container.Add(this);
        }
$HostAccess$
    }
}
