#include "stdafx.h"
#include "$ClassName$.h"
#include "$ClassName$Impl.h"

namespace $RootNamespace$ {

    $ClassName$Recognizer::$ClassName$Recognizer(void) : OBDELIXSmartTagRecognizerImpl($ClassName$::typeid)
    {
    }

    $ClassName$Action::$ClassName$Action(void) : OBDELIXSmartTagActionImpl($ClassName$::typeid)
    {
    }
}
