#pragma once

using namespace System;
using namespace System::Runtime::InteropServices;

namespace $RootNamespace$ {

    [GuidAttribute("$ClassGuid1$"), ProgIdAttribute("$RootNamespace$.SmartTagRecognizer"), ComVisible(true)]
    public ref class SmartTagRecognizer : public ObroVik::SmartTag::OBDELIXSmartTagRecognizerImpl
    {
    public:
        SmartTagRecognizer(void);
    };

    [GuidAttribute("$ClassGuid2$"), ProgIdAttribute("$RootNamespace$.SmartTagAction"), ComVisible(true)]
    public ref class SmartTagAction : public ObroVik::SmartTag::OBDELIXSmartTagActionImpl
    {
    public:
        SmartTagAction(void);
    };
}
