        public %SAFE_HOST_NAME%.%SAFE_HOST_INTERFACE% %SAFE_HOST_NAME%App
        {
            get
            {
                return (HostApplication as %SAFE_HOST_NAME%.%SAFE_HOST_INTERFACE%);
            }
        }
