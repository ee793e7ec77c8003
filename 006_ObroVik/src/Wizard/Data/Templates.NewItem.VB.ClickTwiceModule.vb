Imports System.ComponentModel
Imports System.Runtime.InteropServices

Partial Public Class $ClassName$
    Inherits ObroVik.Deployment.OBDELIXClickTwiceModule

    Public Sub New()
        MyBase.New()
        InitializeComponent()
    End Sub

    Public Sub New(ByVal container As IContainer)
        Me.New()
        container.Add(Me)
    End Sub
End Class
