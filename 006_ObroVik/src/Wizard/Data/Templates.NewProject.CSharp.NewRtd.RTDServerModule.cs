using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
$UsingSection$
namespace $RootNamespace$
{
    [GuidAttribute("$ClassGuid$"), ProgId("$ProgId$")]
    public partial class RTDServerModule : ObroVik.RTD.ADXRTDServerModule
    {
        public RTDServerModule()
        {
            InitializeComponent();
        }

        public RTDServerModule(IContainer container)
            : this()
        {
            container.Add(this);
        }
$HostAccess$
    }
}
