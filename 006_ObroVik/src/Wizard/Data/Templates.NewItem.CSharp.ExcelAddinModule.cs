using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
$UsingSection$

namespace $RootNamespace$
{
    public partial class $ClassName$ : ObroVik.MSO.OBDELIXExcelAddinModule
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
$HostAccess$
    }
}
