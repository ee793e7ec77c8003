using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
    public partial class WebPublicationForm : Form, IApplicationContext
    {
        /// <summary>
        /// Grid binds dsFiles "Table1"; DataPropertyName values must match tblFiles column names
        /// exactly.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WebPublicationForm));
            this.clickonceCloseButton = new Button();
            this.clickonceVersionList = new ComboBox();
            this.clickoncePublisherLabel = new Label();
            this.clickoncePublicKeyLabel = new Label();
            this.clickonceCultureLabel = new Label();
            this.clickonceVersionLabel = new Label();
            this.clickoncePrepareButton = new Button();
            this.cmbPermissions = new ComboBox();
            this.clickonceFilesTable = new DataGridView();
            this.fileNameDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.typeDataGridViewTextBoxColumn = new DataGridViewComboBoxColumn();
            this.dsFiles = new DataSet();
            this.tblFiles = new DataTable();
            this.dataColumn1 = new DataColumn();
            this.dataColumn2 = new DataColumn();
            this.dataColumn3 = new DataColumn();
            this.clickonceCertFileLabel = new Label();
            this.clickonceCertFileText = new TextBox();
            this.clickonceOpenCertFileButton = new Button();
            this.clickonceNewCertFileButton = new Button();
            this.clickonceCertPwdLabel = new Label();
            this.clickonceUrlLabel = new Label();
            this.clickonceUrlText = new TextBox();
            this.clickoncePublishButton = new Button();
            this.clickonceFilesLabel = new Label();
            this.contextMenu = new ContextMenuStrip(this.components);
            this.deleteFileToolStripMenuItem = new ToolStripMenuItem();
            this.openPfxDialog = new OpenFileDialog();
            this.clickonceCertPwdText = new MaskedTextBox();
            this.savePfxDialog = new SaveFileDialog();
            this.clickoncePreferencesButton = new Button();
            this.clickonceDeleteButton = new Button();
            this.clickoncePrerequisitesButton = new Button();
            this.clickonceMinVerLabel = new Label();
            this.clickonceMinVerText = new TextBox();
            this.deploymentTabs = new TabControl();
            this.clickoncePage = new TabPage();
            this.clickonceSHA256 = new CheckBox();
            this.clickonceSHA1 = new CheckBox();
            this.timestampSHA256Label = new Label();
            this.timestampSHA256Text = new TextBox();
            this.clickonceCultureText = new Label();
            this.clickoncePublicKeyText = new Label();
            this.clickoncePublisherText = new Label();
            this.label3 = new Label();
            this.label2 = new Label();
            this.label1 = new Label();
            this.clickonceOpenCertStoreButton = new Button();
            this.timestampLabel = new Label();
            this.timestampText = new TextBox();
            this.clickonceproviderUrlButton = new Button();
            this.msiPage = new TabPage();
            this.msiVersionCmb = new ComboBox();
            this.msiInstallationFiles = new Button();
            this.msiEditionCmb = new ComboBox();
            this.msiEditionLabel = new Label();
            this.msiMyPrerequisitesButton = new Button();
            this.msiSHA256 = new CheckBox();
            this.msiSHA1 = new CheckBox();
            this.msiTimestampSHA256Text = new TextBox();
            this.msiTimestampSHA256Label = new Label();
            this.msiProductLanguages = new Label();
            this.msiLanguagesLabel = new Label();
            this.msiCustomActionsButton = new Button();
            this.label7 = new Label();
            this.label5 = new Label();
            this.label4 = new Label();
            this.msiCertStoreButton = new Button();
            this.msiProductAuthorText = new Label();
            this.msiProductCodeText = new Label();
            this.msiProductNameText = new Label();
            this.msiProjectAuthorLabel = new Label();
            this.msiTimestampText = new TextBox();
            this.msiProductNameLabel = new Label();
            this.msiVersionLabel = new Label();
            this.msiTimestampLabel = new Label();
            this.msiProjectCodeLabel = new Label();
            this.button1 = new Button();
            this.msiInstallationUrlButton = new Button();
            this.msiUninstallButton = new Button();
            this.msiPublishingButton = new Button();
            this.msiInstallButton = new Button();
            this.msiPublishingLocationText = new TextBox();
            this.msiPublishingLocationLabel = new Label();
            this.msiCertPwdText = new MaskedTextBox();
            this.msiPreferencesButton = new Button();
            this.msiIconFileButton = new Button();
            this.msiPrerequisitesButton = new Button();
            this.msiCertPwdLabel = new Label();
            this.msiPublishButton = new Button();
            this.msiCloseButton = new Button();
            this.msiNewCertFileButton = new Button();
            this.msiPathButton = new Button();
            this.msiIconFileText = new TextBox();
            this.msiPathText = new TextBox();
            this.msiCertFileText = new TextBox();
            this.msiPathLabel = new Label();
            this.msiCertFileButton = new Button();
            this.msiUrlLabel = new Label();
            this.msiUrlText = new TextBox();
            this.msiCertFileLabel = new Label();
            this.msiIconFileLabel = new Label();
            this.dsCActions = new DataSet();
            this.tblCActions = new DataTable();
            this.dataColumn4 = new DataColumn();
            this.dataColumn5 = new DataColumn();
            this.dataColumn6 = new DataColumn();
            this.openFileDialog = new OpenFileDialog();
            this.openIconDialog = new OpenFileDialog();
            this.openCADialog = new OpenFileDialog();
            ((ISupportInitialize)(this.clickonceFilesTable)).BeginInit();
            ((ISupportInitialize)(this.dsFiles)).BeginInit();
            ((ISupportInitialize)(this.tblFiles)).BeginInit();
            this.contextMenu.SuspendLayout();
            this.deploymentTabs.SuspendLayout();
            this.clickoncePage.SuspendLayout();
            this.msiPage.SuspendLayout();
            ((ISupportInitialize)(this.dsCActions)).BeginInit();
            ((ISupportInitialize)(this.tblCActions)).BeginInit();
            this.SuspendLayout();
            // 
            // clickonceCloseButton
            // 
            this.clickonceCloseButton.DialogResult = DialogResult.Cancel;
            this.clickonceCloseButton.Location = new Point(530, 564);
            this.clickonceCloseButton.Name = "clickonceCloseButton";
            this.clickonceCloseButton.Size = new Size(119, 29);
            this.clickonceCloseButton.TabIndex = 20;
            this.clickonceCloseButton.Text = "Close";
            this.clickonceCloseButton.UseVisualStyleBackColor = true;
            // 
            // clickonceVersionList
            // 
            this.clickonceVersionList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.clickonceVersionList.FlatStyle = FlatStyle.System;
            this.clickonceVersionList.FormattingEnabled = true;
            this.clickonceVersionList.Location = new Point(475, 71);
            this.clickonceVersionList.Name = "clickonceVersionList";
            this.clickonceVersionList.Size = new Size(119, 23);
            this.clickonceVersionList.Sorted = true;
            this.clickonceVersionList.TabIndex = 0;
            this.clickonceVersionList.SelectedIndexChanged += new EventHandler(this.CmbVersions_SelectedIndexChanged);
            // 
            // clickoncePublisherLabel
            // 
            this.clickoncePublisherLabel.AutoSize = true;
            this.clickoncePublisherLabel.Location = new Point(25, 49);
            this.clickoncePublisherLabel.Name = "clickoncePublisherLabel";
            this.clickoncePublisherLabel.Size = new Size(59, 15);
            this.clickoncePublisherLabel.TabIndex = 2;
            this.clickoncePublisherLabel.Text = "Publisher:";
            // 
            // clickoncePublicKeyLabel
            // 
            this.clickoncePublicKeyLabel.AutoSize = true;
            this.clickoncePublicKeyLabel.Location = new Point(25, 73);
            this.clickoncePublicKeyLabel.Name = "clickoncePublicKeyLabel";
            this.clickoncePublicKeyLabel.Size = new Size(97, 15);
            this.clickoncePublicKeyLabel.TabIndex = 8;
            this.clickoncePublicKeyLabel.Text = "Public key token:";
            // 
            // clickonceCultureLabel
            // 
            this.clickonceCultureLabel.AutoSize = true;
            this.clickonceCultureLabel.Location = new Point(410, 52);
            this.clickonceCultureLabel.Name = "clickonceCultureLabel";
            this.clickonceCultureLabel.Size = new Size(49, 15);
            this.clickonceCultureLabel.TabIndex = 12;
            this.clickonceCultureLabel.Text = "Culture:";
            // 
            // clickonceVersionLabel
            // 
            this.clickonceVersionLabel.AutoSize = true;
            this.clickonceVersionLabel.Location = new Point(410, 74);
            this.clickonceVersionLabel.Name = "clickonceVersionLabel";
            this.clickonceVersionLabel.Size = new Size(49, 15);
            this.clickonceVersionLabel.TabIndex = 14;
            this.clickonceVersionLabel.Text = "Version:";
            // 
            // clickoncePrepareButton
            // 
            this.clickoncePrepareButton.Location = new Point(530, 142);
            this.clickoncePrepareButton.Name = "clickoncePrepareButton";
            this.clickoncePrepareButton.Size = new Size(119, 29);
            this.clickoncePrepareButton.TabIndex = 3;
            this.clickoncePrepareButton.Text = "Populate";
            this.clickoncePrepareButton.UseVisualStyleBackColor = true;
            this.clickoncePrepareButton.Click += new EventHandler(this.btnPrepare_Click);
            // 
            // cmbPermissions
            // 
            this.cmbPermissions.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbPermissions.FormattingEnabled = true;
            this.cmbPermissions.Items.AddRange(new object[] {
            "FullTrust",
            "LocalIntranet",
            "Internet"});
            this.cmbPermissions.Location = new Point(628, 49);
            this.cmbPermissions.Name = "cmbPermissions";
            this.cmbPermissions.Size = new Size(10, 23);
            this.cmbPermissions.TabIndex = 5;
            this.cmbPermissions.Visible = false;
            this.cmbPermissions.SelectedIndexChanged += new EventHandler(this.cmbPermissions_SelectedIndexChanged);
            // 
            // clickonceFilesTable
            // 
            this.clickonceFilesTable.AllowUserToAddRows = false;
            this.clickonceFilesTable.AllowUserToResizeRows = false;
            this.clickonceFilesTable.AutoGenerateColumns = false;
            this.clickonceFilesTable.BackgroundColor = Color.Silver;
            this.clickonceFilesTable.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerCellStyle.BackColor = SystemColors.Control;
            headerCellStyle.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            headerCellStyle.ForeColor = SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
            headerCellStyle.WrapMode = DataGridViewTriState.False;
            this.clickonceFilesTable.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.clickonceFilesTable.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.clickonceFilesTable.Columns.AddRange(new DataGridViewColumn[] {
            this.fileNameDataGridViewTextBoxColumn,
            this.typeDataGridViewTextBoxColumn});
            this.clickonceFilesTable.DataMember = "Table1";
            this.clickonceFilesTable.DataSource = this.dsFiles;
            this.clickonceFilesTable.Location = new Point(28, 142);
            this.clickonceFilesTable.MultiSelect = false;
            this.clickonceFilesTable.Name = "clickonceFilesTable";
            this.clickonceFilesTable.RowHeadersVisible = false;
            this.clickonceFilesTable.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.clickonceFilesTable.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.clickonceFilesTable.Size = new Size(481, 134);
            this.clickonceFilesTable.TabIndex = 2;
            this.clickonceFilesTable.CellClick += new DataGridViewCellEventHandler(this.dataGrid_CellClick);
            this.clickonceFilesTable.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGrid_CellMouseClick);
            this.clickonceFilesTable.CellValueChanged += new DataGridViewCellEventHandler(this.clickonceFilesTable_CellValueChanged);
            this.clickonceFilesTable.RowsRemoved += new DataGridViewRowsRemovedEventHandler(this.dataGrid_RowsRemoved);
            this.clickonceFilesTable.UserDeletingRow += new DataGridViewRowCancelEventHandler(this.dataGrid_UserDeletingRow);
            this.clickonceFilesTable.MouseDown += new MouseEventHandler(this.dataGrid_MouseDown);
            // 
            // fileNameDataGridViewTextBoxColumn
            // 
            this.fileNameDataGridViewTextBoxColumn.DataPropertyName = "File Name";
            this.fileNameDataGridViewTextBoxColumn.HeaderText = "File Name";
            this.fileNameDataGridViewTextBoxColumn.Name = "fileNameDataGridViewTextBoxColumn";
            this.fileNameDataGridViewTextBoxColumn.ReadOnly = true;
            this.fileNameDataGridViewTextBoxColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.fileNameDataGridViewTextBoxColumn.Width = 335;
            // 
            // typeDataGridViewTextBoxColumn
            // 
            this.typeDataGridViewTextBoxColumn.DataPropertyName = "Type";
            this.typeDataGridViewTextBoxColumn.HeaderText = "Type";
            this.typeDataGridViewTextBoxColumn.Items.AddRange(new object[] {
            "EntryPoint",
            "File",
            "AppIcon",
            "COMLibrary"});
            this.typeDataGridViewTextBoxColumn.Name = "typeDataGridViewTextBoxColumn";
            this.typeDataGridViewTextBoxColumn.Resizable = DataGridViewTriState.True;
            this.typeDataGridViewTextBoxColumn.Width = 125;
            // 
            // dsFiles
            // 
            this.dsFiles.DataSetName = "NewDataSet";
            this.dsFiles.Tables.AddRange(new DataTable[] {
            this.tblFiles});
            // 
            // tblFiles
            // 
            this.tblFiles.Columns.AddRange(new DataColumn[] {
            this.dataColumn1,
            this.dataColumn2,
            this.dataColumn3});
            this.tblFiles.Locale = new CultureInfo("");
            this.tblFiles.TableName = "Table1";
            // 
            // dataColumn1
            // 
            this.dataColumn1.AllowDBNull = false;
            this.dataColumn1.ColumnName = "File Name";
            this.dataColumn1.DefaultValue = "";
            this.dataColumn1.ReadOnly = true;
            // 
            // dataColumn2
            // 
            this.dataColumn2.AllowDBNull = false;
            this.dataColumn2.ColumnName = "Type";
            this.dataColumn2.DefaultValue = "";
            // 
            // dataColumn3
            // 
            this.dataColumn3.AllowDBNull = false;
            this.dataColumn3.ColumnMapping = MappingType.Hidden;
            this.dataColumn3.ColumnName = "Full Path";
            this.dataColumn3.DefaultValue = "";
            // 
            // clickonceCertFileLabel
            // 
            this.clickonceCertFileLabel.AutoSize = true;
            this.clickonceCertFileLabel.Location = new Point(27, 424);
            this.clickonceCertFileLabel.Name = "clickonceCertFileLabel";
            this.clickonceCertFileLabel.Size = new Size(61, 15);
            this.clickonceCertFileLabel.TabIndex = 10;
            this.clickonceCertFileLabel.Text = "Certificate";
            // 
            // clickonceCertFileText
            // 
            this.clickonceCertFileText.Location = new Point(29, 443);
            this.clickonceCertFileText.Name = "clickonceCertFileText";
            this.clickonceCertFileText.Size = new Size(239, 23);
            this.clickonceCertFileText.TabIndex = 10;
            this.clickonceCertFileText.TextChanged += new EventHandler(this.tbCertificate_TextChanged);
            // 
            // clickonceOpenCertFileButton
            // 
            this.clickonceOpenCertFileButton.Location = new Point(530, 472);
            this.clickonceOpenCertFileButton.Name = "clickonceOpenCertFileButton";
            this.clickonceOpenCertFileButton.Size = new Size(119, 29);
            this.clickonceOpenCertFileButton.TabIndex = 17;
            this.clickonceOpenCertFileButton.Text = "Select from File...";
            this.clickonceOpenCertFileButton.UseVisualStyleBackColor = true;
            this.clickonceOpenCertFileButton.Click += new EventHandler(this.btnOpenPfx_Click);
            // 
            // clickonceNewCertFileButton
            // 
            this.clickonceNewCertFileButton.Location = new Point(530, 507);
            this.clickonceNewCertFileButton.Name = "clickonceNewCertFileButton";
            this.clickonceNewCertFileButton.Size = new Size(119, 29);
            this.clickonceNewCertFileButton.TabIndex = 18;
            this.clickonceNewCertFileButton.Text = "Create New...";
            this.clickonceNewCertFileButton.UseVisualStyleBackColor = true;
            this.clickonceNewCertFileButton.Click += new EventHandler(this.btnNewPfx_Click);
            // 
            // clickonceCertPwdLabel
            // 
            this.clickonceCertPwdLabel.AutoSize = true;
            this.clickonceCertPwdLabel.Location = new Point(27, 479);
            this.clickonceCertPwdLabel.Name = "clickonceCertPwdLabel";
            this.clickonceCertPwdLabel.Size = new Size(114, 15);
            this.clickonceCertPwdLabel.TabIndex = 14;
            this.clickonceCertPwdLabel.Text = "Certificate password";
            // 
            // clickonceUrlLabel
            // 
            this.clickonceUrlLabel.AutoSize = true;
            this.clickonceUrlLabel.Location = new Point(26, 330);
            this.clickonceUrlLabel.Name = "clickonceUrlLabel";
            this.clickonceUrlLabel.Size = new Size(75, 15);
            this.clickonceUrlLabel.TabIndex = 6;
            this.clickonceUrlLabel.Text = "Provider URL";
            // 
            // clickonceUrlText
            // 
            this.clickonceUrlText.Location = new Point(28, 349);
            this.clickonceUrlText.Name = "clickonceUrlText";
            this.clickonceUrlText.Size = new Size(398, 23);
            this.clickonceUrlText.TabIndex = 7;
            this.clickonceUrlText.TextChanged += new EventHandler(this.tbProviderURL_TextChanged);
            // 
            // clickoncePublishButton
            // 
            this.clickoncePublishButton.Location = new Point(405, 564);
            this.clickoncePublishButton.Name = "clickoncePublishButton";
            this.clickoncePublishButton.Size = new Size(119, 29);
            this.clickoncePublishButton.TabIndex = 19;
            this.clickoncePublishButton.Text = "Publish";
            this.clickoncePublishButton.UseVisualStyleBackColor = true;
            this.clickoncePublishButton.Click += new EventHandler(this.btnPublish_Click);
            // 
            // clickonceFilesLabel
            // 
            this.clickonceFilesLabel.BackColor = Color.Gainsboro;
            this.clickonceFilesLabel.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.clickonceFilesLabel.Location = new Point(8, 105);
            this.clickonceFilesLabel.Name = "clickonceFilesLabel";
            this.clickonceFilesLabel.Size = new Size(641, 25);
            this.clickonceFilesLabel.TabIndex = 1;
            this.clickonceFilesLabel.Text = "  Files";
            this.clickonceFilesLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new ToolStripItem[] {
            this.deleteFileToolStripMenuItem});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new Size(153, 26);
            this.contextMenu.Text = "Delete File";
            // 
            // deleteFileToolStripMenuItem
            // 
            this.deleteFileToolStripMenuItem.Name = "deleteFileToolStripMenuItem";
            this.deleteFileToolStripMenuItem.ShortcutKeys = Keys.Delete;
            this.deleteFileToolStripMenuItem.Size = new Size(152, 22);
            this.deleteFileToolStripMenuItem.Text = "Delete File";
            this.deleteFileToolStripMenuItem.Click += new EventHandler(this.deleteFileToolStripMenuItem_Click);
            // 
            // openPfxDialog
            // 
            this.openPfxDialog.Filter = "Cert Files (*.pfx,*.p12)|*.pfx;*.p12";
            this.openPfxDialog.RestoreDirectory = true;
            this.openPfxDialog.Title = "Open";
            // 
            // clickonceCertPwdText
            // 
            this.clickonceCertPwdText.Culture = new CultureInfo("");
            this.clickonceCertPwdText.CutCopyMaskFormat = MaskFormat.ExcludePromptAndLiterals;
            this.clickonceCertPwdText.Location = new Point(30, 498);
            this.clickonceCertPwdText.Name = "clickonceCertPwdText";
            this.clickonceCertPwdText.PromptChar = '_';
            this.clickonceCertPwdText.Size = new Size(239, 23);
            this.clickonceCertPwdText.TabIndex = 11;
            this.clickonceCertPwdText.UseSystemPasswordChar = true;
            this.clickonceCertPwdText.TextChanged += new EventHandler(this.tbPassword_TextChanged);
            // 
            // savePfxDialog
            // 
            this.savePfxDialog.Filter = "Key File (*.pfx)|*.pfx";
            this.savePfxDialog.RestoreDirectory = true;
            this.savePfxDialog.Title = "Save As";
            // 
            // clickoncePreferencesButton
            // 
            this.clickoncePreferencesButton.Location = new Point(530, 212);
            this.clickoncePreferencesButton.Name = "clickoncePreferencesButton";
            this.clickoncePreferencesButton.Size = new Size(119, 29);
            this.clickoncePreferencesButton.TabIndex = 5;
            this.clickoncePreferencesButton.Text = "Preferences";
            this.clickoncePreferencesButton.UseVisualStyleBackColor = true;
            this.clickoncePreferencesButton.Click += new EventHandler(this.btnPreferences_Click);
            // 
            // clickonceDeleteButton
            // 
            this.clickonceDeleteButton.Enabled = false;
            this.clickonceDeleteButton.Location = new Point(530, 177);
            this.clickonceDeleteButton.Name = "clickonceDeleteButton";
            this.clickonceDeleteButton.Size = new Size(119, 29);
            this.clickonceDeleteButton.TabIndex = 4;
            this.clickonceDeleteButton.Text = "Delete";
            this.clickonceDeleteButton.UseVisualStyleBackColor = true;
            this.clickonceDeleteButton.Click += new EventHandler(this.deleteFileToolStripMenuItem_Click);
            // 
            // clickoncePrerequisitesButton
            // 
            this.clickoncePrerequisitesButton.Location = new Point(530, 247);
            this.clickoncePrerequisitesButton.Name = "clickoncePrerequisitesButton";
            this.clickoncePrerequisitesButton.Size = new Size(119, 29);
            this.clickoncePrerequisitesButton.TabIndex = 6;
            this.clickoncePrerequisitesButton.Text = "Prerequisites";
            this.clickoncePrerequisitesButton.UseVisualStyleBackColor = true;
            this.clickoncePrerequisitesButton.Click += new EventHandler(this.btnPrerequisites_Click);
            // 
            // clickonceMinVerLabel
            // 
            this.clickonceMinVerLabel.AutoSize = true;
            this.clickonceMinVerLabel.Location = new Point(472, 330);
            this.clickonceMinVerLabel.Name = "clickonceMinVerLabel";
            this.clickonceMinVerLabel.Size = new Size(148, 15);
            this.clickonceMinVerLabel.TabIndex = 26;
            this.clickonceMinVerLabel.Text = "Minimum required version";
            // 
            // clickonceMinVerText
            // 
            this.clickonceMinVerText.Location = new Point(475, 349);
            this.clickonceMinVerText.Name = "clickonceMinVerText";
            this.clickonceMinVerText.Size = new Size(164, 23);
            this.clickonceMinVerText.TabIndex = 9;
            this.clickonceMinVerText.TextChanged += new EventHandler(this.tbMinVersion_TextChanged);
            // 
            // deploymentTabs
            // 
            this.deploymentTabs.Controls.Add(this.clickoncePage);
            this.deploymentTabs.Controls.Add(this.msiPage);
            this.deploymentTabs.Dock = DockStyle.Fill;
            this.deploymentTabs.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.deploymentTabs.ItemSize = new Size(117, 22);
            this.deploymentTabs.Location = new Point(0, 0);
            this.deploymentTabs.Name = "deploymentTabs";
            this.deploymentTabs.SelectedIndex = 0;
            this.deploymentTabs.Size = new Size(665, 631);
            this.deploymentTabs.TabIndex = 0;
            this.deploymentTabs.SelectedIndexChanged += new EventHandler(this.TabChanged);
            this.deploymentTabs.Selecting += new TabControlCancelEventHandler(this.deploymentTabs_Selecting);
            // 
            // clickoncePage
            // 
            this.clickoncePage.Controls.Add(this.clickonceSHA256);
            this.clickoncePage.Controls.Add(this.clickonceSHA1);
            this.clickoncePage.Controls.Add(this.timestampSHA256Label);
            this.clickoncePage.Controls.Add(this.timestampSHA256Text);
            this.clickoncePage.Controls.Add(this.clickonceCultureText);
            this.clickoncePage.Controls.Add(this.clickoncePublicKeyText);
            this.clickoncePage.Controls.Add(this.clickoncePublisherText);
            this.clickoncePage.Controls.Add(this.label3);
            this.clickoncePage.Controls.Add(this.label2);
            this.clickoncePage.Controls.Add(this.clickoncePublisherLabel);
            this.clickoncePage.Controls.Add(this.label1);
            this.clickoncePage.Controls.Add(this.clickonceOpenCertStoreButton);
            this.clickoncePage.Controls.Add(this.timestampLabel);
            this.clickoncePage.Controls.Add(this.clickoncePublicKeyLabel);
            this.clickoncePage.Controls.Add(this.timestampText);
            this.clickoncePage.Controls.Add(this.clickonceVersionList);
            this.clickoncePage.Controls.Add(this.clickonceproviderUrlButton);
            this.clickoncePage.Controls.Add(this.clickonceMinVerText);
            this.clickoncePage.Controls.Add(this.clickonceMinVerLabel);
            this.clickoncePage.Controls.Add(this.clickoncePrerequisitesButton);
            this.clickoncePage.Controls.Add(this.clickonceDeleteButton);
            this.clickoncePage.Controls.Add(this.clickonceCultureLabel);
            this.clickoncePage.Controls.Add(this.clickonceFilesLabel);
            this.clickoncePage.Controls.Add(this.clickonceVersionLabel);
            this.clickoncePage.Controls.Add(this.clickoncePreferencesButton);
            this.clickoncePage.Controls.Add(this.clickonceCertPwdText);
            this.clickoncePage.Controls.Add(this.clickonceUrlText);
            this.clickoncePage.Controls.Add(this.clickonceUrlLabel);
            this.clickoncePage.Controls.Add(this.clickonceCertPwdLabel);
            this.clickoncePage.Controls.Add(this.clickonceNewCertFileButton);
            this.clickoncePage.Controls.Add(this.clickoncePublishButton);
            this.clickoncePage.Controls.Add(this.clickonceCertFileText);
            this.clickoncePage.Controls.Add(this.clickonceOpenCertFileButton);
            this.clickoncePage.Controls.Add(this.clickonceFilesTable);
            this.clickoncePage.Controls.Add(this.clickonceCertFileLabel);
            this.clickoncePage.Controls.Add(this.clickoncePrepareButton);
            this.clickoncePage.Controls.Add(this.cmbPermissions);
            this.clickoncePage.Controls.Add(this.clickonceCloseButton);
            this.clickoncePage.Location = new Point(4, 26);
            this.clickoncePage.Name = "clickoncePage";
            this.clickoncePage.Padding = new Padding(3);
            this.clickoncePage.Size = new Size(657, 601);
            this.clickoncePage.TabIndex = 0;
            this.clickoncePage.Text = "ClickOnce deployment";
            // 
            // clickonceSHA256
            // 
            this.clickonceSHA256.AutoSize = true;
            this.clickonceSHA256.Enabled = false;
            this.clickonceSHA256.Location = new Point(96, 527);
            this.clickonceSHA256.Name = "clickonceSHA256";
            this.clickonceSHA256.Size = new Size(72, 19);
            this.clickonceSHA256.TabIndex = 15;
            this.clickonceSHA256.Text = "SHA-256";
            this.clickonceSHA256.UseVisualStyleBackColor = true;
            this.clickonceSHA256.CheckedChanged += new EventHandler(this.clickonceSHA256_CheckedChanged);
            // 
            // clickonceSHA1
            // 
            this.clickonceSHA1.AutoSize = true;
            this.clickonceSHA1.Enabled = false;
            this.clickonceSHA1.Location = new Point(30, 527);
            this.clickonceSHA1.Name = "clickonceSHA1";
            this.clickonceSHA1.Size = new Size(60, 19);
            this.clickonceSHA1.TabIndex = 14;
            this.clickonceSHA1.Text = "SHA-1";
            this.clickonceSHA1.UseVisualStyleBackColor = true;
            this.clickonceSHA1.CheckedChanged += new EventHandler(this.clickonceSHA1_CheckedChanged);
            // 
            // timestampSHA256Label
            // 
            this.timestampSHA256Label.AutoSize = true;
            this.timestampSHA256Label.Location = new Point(272, 479);
            this.timestampSHA256Label.Name = "timestampSHA256Label";
            this.timestampSHA256Label.Size = new Size(182, 15);
            this.timestampSHA256Label.TabIndex = 41;
            this.timestampSHA256Label.Text = "Timestamp server URL (SHA-256)";
            // 
            // timestampSHA256Text
            // 
            this.timestampSHA256Text.Location = new Point(275, 498);
            this.timestampSHA256Text.Name = "timestampSHA256Text";
            this.timestampSHA256Text.Size = new Size(238, 23);
            this.timestampSHA256Text.TabIndex = 13;
            this.timestampSHA256Text.TextChanged += new EventHandler(this.timestampText_TextChanged);
            // 
            // clickonceCultureText
            // 
            this.clickonceCultureText.AutoSize = true;
            this.clickonceCultureText.Location = new Point(472, 50);
            this.clickonceCultureText.Name = "clickonceCultureText";
            this.clickonceCultureText.Size = new Size(44, 15);
            this.clickonceCultureText.TabIndex = 39;
            this.clickonceCultureText.Text = "culture";
            this.clickonceCultureText.TextAlign = ContentAlignment.BottomLeft;
            // 
            // clickoncePublicKeyText
            // 
            this.clickoncePublicKeyText.Location = new Point(129, 74);
            this.clickoncePublicKeyText.Name = "clickoncePublicKeyText";
            this.clickoncePublicKeyText.Size = new Size(275, 15);
            this.clickoncePublicKeyText.TabIndex = 37;
            this.clickoncePublicKeyText.Text = "public key";
            this.clickoncePublicKeyText.TextAlign = ContentAlignment.BottomLeft;
            // 
            // clickoncePublisherText
            // 
            this.clickoncePublisherText.Location = new Point(129, 51);
            this.clickoncePublisherText.Name = "clickoncePublisherText";
            this.clickoncePublisherText.Size = new Size(275, 14);
            this.clickoncePublisherText.TabIndex = 34;
            this.clickoncePublisherText.Text = "publisher";
            this.clickoncePublisherText.TextAlign = ContentAlignment.BottomLeft;
            // 
            // label3
            // 
            this.label3.BackColor = Color.Gainsboro;
            this.label3.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new Point(8, 391);
            this.label3.Name = "label3";
            this.label3.Size = new Size(641, 25);
            this.label3.TabIndex = 31;
            this.label3.Text = "  Signing";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.BackColor = Color.Gainsboro;
            this.label2.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(8, 295);
            this.label2.Name = "label2";
            this.label2.Size = new Size(641, 25);
            this.label2.TabIndex = 30;
            this.label2.Text = "  Installing";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.BackColor = Color.Gainsboro;
            this.label1.Location = new Point(8, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(641, 25);
            this.label1.TabIndex = 29;
            this.label1.Text = "  Setup information";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // clickonceOpenCertStoreButton
            // 
            this.clickonceOpenCertStoreButton.Location = new Point(530, 437);
            this.clickonceOpenCertStoreButton.Name = "clickonceOpenCertStoreButton";
            this.clickonceOpenCertStoreButton.Size = new Size(119, 29);
            this.clickonceOpenCertStoreButton.TabIndex = 16;
            this.clickonceOpenCertStoreButton.Text = "Select from Store...";
            this.clickonceOpenCertStoreButton.UseVisualStyleBackColor = true;
            this.clickonceOpenCertStoreButton.Click += new EventHandler(this.clickonceOpenCertStoreButton_Click);
            // 
            // timestampLabel
            // 
            this.timestampLabel.AutoSize = true;
            this.timestampLabel.Location = new Point(272, 425);
            this.timestampLabel.Name = "timestampLabel";
            this.timestampLabel.Size = new Size(170, 15);
            this.timestampLabel.TabIndex = 28;
            this.timestampLabel.Text = "Timestamp server URL (SHA-1)";
            // 
            // timestampText
            // 
            this.timestampText.Location = new Point(275, 443);
            this.timestampText.Name = "timestampText";
            this.timestampText.Size = new Size(238, 23);
            this.timestampText.TabIndex = 12;
            this.timestampText.TextChanged += new EventHandler(this.timestampText_TextChanged);
            // 
            // clickonceproviderUrlButton
            // 
            this.clickonceproviderUrlButton.Location = new Point(426, 348);
            this.clickonceproviderUrlButton.Name = "clickonceproviderUrlButton";
            this.clickonceproviderUrlButton.Size = new Size(31, 25);
            this.clickonceproviderUrlButton.TabIndex = 8;
            this.clickonceproviderUrlButton.Text = "...";
            this.clickonceproviderUrlButton.UseVisualStyleBackColor = true;
            this.clickonceproviderUrlButton.Click += new EventHandler(this.clickonceproviderUrlButton_Click);
            // 
            // msiPage
            // 
            this.msiPage.Controls.Add(this.msiVersionCmb);
            this.msiPage.Controls.Add(this.msiInstallationFiles);
            this.msiPage.Controls.Add(this.msiEditionCmb);
            this.msiPage.Controls.Add(this.msiEditionLabel);
            this.msiPage.Controls.Add(this.msiMyPrerequisitesButton);
            this.msiPage.Controls.Add(this.msiSHA256);
            this.msiPage.Controls.Add(this.msiSHA1);
            this.msiPage.Controls.Add(this.msiTimestampSHA256Text);
            this.msiPage.Controls.Add(this.msiTimestampSHA256Label);
            this.msiPage.Controls.Add(this.msiProductLanguages);
            this.msiPage.Controls.Add(this.msiLanguagesLabel);
            this.msiPage.Controls.Add(this.msiCustomActionsButton);
            this.msiPage.Controls.Add(this.label7);
            this.msiPage.Controls.Add(this.label5);
            this.msiPage.Controls.Add(this.label4);
            this.msiPage.Controls.Add(this.msiCertStoreButton);
            this.msiPage.Controls.Add(this.msiProductAuthorText);
            this.msiPage.Controls.Add(this.msiProductCodeText);
            this.msiPage.Controls.Add(this.msiProductNameText);
            this.msiPage.Controls.Add(this.msiProjectAuthorLabel);
            this.msiPage.Controls.Add(this.msiTimestampText);
            this.msiPage.Controls.Add(this.msiProductNameLabel);
            this.msiPage.Controls.Add(this.msiVersionLabel);
            this.msiPage.Controls.Add(this.msiTimestampLabel);
            this.msiPage.Controls.Add(this.msiProjectCodeLabel);
            this.msiPage.Controls.Add(this.button1);
            this.msiPage.Controls.Add(this.msiInstallationUrlButton);
            this.msiPage.Controls.Add(this.msiUninstallButton);
            this.msiPage.Controls.Add(this.msiPublishingButton);
            this.msiPage.Controls.Add(this.msiInstallButton);
            this.msiPage.Controls.Add(this.msiPublishingLocationText);
            this.msiPage.Controls.Add(this.msiPublishingLocationLabel);
            this.msiPage.Controls.Add(this.msiCertPwdText);
            this.msiPage.Controls.Add(this.msiPreferencesButton);
            this.msiPage.Controls.Add(this.msiIconFileButton);
            this.msiPage.Controls.Add(this.msiPrerequisitesButton);
            this.msiPage.Controls.Add(this.msiCertPwdLabel);
            this.msiPage.Controls.Add(this.msiPublishButton);
            this.msiPage.Controls.Add(this.msiCloseButton);
            this.msiPage.Controls.Add(this.msiNewCertFileButton);
            this.msiPage.Controls.Add(this.msiPathButton);
            this.msiPage.Controls.Add(this.msiIconFileText);
            this.msiPage.Controls.Add(this.msiPathText);
            this.msiPage.Controls.Add(this.msiCertFileText);
            this.msiPage.Controls.Add(this.msiPathLabel);
            this.msiPage.Controls.Add(this.msiCertFileButton);
            this.msiPage.Controls.Add(this.msiUrlLabel);
            this.msiPage.Controls.Add(this.msiUrlText);
            this.msiPage.Controls.Add(this.msiCertFileLabel);
            this.msiPage.Controls.Add(this.msiIconFileLabel);
            this.msiPage.Location = new Point(4, 26);
            this.msiPage.Name = "msiPage";
            this.msiPage.Padding = new Padding(3);
            this.msiPage.Size = new Size(657, 601);
            this.msiPage.TabIndex = 1;
            this.msiPage.Text = "MSI-based web deployment ";
            // 
            // msiVersionCmb
            // 
            this.msiVersionCmb.DropDownHeight = 200;
            this.msiVersionCmb.DropDownStyle = ComboBoxStyle.DropDownList;
            this.msiVersionCmb.Enabled = false;
            this.msiVersionCmb.FormattingEnabled = true;
            this.msiVersionCmb.IntegralHeight = false;
            this.msiVersionCmb.Items.AddRange(new object[] {
            "Public",
            "Test",
            "<New...>",
            "<Edit...>"});
            this.msiVersionCmb.Location = new Point(443, 68);
            this.msiVersionCmb.MaxDropDownItems = 20;
            this.msiVersionCmb.Name = "msiVersionCmb";
            this.msiVersionCmb.Size = new Size(103, 23);
            this.msiVersionCmb.TabIndex = 0;
            this.msiVersionCmb.SelectedIndexChanged += new EventHandler(this.msiVersionCmb_SelectedIndexChanged);
            // 
            // msiInstallationFiles
            // 
            this.msiInstallationFiles.Enabled = false;
            this.msiInstallationFiles.Location = new Point(530, 316);
            this.msiInstallationFiles.Name = "msiInstallationFiles";
            this.msiInstallationFiles.Size = new Size(119, 29);
            this.msiInstallationFiles.TabIndex = 15;
            this.msiInstallationFiles.Text = "Installation Files";
            this.msiInstallationFiles.UseVisualStyleBackColor = true;
            this.msiInstallationFiles.Visible = false;
            this.msiInstallationFiles.Click += new EventHandler(this.msiInstallationFiles_Click);
            // 
            // msiEditionCmb
            // 
            this.msiEditionCmb.DropDownHeight = 200;
            this.msiEditionCmb.DropDownStyle = ComboBoxStyle.DropDownList;
            this.msiEditionCmb.Enabled = false;
            this.msiEditionCmb.FormattingEnabled = true;
            this.msiEditionCmb.IntegralHeight = false;
            this.msiEditionCmb.Items.AddRange(new object[] {
            "Public",
            "Test",
            "<New...>",
            "<Edit...>"});
            this.msiEditionCmb.Location = new Point(443, 93);
            this.msiEditionCmb.MaxDropDownItems = 10;
            this.msiEditionCmb.Name = "msiEditionCmb";
            this.msiEditionCmb.Size = new Size(206, 23);
            this.msiEditionCmb.TabIndex = 1;
            this.msiEditionCmb.SelectedIndexChanged += new EventHandler(this.msiEditionCmb_SelectedIndexChanged);
            this.msiEditionCmb.SelectionChangeCommitted += new EventHandler(this.msiEditionCmb_SelectionChangeCommitted);
            // 
            // msiEditionLabel
            // 
            this.msiEditionLabel.AutoSize = true;
            this.msiEditionLabel.Location = new Point(387, 96);
            this.msiEditionLabel.Name = "msiEditionLabel";
            this.msiEditionLabel.Size = new Size(47, 15);
            this.msiEditionLabel.TabIndex = 90;
            this.msiEditionLabel.Text = "Edition:";
            // 
            // msiMyPrerequisitesButton
            // 
            this.msiMyPrerequisitesButton.Location = new Point(530, 281);
            this.msiMyPrerequisitesButton.Name = "msiMyPrerequisitesButton";
            this.msiMyPrerequisitesButton.Size = new Size(119, 29);
            this.msiMyPrerequisitesButton.TabIndex = 14;
            this.msiMyPrerequisitesButton.Text = "My Prerequisites";
            this.msiMyPrerequisitesButton.UseVisualStyleBackColor = true;
            this.msiMyPrerequisitesButton.Click += new EventHandler(this.msiMyPrerequisitesButton_Click);
            // 
            // msiSHA256
            // 
            this.msiSHA256.AutoSize = true;
            this.msiSHA256.Enabled = false;
            this.msiSHA256.Location = new Point(94, 513);
            this.msiSHA256.Name = "msiSHA256";
            this.msiSHA256.Size = new Size(72, 19);
            this.msiSHA256.TabIndex = 21;
            this.msiSHA256.Text = "SHA-256";
            this.msiSHA256.UseVisualStyleBackColor = true;
            this.msiSHA256.CheckedChanged += new EventHandler(this.msiSHA256_CheckedChanged);
            // 
            // msiSHA1
            // 
            this.msiSHA1.AutoSize = true;
            this.msiSHA1.Enabled = false;
            this.msiSHA1.Location = new Point(28, 513);
            this.msiSHA1.Name = "msiSHA1";
            this.msiSHA1.Size = new Size(60, 19);
            this.msiSHA1.TabIndex = 20;
            this.msiSHA1.Text = "SHA-1";
            this.msiSHA1.UseVisualStyleBackColor = true;
            this.msiSHA1.CheckedChanged += new EventHandler(this.msiSHA1_CheckedChanged);
            // 
            // msiTimestampSHA256Text
            // 
            this.msiTimestampSHA256Text.Location = new Point(274, 484);
            this.msiTimestampSHA256Text.Name = "msiTimestampSHA256Text";
            this.msiTimestampSHA256Text.Size = new Size(239, 23);
            this.msiTimestampSHA256Text.TabIndex = 19;
            // 
            // msiTimestampSHA256Label
            // 
            this.msiTimestampSHA256Label.AutoSize = true;
            this.msiTimestampSHA256Label.Location = new Point(271, 466);
            this.msiTimestampSHA256Label.Name = "msiTimestampSHA256Label";
            this.msiTimestampSHA256Label.Size = new Size(182, 15);
            this.msiTimestampSHA256Label.TabIndex = 87;
            this.msiTimestampSHA256Label.Text = "Timestamp server URL (SHA-256)";
            // 
            // msiProductLanguages
            // 
            this.msiProductLanguages.Location = new Point(112, 95);
            this.msiProductLanguages.Name = "msiProductLanguages";
            this.msiProductLanguages.Size = new Size(268, 16);
            this.msiProductLanguages.TabIndex = 85;
            this.msiProductLanguages.Text = "languages";
            this.msiProductLanguages.TextAlign = ContentAlignment.BottomLeft;
            // 
            // msiLanguagesLabel
            // 
            this.msiLanguagesLabel.AutoSize = true;
            this.msiLanguagesLabel.Location = new Point(25, 96);
            this.msiLanguagesLabel.Name = "msiLanguagesLabel";
            this.msiLanguagesLabel.Size = new Size(67, 15);
            this.msiLanguagesLabel.TabIndex = 84;
            this.msiLanguagesLabel.Text = "Languages:";
            // 
            // msiCustomActionsButton
            // 
            this.msiCustomActionsButton.Enabled = false;
            this.msiCustomActionsButton.Location = new Point(530, 176);
            this.msiCustomActionsButton.Name = "msiCustomActionsButton";
            this.msiCustomActionsButton.Size = new Size(119, 29);
            this.msiCustomActionsButton.TabIndex = 11;
            this.msiCustomActionsButton.Text = "Custom Actions";
            this.msiCustomActionsButton.UseVisualStyleBackColor = true;
            this.msiCustomActionsButton.Click += new EventHandler(this.msiCustomActionButton_Click);
            // 
            // label7
            // 
            this.label7.BackColor = Color.Gainsboro;
            this.label7.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new Point(8, 377);
            this.label7.Name = "label7";
            this.label7.Size = new Size(641, 25);
            this.label7.TabIndex = 83;
            this.label7.Text = "  Signing";
            this.label7.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label5
            // 
            this.label5.BackColor = Color.Gainsboro;
            this.label5.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new Point(8, 125);
            this.label5.Name = "label5";
            this.label5.Size = new Size(641, 25);
            this.label5.TabIndex = 81;
            this.label5.Text = "  Installer";
            this.label5.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.BackColor = Color.Gainsboro;
            this.label4.Location = new Point(8, 12);
            this.label4.Name = "label4";
            this.label4.Size = new Size(641, 25);
            this.label4.TabIndex = 80;
            this.label4.Text = "  MSI information ";
            this.label4.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // msiCertStoreButton
            // 
            this.msiCertStoreButton.Location = new Point(530, 427);
            this.msiCertStoreButton.Name = "msiCertStoreButton";
            this.msiCertStoreButton.Size = new Size(119, 29);
            this.msiCertStoreButton.TabIndex = 22;
            this.msiCertStoreButton.Text = "Select from Store...";
            this.msiCertStoreButton.UseVisualStyleBackColor = true;
            this.msiCertStoreButton.Click += new EventHandler(this.msiCertStoreButton_Click);
            // 
            // msiProductAuthorText
            // 
            this.msiProductAuthorText.Location = new Point(440, 47);
            this.msiProductAuthorText.Name = "msiProductAuthorText";
            this.msiProductAuthorText.Size = new Size(209, 16);
            this.msiProductAuthorText.TabIndex = 14;
            this.msiProductAuthorText.Text = "author";
            this.msiProductAuthorText.TextAlign = ContentAlignment.BottomLeft;
            // 
            // msiProductCodeText
            // 
            this.msiProductCodeText.Location = new Point(112, 71);
            this.msiProductCodeText.Name = "msiProductCodeText";
            this.msiProductCodeText.Size = new Size(268, 16);
            this.msiProductCodeText.TabIndex = 13;
            this.msiProductCodeText.Text = "product code";
            this.msiProductCodeText.TextAlign = ContentAlignment.BottomLeft;
            // 
            // msiProductNameText
            // 
            this.msiProductNameText.Location = new Point(112, 49);
            this.msiProductNameText.Name = "msiProductNameText";
            this.msiProductNameText.Size = new Size(268, 16);
            this.msiProductNameText.TabIndex = 12;
            this.msiProductNameText.Text = "product name";
            this.msiProductNameText.TextAlign = ContentAlignment.BottomLeft;
            // 
            // msiProjectAuthorLabel
            // 
            this.msiProjectAuthorLabel.AutoSize = true;
            this.msiProjectAuthorLabel.Location = new Point(387, 48);
            this.msiProjectAuthorLabel.Name = "msiProjectAuthorLabel";
            this.msiProjectAuthorLabel.Size = new Size(47, 15);
            this.msiProjectAuthorLabel.TabIndex = 11;
            this.msiProjectAuthorLabel.Text = "Author:";
            // 
            // msiTimestampText
            // 
            this.msiTimestampText.Location = new Point(274, 431);
            this.msiTimestampText.Name = "msiTimestampText";
            this.msiTimestampText.Size = new Size(239, 23);
            this.msiTimestampText.TabIndex = 18;
            // 
            // msiProductNameLabel
            // 
            this.msiProductNameLabel.AutoSize = true;
            this.msiProductNameLabel.Location = new Point(25, 49);
            this.msiProductNameLabel.Name = "msiProductNameLabel";
            this.msiProductNameLabel.Size = new Size(85, 15);
            this.msiProductNameLabel.TabIndex = 2;
            this.msiProductNameLabel.Text = "Product name:";
            // 
            // msiVersionLabel
            // 
            this.msiVersionLabel.AutoSize = true;
            this.msiVersionLabel.Location = new Point(387, 72);
            this.msiVersionLabel.Name = "msiVersionLabel";
            this.msiVersionLabel.Size = new Size(49, 15);
            this.msiVersionLabel.TabIndex = 8;
            this.msiVersionLabel.Text = "Version:";
            // 
            // msiTimestampLabel
            // 
            this.msiTimestampLabel.AutoSize = true;
            this.msiTimestampLabel.Location = new Point(271, 412);
            this.msiTimestampLabel.Name = "msiTimestampLabel";
            this.msiTimestampLabel.Size = new Size(170, 15);
            this.msiTimestampLabel.TabIndex = 51;
            this.msiTimestampLabel.Text = "Timestamp server URL (SHA-1)";
            // 
            // msiProjectCodeLabel
            // 
            this.msiProjectCodeLabel.AutoSize = true;
            this.msiProjectCodeLabel.Location = new Point(25, 72);
            this.msiProjectCodeLabel.Name = "msiProjectCodeLabel";
            this.msiProjectCodeLabel.Size = new Size(81, 15);
            this.msiProjectCodeLabel.TabIndex = 4;
            this.msiProjectCodeLabel.Text = "Product code:";
            // 
            // button1
            // 
            this.button1.Location = new Point(502, 513);
            this.button1.Name = "button1";
            this.button1.Size = new Size(11, 23);
            this.button1.TabIndex = 48;
            this.button1.TabStop = false;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new EventHandler(this.button1_Click_1);
            // 
            // msiInstallationUrlButton
            // 
            this.msiInstallationUrlButton.Location = new Point(482, 279);
            this.msiInstallationUrlButton.Name = "msiInstallationUrlButton";
            this.msiInstallationUrlButton.Size = new Size(31, 25);
            this.msiInstallationUrlButton.TabIndex = 8;
            this.msiInstallationUrlButton.Text = "...";
            this.msiInstallationUrlButton.UseVisualStyleBackColor = true;
            this.msiInstallationUrlButton.Click += new EventHandler(this.msiInstallationUrlButton_Click);
            // 
            // msiUninstallButton
            // 
            this.msiUninstallButton.Enabled = false;
            this.msiUninstallButton.Location = new Point(405, 564);
            this.msiUninstallButton.Name = "msiUninstallButton";
            this.msiUninstallButton.Size = new Size(119, 29);
            this.msiUninstallButton.TabIndex = 27;
            this.msiUninstallButton.Text = "Uninstall";
            this.msiUninstallButton.UseVisualStyleBackColor = true;
            this.msiUninstallButton.Click += new EventHandler(this.msiUninstallButton_Click);
            // 
            // msiPublishingButton
            // 
            this.msiPublishingButton.Location = new Point(482, 228);
            this.msiPublishingButton.Name = "msiPublishingButton";
            this.msiPublishingButton.Size = new Size(31, 25);
            this.msiPublishingButton.TabIndex = 6;
            this.msiPublishingButton.Text = "...";
            this.msiPublishingButton.UseVisualStyleBackColor = true;
            this.msiPublishingButton.Click += new EventHandler(this.msiPublishingButton_Click);
            // 
            // msiInstallButton
            // 
            this.msiInstallButton.Enabled = false;
            this.msiInstallButton.Location = new Point(280, 564);
            this.msiInstallButton.Name = "msiInstallButton";
            this.msiInstallButton.Size = new Size(119, 29);
            this.msiInstallButton.TabIndex = 26;
            this.msiInstallButton.Text = "Install";
            this.msiInstallButton.UseVisualStyleBackColor = true;
            this.msiInstallButton.Click += new EventHandler(this.msiInstallButton_Click);
            // 
            // msiPublishingLocationText
            // 
            this.msiPublishingLocationText.Location = new Point(28, 229);
            this.msiPublishingLocationText.Name = "msiPublishingLocationText";
            this.msiPublishingLocationText.Size = new Size(453, 23);
            this.msiPublishingLocationText.TabIndex = 5;
            this.msiPublishingLocationText.TextChanged += new EventHandler(this.msiPublishingLocationText_TextChanged);
            // 
            // msiPublishingLocationLabel
            // 
            this.msiPublishingLocationLabel.AutoSize = true;
            this.msiPublishingLocationLabel.Location = new Point(28, 210);
            this.msiPublishingLocationLabel.Name = "msiPublishingLocationLabel";
            this.msiPublishingLocationLabel.Size = new Size(163, 15);
            this.msiPublishingLocationLabel.TabIndex = 44;
            this.msiPublishingLocationLabel.Text = "Publishing location (file path)";
            // 
            // msiCertPwdText
            // 
            this.msiCertPwdText.Culture = new CultureInfo("");
            this.msiCertPwdText.CutCopyMaskFormat = MaskFormat.ExcludePromptAndLiterals;
            this.msiCertPwdText.Location = new Point(28, 484);
            this.msiCertPwdText.Name = "msiCertPwdText";
            this.msiCertPwdText.PromptChar = '_';
            this.msiCertPwdText.Size = new Size(239, 23);
            this.msiCertPwdText.TabIndex = 17;
            this.msiCertPwdText.UseSystemPasswordChar = true;
            this.msiCertPwdText.TextChanged += new EventHandler(this.msiCertPwdText_TextChanged);
            // 
            // msiPreferencesButton
            // 
            this.msiPreferencesButton.Enabled = false;
            this.msiPreferencesButton.Location = new Point(530, 246);
            this.msiPreferencesButton.Name = "msiPreferencesButton";
            this.msiPreferencesButton.Size = new Size(119, 29);
            this.msiPreferencesButton.TabIndex = 13;
            this.msiPreferencesButton.Text = "Prerequisites";
            this.msiPreferencesButton.UseVisualStyleBackColor = true;
            this.msiPreferencesButton.Click += new EventHandler(this.msiPreferencesButton_Click);
            // 
            // msiIconFileButton
            // 
            this.msiIconFileButton.Location = new Point(482, 331);
            this.msiIconFileButton.Name = "msiIconFileButton";
            this.msiIconFileButton.Size = new Size(31, 25);
            this.msiIconFileButton.TabIndex = 10;
            this.msiIconFileButton.Text = "...";
            this.msiIconFileButton.UseVisualStyleBackColor = true;
            this.msiIconFileButton.Click += new EventHandler(this.msiIconFileButton_Click);
            // 
            // msiPrerequisitesButton
            // 
            this.msiPrerequisitesButton.Enabled = false;
            this.msiPrerequisitesButton.Location = new Point(530, 211);
            this.msiPrerequisitesButton.Name = "msiPrerequisitesButton";
            this.msiPrerequisitesButton.Size = new Size(119, 29);
            this.msiPrerequisitesButton.TabIndex = 12;
            this.msiPrerequisitesButton.Text = "Preferences";
            this.msiPrerequisitesButton.UseVisualStyleBackColor = true;
            this.msiPrerequisitesButton.Click += new EventHandler(this.msiPrerequisitesButton_Click);
            // 
            // msiCertPwdLabel
            // 
            this.msiCertPwdLabel.AutoSize = true;
            this.msiCertPwdLabel.Location = new Point(28, 466);
            this.msiCertPwdLabel.Name = "msiCertPwdLabel";
            this.msiCertPwdLabel.Size = new Size(114, 15);
            this.msiCertPwdLabel.TabIndex = 36;
            this.msiCertPwdLabel.Text = "Certificate password";
            // 
            // msiPublishButton
            // 
            this.msiPublishButton.Enabled = false;
            this.msiPublishButton.Location = new Point(155, 564);
            this.msiPublishButton.Name = "msiPublishButton";
            this.msiPublishButton.Size = new Size(119, 29);
            this.msiPublishButton.TabIndex = 25;
            this.msiPublishButton.Text = "Publish";
            this.msiPublishButton.UseVisualStyleBackColor = true;
            this.msiPublishButton.Click += new EventHandler(this.msiPublishButton_Click);
            // 
            // msiCloseButton
            // 
            this.msiCloseButton.DialogResult = DialogResult.Cancel;
            this.msiCloseButton.Location = new Point(530, 564);
            this.msiCloseButton.Name = "msiCloseButton";
            this.msiCloseButton.Size = new Size(119, 29);
            this.msiCloseButton.TabIndex = 28;
            this.msiCloseButton.Text = "Close";
            this.msiCloseButton.UseVisualStyleBackColor = true;
            // 
            // msiNewCertFileButton
            // 
            this.msiNewCertFileButton.Location = new Point(530, 495);
            this.msiNewCertFileButton.Name = "msiNewCertFileButton";
            this.msiNewCertFileButton.Size = new Size(119, 29);
            this.msiNewCertFileButton.TabIndex = 24;
            this.msiNewCertFileButton.Text = "Create New...";
            this.msiNewCertFileButton.UseVisualStyleBackColor = true;
            this.msiNewCertFileButton.Click += new EventHandler(this.msiNewCertFileButton_Click);
            // 
            // msiPathButton
            // 
            this.msiPathButton.Location = new Point(482, 175);
            this.msiPathButton.Name = "msiPathButton";
            this.msiPathButton.Size = new Size(31, 25);
            this.msiPathButton.TabIndex = 4;
            this.msiPathButton.Text = "...";
            this.msiPathButton.UseVisualStyleBackColor = true;
            this.msiPathButton.Click += new EventHandler(this.msiPathButton_Click);
            // 
            // msiIconFileText
            // 
            this.msiIconFileText.Location = new Point(28, 332);
            this.msiIconFileText.Name = "msiIconFileText";
            this.msiIconFileText.Size = new Size(453, 23);
            this.msiIconFileText.TabIndex = 9;
            // 
            // msiPathText
            // 
            this.msiPathText.BackColor = SystemColors.Window;
            this.msiPathText.Location = new Point(28, 176);
            this.msiPathText.Name = "msiPathText";
            this.msiPathText.ReadOnly = true;
            this.msiPathText.Size = new Size(453, 23);
            this.msiPathText.TabIndex = 3;
            this.msiPathText.TextChanged += new EventHandler(this.msiPathText_TextChanged);
            // 
            // msiCertFileText
            // 
            this.msiCertFileText.Location = new Point(28, 431);
            this.msiCertFileText.Name = "msiCertFileText";
            this.msiCertFileText.Size = new Size(239, 23);
            this.msiCertFileText.TabIndex = 16;
            this.msiCertFileText.TextChanged += new EventHandler(this.msiCertFileText_TextChanged);
            // 
            // msiPathLabel
            // 
            this.msiPathLabel.AutoSize = true;
            this.msiPathLabel.Location = new Point(28, 157);
            this.msiPathLabel.Name = "msiPathLabel";
            this.msiPathLabel.Size = new Size(67, 15);
            this.msiPathLabel.TabIndex = 6;
            this.msiPathLabel.Text = "Installer file";
            // 
            // msiCertFileButton
            // 
            this.msiCertFileButton.Location = new Point(530, 462);
            this.msiCertFileButton.Name = "msiCertFileButton";
            this.msiCertFileButton.Size = new Size(119, 29);
            this.msiCertFileButton.TabIndex = 23;
            this.msiCertFileButton.Text = "Select from File...";
            this.msiCertFileButton.UseVisualStyleBackColor = true;
            this.msiCertFileButton.Click += new EventHandler(this.msiCertFileButton_Click);
            // 
            // msiUrlLabel
            // 
            this.msiUrlLabel.AutoSize = true;
            this.msiUrlLabel.Location = new Point(28, 261);
            this.msiUrlLabel.Name = "msiUrlLabel";
            this.msiUrlLabel.Size = new Size(307, 15);
            this.msiUrlLabel.TabIndex = 40;
            this.msiUrlLabel.Text = "Installation URL (if different than the publishing location)";
            // 
            // msiUrlText
            // 
            this.msiUrlText.Location = new Point(28, 280);
            this.msiUrlText.Name = "msiUrlText";
            this.msiUrlText.Size = new Size(453, 23);
            this.msiUrlText.TabIndex = 7;
            this.msiUrlText.TextChanged += new EventHandler(this.msiUrlText_TextChanged);
            // 
            // msiCertFileLabel
            // 
            this.msiCertFileLabel.AutoSize = true;
            this.msiCertFileLabel.Location = new Point(28, 412);
            this.msiCertFileLabel.Name = "msiCertFileLabel";
            this.msiCertFileLabel.Size = new Size(61, 15);
            this.msiCertFileLabel.TabIndex = 35;
            this.msiCertFileLabel.Text = "Certificate";
            // 
            // msiIconFileLabel
            // 
            this.msiIconFileLabel.AutoSize = true;
            this.msiIconFileLabel.Location = new Point(28, 313);
            this.msiIconFileLabel.Name = "msiIconFileLabel";
            this.msiIconFileLabel.Size = new Size(49, 15);
            this.msiIconFileLabel.TabIndex = 43;
            this.msiIconFileLabel.Text = "Icon file";
            // 
            // dsCActions
            // 
            this.dsCActions.DataSetName = "NewDataSet";
            this.dsCActions.Tables.AddRange(new DataTable[] {
            this.tblCActions});
            // 
            // tblCActions
            // 
            this.tblCActions.Columns.AddRange(new DataColumn[] {
            this.dataColumn4,
            this.dataColumn5,
            this.dataColumn6});
            this.tblCActions.Locale = new CultureInfo("");
            this.tblCActions.TableName = "Table1";
            // 
            // dataColumn4
            // 
            this.dataColumn4.AllowDBNull = false;
            this.dataColumn4.ColumnName = "File Name";
            this.dataColumn4.DefaultValue = "";
            this.dataColumn4.ReadOnly = true;
            // 
            // dataColumn5
            // 
            this.dataColumn5.AllowDBNull = false;
            this.dataColumn5.ColumnName = "Type";
            this.dataColumn5.DefaultValue = "";
            // 
            // dataColumn6
            // 
            this.dataColumn6.AllowDBNull = false;
            this.dataColumn6.ColumnMapping = MappingType.Hidden;
            this.dataColumn6.ColumnName = "Full Path";
            this.dataColumn6.DefaultValue = "";
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "msi";
            this.openFileDialog.Filter = "MSI files|*.msi|All files|*.*";
            this.openFileDialog.RestoreDirectory = true;
            this.openFileDialog.Title = "Open";
            // 
            // openIconDialog
            // 
            this.openIconDialog.Filter = "Ico Files (*.ico)|*.ico";
            this.openIconDialog.RestoreDirectory = true;
            this.openIconDialog.Title = "Open";
            // 
            // openCADialog
            // 
            this.openCADialog.Filter = "Assemblies (*.dll)|*.dll";
            this.openCADialog.RestoreDirectory = true;
            this.openCADialog.Title = "Open";
            // 
            // WebPublicationForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.clickonceCloseButton;
            this.ClientSize = new Size(665, 631);
            this.Controls.Add(this.deploymentTabs);
            this.Font = new Font("Tahoma", 8.150944F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebPublicationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Publish";
            this.FormClosing += new FormClosingEventHandler(this.DeployForm_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.DeployForm_FormClosed);
            this.Load += new EventHandler(this.WebPublicationForm_Load);
            this.Shown += new EventHandler(this.DeployForm_Shown);
            ((ISupportInitialize)(this.clickonceFilesTable)).EndInit();
            ((ISupportInitialize)(this.dsFiles)).EndInit();
            ((ISupportInitialize)(this.tblFiles)).EndInit();
            this.contextMenu.ResumeLayout(false);
            this.deploymentTabs.ResumeLayout(false);
            this.clickoncePage.ResumeLayout(false);
            this.clickoncePage.PerformLayout();
            this.msiPage.ResumeLayout(false);
            this.msiPage.PerformLayout();
            ((ISupportInitialize)(this.dsCActions)).EndInit();
            ((ISupportInitialize)(this.tblCActions)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
