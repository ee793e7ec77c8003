#pragma once

using namespace System;
using namespace System::ComponentModel;
using namespace System::Runtime::InteropServices;

namespace $RootNamespace$ {

    [GuidAttribute("$ClassGuid$"), ProgIdAttribute("$ProgId$"), ComVisible(true)]
    public ref class XLLModule : public ObroVik::MSO::ADXXLLModule
    {
    public:
        XLLModule(void);
$HostAccess$
    private:
        System::ComponentModel::Container^ components;
        void InitializeComponent(void);
    };
}
