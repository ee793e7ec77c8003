/*
 * Hosts a toolbar strip above a resizable bottom area that holds a help panel and a pane manager,
 * and sizes them against a separate designer control (vsDesigner). Toolbar clicks become numeric
 * command ids, and event-menu clicks become class-name strings; both are passed by reflection to
 * methods looked up by name on the root designer object. Layout state is kept as one
 * comma-separated registry value named after windowName. RestoreSize reads it, SaveSize writes it,
 * and RefreshClientSize hides or shows parts when space runs short. LockUpdates stops re-entrant
 * layout work while sizes change, and clienSizeRestored stops any save until the first restore has
 * run after AddBottomInplaceManager attaches a pane manager.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;

using Microsoft.VisualStudio.Shell.Design;
using ObroVik.Wizard;

using Microsoft.Win32;
using System.Reflection;

namespace ObroVik.Design
{
	/// <summary>
	/// Child docking is set up in InitializeComponent: the toolbar sits at the top between two
	/// one-pixel splitters, and BottomLayout sits at the bottom with BottomUISplitter directly
	/// above it. The height of vsDesigner decides what RefreshClientSize hides or shows.
	/// </summary>
	internal class DesignerSurface : UserControl
	{
        /// <summary>
        /// Win32 PostMessage import, which queues a message to a window handle and returns at once.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

		#region Designer generated code
		/// <summary>
		/// Owns the image lists and context menus created with it in InitializeComponent, and
		/// Dispose releases them together.
		/// </summary>
		private IContainer components;
		#endregion
		
		#region variables
		/// <summary>
		/// Minimum pixel height of the bottom designer area. It is the splitter's MinSize and the
		/// floor used by RestoreSize and RefreshClientSize.
		/// </summary>
		private int minBottomDesignerHeight = 50;
		/// <summary>
		/// Threshold in pixels for vsDesigner's height. Below it, RefreshClientSize shrinks or
		/// hides the bottom layout and the toolbar so the hosted designer keeps usable room.
		/// </summary>
		private int minVSDesignerHeight = 80;
		/// <summary>
		/// Changed only through BottomDesignerVisibility. When false, UpdateBottomDesignerSize
		/// ignores the pane height and SaveSize records the Docked state.
		/// </summary>
		private bool bottomDesignerEnabled = true;
		/// <summary>
		/// Changed through TopPanelVisibility. It decides whether toolbar and splitter1 heights
		/// count toward the splitter's MinExtra and whether RefreshClientSize may toggle the
		/// toolbar.
		/// </summary>
		private bool topPanelEnabled = true;
		/// <summary>
		/// Re-entrancy guard: RefreshClientSize returns at once while it is set, and
		/// ClientSizeChanged will not start the first restore. RestoreSize and RefreshClientSize
		/// always clear it in finally blocks.
		/// </summary>
		public bool LockUpdates;
		/// <summary>
		/// Turns true once, on the first ClientSizeChanged with positive height after a pane
		/// manager is attached. Until then splitter moves and BeforeDestroy skip SaveSize, so a
		/// default layout cannot overwrite the stored one.
		/// </summary>
		private bool clienSizeRestored;
        /// <summary>
        /// Null until AddBottomInplaceManager runs; ClientSizeChanged does nothing while it is
        /// null.
        /// </summary>
        private DesignerPaneManager bottomPaneManager;
        private Control vsDesigner;
        /// <summary>
        /// Set only in Load on the major-version-10-or-lower path. ChangeIconsSize swaps the
        /// toolbar between this list and activeImageListLarge.
        /// </summary>
        private ImageList activeImageListSmall;
        private ImageList activeImageListLarge;
        /// <summary>
        /// Dotted version string whose leading component GetMajorDTEVersion parses to choose
        /// between designer-built image lists and DPI-aware images.
        /// </summary>
        private string dteVersion = string.Empty;
		private ToolStrip mainToolBar;
		private ToolStripButton addCommandBarButton;
		private ToolStripButton addMainMenuButton;
		private ToolStripButton addContextMenuButton;
		private ToolStripButton addExplorerCommandBarButton;
		private ToolStripButton addExplorerMainMenuButton;
		private ToolStripButton addInspectorCommandBarButton;
		private ToolStripButton addInspectorMainMenuButton;
		private ToolStripButton addBuiltInControlButton;
		private ToolStripButton addKeyboardShortcutButton;
		private ToolStripButton addOutlookShortcutButton;
		private ToolStripButton addRibbonTabButton;
		private ToolStripButton addRibbonCommandButton;
		private ToolStripButton addRibbonQATButton;
		private ToolStripButton addRibbonOfficeMenuButton;
		private ToolStripButton addRibbonContextMenuButton;
		private ToolStripButton addSolutionModuleButton;
		private ToolStripButton addExcelManagerButton;
		private ToolStripButton addOutlookManagerButton;
		private ToolStripButton addPPTManagerButton;
		private ToolStripButton addWordManagerButton;
		private ToolStripDropDownButton addEventButton;
		private ToolStripButton helpButton;
		private ImageList imageListLarge;
		private Splitter splitter1;
		private Splitter splitter2;
		
		private bool firstStart = true;
		private ContextMenuStrip iconsCTX;
		private ToolStripMenuItem showLargeIconsMenuItem;
		/// <summary>
		/// Registry value name under which layout is saved; the full constructor replaces this
		/// default.
		/// </summary>
		private string windowName = "DesignerSurface";
		/// <summary>
		/// Backing field for IsAutoArrange, written as the eighth field of the saved layout string.
		/// </summary>
		private bool autoArrange;
		private ToolStripSeparator toolBarButton23;
		private ToolStripSeparator toolBarButton24;
		private ToolStripSeparator toolBarButton25;
		private Size defaultToolStripButtonSize = new Size(23, 22);
		private Size largeToolStripButtonSize = new Size(36, 36);
		private Size largeToolStripDropDownSize = new Size(45, 36);

        private ContextMenuStrip eventsMenuStrip;
        private ToolStripMenuItem addMicrosoftAccessEventsToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftExcelEventsToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftFrontPageEventsToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftInfoPathEventsToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftMapPointToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftOutlookEventsToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftPowerPointEventsToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftProjectEventsToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftPublisherEventsToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftVisioEventsToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftWordEventsToolStripMenuItem;
        private ToolStripMenuItem addMicrosoftOneNoteEventsToolStripMenuItem;
        /// <summary>
        /// Taken from VisualDesigner.RootDesigner and used only through reflection and an
        /// IHelpPanel cast. When it is null or a method name is absent, the toolbar, version label
        /// and verbs do nothing.
        /// </summary>
        private object rootDesigner;
        private ToolStripButton addBackstageButton;
        /// <summary>
        /// Wrapped in a ServiceProvider whenever colors are applied, to reach the IUIService that
        /// supplies renderer and color styles.
        /// </summary>
        private IOleServiceProvider services;
        private ImageList imageListSmall;
        public BottomLayout BottomLayout;
        public BottomUISplitter BottomUISplitter;
        private IDesignerHost designerHost;
        /// <summary>
        /// Second events drop-down, attached to addEventButton when the major version is above 10.
        /// It shares the Opening and click handlers with eventsMenuStrip.
        /// </summary>
        private ContextMenuStrip eventsMenuStrip_11;
        private ToolStripMenuItem addMicrosoftAccessEventsToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftExcelEventsToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftFrontPageEventsToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftInfoPathEventsToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftMapPointToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftOutlookEventsToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftPowerPointEventsToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftProjectEventsToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftPublisherEventsToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftWordEventsToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftVisioEventsToolStripMenuItem_11;
        private ToolStripMenuItem addMicrosoftOneNoteEventsToolStripMenuItem_11;
        private ImageList imageListLarge_11;
        private ImageList imageListSmall_11;
        private VisualDesigner visualDesigner;
		#endregion

		#region constructor/destructor
		/// <summary>
		/// Builds the controls only; root designer, services and host stay null, so reflection
		/// calls, theme colors and event-menu filtering are skipped.
		/// </summary>
		public DesignerSurface()
		{
			InitializeComponent();
		}
        /// <summary>
        /// Fields are assigned before InitializeComponent, and visualDesigner must not be null
        /// because its RootDesigner is read at once.
        /// </summary>
        public DesignerSurface(VisualDesigner visualDesigner, IOleServiceProvider services, IDesignerHost designerHost, Control vsDesigner, string windowName, string dteVersion)
        {
            this.visualDesigner = visualDesigner;
            this.rootDesigner = this.visualDesigner.RootDesigner;
            this.services = services;
            this.vsDesigner = vsDesigner;
            this.designerHost = designerHost;
            this.windowName = windowName;
            this.dteVersion = dteVersion;
            InitializeComponent();
        }		

		/// <summary>
		/// Removes the static UserPreferenceChanged handler added in Load; a static event would
		/// otherwise keep this control reachable after disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Microsoft.Win32.SystemEvents.UserPreferenceChanged -= 
				new Microsoft.Win32.UserPreferenceChangedEventHandler(this.OnUserPreferenceChanged);
			if(disposing && (components != null)) 
				components.Dispose();
			base.Dispose(disposing);
		}
        #endregion

        #region Designer generated code
        /// <summary>
        /// Image slots 0 to 22 in both designer image lists line up with each button's ImageIndex,
        /// so adding or reordering a button means updating both lists in the same order.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesignerSurface));
            this.mainToolBar = new System.Windows.Forms.ToolStrip();
            this.iconsCTX = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showLargeIconsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageListSmall = new System.Windows.Forms.ImageList(this.components);
            this.addCommandBarButton = new System.Windows.Forms.ToolStripButton();
            this.addMainMenuButton = new System.Windows.Forms.ToolStripButton();
            this.addContextMenuButton = new System.Windows.Forms.ToolStripButton();
            this.addExplorerCommandBarButton = new System.Windows.Forms.ToolStripButton();
            this.addExplorerMainMenuButton = new System.Windows.Forms.ToolStripButton();
            this.addInspectorCommandBarButton = new System.Windows.Forms.ToolStripButton();
            this.addInspectorMainMenuButton = new System.Windows.Forms.ToolStripButton();
            this.toolBarButton23 = new System.Windows.Forms.ToolStripSeparator();
            this.addBuiltInControlButton = new System.Windows.Forms.ToolStripButton();
            this.addKeyboardShortcutButton = new System.Windows.Forms.ToolStripButton();
            this.addOutlookShortcutButton = new System.Windows.Forms.ToolStripButton();
            this.toolBarButton24 = new System.Windows.Forms.ToolStripSeparator();
            this.addRibbonTabButton = new System.Windows.Forms.ToolStripButton();
            this.addRibbonCommandButton = new System.Windows.Forms.ToolStripButton();
            this.addRibbonQATButton = new System.Windows.Forms.ToolStripButton();
            this.addRibbonOfficeMenuButton = new System.Windows.Forms.ToolStripButton();
            this.addRibbonContextMenuButton = new System.Windows.Forms.ToolStripButton();
            this.addBackstageButton = new System.Windows.Forms.ToolStripButton();
            this.addSolutionModuleButton = new System.Windows.Forms.ToolStripButton();
            this.addExcelManagerButton = new System.Windows.Forms.ToolStripButton();
            this.addOutlookManagerButton = new System.Windows.Forms.ToolStripButton();
            this.addPPTManagerButton = new System.Windows.Forms.ToolStripButton();
            this.addWordManagerButton = new System.Windows.Forms.ToolStripButton();
            this.addEventButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.eventsMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addMicrosoftAccessEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftExcelEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftFrontPageEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftInfoPathEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftMapPointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftOutlookEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftPowerPointEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftProjectEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftPublisherEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftVisioEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftWordEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftOneNoteEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolBarButton25 = new System.Windows.Forms.ToolStripSeparator();
            this.helpButton = new System.Windows.Forms.ToolStripButton();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.imageListLarge = new System.Windows.Forms.ImageList(this.components);
            this.BottomLayout = new ObroVik.Design.BottomLayout();
            this.eventsMenuStrip_11 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addMicrosoftAccessEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftExcelEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftFrontPageEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftInfoPathEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftMapPointToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftOutlookEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftPowerPointEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftProjectEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftPublisherEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftWordEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftVisioEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.addMicrosoftOneNoteEventsToolStripMenuItem_11 = new System.Windows.Forms.ToolStripMenuItem();
            this.imageListLarge_11 = new System.Windows.Forms.ImageList(this.components);
            this.imageListSmall_11 = new System.Windows.Forms.ImageList(this.components);
            this.BottomUISplitter = new ObroVik.Design.BottomUISplitter();
            this.mainToolBar.SuspendLayout();
            this.iconsCTX.SuspendLayout();
            this.eventsMenuStrip.SuspendLayout();
            this.eventsMenuStrip_11.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainToolBar
            // 
            this.mainToolBar.ContextMenuStrip = this.iconsCTX;
            this.mainToolBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mainToolBar.ImageList = this.imageListSmall;
            this.mainToolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addCommandBarButton,
            this.addMainMenuButton,
            this.addContextMenuButton,
            this.addExplorerCommandBarButton,
            this.addExplorerMainMenuButton,
            this.addInspectorCommandBarButton,
            this.addInspectorMainMenuButton,
            this.toolBarButton23,
            this.addBuiltInControlButton,
            this.addKeyboardShortcutButton,
            this.addOutlookShortcutButton,
            this.toolBarButton24,
            this.addRibbonTabButton,
            this.addRibbonCommandButton,
            this.addRibbonQATButton,
            this.addRibbonOfficeMenuButton,
            this.addRibbonContextMenuButton,
            this.addBackstageButton,
            this.addSolutionModuleButton,
            this.addExcelManagerButton,
            this.addOutlookManagerButton,
            this.addPPTManagerButton,
            this.addWordManagerButton,
            this.addEventButton,
            this.toolBarButton25,
            this.helpButton});
            this.mainToolBar.Location = new System.Drawing.Point(0, 2);
            this.mainToolBar.Name = "mainToolBar";
            this.mainToolBar.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.mainToolBar.Size = new System.Drawing.Size(913, 25);
            this.mainToolBar.TabIndex = 0;
            this.mainToolBar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mainToolBar_ItemClicked);
            // 
            // iconsCTX
            // 
            this.iconsCTX.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showLargeIconsMenuItem});
            this.iconsCTX.Name = "iconsCTX";
            this.iconsCTX.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.iconsCTX.Size = new System.Drawing.Size(164, 26);
            this.iconsCTX.Text = "Show large icons";
            // 
            // showLargeIconsMenuItem
            // 
            this.showLargeIconsMenuItem.Name = "showLargeIconsMenuItem";
            this.showLargeIconsMenuItem.Size = new System.Drawing.Size(163, 22);
            this.showLargeIconsMenuItem.Text = "Show large icons";
            this.showLargeIconsMenuItem.Click += new System.EventHandler(this.showLargeIconsMenuItem_Click);
            // 
            // imageListSmall
            // 
            this.imageListSmall.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListSmall.ImageStream")));
            this.imageListSmall.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListSmall.Images.SetKeyName(0, "CommandBar.ico");
            this.imageListSmall.Images.SetKeyName(1, "TadxMainMenu.ico");
            this.imageListSmall.Images.SetKeyName(2, "TadxContextMenu.ico");
            this.imageListSmall.Images.SetKeyName(3, "OlExplorerCommandBar.ico");
            this.imageListSmall.Images.SetKeyName(4, "TadxOLExplorerMainMenu.ico");
            this.imageListSmall.Images.SetKeyName(5, "OlInspectorCommandBar.ico");
            this.imageListSmall.Images.SetKeyName(6, "TadxOLInspectorMainMenu.ico");
            this.imageListSmall.Images.SetKeyName(7, "BuiltinControl.ico");
            this.imageListSmall.Images.SetKeyName(8, "Shortcut.ico");
            this.imageListSmall.Images.SetKeyName(9, "OlShortcutManager.ico");
            this.imageListSmall.Images.SetKeyName(10, "RibbonTab.ico");
            this.imageListSmall.Images.SetKeyName(11, "RibbonCommand.ico");
            this.imageListSmall.Images.SetKeyName(12, "RibbonQAT.ico");
            this.imageListSmall.Images.SetKeyName(13, "RibbonOfficeMenu.ico");
            this.imageListSmall.Images.SetKeyName(14, "RibbonContextMenu.ico");
            this.imageListSmall.Images.SetKeyName(15, "BackstageView.ico");
            this.imageListSmall.Images.SetKeyName(16, "OBDELIXSolutionModule.ico");
            this.imageListSmall.Images.SetKeyName(17, "OBDELIXExcelTaskPanesManager16.ico");
            this.imageListSmall.Images.SetKeyName(18, "OBDELIXOlFormsManager16.ico");
            this.imageListSmall.Images.SetKeyName(19, "OBDELIXPowerPointTaskPanesManager16.ico");
            this.imageListSmall.Images.SetKeyName(20, "OBDELIXWordTaskPanesManager16.ico");
            this.imageListSmall.Images.SetKeyName(21, "Events_small.ico");
            this.imageListSmall.Images.SetKeyName(22, "help_panel_16.ico");
            // 
            // addCommandBarButton
            // 
            this.addCommandBarButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addCommandBarButton.ImageIndex = 0;
            this.addCommandBarButton.Name = "addCommandBarButton";
            this.addCommandBarButton.Size = new System.Drawing.Size(23, 22);
            this.addCommandBarButton.Tag = "";
            this.addCommandBarButton.ToolTipText = "OBDELIXCommandBar\r\nAllows adding custom controls to \r\na custom or built-in command bar" +
    " \r\nin one or more Office applications.";
            // 
            // addMainMenuButton
            // 
            this.addMainMenuButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addMainMenuButton.ImageIndex = 1;
            this.addMainMenuButton.Name = "addMainMenuButton";
            this.addMainMenuButton.Size = new System.Drawing.Size(23, 22);
            this.addMainMenuButton.Tag = "";
            this.addMainMenuButton.ToolTipText = "OBDELIXMainMenu\r\nAllows adding custom items to the \r\nspecified main menu of the specifi" +
    "ed\r\npre-Ribbon Office application.";
            // 
            // addContextMenuButton
            // 
            this.addContextMenuButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addContextMenuButton.ImageIndex = 2;
            this.addContextMenuButton.Name = "addContextMenuButton";
            this.addContextMenuButton.Size = new System.Drawing.Size(23, 22);
            this.addContextMenuButton.Tag = "";
            this.addContextMenuButton.ToolTipText = resources.GetString("addContextMenuButton.ToolTipText");
            // 
            // addExplorerCommandBarButton
            // 
            this.addExplorerCommandBarButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addExplorerCommandBarButton.ImageIndex = 3;
            this.addExplorerCommandBarButton.Name = "addExplorerCommandBarButton";
            this.addExplorerCommandBarButton.Size = new System.Drawing.Size(23, 22);
            this.addExplorerCommandBarButton.Tag = "";
            this.addExplorerCommandBarButton.ToolTipText = "OBDELIXOlExplorerCommandBar\r\nCreates a custom command bar or connects\r\nto a command ba" +
    "r existing in an Explorer\r\nwindow of a pre-Ribbon Outlook.";
            // 
            // addExplorerMainMenuButton
            // 
            this.addExplorerMainMenuButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addExplorerMainMenuButton.ImageIndex = 4;
            this.addExplorerMainMenuButton.Name = "addExplorerMainMenuButton";
            this.addExplorerMainMenuButton.Size = new System.Drawing.Size(23, 22);
            this.addExplorerMainMenuButton.Tag = "";
            this.addExplorerMainMenuButton.ToolTipText = "OBDELIXOlExplorerMainMenu\r\nAllows adding custom items to \r\nthe main menu in Explorer win" +
    "dows \r\nof a pre-Ribbon Outlook version.";
            // 
            // addInspectorCommandBarButton
            // 
            this.addInspectorCommandBarButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addInspectorCommandBarButton.ImageIndex = 5;
            this.addInspectorCommandBarButton.Name = "addInspectorCommandBarButton";
            this.addInspectorCommandBarButton.Size = new System.Drawing.Size(23, 22);
            this.addInspectorCommandBarButton.Tag = "";
            this.addInspectorCommandBarButton.ToolTipText = "OBDELIXOlInspectorCommandBar\r\nCreates a custom or connects to an\r\nexisting command bar " +
    "in Inspector \r\nwindows of a pre-Ribbon Outlook version.";
            // 
            // addInspectorMainMenuButton
            // 
            this.addInspectorMainMenuButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addInspectorMainMenuButton.ImageIndex = 6;
            this.addInspectorMainMenuButton.Name = "addInspectorMainMenuButton";
            this.addInspectorMainMenuButton.Size = new System.Drawing.Size(23, 22);
            this.addInspectorMainMenuButton.Tag = "";
            this.addInspectorMainMenuButton.ToolTipText = "OBDELIXOlInspectorMainMenu\r\nAllows adding custom items to the main menu \r\nin Inspector " +
    "windows of a pre-Ribbon Outlook version.";
            // 
            // toolBarButton23
            // 
            this.toolBarButton23.Name = "toolBarButton23";
            this.toolBarButton23.Size = new System.Drawing.Size(6, 25);
            // 
            // addBuiltInControlButton
            // 
            this.addBuiltInControlButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addBuiltInControlButton.ImageIndex = 7;
            this.addBuiltInControlButton.Name = "addBuiltInControlButton";
            this.addBuiltInControlButton.Size = new System.Drawing.Size(23, 22);
            this.addBuiltInControlButton.Tag = "";
            this.addBuiltInControlButton.ToolTipText = "OBDELIXBuiltInControl\r\nAllows intercepting events of the\r\nspecified built-in command bar" +
    " control.";
            // 
            // addKeyboardShortcutButton
            // 
            this.addKeyboardShortcutButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addKeyboardShortcutButton.ImageIndex = 8;
            this.addKeyboardShortcutButton.Name = "addKeyboardShortcutButton";
            this.addKeyboardShortcutButton.Size = new System.Drawing.Size(23, 22);
            this.addKeyboardShortcutButton.Tag = "";
            this.addKeyboardShortcutButton.ToolTipText = "OBDELIXKeyboardShortcut\r\nAllows intercepting the specified \r\nkeyboard shortcut.";
            // 
            // addOutlookShortcutButton
            // 
            this.addOutlookShortcutButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addOutlookShortcutButton.ImageIndex = 9;
            this.addOutlookShortcutButton.Name = "addOutlookShortcutButton";
            this.addOutlookShortcutButton.Size = new System.Drawing.Size(23, 22);
            this.addOutlookShortcutButton.Tag = "";
            this.addOutlookShortcutButton.ToolTipText = "OBDELIXOlBarShortcutManager\r\nAllows adding custom groups to \r\nthe Shortcut area on the O" +
    "utlook Bar.";
            // 
            // toolBarButton24
            // 
            this.toolBarButton24.Name = "toolBarButton24";
            this.toolBarButton24.Size = new System.Drawing.Size(6, 25);
            // 
            // addRibbonTabButton
            // 
            this.addRibbonTabButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addRibbonTabButton.ImageIndex = 10;
            this.addRibbonTabButton.Name = "addRibbonTabButton";
            this.addRibbonTabButton.Size = new System.Drawing.Size(23, 22);
            this.addRibbonTabButton.Tag = "";
            this.addRibbonTabButton.ToolTipText = "OBDELIXRibbonTab\r\nAllows adding custom and built-in Ribbon \r\ncontrols to a custom or bu" +
    "ilt-in Ribbon tab.";
            // 
            // addRibbonCommandButton
            // 
            this.addRibbonCommandButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addRibbonCommandButton.ImageIndex = 11;
            this.addRibbonCommandButton.Name = "addRibbonCommandButton";
            this.addRibbonCommandButton.Size = new System.Drawing.Size(23, 22);
            this.addRibbonCommandButton.Tag = "";
            this.addRibbonCommandButton.ToolTipText = "OBDELIXRibbonCommand\r\nAllows disabling the specified built-in \r\nRibbon control and/or in" +
    "tercepting its action.";
            // 
            // addRibbonQATButton
            // 
            this.addRibbonQATButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addRibbonQATButton.ImageIndex = 12;
            this.addRibbonQATButton.Name = "addRibbonQATButton";
            this.addRibbonQATButton.Size = new System.Drawing.Size(23, 22);
            this.addRibbonQATButton.Tag = "";
            this.addRibbonQATButton.ToolTipText = "OBDELIXRibbonQuickAccessToolbar\r\nAllows creating custom Ribbon controls on the \r\nQuick A" +
    "ccess Toolbar (QAT). This requires setting the\r\nStartFromScratch property of the" +
    " add-in module.";
            // 
            // addRibbonOfficeMenuButton
            // 
            this.addRibbonOfficeMenuButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addRibbonOfficeMenuButton.ImageIndex = 13;
            this.addRibbonOfficeMenuButton.Name = "addRibbonOfficeMenuButton";
            this.addRibbonOfficeMenuButton.Size = new System.Drawing.Size(23, 22);
            this.addRibbonOfficeMenuButton.Tag = "";
            this.addRibbonOfficeMenuButton.ToolTipText = "OBDELIXRibbonOfficeMenu\r\nAllows creating custom Ribbon controls \r\nin the Ribbon Office " +
    "Menu in Office 2007.";
            // 
            // addRibbonContextMenuButton
            // 
            this.addRibbonContextMenuButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addRibbonContextMenuButton.ImageIndex = 14;
            this.addRibbonContextMenuButton.Name = "addRibbonContextMenuButton";
            this.addRibbonContextMenuButton.Size = new System.Drawing.Size(23, 22);
            this.addRibbonContextMenuButton.Tag = "";
            this.addRibbonContextMenuButton.ToolTipText = "OBDELIXRibbonContextMenu\r\nAllows adding custom controls to specified \r\ncontext menu(s) in" +
    " Office 2010 and above.";
            // 
            // addBackstageButton
            // 
            this.addBackstageButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addBackstageButton.ImageIndex = 15;
            this.addBackstageButton.Name = "addBackstageButton";
            this.addBackstageButton.Size = new System.Drawing.Size(23, 22);
            this.addBackstageButton.ToolTipText = "OBDELIXBackstageView\r\nAllows adding custom controls to the \r\nBackStageView in Office 20" +
    "10 and above.";
            // 
            // addSolutionModuleButton
            // 
            this.addSolutionModuleButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addSolutionModuleButton.ImageIndex = 16;
            this.addSolutionModuleButton.Name = "addSolutionModuleButton";
            this.addSolutionModuleButton.Size = new System.Drawing.Size(23, 22);
            this.addSolutionModuleButton.Tag = "";
            this.addSolutionModuleButton.ToolTipText = "ADXOLSolutionModule\r\nCreates a Solution Module in Outlook 2010 and above.";
            // 
            // addExcelManagerButton
            // 
            this.addExcelManagerButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addExcelManagerButton.ImageIndex = 17;
            this.addExcelManagerButton.Name = "addExcelManagerButton";
            this.addExcelManagerButton.Size = new System.Drawing.Size(23, 22);
            this.addExcelManagerButton.Tag = "";
            this.addExcelManagerButton.ToolTipText = "OBDELIXExcelTaskPanesManager\r\nEnables the developer to create Advanced \r\nPanes for Excel" +
    " 2000 and above.";
            // 
            // addOutlookManagerButton
            // 
            this.addOutlookManagerButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addOutlookManagerButton.ImageIndex = 18;
            this.addOutlookManagerButton.Name = "addOutlookManagerButton";
            this.addOutlookManagerButton.Size = new System.Drawing.Size(23, 22);
            this.addOutlookManagerButton.Tag = "";
            this.addOutlookManagerButton.ToolTipText = "OBDELIXOlFormsManager\r\nEnables the developer to create Advanced \r\nForm and View Regions" +
    " for Outlook 2000 and above.";
            // 
            // addPPTManagerButton
            // 
            this.addPPTManagerButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addPPTManagerButton.ImageIndex = 19;
            this.addPPTManagerButton.Name = "addPPTManagerButton";
            this.addPPTManagerButton.Size = new System.Drawing.Size(23, 22);
            this.addPPTManagerButton.Tag = "";
            this.addPPTManagerButton.ToolTipText = "OBDELIXPowerPointTaskPanesManager\r\nEnables the developer to create Advanced \r\nPanes for P" +
    "owerPoint 2000 and above.";
            // 
            // addWordManagerButton
            // 
            this.addWordManagerButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addWordManagerButton.ImageIndex = 20;
            this.addWordManagerButton.Name = "addWordManagerButton";
            this.addWordManagerButton.Size = new System.Drawing.Size(23, 22);
            this.addWordManagerButton.Tag = "";
            this.addWordManagerButton.ToolTipText = "OBDELIXWordTaskPanesManager\r\nEnables the developer to create Advanced \r\nPanes for Word 2" +
    "000 and above.";
            // 
            // addEventButton
            // 
            this.addEventButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addEventButton.DropDown = this.eventsMenuStrip;
            this.addEventButton.ImageIndex = 21;
            this.addEventButton.Name = "addEventButton";
            this.addEventButton.Size = new System.Drawing.Size(29, 22);
            this.addEventButton.ToolTipText = "Application-level events\r\nEnables the developer to intercept \r\napplication-level ev" +
    "ents for the Office application chosen.";
            // 
            // eventsMenuStrip
            // 
            this.eventsMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addMicrosoftAccessEventsToolStripMenuItem,
            this.addMicrosoftExcelEventsToolStripMenuItem,
            this.addMicrosoftFrontPageEventsToolStripMenuItem,
            this.addMicrosoftInfoPathEventsToolStripMenuItem,
            this.addMicrosoftMapPointToolStripMenuItem,
            this.addMicrosoftOutlookEventsToolStripMenuItem,
            this.addMicrosoftPowerPointEventsToolStripMenuItem,
            this.addMicrosoftProjectEventsToolStripMenuItem,
            this.addMicrosoftPublisherEventsToolStripMenuItem,
            this.addMicrosoftVisioEventsToolStripMenuItem,
            this.addMicrosoftWordEventsToolStripMenuItem,
            this.addMicrosoftOneNoteEventsToolStripMenuItem});
            this.eventsMenuStrip.Name = "eventsMenuStrip";
            this.eventsMenuStrip.Size = new System.Drawing.Size(227, 268);
            this.eventsMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.eventsMenuStrip_Opening);
            // 
            // addMicrosoftAccessEventsToolStripMenuItem
            // 
            this.addMicrosoftAccessEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftAccessEventsToolStripMenuItem.Image")));
            this.addMicrosoftAccessEventsToolStripMenuItem.Name = "addMicrosoftAccessEventsToolStripMenuItem";
            this.addMicrosoftAccessEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftAccessEventsToolStripMenuItem.Tag = "Access";
            this.addMicrosoftAccessEventsToolStripMenuItem.Text = "Microsoft Access events";
            this.addMicrosoftAccessEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftExcelEventsToolStripMenuItem
            // 
            this.addMicrosoftExcelEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftExcelEventsToolStripMenuItem.Image")));
            this.addMicrosoftExcelEventsToolStripMenuItem.Name = "addMicrosoftExcelEventsToolStripMenuItem";
            this.addMicrosoftExcelEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftExcelEventsToolStripMenuItem.Tag = "Excel";
            this.addMicrosoftExcelEventsToolStripMenuItem.Text = "Microsoft Excel events";
            this.addMicrosoftExcelEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftFrontPageEventsToolStripMenuItem
            // 
            this.addMicrosoftFrontPageEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftFrontPageEventsToolStripMenuItem.Image")));
            this.addMicrosoftFrontPageEventsToolStripMenuItem.Name = "addMicrosoftFrontPageEventsToolStripMenuItem";
            this.addMicrosoftFrontPageEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftFrontPageEventsToolStripMenuItem.Tag = "FrontPage";
            this.addMicrosoftFrontPageEventsToolStripMenuItem.Text = "Microsoft FrontPage events";
            this.addMicrosoftFrontPageEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftInfoPathEventsToolStripMenuItem
            // 
            this.addMicrosoftInfoPathEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftInfoPathEventsToolStripMenuItem.Image")));
            this.addMicrosoftInfoPathEventsToolStripMenuItem.Name = "addMicrosoftInfoPathEventsToolStripMenuItem";
            this.addMicrosoftInfoPathEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftInfoPathEventsToolStripMenuItem.Tag = "InfoPath";
            this.addMicrosoftInfoPathEventsToolStripMenuItem.Text = "Microsoft InfoPath events";
            this.addMicrosoftInfoPathEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftMapPointToolStripMenuItem
            // 
            this.addMicrosoftMapPointToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftMapPointToolStripMenuItem.Image")));
            this.addMicrosoftMapPointToolStripMenuItem.Name = "addMicrosoftMapPointToolStripMenuItem";
            this.addMicrosoftMapPointToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftMapPointToolStripMenuItem.Tag = "MapPoint";
            this.addMicrosoftMapPointToolStripMenuItem.Text = "Microsoft MapPoint events";
            this.addMicrosoftMapPointToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftOutlookEventsToolStripMenuItem
            // 
            this.addMicrosoftOutlookEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftOutlookEventsToolStripMenuItem.Image")));
            this.addMicrosoftOutlookEventsToolStripMenuItem.Name = "addMicrosoftOutlookEventsToolStripMenuItem";
            this.addMicrosoftOutlookEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftOutlookEventsToolStripMenuItem.Tag = "Outlook";
            this.addMicrosoftOutlookEventsToolStripMenuItem.Text = "Microsoft Outlook events";
            this.addMicrosoftOutlookEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftPowerPointEventsToolStripMenuItem
            // 
            this.addMicrosoftPowerPointEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftPowerPointEventsToolStripMenuItem.Image")));
            this.addMicrosoftPowerPointEventsToolStripMenuItem.Name = "addMicrosoftPowerPointEventsToolStripMenuItem";
            this.addMicrosoftPowerPointEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftPowerPointEventsToolStripMenuItem.Tag = "PowerPoint";
            this.addMicrosoftPowerPointEventsToolStripMenuItem.Text = "Microsoft PowerPoint events";
            this.addMicrosoftPowerPointEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftProjectEventsToolStripMenuItem
            // 
            this.addMicrosoftProjectEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftProjectEventsToolStripMenuItem.Image")));
            this.addMicrosoftProjectEventsToolStripMenuItem.Name = "addMicrosoftProjectEventsToolStripMenuItem";
            this.addMicrosoftProjectEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftProjectEventsToolStripMenuItem.Tag = "Project";
            this.addMicrosoftProjectEventsToolStripMenuItem.Text = "Microsoft Project events";
            this.addMicrosoftProjectEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftPublisherEventsToolStripMenuItem
            // 
            this.addMicrosoftPublisherEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftPublisherEventsToolStripMenuItem.Image")));
            this.addMicrosoftPublisherEventsToolStripMenuItem.Name = "addMicrosoftPublisherEventsToolStripMenuItem";
            this.addMicrosoftPublisherEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftPublisherEventsToolStripMenuItem.Tag = "Publisher";
            this.addMicrosoftPublisherEventsToolStripMenuItem.Text = "Microsoft Publisher events";
            this.addMicrosoftPublisherEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftVisioEventsToolStripMenuItem
            // 
            this.addMicrosoftVisioEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftVisioEventsToolStripMenuItem.Image")));
            this.addMicrosoftVisioEventsToolStripMenuItem.Name = "addMicrosoftVisioEventsToolStripMenuItem";
            this.addMicrosoftVisioEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftVisioEventsToolStripMenuItem.Tag = "Visio";
            this.addMicrosoftVisioEventsToolStripMenuItem.Text = "Microsoft Visio events";
            this.addMicrosoftVisioEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftWordEventsToolStripMenuItem
            // 
            this.addMicrosoftWordEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftWordEventsToolStripMenuItem.Image")));
            this.addMicrosoftWordEventsToolStripMenuItem.Name = "addMicrosoftWordEventsToolStripMenuItem";
            this.addMicrosoftWordEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftWordEventsToolStripMenuItem.Tag = "Word";
            this.addMicrosoftWordEventsToolStripMenuItem.Text = "Microsoft Word events";
            this.addMicrosoftWordEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftOneNoteEventsToolStripMenuItem
            // 
            this.addMicrosoftOneNoteEventsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftOneNoteEventsToolStripMenuItem.Image")));
            this.addMicrosoftOneNoteEventsToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.addMicrosoftOneNoteEventsToolStripMenuItem.Name = "addMicrosoftOneNoteEventsToolStripMenuItem";
            this.addMicrosoftOneNoteEventsToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftOneNoteEventsToolStripMenuItem.Tag = "OneNote";
            this.addMicrosoftOneNoteEventsToolStripMenuItem.Text = "Microsoft OneNote events";
            this.addMicrosoftOneNoteEventsToolStripMenuItem.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // toolBarButton25
            // 
            this.toolBarButton25.Name = "toolBarButton25";
            this.toolBarButton25.Size = new System.Drawing.Size(6, 25);
            // 
            // helpButton
            // 
            this.helpButton.Checked = true;
            this.helpButton.CheckOnClick = true;
            this.helpButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.helpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.helpButton.ImageIndex = 22;
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(23, 22);
            this.helpButton.ToolTipText = "Help panel";
            this.helpButton.CheckedChanged += new System.EventHandler(this.helpButton_CheckedChanged);
            // 
            // splitter1
            // 
            this.splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Enabled = false;
            this.splitter1.Location = new System.Drawing.Point(0, 27);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(913, 1);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // splitter2
            // 
            this.splitter2.BackColor = System.Drawing.SystemColors.ControlDark;
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter2.Enabled = false;
            this.splitter2.Location = new System.Drawing.Point(0, 1);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(913, 1);
            this.splitter2.TabIndex = 1;
            this.splitter2.TabStop = false;
            // 
            // imageListLarge
            // 
            this.imageListLarge.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListLarge.ImageStream")));
            this.imageListLarge.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListLarge.Images.SetKeyName(0, "CommandBar.bmp");
            this.imageListLarge.Images.SetKeyName(1, "MainMenu.bmp");
            this.imageListLarge.Images.SetKeyName(2, "ContextMenu.bmp");
            this.imageListLarge.Images.SetKeyName(3, "OlExplorerCommandBar.bmp");
            this.imageListLarge.Images.SetKeyName(4, "OlExplorerMainMenu.bmp");
            this.imageListLarge.Images.SetKeyName(5, "OlInspectorCommandBar.bmp");
            this.imageListLarge.Images.SetKeyName(6, "OlInspectorMainMenu.bmp");
            this.imageListLarge.Images.SetKeyName(7, "BuiltinControl.bmp");
            this.imageListLarge.Images.SetKeyName(8, "Shortcut.bmp");
            this.imageListLarge.Images.SetKeyName(9, "OlShortcutManager.bmp");
            this.imageListLarge.Images.SetKeyName(10, "RibbonTabToolButton_large.ico");
            this.imageListLarge.Images.SetKeyName(11, "RibbonCommand.ico");
            this.imageListLarge.Images.SetKeyName(12, "RibbonQAT.bmp");
            this.imageListLarge.Images.SetKeyName(13, "RibbonOfficeMenu.bmp");
            this.imageListLarge.Images.SetKeyName(14, "RibbonContextMenu.bmp");
            this.imageListLarge.Images.SetKeyName(15, "BackstageView_1.ico");
            this.imageListLarge.Images.SetKeyName(16, "OBDELIXSolutionModule.bmp");
            this.imageListLarge.Images.SetKeyName(17, "OBDELIXExcelTaskPanesManager_1.ico");
            this.imageListLarge.Images.SetKeyName(18, "OBDELIXOlFormsManager_1.ico");
            this.imageListLarge.Images.SetKeyName(19, "OBDELIXPowerPointTaskPanesManager_1.ico");
            this.imageListLarge.Images.SetKeyName(20, "OBDELIXWordTaskPanesManager_1.ico");
            this.imageListLarge.Images.SetKeyName(21, "Events_large.ico");
            this.imageListLarge.Images.SetKeyName(22, "help_panel_32.ico");
            // 
            // BottomLayout
            // 
            this.BottomLayout.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomLayout.Location = new System.Drawing.Point(0, 101);
            this.BottomLayout.Margin = new System.Windows.Forms.Padding(4);
            this.BottomLayout.Name = "BottomLayout";
            this.BottomLayout.Size = new System.Drawing.Size(913, 50);
            this.BottomLayout.TabIndex = 2;
            // 
            // eventsMenuStrip_11
            // 
            this.eventsMenuStrip_11.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addMicrosoftAccessEventsToolStripMenuItem_11,
            this.addMicrosoftExcelEventsToolStripMenuItem_11,
            this.addMicrosoftFrontPageEventsToolStripMenuItem_11,
            this.addMicrosoftInfoPathEventsToolStripMenuItem_11,
            this.addMicrosoftMapPointToolStripMenuItem_11,
            this.addMicrosoftOutlookEventsToolStripMenuItem_11,
            this.addMicrosoftPowerPointEventsToolStripMenuItem_11,
            this.addMicrosoftProjectEventsToolStripMenuItem_11,
            this.addMicrosoftPublisherEventsToolStripMenuItem_11,
            this.addMicrosoftVisioEventsToolStripMenuItem_11,
            this.addMicrosoftWordEventsToolStripMenuItem_11,
            this.addMicrosoftOneNoteEventsToolStripMenuItem_11});
            this.eventsMenuStrip_11.Name = "eventsMenuStrip";
            this.eventsMenuStrip_11.Size = new System.Drawing.Size(227, 290);
            this.eventsMenuStrip_11.Opening += new System.ComponentModel.CancelEventHandler(this.eventsMenuStrip_Opening);
            // 
            // addMicrosoftAccessEventsToolStripMenuItem_11
            // 
            this.addMicrosoftAccessEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftAccessEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftAccessEventsToolStripMenuItem_11.Name = "addMicrosoftAccessEventsToolStripMenuItem_11";
            this.addMicrosoftAccessEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftAccessEventsToolStripMenuItem_11.Tag = "Access";
            this.addMicrosoftAccessEventsToolStripMenuItem_11.Text = "Microsoft Access events";
            this.addMicrosoftAccessEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftExcelEventsToolStripMenuItem_11
            // 
            this.addMicrosoftExcelEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftExcelEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftExcelEventsToolStripMenuItem_11.Name = "addMicrosoftExcelEventsToolStripMenuItem_11";
            this.addMicrosoftExcelEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftExcelEventsToolStripMenuItem_11.Tag = "Excel";
            this.addMicrosoftExcelEventsToolStripMenuItem_11.Text = "Microsoft Excel events";
            this.addMicrosoftExcelEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftFrontPageEventsToolStripMenuItem_11
            // 
            this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftFrontPageEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Name = "addMicrosoftFrontPageEventsToolStripMenuItem_11";
            this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Tag = "FrontPage";
            this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Text = "Microsoft FrontPage events";
            this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftInfoPathEventsToolStripMenuItem_11
            // 
            this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftInfoPathEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Name = "addMicrosoftInfoPathEventsToolStripMenuItem_11";
            this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Tag = "InfoPath";
            this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Text = "Microsoft InfoPath events";
            this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftMapPointToolStripMenuItem_11
            // 
            this.addMicrosoftMapPointToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftMapPointToolStripMenuItem_11.Image")));
            this.addMicrosoftMapPointToolStripMenuItem_11.Name = "addMicrosoftMapPointToolStripMenuItem_11";
            this.addMicrosoftMapPointToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftMapPointToolStripMenuItem_11.Tag = "MapPoint";
            this.addMicrosoftMapPointToolStripMenuItem_11.Text = "Microsoft MapPoint events";
            this.addMicrosoftMapPointToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftOutlookEventsToolStripMenuItem_11
            // 
            this.addMicrosoftOutlookEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftOutlookEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftOutlookEventsToolStripMenuItem_11.Name = "addMicrosoftOutlookEventsToolStripMenuItem_11";
            this.addMicrosoftOutlookEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftOutlookEventsToolStripMenuItem_11.Tag = "Outlook";
            this.addMicrosoftOutlookEventsToolStripMenuItem_11.Text = "Microsoft Outlook events";
            this.addMicrosoftOutlookEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftPowerPointEventsToolStripMenuItem_11
            // 
            this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftPowerPointEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Name = "addMicrosoftPowerPointEventsToolStripMenuItem_11";
            this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Tag = "PowerPoint";
            this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Text = "Microsoft PowerPoint events";
            this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftProjectEventsToolStripMenuItem_11
            // 
            this.addMicrosoftProjectEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftProjectEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftProjectEventsToolStripMenuItem_11.Name = "addMicrosoftProjectEventsToolStripMenuItem_11";
            this.addMicrosoftProjectEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftProjectEventsToolStripMenuItem_11.Tag = "Project";
            this.addMicrosoftProjectEventsToolStripMenuItem_11.Text = "Microsoft Project events";
            this.addMicrosoftProjectEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftPublisherEventsToolStripMenuItem_11
            // 
            this.addMicrosoftPublisherEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftPublisherEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftPublisherEventsToolStripMenuItem_11.Name = "addMicrosoftPublisherEventsToolStripMenuItem_11";
            this.addMicrosoftPublisherEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftPublisherEventsToolStripMenuItem_11.Tag = "Publisher";
            this.addMicrosoftPublisherEventsToolStripMenuItem_11.Text = "Microsoft Publisher events";
            this.addMicrosoftPublisherEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftWordEventsToolStripMenuItem_11
            // 
            this.addMicrosoftWordEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftWordEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftWordEventsToolStripMenuItem_11.Name = "addMicrosoftWordEventsToolStripMenuItem_11";
            this.addMicrosoftWordEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftWordEventsToolStripMenuItem_11.Tag = "Word";
            this.addMicrosoftWordEventsToolStripMenuItem_11.Text = "Microsoft Word events";
            this.addMicrosoftWordEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftVisioEventsToolStripMenuItem_11
            // 
            this.addMicrosoftVisioEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftVisioEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftVisioEventsToolStripMenuItem_11.Name = "addMicrosoftVisioEventsToolStripMenuItem_11";
            this.addMicrosoftVisioEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftVisioEventsToolStripMenuItem_11.Tag = "Visio";
            this.addMicrosoftVisioEventsToolStripMenuItem_11.Text = "Microsoft Visio events";
            this.addMicrosoftVisioEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // addMicrosoftOneNoteEventsToolStripMenuItem_11
            // 
            this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Image = ((System.Drawing.Image)(resources.GetObject("addMicrosoftOneNoteEventsToolStripMenuItem_11.Image")));
            this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Name = "addMicrosoftOneNoteEventsToolStripMenuItem_11";
            this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Size = new System.Drawing.Size(226, 22);
            this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Tag = "OneNote";
            this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Text = "Microsoft OneNote events";
            this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Click += new System.EventHandler(this.eventsMenuStripItem_click);
            // 
            // imageListLarge_11
            // 
            this.imageListLarge_11.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListLarge_11.ImageStream")));
            this.imageListLarge_11.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListLarge_11.Images.SetKeyName(0, "CommandBar-11.ico");
            this.imageListLarge_11.Images.SetKeyName(1, "MainMenu-11.ico");
            this.imageListLarge_11.Images.SetKeyName(2, "ContextMenu-11.ico");
            this.imageListLarge_11.Images.SetKeyName(3, "OlExplorerCommandBar-11.ico");
            this.imageListLarge_11.Images.SetKeyName(4, "OlExplorerMainMenu-11.ico");
            this.imageListLarge_11.Images.SetKeyName(5, "OlInspectorCommandBar-11.ico");
            this.imageListLarge_11.Images.SetKeyName(6, "OlInspectorMainMenu-11.ico");
            this.imageListLarge_11.Images.SetKeyName(7, "BuiltinControl-11.ico");
            this.imageListLarge_11.Images.SetKeyName(8, "Shortcut-11.ico");
            this.imageListLarge_11.Images.SetKeyName(9, "OlShortcutManager-11.ico");
            this.imageListLarge_11.Images.SetKeyName(10, "RibbonTab-11.ico");
            this.imageListLarge_11.Images.SetKeyName(11, "RibbonCommand-11.ico");
            this.imageListLarge_11.Images.SetKeyName(12, "RibbonQAT-11.ico");
            this.imageListLarge_11.Images.SetKeyName(13, "RibbonOfficeMenu-11.ico");
            this.imageListLarge_11.Images.SetKeyName(14, "RibbonContextMenu-11.ico");
            this.imageListLarge_11.Images.SetKeyName(15, "BackstageView-11.ico");
            this.imageListLarge_11.Images.SetKeyName(16, "OBDELIXSolutionModule-11.ico");
            this.imageListLarge_11.Images.SetKeyName(17, "OBDELIXExcelTaskPanesManager-11.ico");
            this.imageListLarge_11.Images.SetKeyName(18, "OBDELIXOlFormsManager-11.ico");
            this.imageListLarge_11.Images.SetKeyName(19, "OBDELIXPowerPointTaskPanesManager-11.ico");
            this.imageListLarge_11.Images.SetKeyName(20, "OBDELIXWordTaskPanesManager-11.ico");
            this.imageListLarge_11.Images.SetKeyName(21, "Events_large-11.ico");
            this.imageListLarge_11.Images.SetKeyName(22, "help_panel_32x32-11.ico");
            // 
            // imageListSmall_11
            // 
            this.imageListSmall_11.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListSmall_11.ImageStream")));
            this.imageListSmall_11.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListSmall_11.Images.SetKeyName(0, "CommandBar-11.ico");
            this.imageListSmall_11.Images.SetKeyName(1, "MainMenu-11.ico");
            this.imageListSmall_11.Images.SetKeyName(2, "ContextMenu-11.ico");
            this.imageListSmall_11.Images.SetKeyName(3, "OlExplorerCommandBar-11.ico");
            this.imageListSmall_11.Images.SetKeyName(4, "OlExplorerMainMenu-11.ico");
            this.imageListSmall_11.Images.SetKeyName(5, "OlInspectorCommandBar-11.ico");
            this.imageListSmall_11.Images.SetKeyName(6, "OlInspectorMainMenu-11.ico");
            this.imageListSmall_11.Images.SetKeyName(7, "BuiltinControl-11.ico");
            this.imageListSmall_11.Images.SetKeyName(8, "Shortcut-11.ico");
            this.imageListSmall_11.Images.SetKeyName(9, "OlShortcutManager-11.ico");
            this.imageListSmall_11.Images.SetKeyName(10, "RibbonTab-11.ico");
            this.imageListSmall_11.Images.SetKeyName(11, "RibbonCommand-11.ico");
            this.imageListSmall_11.Images.SetKeyName(12, "RibbonQAT-11.ico");
            this.imageListSmall_11.Images.SetKeyName(13, "RibbonOfficeMenu-11.ico");
            this.imageListSmall_11.Images.SetKeyName(14, "RibbonContextMenu-11.ico");
            this.imageListSmall_11.Images.SetKeyName(15, "BackstageView-11.ico");
            this.imageListSmall_11.Images.SetKeyName(16, "OBDELIXSolutionModule-11.ico");
            this.imageListSmall_11.Images.SetKeyName(17, "OBDELIXExcelTaskPanesManager-11.ico");
            this.imageListSmall_11.Images.SetKeyName(18, "OBDELIXOlFormsManager-11.ico");
            this.imageListSmall_11.Images.SetKeyName(19, "OBDELIXPowerPointTaskPanesManager-11.ico");
            this.imageListSmall_11.Images.SetKeyName(20, "OBDELIXWordTaskPanesManager-11.ico");
            this.imageListSmall_11.Images.SetKeyName(21, "Events_small-11.ico");
            this.imageListSmall_11.Images.SetKeyName(22, "help_panel_16x16-11.ico");
            // 
            // BottomUISplitter
            // 
            this.BottomUISplitter.BackColor = System.Drawing.SystemColors.ControlDark;
            this.BottomUISplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomUISplitter.Location = new System.Drawing.Point(0, 96);
            this.BottomUISplitter.Name = "BottomUISplitter";
            this.BottomUISplitter.Size = new System.Drawing.Size(913, 5);
            this.BottomUISplitter.TabIndex = 3;
            this.BottomUISplitter.TabStop = false;
            // 
            // DesignerSurface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.BottomUISplitter);
            this.Controls.Add(this.BottomLayout);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.mainToolBar);
            this.Controls.Add(this.splitter2);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "DesignerSurface";
            this.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.Size = new System.Drawing.Size(913, 151);
            this.Load += new System.EventHandler(this.DesignerSurface_Load);
            this.ClientSizeChanged += new System.EventHandler(this.DesignerSurface_ClientSizeChanged);
            this.VisibleChanged += new System.EventHandler(this.DesignerSurface_VisibleChanged);
            this.mainToolBar.ResumeLayout(false);
            this.mainToolBar.PerformLayout();
            this.iconsCTX.ResumeLayout(false);
            this.eventsMenuStrip.ResumeLayout(false);
            this.eventsMenuStrip_11.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        #region public properties
		/// <summary>
		/// Read-only view of the version string passed to the constructor.
		/// </summary>
		public string DTEVersion
		{
			get{return dteVersion;}
		}

		public int MinBottomDesignerHeight
		{
			get{return minBottomDesignerHeight;}
		}

		/// <summary>
		/// The setter acts only on a real change: it stores the flag and runs command 297 through
		/// the root designer. RestoreSize uses it, so loading a stored flag that differs from the
		/// current one also issues that command.
		/// </summary>
		public bool IsAutoArrange
		{
			get
			{
				return autoArrange;
			}
			set
			{
				if (autoArrange != value)
				{
					autoArrange = value;
					ExecuteCommand(297);
				}
			}
		}
		
		/// <summary>
		/// Setting this changes helpButton.Checked, which raises helpButton_CheckedChanged. That
		/// handler resizes the bottom area and saves the layout.
		/// </summary>
		public bool IsHelpPanelVisible
		{
			get
			{
				return helpButton != null && helpButton.Checked;
			}
			set
			{
				if (helpButton != null)
					helpButton.Checked = value;
			}
		}
		#endregion
        #region private methods

        /// <summary>
        /// Returns the integer before the first dot, e.g. "11.0" gives 11. A non-numeric leading
        /// part or a null string throws inside the try, and the method falls back to 8.
        /// </summary>
        private int GetMajorDTEVersion()
        {
            try
            {
                string[] strArray = this.dteVersion.Split('.');
                if (strArray.Length != 0)
                    return Convert.ToInt32(strArray[0]);
            }
            catch (Exception)
            {
            }
            // The fallback 8 sends callers down the major-version-10-or-lower path, which uses the
            // designer-built image lists.
            return 8;
        }

		private void DesignerSurface_Load(object sender, System.EventArgs e)
		{
            // Versions up to 10 use the designer image lists and the first events menu. Higher
            // versions switch to the second menu and to images picked by screen DPI.
            if (GetMajorDTEVersion() <= 10)
            {
                this.activeImageListSmall = this.imageListSmall;
                this.activeImageListLarge = this.imageListLarge;
                this.addEventButton.DropDown = this.eventsMenuStrip;
                // The large-icons check state may already have been set by a RestoreSize that ran
                // before Load, so the list is chosen from it and not always the small one.
                if (this.showLargeIconsMenuItem.Checked)
                    this.mainToolBar.ImageList = this.activeImageListLarge;
                else
                    this.mainToolBar.ImageList = this.activeImageListSmall;
            }
            else
            {
                this.addEventButton.DropDown = this.eventsMenuStrip_11;

                InitializeDPIAwareComponents();
            }
			// splitter2 is only a top border line and is hidden once loading runs.
			this.splitter2.Visible = false;
			this.BottomUISplitter.MinSize = this.MinBottomDesignerHeight;
			this.BottomUISplitter.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.DesignerSurface_BottomUISplitterMoved);
			
			// MinExtra is the least space the splitter leaves above it. For example, 50 + toolbar
			// 25 + padding 1 + splitter1 1 + parent top margin 0 gives 77 pixels. This line reads
			// Parent.Margin, so the control must already have a parent.
			if (this.topPanelEnabled)
			    this.BottomUISplitter.MinExtra = this.MinBottomDesignerHeight + this.mainToolBar.Height + this.Padding.Top + this.splitter1.Height + this.Parent.Margin.Top;
			else
			    this.BottomUISplitter.MinExtra = this.MinBottomDesignerHeight + this.Padding.Top + this.Parent.Margin.Top;
			
			// Help-strip clicks run the root designer's help verbs, and help-panel visibility is
			// forwarded to it.
			BottomLayout.HelpToolStrip.ItemClicked += new ToolStripItemClickedEventHandler(this.HelpToolStrip_ItemClicked);
			BottomLayout.HelpPanel.VisibleChanged += new EventHandler(this.HelpPanel_VisibleChanged);
			// The version label is made to look like a link, and clicking it calls the root
			// designer's OnVerbAbout. Version.ToString(3) gives major.minor.build.
			BottomLayout.VersionLabel.IsLink = true;
			BottomLayout.VersionLabel.LinkColor = Color.FromKnownColor(KnownColor.DarkRed);
			BottomLayout.VersionLabel.Text = "Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3) + " Trial";
			BottomLayout.VersionLabel.Click += new EventHandler(this.VersionLabel_Click);
			
            // When the host supplies an IUIService, each strip gets its own renderer built from
            // the host's tool-window color table plus its border color. The help and main strips
            // also have rounded edges turned off.
            if (this.services != null)
            {
                using (ServiceProvider serviceProvider = new ServiceProvider(this.services))
                {
                    System.Windows.Forms.Design.IUIService service = serviceProvider.GetService(typeof(System.Windows.Forms.Design.IUIService)) as System.Windows.Forms.Design.IUIService;
                    if (service != null)
                    {
                        Color color = (Color)service.Styles["VsColorToolWindowBorder"];
                        ToolStripProfessionalRenderer styles = service.Styles["VsToolWindowRenderer"] as ToolStripProfessionalRenderer;
                        if (styles != null)
                        {
                            this.eventsMenuStrip.Renderer = (ToolStripRenderer)new ToolStripProfessionalRenderer((ProfessionalColorTable)new VSColorTable(styles.ColorTable, color));
                            this.iconsCTX.Renderer = (ToolStripRenderer)new ToolStripProfessionalRenderer((ProfessionalColorTable)new VSColorTable(styles.ColorTable, color));
                            ToolStripProfessionalRenderer professionalRenderer = new ToolStripProfessionalRenderer((ProfessionalColorTable)new VSColorTable(styles.ColorTable, color));
                            professionalRenderer.RoundedEdges = false;
                            this.BottomLayout.HelpToolStrip.Renderer = (ToolStripRenderer)professionalRenderer;
                            professionalRenderer = new ToolStripProfessionalRenderer((ProfessionalColorTable)new VSColorTable(styles.ColorTable, color));
                            professionalRenderer.RoundedEdges = false;
                            this.mainToolBar.Renderer = (ToolStripRenderer)professionalRenderer;
                        }
                    }
                }
            }

            // The four manager buttons and the events button are hidden first, so they stay hidden
            // when there is no root designer or it has no QueryCommandStatus method.
            this.mainToolBar.Items[this.mainToolBar.Items.IndexOf((ToolStripItem)this.addExcelManagerButton)].Visible = false;
			this.mainToolBar.Items[this.mainToolBar.Items.IndexOf((ToolStripItem)this.addOutlookManagerButton)].Visible = false;
			this.mainToolBar.Items[this.mainToolBar.Items.IndexOf((ToolStripItem)this.addPPTManagerButton)].Visible = false;
			this.mainToolBar.Items[this.mainToolBar.Items.IndexOf((ToolStripItem)this.addWordManagerButton)].Visible = false;
			this.mainToolBar.Items[this.mainToolBar.Items.IndexOf((ToolStripItem)this.addEventButton)].Visible = false;

			if (this.rootDesigner != null)
			{
				// QueryCommandStatus is found by name and called with uint command ids, and each
				// result, converted to bool, becomes one button's visibility. The ids 293 to 296
				// are the same ones the toolbar sends for these buttons.
				MethodInfo oQueryCommandStatus = this.rootDesigner.GetType().GetMethod("QueryCommandStatus");
				if (oQueryCommandStatus != null)
				{
					bool enabled = Convert.ToBoolean(oQueryCommandStatus.Invoke(this.rootDesigner, new object[] { 293U }));
					this.mainToolBar.Items[this.mainToolBar.Items.IndexOf((ToolStripItem)this.addExcelManagerButton)].Visible = enabled;
					bool enabled1 = Convert.ToBoolean(oQueryCommandStatus.Invoke(this.rootDesigner, new object[] { 294U }));
					this.mainToolBar.Items[this.mainToolBar.Items.IndexOf((ToolStripItem)this.addOutlookManagerButton)].Visible = enabled1;
					bool enabled2 = Convert.ToBoolean(oQueryCommandStatus.Invoke(this.rootDesigner, new object[] { 295U }));
					this.mainToolBar.Items[this.mainToolBar.Items.IndexOf((ToolStripItem)this.addPPTManagerButton)].Visible = enabled2;
					bool enabled3 = Convert.ToBoolean(oQueryCommandStatus.Invoke(this.rootDesigner, new object[] { 296U }));
					this.mainToolBar.Items[this.mainToolBar.Items.IndexOf((ToolStripItem)this.addWordManagerButton)].Visible = enabled3;

					bool enabled5 = Convert.ToBoolean(oQueryCommandStatus.Invoke(this.rootDesigner, new object[] { 819U }));
					this.mainToolBar.Items[this.mainToolBar.Items.IndexOf((ToolStripItem)this.addEventButton)].Visible = enabled5;

					// If any of the four manager buttons is visible, one separator is inserted
					// right before the first of them. The non-short-circuit OR only combines
					// results that have already been computed.
					if (enabled | enabled1 | enabled2 | enabled3)
					{
						ToolStripSeparator toolStripSeparator = new ToolStripSeparator();
						toolStripSeparator.AutoSize = true;
						this.mainToolBar.Items.Insert(this.mainToolBar.Items.IndexOf((ToolStripItem)this.addExcelManagerButton), toolStripSeparator);
					}
					// The events button gets its own leading separator only when it is shown.
					if (enabled5)
					{
						ToolStripSeparator toolStripSeparator = new ToolStripSeparator();
						toolStripSeparator.AutoSize = true;
						this.mainToolBar.Items.Insert(this.mainToolBar.Items.IndexOf((ToolStripItem)this.addEventButton), toolStripSeparator);
					}
				}
				// For each help verb, the help strip gets a disabled half-width spacer button
				// followed by a link label. The label's Tag holds the verb index that
				// HelpToolStrip_ItemClicked passes back to ExecuteVerb.
				IHelpPanel helpPanel = this.rootDesigner as IHelpPanel;
				if (helpPanel != null)
				{
					SortedList verbs = helpPanel.GetVerbs();
					if (verbs != null)
					{
						for (int i = 0; i < verbs.Count; i++)
						{
							ToolStripButton stripButton = new ToolStripButton();
							stripButton.AutoSize = false;
							stripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
							stripButton.Enabled = false;
							// Halves the button's default width, so the spacer only adds a small
							// gap before each label.
							stripButton.Width = stripButton.Width / 2;
							this.BottomLayout.HelpToolStrip.Items.Add((ToolStripItem)stripButton);

							ToolStripLabel stripLabel = new ToolStripLabel();
							stripLabel.Text = (string)verbs[i];
							stripLabel.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
							stripLabel.IsLink = true;
							stripLabel.LinkBehavior = LinkBehavior.HoverUnderline;
							stripLabel.Tag = i;

							// Image index is the verb index plus two, so verb 0 uses image 2 and
							// verb 1 uses image 3.
							stripLabel.ImageIndex = i + 2;
							
							// A verb with empty text still gets a hidden label, so the Tag indices
							// of later labels stay in line with the SortedList positions.
							if (string.IsNullOrEmpty(stripLabel.Text))
								stripLabel.Visible = false;
							
							this.BottomLayout.HelpToolStrip.Items.Add((ToolStripItem)stripLabel);
						}
					}
				}
			}
			
			// Subscribed here so theme changes reapply colors; Dispose removes the handler.
			Microsoft.Win32.SystemEvents.UserPreferenceChanged += 
				new Microsoft.Win32.UserPreferenceChangedEventHandler(this.OnUserPreferenceChanged);
			UpdateColors();
		}

        /// <summary>
        /// Screen DPI picks the event-menu icon size: 192 or more gives 32 px, 144 or more 24 px,
        /// 120 or more 20 px, otherwise 16 px. The toolbar's ImageScalingSize is that base size,
        /// doubled when large icons are checked; for example, DPI 144 with large icons gives 48x48.
        /// </summary>
        private void InitializeDPIAwareComponents()
        {
            if (Projects.Common.Utilities.DPI >= 192)
            {
                this.addMicrosoftAccessEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.Access_32;
                this.addMicrosoftExcelEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.Excel_32;
                this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.FrontPage_32;
                this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.InfoPath_32;
                this.addMicrosoftMapPointToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.MapPoint_32;
                this.addMicrosoftOutlookEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.Outlook_32;
                this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.PowerPoint_32;
                this.addMicrosoftProjectEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.Project_32;
                this.addMicrosoftPublisherEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.Publisher_32;
                this.addMicrosoftVisioEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.Visio_32;
                this.addMicrosoftWordEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.Word_32;
                this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_32.OneNote_32;
                // Each branch sets the scaling after the menu images, so ChangeIconsSize can call
                // this method again just to change the toolbar icon size.
                if (this.showLargeIconsMenuItem.Checked)
                    this.mainToolBar.ImageScalingSize = new Size(64, 64);
                else
                    this.mainToolBar.ImageScalingSize = new Size(32, 32);
            }
            else if (Projects.Common.Utilities.DPI >= 144)
            {
                this.addMicrosoftAccessEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.Access_24;
                this.addMicrosoftExcelEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.Excel_24;
                this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.FrontPage_24;
                this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.InfoPath_24;
                this.addMicrosoftMapPointToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.MapPoint_24;
                this.addMicrosoftOutlookEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.Outlook_24;
                this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.PowerPoint_24;
                this.addMicrosoftProjectEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.Project_24;
                this.addMicrosoftPublisherEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.Publisher_24;
                this.addMicrosoftVisioEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.Visio_24;
                this.addMicrosoftWordEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.Word_24;
                this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_24.OneNote_24;
                if (this.showLargeIconsMenuItem.Checked)
                    this.mainToolBar.ImageScalingSize = new Size(48, 48);
                else
                    this.mainToolBar.ImageScalingSize = new Size(24, 24);
            }
            else if (Projects.Common.Utilities.DPI >= 120)
            {
                this.addMicrosoftAccessEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.Access_20;
                this.addMicrosoftExcelEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.Excel_20;
                this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.FrontPage_20;
                this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.InfoPath_20;
                this.addMicrosoftMapPointToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.MapPoint_20;
                this.addMicrosoftOutlookEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.Outlook_20;
                this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.PowerPoint_20;
                this.addMicrosoftProjectEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.Project_20;
                this.addMicrosoftPublisherEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.Publisher_20;
                this.addMicrosoftVisioEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.Visio_20;
                this.addMicrosoftWordEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.Word_20;
                this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_20.OneNote_20;
                if (this.showLargeIconsMenuItem.Checked)
                    this.mainToolBar.ImageScalingSize = new Size(40, 40);
                else
                    this.mainToolBar.ImageScalingSize = new Size(20, 20);
            }
            else
            {
                this.addMicrosoftAccessEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.Access_16;
                this.addMicrosoftExcelEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.Excel_16;
                this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.FrontPage_16;
                this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.InfoPath_16;
                this.addMicrosoftMapPointToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.MapPoint_16;
                this.addMicrosoftOutlookEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.Outlook_16;
                this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.PowerPoint_16;
                this.addMicrosoftProjectEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.Project_16;
                this.addMicrosoftPublisherEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.Publisher_16;
                this.addMicrosoftVisioEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.Visio_16;
                this.addMicrosoftWordEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.Word_16;
                this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Image = ObroVik.Design.DPIAwareResources.Events.Images_events_16.OneNote_16;
                if (this.showLargeIconsMenuItem.Checked)
                    this.mainToolBar.ImageScalingSize = new Size(32, 32);
                else
                    this.mainToolBar.ImageScalingSize = new Size(16, 16);
            }

            // Toolbar button images come from byte resources at one size whatever the DPI, and
            // ImageScalingSize scales them. Each call decodes fresh images. The memory streams
            // stay open, as Image.FromStream needs its stream for as long as the image lives.
            this.addCommandBarButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.CommandBar_11));
            this.addMainMenuButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.MainMenu_11));
            this.addContextMenuButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.ContextMenu_11));
            this.addExplorerCommandBarButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.OlExplorerCommandBar_11));
            this.addExplorerMainMenuButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.OlExplorerMainMenu_11));
            this.addInspectorCommandBarButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.OlInspectorCommandBar_11));
            this.addInspectorMainMenuButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.OlInspectorMainMenu_11));
            this.addBuiltInControlButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.BuiltinControl_11));
            this.addKeyboardShortcutButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.Shortcut_11));
            this.addOutlookShortcutButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.OlShortcutManager_11));
            this.addRibbonTabButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.RibbonTab_11));
            this.addRibbonCommandButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.RibbonCommand_11));
            this.addRibbonQATButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.RibbonQAT_11));
            this.addRibbonOfficeMenuButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.RibbonOfficeMenu_11));
            this.addRibbonContextMenuButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.RibbonContextMenu_11));
            this.addBackstageButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.BackstageView_11));
            this.addSolutionModuleButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.OBDELIXSolutionModule_11));
            this.addExcelManagerButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.OBDELIXExcelTaskPanesManager_11));
            this.addOutlookManagerButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.OBDELIXOlFormsManager_11));
            this.addPPTManagerButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.OBDELIXPowerPointTaskPanesManager_11));
            this.addWordManagerButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.OBDELIXWordTaskPanesManager_11));
            this.addEventButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.Events_11));
            this.helpButton.Image = Image.FromStream(new MemoryStream(ObroVik.Design.DPIAwareResources.ModuleToolbox.Images_module_toolbox.help_panel_11));
        }

        /// <summary>
        /// Only color and visual-style preference changes cause a recolor; other categories are
        /// ignored.
        /// </summary>
        private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category == UserPreferenceCategory.Color || e.Category == UserPreferenceCategory.VisualStyle)
                this.UpdateColors();
        }

        /// <summary>
        /// Re-applies the host's renderers and colors. It leaves the events menu renderer as Load
        /// set it, but also sets the control's background color and link colors.
        /// </summary>
        private void UpdateColors()
        {
            if (this.services != null)
            {
                using (ServiceProvider serviceProvider = new ServiceProvider(this.services))
                {
                    System.Windows.Forms.Design.IUIService service = serviceProvider.GetService(typeof(System.Windows.Forms.Design.IUIService)) as System.Windows.Forms.Design.IUIService;
                    if (service != null)
                    {
                        Color color1 = (Color)service.Styles["VsColorToolWindowBorder"];
                        ToolStripProfessionalRenderer styles = service.Styles["VsToolWindowRenderer"] as ToolStripProfessionalRenderer;
                        if (styles != null)
                        {
                            this.iconsCTX.Renderer = (ToolStripRenderer)new ToolStripProfessionalRenderer((ProfessionalColorTable)new VSColorTable(styles.ColorTable, color1));
                            ToolStripProfessionalRenderer professionalRenderer = new ToolStripProfessionalRenderer((ProfessionalColorTable)new VSColorTable(styles.ColorTable, color1));
                            professionalRenderer.RoundedEdges = false;
                            this.BottomLayout.HelpToolStrip.Renderer = (ToolStripRenderer)professionalRenderer;
                            professionalRenderer = new ToolStripProfessionalRenderer((ProfessionalColorTable)new VSColorTable(styles.ColorTable, color1));
                            professionalRenderer.RoundedEdges = false;
                            this.mainToolBar.Renderer = (ToolStripRenderer)professionalRenderer;
                        }
                        Color color2 = (Color)service.Styles["VsColorPanelHyperLink"];
                        Color color3 = (Color)service.Styles["VsColorPanelHyperLinkPressed"];
                        // ArtboardBackground is used only if the host returns a Color for it;
                        // otherwise the designer-tray color is the background.
                        object property = service.Styles["ArtboardBackground"];
                        if (property is Color)
                            this.BackColor = (Color)service.Styles["ArtboardBackground"];
                        else
                            this.BackColor = (Color)service.Styles["VsColorDesignerTray"];
                        // The splitter takes the same background color so it blends into the
                        // surface.
                        this.BottomUISplitter.BackColor = this.BackColor;
                        // All help-strip labels except the version label get the host's hyperlink
                        // colors; the version label keeps the dark red set in Load.
                        foreach (ToolStripItem toolStripItem in this.BottomLayout.HelpToolStrip.Items)
                        {
                            if (toolStripItem is ToolStripLabel && toolStripItem != (ToolStripItem)this.BottomLayout.VersionLabel)
                            {
                                (toolStripItem as ToolStripLabel).LinkColor = color2;
                                (toolStripItem as ToolStripLabel).ActiveLinkColor = color3;
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Looks up OnVerbAbout by name and invokes it with this control as sender. The root
		/// component is selected first so the call acts on the root.
		/// </summary>
		private void VersionLabel_Click(object sender, System.EventArgs e)
		{
			if (this.rootDesigner != null)
			{
				MethodInfo oQueryCommandStatus = this.rootDesigner.GetType().GetMethod("OnVerbAbout");
				if (oQueryCommandStatus != null)
				{
					if (visualDesigner != null && designerHost != null)
						visualDesigner.SelectComponent(designerHost.RootComponent);
					oQueryCommandStatus.Invoke(this.rootDesigner, new object[] { this, EventArgs.Empty});
				}
			}
		}

		/// <summary>
		/// Passes the help panel's new visibility to the root designer when it implements
		/// IHelpPanel.
		/// </summary>
		private void HelpPanel_VisibleChanged(object sender, EventArgs e)
		{
			IHelpPanel helpPanel = this.rootDesigner as IHelpPanel;
			if (helpPanel != null)
				helpPanel.VisibleChanged(this.BottomLayout.HelpPanel.Visible);
		}

		/// <summary>
		/// Timer tick handler that restores layout from the registry using the stored pane state.
		/// </summary>
		private void t_Tick(object sender, EventArgs e)
		{
			RestoreSize(false);
		}

		/// <summary>
		/// Saves the new splitter position, but only after the first restore so the stored layout
		/// is not replaced with startup sizes.
		/// </summary>
		private void DesignerSurface_BottomUISplitterMoved(object sender, SplitterEventArgs e)
		{
			if (clienSizeRestored)
				SaveSize();
		}

		/// <summary>
		/// MinExtra is recomputed each time the control becomes visible, because the toolbar's
		/// height may have changed with the icon size since Load.
		/// </summary>
		private void DesignerSurface_VisibleChanged(object sender, EventArgs e)
		{
			if (this.Visible)
			{
				if (this.topPanelEnabled)
					this.BottomUISplitter.MinExtra = this.MinBottomDesignerHeight + this.mainToolBar.Height + 
						this.Padding.Top + this.splitter1.Height + this.Parent.Margin.Top;
				else
					this.BottomUISplitter.MinExtra = this.MinBottomDesignerHeight + this.Padding.Top + this.Parent.Margin.Top;
			}
		}

		/// <summary>
		/// Lets the owner persist the layout just before teardown; nothing is written if no restore
		/// has happened yet.
		/// </summary>
		internal void BeforeDestroy()
		{
			if (this.clienSizeRestored)
				SaveSize();
		}

		/// <summary>
		/// Does nothing until a pane manager is attached. The first resize with positive height
		/// while unlocked restores the saved layout once, and later resizes only re-check
		/// visibility.
		/// </summary>
		private void DesignerSurface_ClientSizeChanged(object sender, EventArgs e)
		{
			if (bottomPaneManager != null)
			{
				if (!clienSizeRestored)
				{
					if (this.Height > 0 && !LockUpdates)
					{
						clienSizeRestored = true;
						RestoreSize(false);
					}
				}
				else
					RefreshClientSize();
			}
		}

		/// <summary>
		/// Runs in three stages while holding LockUpdates: give space back to vsDesigner from the
		/// bottom pane, then hide or show the bottom layout, then hide or show the toolbar.
		/// </summary>
		private void RefreshClientSize()
		{
			if (!LockUpdates)
			{
				LockUpdates = true;
				try
				{
					// Shrinking happens only while the pane is in the Default state and vsDesigner
					// is below its 80-pixel minimum.
					if (bottomDesignerEnabled && bottomPaneManager != null && this.vsDesigner.Height < minVSDesignerHeight &&
						bottomPaneManager.CurrentState == DesignerPaneManager.DPState.Default)
					{
						// A zero-height designer gets no delta arithmetic; the bottom area is set
						// straight to its 50-pixel minimum.
						if (this.vsDesigner.Height == 0)
						{
							UpdateBottomDesignerSize(MinBottomDesignerHeight);
						}
						else
						{
							// With vsDesigner at 60, the delta is 20. A pane of 120 can drop to
							// 100, which is still at least 50, so BottomLayout shrinks by 20. A
							// pane of 60 can only give 60 - 50 = 10.
							int iDelta = minVSDesignerHeight - this.vsDesigner.Height;
							if (bottomPaneManager.Height - iDelta >= MinBottomDesignerHeight)
								this.BottomLayout.Height -= iDelta;
							else
								this.BottomLayout.Height -= bottomPaneManager.Height - MinBottomDesignerHeight;
						}
					}

					// The bottom layout is hidden once vsDesigner is under the minimum. It comes
					// back only if vsDesigner would still have 80 pixels after giving up the
					// layout and splitter height; for example, 200 - (100 + 5) = 95 qualifies.
					// This gap stops the layout from flipping on and off.
					if (bottomDesignerEnabled || this.helpButton.Checked)
					{
						if (this.vsDesigner.Height < minVSDesignerHeight)
						{
							if (this.BottomLayout.Visible)
							{
								this.BottomLayout.Visible = false;
								// The splitter is shown or hidden together with the layout only
								// when the bottom designer is enabled; otherwise its visibility
								// stays as BottomDesignerVisibility set it.
								if (bottomDesignerEnabled)
									this.BottomUISplitter.Visible = false;
							}
						}
						else if (!this.BottomLayout.Visible && this.vsDesigner.Height - 
							(this.BottomLayout.Height + this.BottomUISplitter.Height) >= minVSDesignerHeight)
						{
							if (bottomDesignerEnabled)
								this.BottomUISplitter.Visible = true;
							this.BottomLayout.Visible = true;
						}
					}

                    // The toolbar and splitter1 follow the same hide-below, show-only-if-room
                    // rule, measured against the toolbar and splitter height.
                    if (this.vsDesigner.Height < minVSDesignerHeight)
                    {
                        if (this.topPanelEnabled && this.mainToolBar.Visible)
                        {
                            this.mainToolBar.Visible = false;
                            this.splitter1.Visible = false;
                        }
                    }
                    else if (this.topPanelEnabled && !this.mainToolBar.Visible && this.vsDesigner.Height - 
                        (this.mainToolBar.Height + this.splitter1.Height) >= minVSDesignerHeight)
                    {
                        this.mainToolBar.Visible = true;
                        this.splitter1.Visible = true;
                    }
				}
				finally
				{
					// Clearing the lock in finally keeps an exception from leaving layout updates
					// blocked for good.
					LockUpdates = false;
				}
			}
		}

		/// <summary>
		/// The saved string holds width, height, left, top, pane state, large icons, help visible
		/// and auto-arrange, in that order, with flags written as 1 or 0. Fewer than four fields
		/// leaves the layout untouched. forceExpand keeps the pane in the Default state whatever
		/// was stored.
		/// </summary>
		private void RestoreSize(bool forceExpand)
		{
			using (Projects.Common.OBDELIXRegistry obdelixRegistry = Projects.Common.OBDELIXRegistry.CurrentUser.CreateKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\"))
			{
				if (obdelixRegistry.CurrentKey != null)
				{
					// A missing registry value reads as an empty string, which takes the defaults
					// branch below.
					string windowSettings = (string)obdelixRegistry.CurrentKey.GetValue(this.windowName, string.Empty);
					if (windowSettings != string.Empty)
					{
						string[] sizeAndPos = windowSettings.Split(new char[] { ',' });
						if (sizeAndPos.Length >= 4)
						{
							try
							{
								this.LockUpdates = true;
								// The pane is set to Default before any stored state is read, so
								// Default holds when the string has only four fields or
								// forceExpand is set.
								if (bottomDesignerEnabled)
									bottomPaneManager.CurrentState = DesignerPaneManager.DPState.Default;
								if (sizeAndPos.Length >= 6)
								{
									// Field 5 is 1 for large icons; any other number means small.
									// Icon size is applied before heights are computed.
									int iLargeIcons = Convert.ToInt32(sizeAndPos[5].Trim());
									this.ChangeIconsSize(iLargeIcons == 1 ? true : false);
								}
                                if (bottomDesignerEnabled)
                                {
                                    // Field 4 is cast directly to the pane-state enum.
                                    if (!forceExpand)
                                        if (sizeAndPos.Length >= 5)
                                            bottomPaneManager.CurrentState = (DesignerPaneManager.DPState)Convert.ToInt32(sizeAndPos[4].Trim());
                                }
                                if (sizeAndPos.Length >= 7)
                                {
                                    int iHelpIsVisible = Convert.ToInt32(sizeAndPos[6].Trim());
									// Changing Checked runs helpButton_CheckedChanged during the
									// restore. Its RefreshClientSize call does nothing under the
									// lock, but its SaveSize call writes the values in effect at
									// that moment.
									this.helpButton.Checked = iHelpIsVisible == 1 ? true : false;
                                }
                                if (sizeAndPos.Length >= 8)
                                {
                                    int iAutoArrange = Convert.ToInt32(sizeAndPos[7].Trim());
                                    // This goes through the property, so a stored flag that
                                    // differs from the current one runs command 297.
                                    this.IsAutoArrange = iAutoArrange == 1 ? true : false;
                                }
                                if (bottomDesignerEnabled)
                                {
                                    if (bottomPaneManager.CurrentState == DesignerPaneManager.DPState.Default)
                                    {
                                        this.BottomUISplitter.Enabled = true;
                                        // Stored height 0 becomes half of vsDesigner but at least
                                        // 50; for example, 300 gives 150, and 80 gives 40, raised
                                        // to 50. Any other height below 50 is raised to 50.
                                        int iHeight = Convert.ToInt32(sizeAndPos[1].Trim());
                                        if (iHeight < this.MinBottomDesignerHeight)
                                        {
                                            if (iHeight == 0)
                                            {
                                                iHeight = vsDesigner.Height / 2;
                                                if (iHeight < this.MinBottomDesignerHeight)
                                                    iHeight = this.MinBottomDesignerHeight;
                                            }
                                            else
                                                iHeight = this.MinBottomDesignerHeight;
                                        }
                                        UpdateBottomDesignerSize(iHeight);
                                    }
                                    else
                                    {
                                        // In a non-Default state the splitter is locked and the
                                        // bottom area shrinks to the pane manager's header height.
                                        this.BottomUISplitter.Enabled = false;
                                        UpdateBottomDesignerSize(this.bottomPaneManager.HeaderPanel.Height);
                                    }
                                }
                                else
                                    UpdateBottomDesignerSize(0);

							}
							finally
							{
								// Unlocks and then runs the visibility pass once, now that all
								// sizes are settled.
								this.LockUpdates = false;
								RefreshClientSize();
							}
						}
					}
					else
					{
						// No saved entry: the pane opens at half of vsDesigner's height, at least
						// 50, and SaveSize then writes the first entry.
						this.LockUpdates = true;
						try
						{
							if (bottomDesignerEnabled)
							{
								bottomPaneManager.CurrentState = DesignerPaneManager.DPState.Default;
								this.BottomUISplitter.Enabled = true;
								int iHeight = vsDesigner.Height / 2;
								if (iHeight < this.MinBottomDesignerHeight)
									iHeight = this.MinBottomDesignerHeight;
								UpdateBottomDesignerSize(iHeight);
							}
							else
								UpdateBottomDesignerSize(0);
						}
						finally
						{
							this.LockUpdates = false;
							RefreshClientSize();
							SaveSize();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// In the Default state, the pane manager's current bounds are written. In any other state
		/// the previously stored bounds are kept and the state is written as Docked, so the
		/// expanded size survives a collapse. A disabled bottom designer always counts as Docked.
		/// </summary>
		private void SaveSize()
		{
			bool bDelete = false;

			using (Projects.Common.OBDELIXRegistry obdelixRegistry = Projects.Common.OBDELIXRegistry.CurrentUser.CreateKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\"))
			{
				if (obdelixRegistry.CurrentKey != null)
				{
					if (bDelete)
					{
						obdelixRegistry.CurrentKey.DeleteValue(this.windowName, false);
					}
					else
					{
						int top = 0, left = 0, width = 0, height = 0;
						DesignerPaneManager.DPState dpState = DesignerPaneManager.DPState.Docked;
						if (bottomDesignerEnabled)
						{
							width = bottomPaneManager.Width;
							height = bottomPaneManager.Height;
							left = bottomPaneManager.Left;
							top = bottomPaneManager.Top;
							dpState = bottomPaneManager.CurrentState;
						}
						if (dpState == DesignerPaneManager.DPState.Default)
						{
							// Produces, for example, "913,150,0,0,<state>,0,1,0": width, height,
							// left, top, pane state, large icons off, help on, auto-arrange off.
							obdelixRegistry.CurrentKey.SetValue(this.windowName, width.ToString() + "," + height.ToString() + ","
								+ left.ToString() + "," + top.ToString() + "," + ((int)(DesignerPaneManager.DPState.Default)).ToString()
								+ "," + (this.showLargeIconsMenuItem.Checked ? "1" : "0")
								+ "," + (this.helpButton.Checked ? "1" : "0")
								+ "," + (this.autoArrange ? "1" : "0"));
						}
						else
						{
							// Reading the stored geometry back lets a collapsed pane reopen at its
							// last expanded size.
							string windowSettings = (string)obdelixRegistry.CurrentKey.GetValue(this.windowName, string.Empty);
							if (windowSettings != string.Empty)
							{
								string[] sizeAndPos = windowSettings.Split(new char[] { ',' });
								// An existing entry with fewer than five fields is left as it is.
								if (sizeAndPos.Length >= 5)
								{
									left = Convert.ToInt32(sizeAndPos[2].Trim());
									top = Convert.ToInt32(sizeAndPos[3].Trim());
									width = Convert.ToInt32(sizeAndPos[0].Trim());
									height = Convert.ToInt32(sizeAndPos[1].Trim());
									obdelixRegistry.CurrentKey.SetValue(this.windowName, width.ToString() + "," + height.ToString() + ","
										+ left.ToString() + "," + top.ToString() + "," + ((int)(DesignerPaneManager.DPState.Docked)).ToString()
										+ "," + (this.showLargeIconsMenuItem.Checked ? "1" : "0")
										+ "," + (this.helpButton.Checked ? "1" : "0")
										+ "," + (this.autoArrange ? "1" : "0"));
								}
							}
							else
							{
								// With no earlier entry, zero geometry is written; RestoreSize
								// later turns height 0 into half of vsDesigner.
								obdelixRegistry.CurrentKey.SetValue(this.windowName, "0,0,0,0,"
									+ ((int)(DesignerPaneManager.DPState.Docked)).ToString()
									+ "," + (this.showLargeIconsMenuItem.Checked ? "1" : "0")
									+ "," + (this.helpButton.Checked ? "1" : "0")
									+ "," + (this.autoArrange ? "1" : "0"));
							}
						}
					}
				}
			}
		}
		#endregion

        #region overridden methods

        /// <summary>
        /// Custom message numbers map to layout actions. 1134 restores while forcing the pane open
        /// and then saves. 1124 collapses the bottom area to the header, or to 0 when disabled, and
        /// saves. 1144 restores using the stored state. 1154 and 1174 call into visualDesigner,
        /// which must not be null. 1164 and 1184 are swallowed without reaching the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case 1134: RestoreSize(true); SaveSize(); break;
				case 1124: 
					if (this.bottomDesignerEnabled)
						UpdateBottomDesignerSize(this.bottomPaneManager.HeaderPanel.Height);
					else
						UpdateBottomDesignerSize(0);
					SaveSize(); break;
				case 1164: break;
				case 1144: RestoreSize(false); break;
				case 1154: visualDesigner.RefreshActiveDesigner(); break;
				case 1174: visualDesigner.CloseDesigner(true, true); break;
				case 1184: break;
				default: base.WndProc(ref m); break;
			}
		}
		#endregion

		#region support methods
		/// <summary>
		/// Flips the current icon size and saves it at once, so it is kept in field 5.
		/// </summary>
		private void showLargeIconsMenuItem_Click(object sender, EventArgs e)
		{
			ChangeIconsSize(!showLargeIconsMenuItem.Checked);
			SaveSize();
		}
        
        /// <summary>
        /// Up to version 10, the toolbar's scaling size is matched to the chosen image list before
        /// the list is assigned. Before Load the lists are null, so only the check state changes.
        /// Above version 10 the DPI-based sizes are recomputed instead.
        /// </summary>
        private void ChangeIconsSize(bool large)
		{
			this.showLargeIconsMenuItem.Checked = large;
            if (GetMajorDTEVersion() <= 10)
            {
                if (this.activeImageListLarge != null && this.activeImageListSmall != null)
                {
                    if (showLargeIconsMenuItem.Checked)
                    {
                        mainToolBar.ImageScalingSize = new Size(this.activeImageListLarge.ImageSize.Width, this.activeImageListLarge.ImageSize.Height);
                        this.mainToolBar.ImageList = this.activeImageListLarge;
                    }
                    else
                    {
                        mainToolBar.ImageScalingSize = new Size(this.activeImageListSmall.ImageSize.Width, this.activeImageListSmall.ImageSize.Height);
                        this.mainToolBar.ImageList = this.activeImageListSmall;
                    }
                }
            }
            else
                InitializeDPIAwareComponents();
        }

		/// <summary>
		/// Maps each menu item's Tag to an events class name. These names must match the ones
		/// eventsMenuStrip_Opening compares against, or duplicate items will not be disabled.
		/// </summary>
		private void eventsMenuStripItem_click(object sender, EventArgs e)
		{
			ToolStripMenuItem toolStripMenuItem = sender as ToolStripMenuItem;
			if (toolStripMenuItem != null)
			{
				if (toolStripMenuItem.Tag.Equals("Outlook"))
					AddEventsComponent("Microsoft Outlook Events");
				else if (toolStripMenuItem.Tag.Equals("Word"))
					AddEventsComponent("Microsoft Word Events");
				else if (toolStripMenuItem.Tag.Equals("Excel"))
					AddEventsComponent("Microsoft Excel Events");
				else if (toolStripMenuItem.Tag.Equals("Project"))
					AddEventsComponent("Microsoft Project Events");
				else if (toolStripMenuItem.Tag.Equals("PowerPoint"))
					AddEventsComponent("Microsoft PowerPoint Events");
				else if (toolStripMenuItem.Tag.Equals("Visio"))
					AddEventsComponent("Microsoft Visio Events");
				else if (toolStripMenuItem.Tag.Equals("MapPoint"))
					AddEventsComponent("Microsoft MapPoint Events");
				else if (toolStripMenuItem.Tag.Equals("Publisher"))
					AddEventsComponent("Microsoft Publisher Events");
				else if (toolStripMenuItem.Tag.Equals("FrontPage"))
					AddEventsComponent("Microsoft FrontPage Events");
				else if (toolStripMenuItem.Tag.Equals("Access"))
					AddEventsComponent("Microsoft Access Events");
				else if (toolStripMenuItem.Tag.Equals("InfoPath"))
					AddEventsComponent("Microsoft InfoPath Events");
				else if (toolStripMenuItem.Tag.Equals("OneNote"))
					AddEventsComponent("Microsoft OneNote Events");
			}
		}

		/// <summary>
		/// Finds VerbCommandExecute on the root designer and passes it the uint id, after selecting
		/// the root component. Nothing happens when there is no root designer or no such method.
		/// </summary>
		private void ExecuteCommand(uint commandId)
		{
			if (this.rootDesigner != null)
			{
				MethodInfo oQueryCommandStatus = this.rootDesigner.GetType().GetMethod("VerbCommandExecute");
				if (oQueryCommandStatus != null)
				{
					if (visualDesigner != null && designerHost != null)
						visualDesigner.SelectComponent(designerHost.RootComponent);
					oQueryCommandStatus.Invoke(this.rootDesigner, new object[] { commandId });
				}
			}
		}

		/// <summary>
		/// Calls the root designer's CreateEventsByClassName with the class name and the designer
		/// host; a host is required, so nothing runs without one.
		/// </summary>
		private void AddEventsComponent(string className)
		{
			if (this.rootDesigner != null && designerHost != null)
			{
				MethodInfo oMethodInfo = this.rootDesigner.GetType().GetMethod("CreateEventsByClassName");
				if (oMethodInfo != null)
				{
					if (visualDesigner != null && designerHost != null)
						visualDesigner.SelectComponent(designerHost.RootComponent);
					oMethodInfo.Invoke(this.rootDesigner, new object[] { className, designerHost });
				}
			}
		}

		/// <summary>
		/// Every item in both events menus is enabled first. Then each item whose class name
		/// already exists among the host container's components is disabled, so each events
		/// component can be added only once. The same handler serves both menus and reads
		/// RootComponent.Site, which must be non-null.
		/// </summary>
		private void eventsMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			this.addMicrosoftOutlookEventsToolStripMenuItem.Enabled = true;
			this.addMicrosoftWordEventsToolStripMenuItem.Enabled = true;
			this.addMicrosoftExcelEventsToolStripMenuItem.Enabled = true;
			this.addMicrosoftProjectEventsToolStripMenuItem.Enabled = true;
			this.addMicrosoftPowerPointEventsToolStripMenuItem.Enabled = true;
			this.addMicrosoftVisioEventsToolStripMenuItem.Enabled = true;
			this.addMicrosoftMapPointToolStripMenuItem.Enabled = true;
			this.addMicrosoftPublisherEventsToolStripMenuItem.Enabled = true;
			this.addMicrosoftFrontPageEventsToolStripMenuItem.Enabled = true;
			this.addMicrosoftAccessEventsToolStripMenuItem.Enabled = true;
			this.addMicrosoftInfoPathEventsToolStripMenuItem.Enabled = true;
			this.addMicrosoftOneNoteEventsToolStripMenuItem.Enabled = true;

            this.addMicrosoftOutlookEventsToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftWordEventsToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftExcelEventsToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftProjectEventsToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftVisioEventsToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftMapPointToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftPublisherEventsToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftAccessEventsToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Enabled = true;
            this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Enabled = true;

			if (designerHost != null)
			{
				foreach (System.ComponentModel.IComponent comp in designerHost.RootComponent.Site.Container.Components)
				{
					if ((comp as MSO.OBDELIXBaseAppEvents) != null)
					{
						switch ((comp as MSO.OBDELIXBaseAppEvents).ClassName)
						{
							case "Microsoft Outlook Events":
								this.addMicrosoftOutlookEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftOutlookEventsToolStripMenuItem_11.Enabled = false;
								break;
							case "Microsoft Word Events":
								this.addMicrosoftWordEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftWordEventsToolStripMenuItem_11.Enabled = false;
								break;
							case "Microsoft Excel Events":
								this.addMicrosoftExcelEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftExcelEventsToolStripMenuItem_11.Enabled = false;
								break;
							case "Microsoft Project Events":
								this.addMicrosoftProjectEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftProjectEventsToolStripMenuItem_11.Enabled = false;
								break;
							case "Microsoft PowerPoint Events":
								this.addMicrosoftPowerPointEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftPowerPointEventsToolStripMenuItem_11.Enabled = false;
								break;
							case "Microsoft Visio Events":
								this.addMicrosoftVisioEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftVisioEventsToolStripMenuItem_11.Enabled = false;
								break;
							case "Microsoft MapPoint Events":
								this.addMicrosoftMapPointToolStripMenuItem.Enabled = false;
								this.addMicrosoftMapPointToolStripMenuItem_11.Enabled = false;
								break;
							case "Microsoft Publisher Events":
								this.addMicrosoftPublisherEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftPublisherEventsToolStripMenuItem_11.Enabled = false;
								break;

							case "Microsoft FrontPage Events":
								this.addMicrosoftFrontPageEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftFrontPageEventsToolStripMenuItem_11.Enabled = false;
								break;
							case "Microsoft Access Events":
								this.addMicrosoftAccessEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftAccessEventsToolStripMenuItem_11.Enabled = false;
								break;
							case "Microsoft InfoPath Events":
								this.addMicrosoftInfoPathEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftInfoPathEventsToolStripMenuItem_11.Enabled = false;
								break;
							case "Microsoft OneNote Events":
								this.addMicrosoftOneNoteEventsToolStripMenuItem.Enabled = false;
								this.addMicrosoftOneNoteEventsToolStripMenuItem_11.Enabled = false;
								break;
						}
					}
				}
			}
		}
        #endregion

        #region public methods
		/// <summary>
		/// Adds the pane manager into BottomLayout and brings it to the front so it fills the space
		/// left by the layout's other docked children. Sending BottomLayout to the back makes it
		/// dock first, so it takes the bottom edge ahead of the splitter. Once attached,
		/// ClientSizeChanged starts restoring and refreshing.
		/// </summary>
		public void AddBottomInplaceManager(DesignerPaneManager paneManager)
		{
			this.bottomPaneManager = paneManager;
			BottomLayout.Controls.Add(this.bottomPaneManager);
			this.bottomPaneManager.BringToFront();
			this.bottomPaneManager.SetParentContainer(this);
			this.bottomPaneManager.Dock = DockStyle.Fill;
			this.BottomLayout.SendToBack();
		}

		/// <summary>
		/// Returns true only when a pane manager is attached and the bottom designer is enabled.
		/// The setter changes visibility but not height; callers resize through
		/// UpdateBottomDesignerSize or RestoreSize.
		/// </summary>
		public bool BottomDesignerVisibility
		{
			get
			{
				return bottomPaneManager != null && bottomDesignerEnabled;
			}
			set
			{
				this.bottomDesignerEnabled = value;
				if (bottomPaneManager != null)
					this.bottomPaneManager.Visible = value;
				this.BottomUISplitter.Visible = value;
			}
		}

		/// <summary>
		/// Showing or hiding the toolbar with splitter1 also decides whether later MinExtra values
		/// include their heights.
		/// </summary>
		public bool TopPanelVisibility
		{
			get
			{
				return topPanelEnabled;
			}
			set
			{
				this.topPanelEnabled = value;
				this.mainToolBar.Visible = value;
				this.splitter1.Visible = value;
			}
		}

		/// <summary>
		/// The new height is the help panel height when it is visible, plus the argument when the
		/// bottom designer is enabled. With help 60 and argument 100 the result is 160; when
		/// disabled with help hidden it is 0. Width is not changed.
		/// </summary>
		public void UpdateBottomDesignerSize(int inplaceDesignerSize)
		{
			int iHeight = 0;
			if (BottomLayout.HelpPanel.Visible)
				iHeight += BottomLayout.HelpPanel.Height;
			if (this.bottomDesignerEnabled)
				iHeight += inplaceDesignerSize;
			BottomLayout.Size = new Size(BottomLayout.Width, iHeight);
		}
        #endregion

        #region toolbar commands
		/// <summary>
		/// Sends one fixed command id per button. The events button opens its drop-down and the
		/// help button toggles itself, so neither is handled here.
		/// </summary>
		private void mainToolBar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem.Equals(this.addCommandBarButton))
				ExecuteCommand(264U);
			else if (e.ClickedItem.Equals(this.addMainMenuButton))
				ExecuteCommand(265U);
			else if (e.ClickedItem.Equals(this.addContextMenuButton))
				ExecuteCommand(272U);
			else if (e.ClickedItem.Equals(this.addExplorerCommandBarButton))
				ExecuteCommand(273U);
			else if (e.ClickedItem.Equals(this.addExplorerMainMenuButton))
				ExecuteCommand(274U);
			else if (e.ClickedItem.Equals(this.addInspectorCommandBarButton))
				ExecuteCommand(275U);
			else if (e.ClickedItem.Equals(this.addInspectorMainMenuButton))
				ExecuteCommand(276U);
			else if (e.ClickedItem.Equals(this.addBuiltInControlButton))
				ExecuteCommand(277U);
			else if (e.ClickedItem.Equals(this.addKeyboardShortcutButton))
				ExecuteCommand(278U);
			else if (e.ClickedItem.Equals(this.addOutlookShortcutButton))
				ExecuteCommand(279U);
			else if (e.ClickedItem.Equals(this.addRibbonTabButton))
				ExecuteCommand(280U);
			else if (e.ClickedItem.Equals(this.addRibbonCommandButton))
				ExecuteCommand(281U);
			else if (e.ClickedItem.Equals(this.addRibbonQATButton))
				ExecuteCommand(288U);
			else if (e.ClickedItem.Equals(this.addRibbonOfficeMenuButton))
				ExecuteCommand(289U);
			else if (e.ClickedItem.Equals(this.addRibbonContextMenuButton))
				ExecuteCommand(290U);
			else if (e.ClickedItem.Equals(this.addBackstageButton))
				ExecuteCommand(291U);
			else if (e.ClickedItem.Equals(this.addSolutionModuleButton))
				ExecuteCommand(292U);
			else if (e.ClickedItem.Equals(this.addExcelManagerButton))
				ExecuteCommand(293U);
			else if (e.ClickedItem.Equals(this.addOutlookManagerButton))
				ExecuteCommand(294U);
			else if (e.ClickedItem.Equals(this.addPPTManagerButton))
				ExecuteCommand(295U);
			else if (e.ClickedItem.Equals(this.addWordManagerButton))
				ExecuteCommand(296U);
		}
		#endregion

		#region help panel stuff
		/// <summary>
		/// Starts from the pane height and, when help is shown, raises the splitter's MinSize by
		/// the help height. UpdateBottomDesignerSize reads HelpPanel.Visible, so the enabled branch
		/// resizes before showing and the disabled branch shows before resizing. For example, pane
		/// 100 and help 60 give 160 when checked and 100 when unchecked.
		/// </summary>
		private void helpButton_CheckedChanged(object sender, EventArgs e)
		{
			int iHeight = 0;
			if (bottomDesignerEnabled)
				iHeight = bottomPaneManager.Height;
			if (helpButton.Checked)
			{
				this.BottomUISplitter.MinSize = this.MinBottomDesignerHeight + BottomLayout.HelpPanel.Height;
				if (this.bottomDesignerEnabled)
				{
					UpdateBottomDesignerSize(iHeight + BottomLayout.HelpPanel.Height);
					BottomLayout.HelpPanel.Visible = helpButton.Checked;
				}
				else
				{
					BottomLayout.HelpPanel.Visible = helpButton.Checked;
					UpdateBottomDesignerSize(0);
				}
			}
			else
			{
				this.BottomUISplitter.MinSize = this.MinBottomDesignerHeight;
				BottomLayout.HelpPanel.Visible = helpButton.Checked;
				UpdateBottomDesignerSize(iHeight);
			}
			// The visibility pass runs and the new help flag is saved as field 6.
			RefreshClientSize();
			SaveSize();
		}

		/// <summary>
		/// The close button unchecks the help button, which runs the full hide-and-save path.
		/// Labels carry an int Tag and run that verb; the spacer buttons have no Tag and are
		/// disabled.
		/// </summary>
		private void HelpToolStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem.Equals(BottomLayout.HelpCloseButton))
			{
				helpButton.Checked = false;
			}
			else if (e.ClickedItem.Tag is int && this.rootDesigner is IHelpPanel)
			{
				(this.rootDesigner as IHelpPanel).ExecuteVerb((int)e.ClickedItem.Tag);
			}
		}
		#endregion
	}
}
