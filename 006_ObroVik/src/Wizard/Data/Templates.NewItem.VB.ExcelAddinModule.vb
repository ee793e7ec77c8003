Imports System.ComponentModel
Imports System.Runtime.InteropServices
$UsingSection$

Partial Public Class $ClassName$
    Inherits ObroVik.MSO.OBDELIXExcelAddinModule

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
