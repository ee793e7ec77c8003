Imports System.Runtime.InteropServices

<GuidAttribute("$ClassGuid1$"), ProgIdAttribute("$ClassProgId$Recognizer"), ComVisible(True)> _
Public Class $ClassName$Recognizer
    Inherits ObroVik.SmartTag.OBDELIXSmartTagRecognizerImpl

    Public Sub New()
        MyBase.New(GetType($ClassName$))
    End Sub
End Class

<GuidAttribute("$ClassGuid2$"), ProgIdAttribute("$ClassProgId$Action"), ComVisible(True)> _
Public Class $ClassName$Action
    Inherits ObroVik.SmartTag.OBDELIXSmartTagActionImpl

    Public Sub New()
        MyBase.New(GetType($ClassName$))
    End Sub
End Class
