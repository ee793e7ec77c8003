#pragma once

using namespace System;
using namespace System::ComponentModel;
using namespace System::Runtime::InteropServices;

namespace $RootNamespace$ {

    [GuidAttribute("$ClassGuid$"), ProgIdAttribute("$ProgId$"), ComVisible(true)]
    public ref class AddinModule : public ObroVik::MSO::OBDELIXAddinModule
    {
    public:
        AddinModule(void);
$HostAccess$
    private:
        System::ComponentModel::Container^ components;
        void InitializeComponent(void);
    };
}
