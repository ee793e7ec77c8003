using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
$UsingSection$
namespace $RootNamespace$
{
    [GuidAttribute("$ClassGuid$"), ProgId("$ProgId$")]
    public partial class SmartTagModule : ObroVik.SmartTag.OBDELIXSmartTagModule
    {
        public SmartTagModule()
        {
            InitializeComponent();
        }

        public SmartTagModule(IContainer container)
            : this()
        {
            container.Add(this);
        }
$HostAccess$
    }
}
