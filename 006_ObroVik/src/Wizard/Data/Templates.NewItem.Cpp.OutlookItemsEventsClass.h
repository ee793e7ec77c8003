#pragma once

using namespace System;
using namespace System::ComponentModel;

namespace $RootNamespace$ {

    public ref class $ClassName$ : public ObroVik::MSO::OBDELIXOutlookItemsEvents
    {
    public:
        $ClassName$(ObroVik::MSO::OBDELIXAddinModule^ module);
    };
}
