Imports System.ComponentModel
Imports System.Runtime.InteropServices
$UsingSection$
<GuidAttribute("$ClassGuid$"), ProgIdAttribute("$ProgId$")> _
Partial Public Class SmartTagModule
    Inherits ObroVik.SmartTag.OBDELIXSmartTagModule

    Public Sub New()
        MyBase.New()
        InitializeComponent()
    End Sub

    Public Sub New(ByVal container As IContainer)
        Me.New()
        container.Add(Me)
    End Sub
$HostAccess$
End Class
