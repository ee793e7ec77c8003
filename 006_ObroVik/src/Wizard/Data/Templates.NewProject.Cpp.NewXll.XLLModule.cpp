#include "stdafx.h"
#include "XLLModule.h"

namespace $RootNamespace$ {

    XLLModule::XLLModule(void)
    {
        InitializeComponent();
    }

    void XLLModule::InitializeComponent(void)
    {
        this->components = gcnew System::ComponentModel::Container();
    }
}
