using System;
using System.Collections;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The publish form's construction (the package passes its main window and itself; the module
    /// designers create the form by ProgID with the window only) and the application context it
    /// gives its message boxes: the product being published on the MSI tab.
    /// </summary>
    public partial class WebPublicationForm
    {
        private readonly IntPtr ownerHandle;
        private readonly IApplicationContext hostContext;

        public WebPublicationForm(IntPtr hwnd)
            : this(hwnd, null)
        {
        }

        internal WebPublicationForm(IntPtr hwnd, IApplicationContext context)
        {
            ownerHandle = hwnd;
            hostContext = context;
            InitializeComponent();

            // The ClickOnce options a version has before its saved options are loaded.
            prerequisitesList = new SortedList();
            supportUrl = string.Empty;
            showErrors = true;
            showGUI = true;
            showRegMsg = true;
            showRunningApplicationsWarning = true;
            separateConfigDirs = true;
            configsDir = DefaultClickOnceConfigsDir;
            createPrerequisites = true;
        }

        string IApplicationContext.ProductName
        {
            get { return msiProductNameText.Text.Length > 0 ? msiProductNameText.Text : (hostContext != null ? hostContext.ProductName : string.Empty); }
        }

        string IApplicationContext.ModuleName
        {
            get { return string.Empty; }
        }

        string IApplicationContext.TypeName
        {
            get { return GetType().FullName; }
        }

        string IApplicationContext.ProductCode
        {
            get { return msiProductCodeText.Text; }
        }

        string IApplicationContext.InstallationUrl
        {
            get { return msiUrlText.Text; }
        }

        string IApplicationContext.Privileges
        {
            get { return elevation ? "administrator" : "user"; }
        }

        string IApplicationContext.Language
        {
            get { return msiLanguage.ToString(); }
        }

        IWin32Window IApplicationContext.ParentWindowHandle
        {
            get { return this; }
        }
    }
}
