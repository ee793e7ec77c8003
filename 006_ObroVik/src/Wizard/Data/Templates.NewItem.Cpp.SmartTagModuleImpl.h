#pragma once

using namespace System;
using namespace System::Runtime::InteropServices;

namespace $RootNamespace$ {

    [GuidAttribute("$ClassGuid1$"), ProgIdAttribute("$ClassProgId$Recognizer"), ComVisible(true)]
    public ref class $ClassName$Recognizer : public ObroVik::SmartTag::OBDELIXSmartTagRecognizerImpl
    {
    public:
        $ClassName$Recognizer(void);
    };

    [GuidAttribute("$ClassGuid2$"), ProgIdAttribute("$ClassProgId$Action"), ComVisible(true)]
    public ref class $ClassName$Action : public ObroVik::SmartTag::OBDELIXSmartTagActionImpl
    {
    public:
        $ClassName$Action(void);
    };
}
