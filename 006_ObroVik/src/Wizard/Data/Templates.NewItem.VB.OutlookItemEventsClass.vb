Imports System

'Handles the events of the objects it is connected to by the add-in module.
Public Class $ClassName$
    Inherits ObroVik.MSO.OBDELIXOutlookItemEvents

    Public Sub New(ByVal [module] As ObroVik.MSO.OBDELIXAddinModule)
        MyBase.New([module])
    End Sub
End Class
