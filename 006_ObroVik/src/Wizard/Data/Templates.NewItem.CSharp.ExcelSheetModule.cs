using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace $RootNamespace$
{
    public partial class $ClassName$ : ObroVik.MSO.OBDELIXExcelSheetModule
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
