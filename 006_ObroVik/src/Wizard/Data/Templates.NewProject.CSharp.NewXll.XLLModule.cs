using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
$UsingSection$
namespace $RootNamespace$
{
    [GuidAttribute("$ClassGuid$"), ProgId("$ProgId$")]
    public partial class XLLModule : ObroVik.MSO.ADXXLLModule
    {
        public XLLModule()
        {
            InitializeComponent();
        }

        public XLLModule(IContainer container)
            : this()
        {
            container.Add(this);
        }
$HostAccess$
    }
}
