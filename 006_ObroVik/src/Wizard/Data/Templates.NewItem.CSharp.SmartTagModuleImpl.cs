using System;
using System.Runtime.InteropServices;

namespace $RootNamespace$
{
    [GuidAttribute("$ClassGuid1$"), ProgId("$ClassProgId$Recognizer"), ComVisible(true)]
    public class $ClassName$Recognizer : ObroVik.SmartTag.OBDELIXSmartTagRecognizerImpl
    {
        public $ClassName$Recognizer()
            : base(typeof($ClassName$))
        {
        }
    }

    [GuidAttribute("$ClassGuid2$"), ProgId("$ClassProgId$Action"), ComVisible(true)]
    public class $ClassName$Action : ObroVik.SmartTag.OBDELIXSmartTagActionImpl
    {
        public $ClassName$Action()
            : base(typeof($ClassName$))
        {
        }
    }
}
