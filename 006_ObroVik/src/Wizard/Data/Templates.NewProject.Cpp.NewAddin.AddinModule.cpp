#include "stdafx.h"
#include "AddinModule.h"

namespace $RootNamespace$ {

    AddinModule::AddinModule(void)
    {
        InitializeComponent();
    }

    void AddinModule::InitializeComponent(void)
    {
        this->components = gcnew System::ComponentModel::Container();
    }
}
