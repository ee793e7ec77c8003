Imports System.Runtime.InteropServices

<GuidAttribute("$ClassGuid1$"), ProgIdAttribute("$RootNamespace$.SmartTagRecognizer"), ComVisible(True)> _
Public Class SmartTagRecognizer
    Inherits ObroVik.SmartTag.OBDELIXSmartTagRecognizerImpl

    Public Sub New()
        MyBase.New(GetType(SmartTagModule))
    End Sub
End Class

<GuidAttribute("$ClassGuid2$"), ProgIdAttribute("$RootNamespace$.SmartTagAction"), ComVisible(True)> _
Public Class SmartTagAction
    Inherits ObroVik.SmartTag.OBDELIXSmartTagActionImpl

    Public Sub New()
        MyBase.New(GetType(SmartTagModule))
    End Sub
End Class
