/*
 * Declares the publish form's designer-created controls, data components and file dialogs. These
 * fields only hold references, and the form's other parts read and set them. Among those the shown
 * methods use, msiProductNameText and msiProductCodeText feed the application context and
 * uninstall. msiSHA1 and msiSHA256 are kept consistent by CheckMsiSHASelectorState. msiEditionCmb
 * feeds the saved MSI options, and msiCertFileText the certificate choice.
 */
namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The controls and components that InitializeComponent (006 WebPublicationForm.Designer) creates and
    /// no other piece of the form declares.
    /// </summary>
    public partial class WebPublicationForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label clickoncePublisherLabel;
        private System.Windows.Forms.Label clickoncePublicKeyLabel;
        private System.Windows.Forms.Label clickonceCultureLabel;
        private System.Windows.Forms.Label clickonceVersionLabel;
        private System.Windows.Forms.DataGridView clickonceFilesTable;
        private System.Windows.Forms.DataGridViewTextBoxColumn fileNameDataGridViewTextBoxColumn;
        /// <summary>
        /// Declared as a combo-box column despite its name, so the files table's type cells are
        /// picked from a drop-down list.
        /// </summary>
        private System.Windows.Forms.DataGridViewComboBoxColumn typeDataGridViewTextBoxColumn;
        private System.Data.DataTable tblFiles;
        private System.Data.DataColumn dataColumn1;
        private System.Data.DataColumn dataColumn2;
        private System.Data.DataColumn dataColumn3;
        private System.Windows.Forms.Label clickonceCertFileLabel;
        private System.Windows.Forms.Button clickonceOpenCertFileButton;
        private System.Windows.Forms.Button clickonceNewCertFileButton;
        private System.Windows.Forms.Label clickonceCertPwdLabel;
        private System.Windows.Forms.Label clickonceUrlLabel;
        private System.Windows.Forms.Button clickoncePublishButton;
        private System.Windows.Forms.Label clickonceFilesLabel;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem deleteFileToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog openPfxDialog;
        private System.Windows.Forms.SaveFileDialog savePfxDialog;
        private System.Windows.Forms.Button clickoncePreferencesButton;
        private System.Windows.Forms.Button clickonceDeleteButton;
        private System.Windows.Forms.Button clickoncePrerequisitesButton;
        private System.Windows.Forms.Label clickonceMinVerLabel;
        private System.Windows.Forms.Label timestampSHA256Label;
        private System.Windows.Forms.Label clickoncePublisherText;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button clickonceOpenCertStoreButton;
        private System.Windows.Forms.Label timestampLabel;
        private System.Windows.Forms.Button clickonceproviderUrlButton;
        private System.Windows.Forms.ComboBox msiVersionCmb;
        private System.Windows.Forms.Button msiInstallationFiles;
        /// <summary>
        /// CreateMSIPublishOptions saves this box's text as the edition attribute only if an item
        /// is selected and the text is non-empty and does not start with '&lt;'. Otherwise the
        /// saved entry has no edition.
        /// </summary>
        private System.Windows.Forms.ComboBox msiEditionCmb;
        private System.Windows.Forms.Label msiEditionLabel;
        private System.Windows.Forms.Button msiMyPrerequisitesButton;
        /// <summary>
        /// CheckMsiSHASelectorState sets these two boxes while lockSHASelectors is held. It picks
        /// SHA-1 alone when SHA-256 is disabled, and SHA-256 with SHA-1 following appendCertEnabled
        /// in the default state. It picks SHA-256 alone when both boxes match but appending is off,
        /// and both when neither is checked.
        /// </summary>
        private System.Windows.Forms.CheckBox msiSHA256;
        private System.Windows.Forms.CheckBox msiSHA1;
        private System.Windows.Forms.TextBox msiTimestampSHA256Text;
        private System.Windows.Forms.Label msiTimestampSHA256Label;
        private System.Windows.Forms.Label msiProductLanguages;
        private System.Windows.Forms.Label msiLanguagesLabel;
        private System.Windows.Forms.Button msiCustomActionsButton;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button msiCertStoreButton;
        private System.Windows.Forms.Label msiProductAuthorText;
        /// <summary>
        /// A label, not an input. Its text is the context's ProductCode, and MsiUninstall passes it
        /// unquoted after /x to msiexec.
        /// </summary>
        private System.Windows.Forms.Label msiProductCodeText;
        /// <summary>
        /// When this label is empty, the context's ProductName falls back to the host context's
        /// product name, or to an empty string if there is no host context.
        /// </summary>
        private System.Windows.Forms.Label msiProductNameText;
        private System.Windows.Forms.Label msiProjectAuthorLabel;
        private System.Windows.Forms.TextBox msiTimestampText;
        private System.Windows.Forms.Label msiProductNameLabel;
        private System.Windows.Forms.Label msiVersionLabel;
        private System.Windows.Forms.Label msiTimestampLabel;
        private System.Windows.Forms.Label msiProjectCodeLabel;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button msiInstallationUrlButton;
        private System.Windows.Forms.Button msiUninstallButton;
        private System.Windows.Forms.Button msiPublishingButton;
        private System.Windows.Forms.Button msiInstallButton;
        private System.Windows.Forms.Label msiPublishingLocationLabel;
        private System.Windows.Forms.MaskedTextBox msiCertPwdText;
        private System.Windows.Forms.Button msiPreferencesButton;
        private System.Windows.Forms.Button msiIconFileButton;
        private System.Windows.Forms.Button msiPrerequisitesButton;
        private System.Windows.Forms.Label msiCertPwdLabel;
        private System.Windows.Forms.Button msiPublishButton;
        private System.Windows.Forms.Button msiNewCertFileButton;
        private System.Windows.Forms.Button msiPathButton;
        private System.Windows.Forms.TextBox msiIconFileText;
        /// <summary>
        /// MsiOpenCertStore passes this box's current text to OpenCertStore and replaces it with
        /// the returned value.
        /// </summary>
        private System.Windows.Forms.TextBox msiCertFileText;
        private System.Windows.Forms.Label msiPathLabel;
        private System.Windows.Forms.Button msiCertFileButton;
        private System.Windows.Forms.Label msiUrlLabel;
        private System.Windows.Forms.Label msiCertFileLabel;
        private System.Windows.Forms.Label msiIconFileLabel;
        private System.Data.DataSet dsCActions;
        private System.Data.DataTable tblCActions;
        private System.Data.DataColumn dataColumn4;
        private System.Data.DataColumn dataColumn5;
        private System.Data.DataColumn dataColumn6;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.OpenFileDialog openIconDialog;
        private System.Windows.Forms.OpenFileDialog openCADialog;
    }
}
