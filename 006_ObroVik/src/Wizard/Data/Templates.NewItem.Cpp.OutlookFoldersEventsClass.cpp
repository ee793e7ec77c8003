#include "stdafx.h"
#include "$ClassName$.h"

namespace $RootNamespace$ {

    $ClassName$::$ClassName$(ObroVik::MSO::OBDELIXAddinModule^ module) : OBDELIXOutlookFoldersEvents(module)
    {
    }
}
