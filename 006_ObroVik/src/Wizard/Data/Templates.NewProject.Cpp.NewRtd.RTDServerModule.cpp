#include "stdafx.h"
#include "RTDServerModule.h"

namespace $RootNamespace$ {

    RTDServerModule::RTDServerModule(void)
    {
        InitializeComponent();
    }

    void RTDServerModule::InitializeComponent(void)
    {
        this->components = gcnew System::ComponentModel::Container();
    }
}
