namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The Win32 resource ids of the native downloader that the publish form writes: the manifest
    /// (RT_MANIFEST 1), the two icons and the string table entries. The string ids are the ones the
    /// form writes under each name.
    /// </summary>
    internal enum InstallerResourceIDs
    {
        IDR_MANIFEST_ID = 1,
        IDI_APP_ICON = 107,
        IDI_SMALL_ICON = 108,
        IDS_COMPONENT_ID = 132,
        IDS_INSTALLATION_URL = 133,
        IDS_LANGUAGE = 134,
        IDS_PRIVILEGES = 135,
        IDS_PRODUCT = 136,
        IDS_PRODUCT_CODE = 137,
        IDS_PROGRESS_LABEL = 138,
        IDS_PROJECT_NAME = 139,
        IDS_SUPPORTED_APPS = 140,
        IDS_TITLE = 141,
        IDS_VERSION = 142,
        IDS_VISIBLE = 143,
        IDS_CANCEL_TEXT = 144,
        IDR_SETUP_COMPLETE = 145,
        IDS_REGISTER_UPDATER = 146,
        IDS_APP_ID = 147,
        IDS_UPDATER_AUTO_DOWNLOAD = 148,
        IDS_ADDITIONAL_URLS = 149,
        IDS_DYNAMIC_URL = 151,
        IDS_DYNAMIC_URL_PREFIX = 152,
        IDS_DYNAMIC_URL_PATH = 153,
        IDS_DYNAMIC_URL_PERIOD = 154,
        IDS_DYNAMIC_URL_SUFFIX = 155,
        IDS_WRITE_TO_SYSLOG = 156,
        IDS_SILENT_UPDATES = 157,
        IDS_REMOVE_PREV_VERSIONS = 158,
        IDS_QUIET_UPDATE_MODE = 159,
        IDS_SHOW_RUNNING_APP_DIALOG_BUTTONS = 160,
        IDS_SHOW_CUSTOM_ERROR_MESSAGE = 161,
        IDS_CUSTOM_ERROR_MESSAGE = 162,
        IDS_CUSTOM_ERROR_URL = 163,
    }
}
