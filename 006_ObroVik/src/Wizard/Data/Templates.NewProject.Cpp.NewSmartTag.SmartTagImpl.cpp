#include "stdafx.h"
#include "SmartTagModule.h"
#include "SmartTagImpl.h"

namespace $RootNamespace$ {

    SmartTagRecognizer::SmartTagRecognizer(void) : OBDELIXSmartTagRecognizerImpl(SmartTagModule::typeid)
    {
    }

    SmartTagAction::SmartTagAction(void) : OBDELIXSmartTagActionImpl(SmartTagModule::typeid)
    {
    }
}
