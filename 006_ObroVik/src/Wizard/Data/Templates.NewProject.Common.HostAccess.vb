    Public ReadOnly Property %SAFE_HOST_NAME%App() As %SAFE_HOST_NAME%.%SAFE_HOST_INTERFACE%
        Get
            Return CType(HostApplication, %SAFE_HOST_NAME%.%SAFE_HOST_INTERFACE%)
        End Get
    End Property
