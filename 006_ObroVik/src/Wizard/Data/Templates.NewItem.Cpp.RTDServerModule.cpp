#include "stdafx.h"
#include "$ClassName$.h"

namespace $RootNamespace$ {

    $ClassName$::$ClassName$(void)
    {
        InitializeComponent();
    }

    void $ClassName$::InitializeComponent(void)
    {
        this->components = gcnew System::ComponentModel::Container();
    }
}
