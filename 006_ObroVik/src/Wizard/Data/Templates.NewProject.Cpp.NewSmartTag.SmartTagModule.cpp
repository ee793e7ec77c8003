#include "stdafx.h"
#include "SmartTagModule.h"

namespace $RootNamespace$ {

    SmartTagModule::SmartTagModule(void)
    {
        InitializeComponent();
    }

    void SmartTagModule::InitializeComponent(void)
    {
        this->components = gcnew System::ComponentModel::Container();
    }
}
