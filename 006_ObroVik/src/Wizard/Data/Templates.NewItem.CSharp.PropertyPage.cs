using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace $RootNamespace$
{
    [GuidAttribute("$ClassGuid$"), ProgId("$ClassProgId$")]
    public partial class $ClassName$ : ObroVik.MSO.OBDELIXOlPropertyPage
    {
        public $ClassName$()
        {
            InitializeComponent();
        }

        public $ClassName$(IContainer container)
            : this()
        {
            container.Add(this);
        }
    }
}
