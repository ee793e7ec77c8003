#pragma once

using namespace System;
using namespace System::ComponentModel;

namespace $RootNamespace$ {

    public ref class $ClassName$ : public ObroVik::Deployment::OBDELIXClickTwiceModule
    {
    public:
        $ClassName$(void);
    private:
        System::ComponentModel::Container^ components;
        void InitializeComponent(void);
    };
}
