using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace $RootNamespace$
{
    public partial class $ClassName$ : ObroVik.Deployment.OBDELIXClickOnceModule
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
