/*
 * Backs a publishing dialog: it exposes project and manifest settings as properties, fills the
 * form from a project, stages build output into a versioned publish folder, keeps the staged file
 * list, and writes settings to XML. LoadData must run first, because it sets project,
 * projectLocation, clickoncePublishDir and cryptoKey, which the prepare, delete, close and
 * serialization code read. The updating flag is raised during bulk changes so that text-changed
 * and row-removed handlers neither mark settings dirty nor refresh buttons partway through. Each
 * bulk operation clears the flag in a finally block and then refreshes the publish and delete
 * buttons itself.
 */
using System.Data;
using System.Windows.Forms;
using System;
using System.IO;
using System.Xml;
using System.Collections;
using Microsoft.Win32;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell;



using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace ObroVik.Projects.Common
{
    public partial class WebPublicationForm : Form, IApplicationContext, IWin32Window
    {
        #region IWin32Window Members

        /// <summary>
        /// Explicit interface implementation that returns the form's own window handle, so the form
        /// can be passed wherever an IWin32Window owner is expected.
        /// </summary>
        IntPtr IWin32Window.Handle
        {
            get { return this.Handle; }
        }

        #endregion

        /// <summary>
        /// The setter uses an 'as' cast, so a value that does not implement the OLE
        /// IServiceProvider is stored as null rather than rejected. The getter hands back the
        /// stored interface typed as object.
        /// </summary>
        public object VSOLEServises
        {
            get
            {
                return this.vsoleServises;
            }
            set
            {
                this.vsoleServises = value as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
            }
        }

        public ObroVik.Wizard.OBDELIXPackage Package
        {
            get { return package; }
            set { package = value; }
        }

        public uint TargetFramework
        {
            get { return targetFramework; }
            set { targetFramework = value; }
        }

        public string ImageRuntimeVersion
        {
            get { return imageRuntimeVersion; }
            set { imageRuntimeVersion = value; }
        }

        /// <summary>
        /// Culture, PublicToken, Publisher, CertPassword and MsiCertPassword are backed directly by
        /// text boxes. Reading them returns whatever is currently typed in the form, and setting
        /// them changes the visible text.
        /// </summary>
        public String Culture
        {
            get { return clickonceCultureText.Text; }
            set { clickonceCultureText.Text = value; }
        }

        public String Processor
        {
            get { return clickonceProcessor; }
            set { clickonceProcessor = value; }
        }

        public String ClickOnceVersion
        {
            get { return clickonceVersion; }
            set { clickonceVersion = value; }
        }

        public int SupportedApps
        {
            get { return supportedApps; }
            set { supportedApps = value; }
        }

        public string PublicToken
        {
            get { return clickoncePublicKeyText.Text; }
            set { clickoncePublicKeyText.Text = value; }
        }

        public String ApplicationManifest
        {
            get { return clickonceAppManifestText; }
            set { clickonceAppManifestText = value; }
        }

        public String DeploymentManifest
        {
            get { return clickonceDeplManifestText; }
            set { clickonceDeplManifestText = value; }
        }

        public String Dependencies
        {
            get { return dependencies; }
            set { dependencies = value; }
        }

        public String ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        public String Publisher
        {
            get { return clickoncePublisherText.Text; }
            set { clickoncePublisherText.Text = value; }
        }

        public String DTEVersion
        {
            get { return dteVersion; }
            set { dteVersion = value; }
        }

        public String FTPPassword
        {
            get { return ftpPassword; }
            set { ftpPassword = value; }
        }

        public String CertPassword
        {
            get { return clickonceCertPwdText.Text; }
            set { clickonceCertPwdText.Text = value; }
        }

        public String MsiCertPassword
        {
            get { return msiCertPwdText.Text; }
            set { msiCertPwdText.Text = value; }
        }

        #region Methods
        /// <summary>
        /// Resets the form for a project. It clears the MSI fields, records paths, applies
        /// defaults, limits hash options to the OS version, derives the encryption key, loads saved
        /// options and reloads an existing application manifest. ClickOnceVersion,
        /// DeploymentManifest and ApplicationManifest should be set beforehand, because they are
        /// read here to build the default URL, the version folder and the manifest path.
        /// </summary>
        public void LoadData(EnvDTE.Project project, string primaryOutput)
        {
            try
            {
                // Raised first so that change events fired by the control resets below are not
                // counted as user edits of preferences or certificate data.
                updating = true;
                msiProductNameText.Text = string.Empty;
                msiProductCodeText.Text = string.Empty;
                msiProductAuthorText.Text = string.Empty;
                msiProductLanguages.Text = string.Empty;
                msiVersionCmb.Items.Clear();
                resources = new System.Resources.ResourceManager(typeof(ObroVik.Wizard.OBDELIXWizard));
                this.project = project;
                initialVersion = this.ClickOnceVersion;

                this.primaryOutput = primaryOutput;
                projectLocation = Path.GetDirectoryName(project.FileName);
                // The publish root sits beside the project file. For example, a project at
                // C:\Src\App\App.csproj gives C:\Src\App joined with
                // clickoncePublishDirectoryName.
                clickoncePublishDir = Path.Combine(projectLocation, clickoncePublishDirectoryName);

                // Appends the output name to the caption. For example, primaryOutput
                // ...\MyAddin.dll turns the title "Publish" into "Publish (MyAddin)".
                this.Text = this.Text + " (" + Path.GetFileNameWithoutExtension(primaryOutput) + ")";

                cmbPermissions.SelectedIndex = 0;
                clickonceUrlText.Text = @"http://localhost/" + DeploymentManifest + "/" + DeploymentManifest + ".application";
                clickonceVersionList.Items.Add(ClickOnceVersion);

                openFileDialog.InitialDirectory = Path.GetDirectoryName(this.project.FullName);
                openPfxDialog.InitialDirectory = Path.GetDirectoryName(this.project.FullName);
                openIconDialog.InitialDirectory = Path.GetDirectoryName(this.project.FullName);

                this.msiEditionCmb.SelectedIndex = 0;

                // SHA-256 is turned off when the OS major version is below 6, or is exactly 6.0.
                // For example, 5.1 and 6.0 disable it, while 6.1 leaves it alone.
                if ((Environment.OSVersion.Version.Major < 6) ||
                    ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor == 0)))
                    sha256Enabled = false;

                // The append-certificate option has a wider cutoff that also includes 6.1. So 6.1
                // keeps SHA-256 but loses appending, and 6.2 keeps both.
                if ((Environment.OSVersion.Version.Major < 6) || ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor <= 1)))
                    appendCertEnabled = false;

                clickonceSHA1.Enabled = true;
                clickonceSHA256.Enabled = sha256Enabled;
                msiSHA1.Enabled = true;
                msiSHA256.Enabled = sha256Enabled;
                // The selector state is checked with true before the saved options are loaded and
                // with false right after them, so the load sits between the two calls.
                CheckClickOnceSHASelectorState(true);

                // The key is a SHA-1 hash of the project name, so passwords encrypted with it in
                // the options file can only be decrypted under the same project name. Renaming the
                // project yields a different key.
                Crypto.Initialize(this.project.Name);
                cryptoKey = Crypto.GetSHA1HashData(this.project.Name, true);

                // A failure to read the options file is reported but does not abort loading, so
                // the form continues with its defaults.
                try
                {
                    // Saved options live in "<project name>.publish" inside the project folder.
                    LoadPublishOptions(Path.Combine(projectLocation, project.Name + ".publish"), ClickOnceVersion, false);
                }
                catch (Exception exc)
                {
                    Utilities.MessageBox(this, FormStartPosition.CenterParent, exc.Message, exc.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
                }
                CheckClickOnceSHASelectorState(false);

                // The Exists check is repeated after the create attempt, so the version folder and
                // manifest step only run when the publish root is really present.
                if (!Directory.Exists(clickoncePublishDir))
                    Directory.CreateDirectory(clickoncePublishDir);

                if (Directory.Exists(clickoncePublishDir))
                {
                    string verDir = Path.Combine(clickoncePublishDir, ClickOnceVersion);

                    if (!Directory.Exists(verDir))
                        Directory.CreateDirectory(verDir);

                    // The manifest name is ApplicationManifest plus ".exe.manifest", for example
                    // "MyAddin" gives MyAddin.exe.manifest. It is reloaded only if that file
                    // already exists from an earlier publish.
                    string appManifestPath = Path.Combine(verDir, ApplicationManifest + ".exe.manifest");
                    if (File.Exists(appManifestPath))
                        this.ReloadApplicationManifest(appManifestPath);
                }

                CheckMsiSHASelectorState(true);

                // MSI loading is posted to the message queue rather than called here, so it runs
                // after LoadData returns. It happens only when an MSI path was restored and the
                // MSI tab is the selected tab.
                if ((string.IsNullOrEmpty(msiPathText.Text) == false) && (deploymentTabs.SelectedTab.Equals(msiPage)))
                    PostMessage(this.Handle, WM_LOAD_MSI_FILE, IntPtr.Zero, IntPtr.Zero);
            }
            finally
            {
                // Runs even when an exception escapes, so the flag never stays raised and the
                // buttons and status text reflect whatever was loaded.
                updating = false;
                UpdatePublishButton();
                UpdateDeleteButton();
                UpdateStatusText();
            }
        }
        #endregion        
        #region Event handles
        /// <summary>
        /// Stages everything needed for publishing into the current version folder, then rebuilds
        /// the file grid from what ends up there. The steps are: restore .deploy files, copy build
        /// output, copy loader files, copy add-in libraries and optional native DLLs, copy the
        /// launcher and registration tool, rescan the folder, and fill the table.
        /// </summary>
        private void btnPrepare_Click(object sender, System.EventArgs e)
        {
            int obdelixAddinVersion = 0;
            string obdelixImageRuntimeVersion = string.Empty,
                clickOnceAddinVersion = string.Empty,
                obdelixApplicationName = string.Empty,
                obdelixApplicationPublisher = string.Empty,
                obdelixResourcesDirectory = string.Empty,
                obdelixIconFile = string.Empty,
                obdelixTargetFramework = string.Empty,
                obdelixAddInLibraries = string.Empty;
            try
            {
                updating = true;
                Cursor = Cursors.WaitCursor;
                string actualOutDir = Path.Combine(clickoncePublishDir, ClickOnceVersion);

                // ExamineAssembly fills the ref variables from the primary output. The owner
                // window is the package handle when a package is set, otherwise the IDE main
                // window.
                Utilities.ExamineAssembly(true, primaryOutput, (this.package == null ? project.DTE.MainWindow.HWnd : this.package.Handle), ref obdelixApplicationName, ref clickOnceAddinVersion,
                    ref obdelixApplicationPublisher, ref obdelixResourcesDirectory, ref obdelixAddInLibraries, ref obdelixIconFile, ref obdelixTargetFramework, ref obdelixAddinVersion, ref obdelixImageRuntimeVersion);

                // Staging goes ahead only when the version read from the assembly matches
                // ClickOnceVersion. On a mismatch, the ApplicationException below is shown by the
                // catch block.
                if (Utilities.CompareOBDELIXStrings(clickOnceAddinVersion, ClickOnceVersion))
                {
                    var withSecurityManager = false;
                    string destFile;
                    // Keys are lowercased destination paths and values keep the original casing.
                    // Two sources copied to the same path therefore collapse into one entry
                    // holding the last path written, and the SortedList orders the grid rows by
                    // lowercased path.
                    var fileList = new SortedList();
                    var primaryOutputFolder = Path.GetDirectoryName(primaryOutput);
                    var primaryOutputFiles = Directory.GetFiles(primaryOutputFolder, "*", SearchOption.AllDirectories);
                    // GetFiles throws if the version folder is missing; that lands in the catch
                    // below. LoadData normally creates the folder.
                    var actualOutDirFiles = Directory.GetFiles(actualOutDir, "*", SearchOption.AllDirectories);

                    // Each .deploy file is copied back to its name without the extension, for
                    // example App.dll.deploy becomes App.dll. The delete sits in finally, so the
                    // .deploy file is removed even when the copy failed.
                    foreach (string file in actualOutDirFiles)
                        if (Utilities.CompareOBDELIXStrings(Path.GetExtension(file), ".deploy"))
                        {
                            try
                            {
                                File.Copy(file, Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file)), true);
                            }
                            catch
                            {
                            }
                            finally
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch
                                {
                                }
                            }
                        }

                    foreach (string file in primaryOutputFiles)
                    {
                        // Files whose path contains the loader prefix are skipped here; loader
                        // files are taken from the project's Loader folder further down.
                        if (Utilities.IndexOfOBDELIXString(file, "adxloader.") == -1)
                        {
                            destFile = actualOutDir;
                            // Subfolders of the output are recreated under the version folder. For
                            // example, output C:\b\bin with file C:\b\bin\de\X.resources.dll gives
                            // relative "de" and the target <version dir>\de.
                            if (!Utilities.CompareOBDELIXStrings(Path.GetDirectoryName(file), primaryOutputFolder))
                            {
                                destFile = Path.GetDirectoryName(file);
                                // The +1 also drops the separator that follows the output folder,
                                // so "C:\b\bin\de" minus "C:\b\bin" plus one character leaves
                                // "de".
                                destFile = destFile.Substring(primaryOutputFolder.Length + 1, destFile.Length - primaryOutputFolder.Length - 1);
                                destFile = Path.Combine(actualOutDir, destFile);
                                if (!Directory.Exists(destFile))
                                    Directory.CreateDirectory(destFile);
                            }
                            destFile = Path.Combine(destFile, Path.GetFileName(file));
                            try
                            {
                                // A failed copy is skipped silently, and the file is then not
                                // added to fileList. It can still appear later if an older copy
                                // already sits in the folder.
                                File.Copy(file, destFile, true);
                                fileList[destFile.ToLower()] = destFile;
                            }
                            catch
                            {
                            }
                        }
                    }

                    // loaderFound becomes true only when the Loader folder holds
                    // vstoloader.manifest. It decides whether the registration tool is copied
                    // later.
                    var loaderFound = false;
                    var loaderDir = Path.Combine(projectLocation, "Loader");
                    if (Directory.Exists(loaderDir))
                    {
                        primaryOutputFiles = Directory.GetFiles(loaderDir, "adxloader*");
                        foreach (string file in primaryOutputFiles)
                        {
                            try
                            {
                                destFile = Path.Combine(actualOutDir, Path.GetFileName(file));
                                File.Copy(file, destFile, true);
                                fileList[destFile.ToLower()] = destFile;
                            }
                            catch
                            {
                            }
                        }
                        loaderFound = File.Exists(Path.Combine(loaderDir, "vstoloader.manifest"));
                    }

                    // The library list is semicolon-separated, and empty segments such as the one
                    // after a trailing ";" are skipped. Libraries always land flat in the version
                    // folder root.
                    foreach (string lib in obdelixAddInLibraries.Split(';'))
                        if (lib.Length > 0)
                        {
                            destFile = Path.Combine(actualOutDir, Path.GetFileName(lib));
                            try
                            {
                                File.Copy(lib, destFile, true);
                                fileList[destFile.ToLower()] = destFile;
                            }
                            catch
                            {
                            }
                            // Set from the library path alone, so the flag is raised even if
                            // copying that library failed.
                            if (Utilities.IndexOfOBDELIXString(lib, "SecurityManager.") != -1)
                                withSecurityManager = true;
                        }

                    if (withSecurityManager)
                    {
                        // The 32-bit and 64-bit DLLs are looked up under the Common Program Files
                        // folder, and each is copied only if it exists there.
                        var dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                        var dir64 = dir;
                        dir = Path.Combine(dir, @"Outlook Security Manager\secman.dll");
                        dir64 = Path.Combine(dir64, @"Outlook Security Manager\secman64.dll");
                        if (File.Exists(dir))
                        {
                            destFile = Path.Combine(actualOutDir, "secman.dll");
                            try
                            {
                                File.Copy(dir, destFile, true);
                                fileList[destFile.ToLower()] = destFile;
                            }
                            catch
                            {
                            }
                        }
                        if (File.Exists(dir64))
                        {
                            destFile = Path.Combine(actualOutDir, "secman64.dll");
                            try
                            {
                                File.Copy(dir64, destFile, true);
                                fileList[destFile.ToLower()] = destFile;
                            }
                            catch
                            {
                            }
                        }
                    }

                    // An empty result means no product bin directory was found, in which case
                    // neither the launcher nor the registration tool is copied.
                    var addinBinDir = Utilities.GetOBDELIXProductBinDirectory();

                    if (addinBinDir != "")
                    {
                        string fileName;

                        // A runtime version starting with "v2" or "v3" selects the older launcher,
                        // and any other value, for example "v4.0.30319", selects the 2010 build.
                        // Both are copied under the single name adxlauncher.exe.
                        if (obdelixImageRuntimeVersion.StartsWith("v2") || obdelixImageRuntimeVersion.StartsWith("v3"))
                            fileName = Path.GetFullPath(Path.Combine(addinBinDir, @"..\Redistributables\adxlauncher.exe"));
                        else
                            fileName = Path.GetFullPath(Path.Combine(addinBinDir, @"..\Redistributables\adxlauncher.2010.exe"));

                        if (File.Exists(fileName))
                        {
                            destFile = Path.Combine(actualOutDir, "adxlauncher.exe");
                            try
                            {
                                File.Copy(fileName, destFile, true);
                                fileList[destFile.ToLower()] = destFile;
                            }
                            catch
                            {
                            }
                            // appconfig.xml is written whenever the launcher source exists, even
                            // if its copy failed. It is not added to fileList here; the rescan
                            // below picks it up.
                            destFile = Path.Combine(actualOutDir, "appconfig.xml");
                            CreateLauncherOptions(destFile);
                        }

                        if (loaderFound)
                        {
                            fileName = Path.GetFullPath(Path.Combine(addinBinDir, @"..\Redistributables\adxregaddin.exe"));
                            if (File.Exists(fileName))
                            {
                                destFile = Path.Combine(actualOutDir, "adxregaddin.exe");
                                try
                                {
                                    File.Copy(fileName, destFile, true);
                                    fileList[destFile.ToLower()] = destFile;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    // The rescan adds files that are already in the folder but were not copied
                    // above, such as leftovers from earlier runs, restored .deploy files and
                    // appconfig.xml. Entries already in the list are not replaced.
                    actualOutDirFiles = Directory.GetFiles(actualOutDir, "*", SearchOption.AllDirectories);
                    for (var i = 0; i < actualOutDirFiles.Length; i++)
                        if (!fileList.ContainsKey(actualOutDirFiles[i].ToLower()))
                            fileList[actualOutDirFiles[i].ToLower()] = actualOutDirFiles[i];

                    // Table columns are: 0 is the display name relative to the version folder, 1
                    // is the kind, and 2 is the lowercased full path that DeleteFile later reads.
                    dsFiles.Tables[0].Rows.Clear();
                    if (fileList.Count > 0)
                    {
                        // The same array is reused for every row. That works because
                        // DataRowCollection.Add and ItemArray copy the values into the new row.
                        object[] row = new object[3];
                        for (var i = 0; i < fileList.Count; i++)
                        {
                            row[2] = (string)fileList.GetKeyList()[i];
                            destFile = Path.GetDirectoryName((string)fileList[row[2]]);
                            if (!Utilities.CompareOBDELIXStrings(destFile, actualOutDir))
                            {
                                // Files in subfolders are shown with a ".\" relative path, for
                                // example <version dir>\de\X.dll becomes ".\de\X.dll". Root files
                                // show their bare name.
                                destFile = destFile.Substring(actualOutDir.Length + 1, destFile.Length - actualOutDir.Length - 1);
                                row[0] = ".\\" + Path.Combine(destFile, Path.GetFileName((string)fileList.GetValueList()[i]));
                            }
                            else
                                row[0] = Path.GetFileName((string)fileList.GetValueList()[i]);

                            // The comparison is made against the display name, so only a launcher
                            // at the version folder root matches. That row is inserted at position
                            // 0 and marked EntryPoint, and every other row is a plain File.
                            if (Utilities.CompareOBDELIXStrings((string)row[0], "adxlauncher.exe"))
                            {
                                row[1] = "EntryPoint";
                                DataRow newRow;
                                newRow = dsFiles.Tables[0].NewRow();
                                newRow.ItemArray = row;
                                dsFiles.Tables[0].Rows.InsertAt(newRow, 0);
                            }
                            else
                            {
                                row[1] = "File";
                                dsFiles.Tables[0].Rows.Add(row);
                            }
                        }

                        // The review prompt appears only when at least one file was listed.
                        Utilities.MessageBox(this, FormStartPosition.CenterParent, "The publish directory has just been updated. Please review the files.", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Information);
                    }
                }
                else
                    throw new ApplicationException("The current version of the add-in doesn't match the application manifest.");
            }
            catch (Exception exc)
            {
                // The cursor is restored before the message box so the error dialog does not show
                // the wait cursor.
                Cursor = Cursors.Default;
                Utilities.MessageBox(this, FormStartPosition.CenterParent, exc.Message, exc.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
            }
            finally
            {
                updating = false;
                Cursor = Cursors.Default;
                UpdatePublishButton();
                UpdateDeleteButton();
                // After a refresh the first grid row becomes both selected and current, so the
                // context-menu delete has a target.
                if (clickonceFilesTable.Rows.Count > 0)
                {
                    clickonceFilesTable.Rows[0].Selected = true;
                    clickonceFilesTable.CurrentCell = clickonceFilesTable.Rows[0].Cells[0];
                }
            }
        }

        /// <summary>
        /// After confirmation, the file is deleted from disk and then its grid row is removed.
        /// DeleteFile runs before RemoveAt because it reads the path from the table row at the same
        /// index, which assumes grid order matches table order. Selection then moves to the
        /// previous row, or to the new first row when the top row was removed.
        /// </summary>
        private void deleteFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Utilities.MessageBox(this, FormStartPosition.CenterParent, "The application manifest will not be changed until you press the 'Publish' button.\r\nWould you like to delete the item?", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.YesNo, MessageBoxExIcon.Question) == "Yes")
                if (clickonceFilesTable.SelectedRows.Count > 0)
                {
                    var index = clickonceFilesTable.SelectedRows[0].Index;
                    DeleteFile(index);
                    clickonceFilesTable.Rows.RemoveAt(index);
                    if (index > 0)
                    {
                        clickonceFilesTable.Rows[index - 1].Selected = true;
                        clickonceFilesTable.CurrentCell = clickonceFilesTable.Rows[index - 1].Cells[0];
                    }
                    else if (clickonceFilesTable.Rows.Count > 0)
                    {
                        clickonceFilesTable.Rows[0].Selected = true;
                        clickonceFilesTable.CurrentCell = clickonceFilesTable.Rows[0].Cells[0];
                    }
                }
        }

        /// <summary>
        /// The context menu opens at the coordinates stored by dataGrid_MouseDown, which fires
        /// before this cell click. The clicked row is selected first so the delete item acts on it.
        /// </summary>
        private void dataGrid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
            {
                clickonceFilesTable.ClearSelection();
                clickonceFilesTable.Rows[e.RowIndex].Selected = true;
                contextMenu.Show(clickonceFilesTable, this.x_click, this.y_click);
            }
        }

        private void dataGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void dataGrid_MouseDown(object sender, MouseEventArgs e)
        {
            x_click = e.X;
            y_click = e.Y;
        }

        /// <summary>
        /// Buttons are refreshed here only for single removals; bulk clears run with updating
        /// raised and refresh in their own finally blocks.
        /// </summary>
        private void dataGrid_RowsRemoved(object sender, System.Windows.Forms.DataGridViewRowsRemovedEventArgs e)
        {
            if (!updating)
            {
                UpdatePublishButton();
                UpdateDeleteButton();
            }
        }

        #endregion
        #region Auxiliary Methods

        /// <summary>
        /// Tries the listed path first and falls back to the same path plus ".deploy". For example,
        /// if App.dll is gone but App.dll.deploy exists, the latter is deleted. Its folder is then
        /// deleted if no files remain anywhere beneath it, which can include the version folder
        /// itself. Any IO error is ignored.
        /// </summary>
        private void DeleteFile(int index)
        {
            var deployFile = string.Empty;
            deployFile = (string)dsFiles.Tables[0].Rows[index][2];
            if (!File.Exists(deployFile))
                deployFile += ".deploy";

            if (File.Exists(deployFile))
                try
                {
                    File.Delete(deployFile);

                    var dir = Path.GetDirectoryName(deployFile);
                    if (Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length == 0)
                        Directory.Delete(dir, true);
                }
                catch
                {
                }
        }

        /// <summary>
        /// Publishing requires at least one file, a permission selection, a non-blank URL and a
        /// non-blank certificate path. The property is written only when the value actually
        /// changes.
        /// </summary>
        private void UpdatePublishButton()
        {
            var enabled = clickonceFilesTable.Rows.Count > 0 && cmbPermissions.SelectedIndex >= 0 && clickonceUrlText.Text.Trim() != string.Empty
                && clickonceCertFileText.Text.Trim() != string.Empty;
            if (clickoncePublishButton.Enabled != enabled)
                clickoncePublishButton.Enabled = enabled;
        }

        private void UpdateDeleteButton()
        {
            var enabled = clickonceFilesTable.Rows.Count > 0;
            if (clickonceDeleteButton.Enabled != enabled)
                clickonceDeleteButton.Enabled = enabled;
        }

        /// <summary>
        /// Answering No cancels the grid's own row removal. While updating is raised the file on
        /// disk is left alone and only the row goes.
        /// </summary>
        private void dataGrid_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            if (Utilities.MessageBox(this, FormStartPosition.CenterParent, "The application manifest will not be changed until you press the 'Publish' button.\r\nWould you like to delete the item?", "ObroVik for Microsoft Office and .NET", MessageBoxExButtons.YesNo, MessageBoxExIcon.Question) == "Yes")
            {
                if (!updating) DeleteFile(e.Row.Index);
            }
            else
                e.Cancel = true;
        }
        #endregion        
        private void cmbPermissions_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdatePublishButton();
        }
        private void tbProviderURL_TextChanged(object sender, System.EventArgs e)
        {
            // Only user edits mark preferences dirty; a text set during loading leaves the flag as
            // it was.
            if (!updating) preferencesChanged = true;
            UpdatePublishButton();
        }

        /// <summary>
        /// When the user points at a different certificate, the password typed for the previous one
        /// is cleared and the certificate data is marked for saving.
        /// </summary>
        private void tbCertificate_TextChanged(object sender, System.EventArgs e)
        {
            if (!updating)
            {
                certDataChanged = true;
                clickonceCertPwdText.Text = string.Empty;
            }
            UpdatePublishButton();
        }

        /// <summary>
        /// The dialog owner wraps the package window handle when a package is present, otherwise
        /// the form's own handle.
        /// </summary>
        private void btnOpenPfx_Click(object sender, System.EventArgs e)
        {
            MainWindow win = null;
            if (this.package == null)
                win = new MainWindow(this.Handle);
            else
                win = new MainWindow(this.package.Handle);

            if (openPfxDialog.ShowDialog(win) == DialogResult.OK)
                clickonceCertFileText.Text = openPfxDialog.FileName;
        }

        /// <summary>
        /// Rewrites a path so that it starts with the longest matching special folder, shown as
        /// [EnumName], which keeps the stored path portable between machines. For example, with
        /// folder F at C:\X\Docs, C:\X\Docs\cert.pfx becomes "[F's enum name]\cert.pfx". Because
        /// the comparison is strictly greater, a tie keeps the folder enumerated first. Folders
        /// that resolve to an empty string never win, since their length of 0 is not greater than
        /// the starting maxLen of 0.
        /// </summary>
        private string ReplaceWithStandardPath(string filePath)
        {
            // The rewrite happens only when ValidateFilePath returns true. It takes the path by
            // ref, so the value used below is the one it leaves behind.
            if(Utilities.ValidateFilePath(ref filePath))
            {
                var maxLen = 0;
                string specFolderName = null;
                var resFolder = Environment.SpecialFolder.Desktop;

                foreach (var spec in Enum.GetValues(typeof(Environment.SpecialFolder)))
                {
                    var folder = Environment.GetFolderPath((Environment.SpecialFolder)spec);
                    if (folder.Length > maxLen && filePath.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                    {
                        specFolderName = folder;
                        resFolder = (Environment.SpecialFolder)spec;
                        maxLen = folder.Length;
                    }
                }

                if (specFolderName != null)
                    filePath = "[" + resFolder.ToString() + "]" + filePath.Substring(specFolderName.Length);
            }

            return filePath;
        }

        /// <summary>
        /// Reverses ReplaceWithStandardPath. Splitting "[Name]\cert.pfx" on the brackets gives "",
        /// "Name" and "\cert.pfx", so splits[1] is the folder name. It is matched
        /// case-insensitively against enum names produced by the same ToString call, so tokens
        /// written by the other method round-trip. An unknown name leaves the path unchanged, and a
        /// matched one is normalized with GetFullPath.
        /// </summary>
        private string ReplaceWithLocalPath(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath) && filePath.Trim().StartsWith("["))
            {
                var splits = filePath.Trim().Split(new char[] { '[', ']' });
                if (splits.Length > 1 && !string.IsNullOrEmpty(splits[1]))
                {
                    foreach (var spec in Enum.GetValues(typeof(Environment.SpecialFolder)))
                    {
                        if (string.Compare(splits[1], spec.ToString(), true) == 0)
                        {
                            filePath = Path.GetFullPath(filePath.Replace("[" + splits[1] + "]", Environment.GetFolderPath((Environment.SpecialFolder)spec)));
                            break;
                        }
                    }
                }
            }
            return filePath;
        }

        /// <summary>
        /// Closing is refused while either the MSI or the ClickOnce UI is locked. Otherwise the
        /// .publish file is rewritten if any dirty flag is set, and MSI options are saved when an
        /// MSI version is known. Save errors are shown, but the form still closes.
        /// </summary>
        private void DeployForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (msiUILocked || clickonceUILocked)
            {
                e.Cancel = true;
            }
            else
            {
                if (certDataChanged || preferencesChanged || prerequisitesChanged || activeTabChanged || msiFilePathChanged)
                {
                    try
                    {
                        CreatePublishOptions(Path.Combine(projectLocation, project.Name + ".publish"));
                    }
                    catch (Exception exc)
                    {
                        Utilities.MessageBox(this, FormStartPosition.CenterParent, exc.Message, exc.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
                    }
                }

                if (string.IsNullOrEmpty(msiVersion) == false)
                {
                    try
                    {
                        CreateMSIPublishOptions(Path.Combine(projectLocation, project.Name + msiConfigExtension));
                    }
                    catch (Exception exc)
                    {
                        Utilities.MessageBox(this, FormStartPosition.CenterParent, exc.Message, exc.Source, MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the certificate data dirty only for user edits of the password box.
        /// </summary>
        private void tbPassword_TextChanged(object sender, System.EventArgs e)
        {
            if (!updating) certDataChanged = true;
        }
        /// <summary>
        /// Appends four sections under parent in this order: signingOptions, deploymentOptions,
        /// preferences and prerequisites. Optional text values are left out when they are blank,
        /// while boolean settings are always written as "true" or "false". It needs cryptoKey from
        /// LoadData to encrypt the password.
        /// </summary>
        private void AddPublishOptions(XmlDocument doc, XmlElement parent)
        {
            XmlElement child;
            XmlElement signingOptions = doc.CreateElement("signingOptions");
            parent.AppendChild(signingOptions);

            if (!string.IsNullOrEmpty(clickonceCertFileText.Text.Trim()))
            {
                child = doc.CreateElement("certificatePath");
                // The certificate path is stored in portable form via ReplaceWithStandardPath, and
                // ReplaceWithLocalPath turns it back into a local path.
                child.AppendChild(doc.CreateTextNode(ReplaceWithStandardPath(clickonceCertFileText.Text.Trim())));
                signingOptions.AppendChild(child);
            }

            if (!string.IsNullOrEmpty(clickonceCertPwdText.Text.Trim()))
            {
                child = doc.CreateElement("certificatePassword");
                // The password is never written in plain text. It is encrypted with the key
                // derived from the project name.
                child.AppendChild(doc.CreateTextNode(Crypto.Encrypt(clickonceCertPwdText.Text.Trim(), cryptoKey)));
                signingOptions.AppendChild(child);
            }

            child = doc.CreateElement("sha1");
            child.AppendChild(doc.CreateTextNode(clickonceSHA1.Checked ? "true" : "false"));
            signingOptions.AppendChild(child);

            child = doc.CreateElement("sha256");
            child.AppendChild(doc.CreateTextNode(clickonceSHA256.Checked ? "true" : "false"));
            signingOptions.AppendChild(child);

            if (!string.IsNullOrEmpty(timestampText.Text.Trim()))
            {
                child = doc.CreateElement("timestamp");
                child.AppendChild(doc.CreateTextNode(timestampText.Text.Trim()));
                signingOptions.AppendChild(child);
            }

            if (!string.IsNullOrEmpty(timestampSHA256Text.Text.Trim()))
            {
                child = doc.CreateElement("timestampSHA256");
                child.AppendChild(doc.CreateTextNode(timestampSHA256Text.Text.Trim()));
                signingOptions.AppendChild(child);
            }

            XmlElement deployOptions = doc.CreateElement("deploymentOptions");
            parent.AppendChild(deployOptions);

            if (!string.IsNullOrEmpty(clickonceUrlText.Text.Trim()))
            {
                child = doc.CreateElement("providerURL");
                child.AppendChild(doc.CreateTextNode(clickonceUrlText.Text.Trim()));
                deployOptions.AppendChild(child);
            }

            if (!string.IsNullOrEmpty(clickonceMinVerText.Text.Trim()))
            {
                child = doc.CreateElement("minimumVersion");
                child.AppendChild(doc.CreateTextNode(clickonceMinVerText.Text.Trim()));
                deployOptions.AppendChild(child);
            }
            // runAfterInstalling is always written, unlike the optional URL and minimum version
            // above.
            child = doc.CreateElement("runAfterInstalling");
            child.AppendChild(doc.CreateTextNode(runAfterInstalling ? "true" : "false"));
            deployOptions.AppendChild(child);

            if (!string.IsNullOrEmpty(supportUrl.Trim()))
            {
                child = doc.CreateElement("supportUrl");
                child.AppendChild(doc.CreateTextNode(supportUrl));
                deployOptions.AppendChild(child);
            }

            XmlElement prefs = doc.CreateElement("preferences");
            parent.AppendChild(prefs);

            child = doc.CreateElement("showErrors");
            child.AppendChild(doc.CreateTextNode(showErrors ? "true" : "false"));
            prefs.AppendChild(child);

            child = doc.CreateElement("showGUI");
            child.AppendChild(doc.CreateTextNode(showGUI ? "true" : "false"));
            prefs.AppendChild(child);

            child = doc.CreateElement("generateLogFile");
            child.AppendChild(doc.CreateTextNode(generateLogFile ? "true" : "false"));
            prefs.AppendChild(child);

            child = doc.CreateElement("showRegMsg");
            child.AppendChild(doc.CreateTextNode(showRegMsg ? "true" : "false"));
            prefs.AppendChild(child);

            child = doc.CreateElement("showRunningApplicationsWarning");
            child.AppendChild(doc.CreateTextNode(showRunningApplicationsWarning ? "true" : "false"));
            prefs.AppendChild(child);

            child = doc.CreateElement("generateConfig");
            child.AppendChild(doc.CreateTextNode(generateConfig ? "true" : "false"));
            prefs.AppendChild(child);

            child = doc.CreateElement("separateConfigDirs");
            child.AppendChild(doc.CreateTextNode(separateConfigDirs ? "true" : "false"));
            prefs.AppendChild(child);

            // configsDir is written even when it is empty, so the element is always present in
            // preferences.
            child = doc.CreateElement("configsDir");
            child.AppendChild(doc.CreateTextNode(configsDir));
            prefs.AppendChild(child);

            XmlElement prereqs = doc.CreateElement("prerequisites");
            parent.AppendChild(prereqs);

            // The prerequisite switches and locations are stored as attributes on the
            // prerequisites element, and each product becomes a child element.
            XmlAttribute attrib = doc.CreateAttribute("createSetupProgram");
            attrib.Value = createPrerequisites ? "true" : "false";
            prereqs.Attributes.Append(attrib);

            attrib = doc.CreateAttribute("installFromVendor");
            attrib.Value = installFromVendor ? "true" : "false";
            prereqs.Attributes.Append(attrib);

            attrib = doc.CreateAttribute("installFromUrl");
            attrib.Value = installFromCustomLocation ? "true" : "false";
            prereqs.Attributes.Append(attrib);

            attrib = doc.CreateAttribute("installUrl");
            attrib.Value = prerequisitesCustomLocation;
            prereqs.Attributes.Append(attrib);

            attrib = doc.CreateAttribute("bootstrapperPath");
            attrib.Value = prerequisitesBootstrapperPath;
            prereqs.Attributes.Append(attrib);

            prereqs.Attributes.Append(attrib);

            XmlElement prereq;
            // Each list entry becomes a product element, with the key as code and the value as
            // displayName, written in the list's key order.
            for (int i = 0; i < prerequisitesList.Count; i++)
            {
                prereq = doc.CreateElement("product");
                prereqs.AppendChild(prereq);

                attrib = doc.CreateAttribute("code");
                attrib.Value = (string)prerequisitesList.GetKeyList()[i];
                prereq.Attributes.Append(attrib);

                attrib = doc.CreateAttribute("displayName");
                attrib.Value = (string)prerequisitesList.GetValueList()[i];
                prereq.Attributes.Append(attrib);
            }
        }
    }
}
