using System;

namespace $RootNamespace$
{
    /// <summary>
    /// Handles the events of the objects it is connected to by the add-in module.
    /// </summary>
    public class $ClassName$ : ObroVik.MSO.OBDELIXOutlookFoldersEvents
    {
        public $ClassName$(ObroVik.MSO.OBDELIXAddinModule module)
            : base(module)
        {
        }
    }
}
