using System;
using System.Runtime.InteropServices;

namespace $RootNamespace$
{
    [GuidAttribute("$ClassGuid1$"), ProgId("$RootNamespace$.SmartTagRecognizer"), ComVisible(true)]
    public class SmartTagRecognizer : ObroVik.SmartTag.OBDELIXSmartTagRecognizerImpl
    {
        public SmartTagRecognizer()
            : base(typeof(SmartTagModule))
        {
        }
    }

    [GuidAttribute("$ClassGuid2$"), ProgId("$RootNamespace$.SmartTagAction"), ComVisible(true)]
    public class SmartTagAction : ObroVik.SmartTag.OBDELIXSmartTagActionImpl
    {
        public SmartTagAction()
            : base(typeof(SmartTagModule))
        {
        }
    }
}
