/*
 * Holds the publish form's shared state. This covers the constants naming the publish folders and
 * the MSI options file, and the ClickOnce and MSI settings that SaveCurrentSettings and
 * CreateMSIPublishOptions persist. It also covers the properties read from the loaded .msi and
 * lock flags such as lockSHASelectors.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Resources;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The state of the publish form that its pieces read and write and none of them declares: the
    /// MSI ("ClickTwice") options and the product read from the .msi, the names of the generated
    /// updater files, the selector locks and the values behind the public properties.
    /// </summary>
    public partial class WebPublicationForm
    {
        private const string clickoncePublishDirectoryName = "Publish";
        private const string msiPublishDirectoryName = "Publish";
        /// <summary>
        /// Appended to the project name in projectLocation: a project named Demo keeps its MSI
        /// options in Demo.msipublish.
        /// </summary>
        private const string msiConfigExtension = ".msipublish";
        private const string msiBaseResourceName = "ObroVik.Wizard";
        private const string SRAButton_YesOnCancel = "YesOnCancel";
        private string DefaultClickTwiceConfigsDir = @"Configs\ClickTwice";
        private string DefaultClickTwiceUpdaterLogDir = @"%TEMP%";

        private ObroVik.Wizard.OBDELIXPackage package;
        private string primaryOutput;
        private string dependencies;
        private string applicationName;
        private string clickonceVersion;
        private string clickonceAppManifestText;
        private string clickonceDeplManifestText;
        private ResourceManager resources;
        private string cryptoKey;
        private bool sha256Enabled = true;
        private bool appendCertEnabled = true;
        /// <summary>
        /// True only while CheckMsiSHASelectorState changes the SHA check boxes. It is reset in a
        /// finally block, even if a change throws.
        /// </summary>
        private bool lockSHASelectors;
        private int x_click;
        private int y_click;

        private PreferencesData msiPreferences = new PreferencesData();
        /// <summary>
        /// FtpFileUpload checks this worker before each upload. When cancellation is pending, it
        /// sets e.Cancel and uploads nothing.
        /// </summary>
        private BackgroundWorker m_AsyncWorker;
        private Exception msiPublishException;
        private string databasePath;
        /// <summary>
        /// Empty until an MSI is loaded, and SaveCurrentSettings skips the MSI options while it is
        /// empty. Together with msiLanguage it keys the saved application entry, which a later save
        /// replaces.
        /// </summary>
        private string msiVersion = string.Empty;
        private ushort msiLanguage;
        private string msiLanguagesText = string.Empty;
        private ushort msiCodepage;
        private string msiDescription;
        private bool msiMultiLangSetup;
        private string componentId = string.Empty;
        private bool elevation;
        private string cancelText;
        private bool useUnmanagedDownloader = true;
        private bool msiFileWasBeingOpened;
        private bool lockVersionSelector;
        private bool lockEditionUpdate;
        private int editionSelectedIndex;

        private string viAppName;
        private string downloaderFileName;
        private string updaterFileName;
        private string updaterServiceFileName;

        private string msiCAAssemblyText = string.Empty;
        private string msiCAClassNameDropDownText = string.Empty;
        private bool msiCAUseForDownloader;
        private bool msiCAUseForAutomaticUpdates;
        private string customActionFilePath = string.Empty;
        private string customActionClassName = string.Empty;

        private bool msiCreatePrerequisites;
        /// <summary>
        /// GeneratePrerequisites writes installFrom as 'vendor' whenever this is set, even if a
        /// custom location is also chosen. Otherwise it writes the custom path or 'application'.
        /// </summary>
        private bool msiInstallFromVendor;
        private bool msiInstallFromCustomLocation;
        private string msiPrerequisitesCustomLocation = string.Empty;
        private string msiBootstrapperPath = string.Empty;
        /// <summary>
        /// Becomes one package element per entry, with the key as code and the value as name, in
        /// sorted key order. An empty list, or msiCreatePrerequisites off, makes
        /// IsPrerequisitesNeeded false.
        /// </summary>
        private SortedList msiPrerequisitesList = new SortedList();
    }
}
