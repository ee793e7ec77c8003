    property %SAFE_HOST_NAMESPACE%::%SAFE_HOST_INTERFACE%* %SAFE_HOST_NAME%App
    {
        %SAFE_HOST_NAMESPACE%::%SAFE_HOST_INTERFACE%* get()
        {
            return dynamic_cast<%SAFE_HOST_NAMESPACE%::%SAFE_HOST_INTERFACE%*>(HostApplication);
        }
    }
