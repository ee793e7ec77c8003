#pragma once

using namespace System;
using namespace System::ComponentModel;

namespace $RootNamespace$ {

    public ref class $ClassName$ : public ObroVik::MSO::OBDELIXAddinModule
    {
    public:
        $ClassName$(void);
    private:
        System::ComponentModel::Container^ components;
        void InitializeComponent(void);
    };
}
