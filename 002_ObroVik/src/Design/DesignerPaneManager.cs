using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ObroVik.Design
{
    /// <summary>
    /// The bottom pane of the visual designer (DesignerSurface): a header with the selected
    /// component's name and a dock button, and under it the preview (PresentationLayer) of the
    /// command bar, menu, ribbon or backstage the host (VisualDesigner) opened. The host mirrors
    /// its component tree into the pane by id; the pane keeps that tree and forwards it to the
    /// preview.
    /// </summary>
    internal class DesignerPaneManager : DesignerPaneBase
    {
        /// <summary>Expanded (Default) or collapsed to the header (Docked); stored as int by the surface.</summary>
        public enum DPState
        {
            dpsDefault = 0,
            dpsDocked = 1,
            Default = dpsDefault,
            Docked = dpsDocked
        }

        // The surface's own messages (DesignerSurface.WndProc): collapse to the header, expand.
        private const int WM_PANE_COLLAPSE = 1124;
        private const int WM_PANE_EXPAND = 1134;

        public OnBeforeStateChangeDelegate OnBeforeStateChange;

        private string vsVersion;
        private Control defaultView;
        private Microsoft.VisualStudio.OLE.Interop.IServiceProvider services;
        private ISelectionService selectionService;
        private BottomUISplitter splitter;
        private Control parentContainer;
        private Panel headerPanel;
        private Label headerLabel;
        private Button stateButton;
        private Panel viewPanel;
        private Label emptyLabel;
        private PresentationLayer layer;
        private DPState state = DPState.Default;

        public DesignerPaneManager(string vsVersion, Control defaultView, Microsoft.VisualStudio.OLE.Interop.IServiceProvider services,
            ISelectionService selectionService, BottomUISplitter splitter, Color backColor)
        {
            this.vsVersion = vsVersion;
            this.defaultView = defaultView;
            this.services = services;
            this.selectionService = selectionService;
            this.splitter = splitter;

            headerPanel = new Panel();
            headerPanel.Dock = DockStyle.Top;
            headerPanel.Height = 22;
            headerPanel.BackColor = SystemColors.Control;
            headerLabel = new Label();
            headerLabel.Dock = DockStyle.Fill;
            headerLabel.TextAlign = ContentAlignment.MiddleLeft;
            headerLabel.AutoEllipsis = true;
            stateButton = new Button();
            stateButton.Dock = DockStyle.Right;
            stateButton.Width = 24;
            stateButton.FlatStyle = FlatStyle.Flat;
            stateButton.FlatAppearance.BorderSize = 0;
            stateButton.TabStop = false;
            stateButton.Click += new EventHandler(stateButton_Click);
            headerPanel.Controls.Add(headerLabel);
            headerPanel.Controls.Add(stateButton);

            viewPanel = new Panel();
            viewPanel.Dock = DockStyle.Fill;
            emptyLabel = new Label();
            emptyLabel.Dock = DockStyle.Fill;
            emptyLabel.TextAlign = ContentAlignment.MiddleCenter;
            emptyLabel.ForeColor = SystemColors.GrayText;

            Controls.Add(viewPanel);
            Controls.Add(headerPanel);
            UpdateStateButton();
            SetHeaderText(null, false);
            ShowEmptyPanel(backColor);
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
        }

        public Panel HeaderPanel
        {
            get { return headerPanel; }
        }

        internal PresentationLayer Layer
        {
            get { return layer; }
        }

        /// <summary>Setting the state shows or hides the preview; the surface sizes the pane.</summary>
        public DPState CurrentState
        {
            get { return state; }
            set
            {
                state = value;
                viewPanel.Visible = state == DPState.Default;
                if (splitter != null)
                    splitter.Enabled = state == DPState.Default;
                UpdateStateButton();
            }
        }

        /// <summary>The control that gets the pane's collapse/expand messages (the surface).</summary>
        public void SetParentContainer(Control container)
        {
            parentContainer = container;
        }

        private void UpdateStateButton()
        {
            stateButton.Text = state == DPState.Default ? "\u25BC" : "\u25B2";
        }

        private void stateButton_Click(object sender, EventArgs e)
        {
            DPState newState = state == DPState.Default ? DPState.Docked : DPState.Default;
            if (OnBeforeStateChange != null)
                OnBeforeStateChange(newState);
            CurrentState = newState;
            if (parentContainer != null && parentContainer.IsHandleCreated)
            {
                // As a posted window message: the surface resizes after this click is done.
                Message m = Message.Create(parentContainer.Handle, newState == DPState.Default ? WM_PANE_EXPAND : WM_PANE_COLLAPSE, IntPtr.Zero, IntPtr.Zero);
                parentContainer.BeginInvoke((MethodInvoker)delegate { parentContainer.WindowTarget.OnMessage(ref m); });
            }
        }

        /// <summary>Null shows no name; selected marks a component of the open preview.</summary>
        public void SetHeaderText(string text, bool selected)
        {
            headerLabel.Text = text ?? string.Empty;
            headerLabel.ForeColor = selected ? SystemColors.ControlText : SystemColors.GrayText;
        }

        /// <summary>
        /// Opens the preview for a root component type. A native preview (004) is used when its
        /// COM server makes a view; otherwise the managed view of the kind, if there is one.
        /// Kinds with neither keep the empty panel; the pane still keeps their tree.
        /// </summary>
        public void OpenDesigner(string typeName)
        {
            CloseLayer();
            ClearControls();
            Panel host = new Panel();
            host.Dock = DockStyle.Fill;
            ShowView(host);
            PresentationLayer native = CreateNativeLayer(typeName, host);
            if (native != null && MakesView(native, host))
                layer = native;
            else if (BstgPresentationLayer.GetViewType(typeName) != null)
            {
                layer = new BstgPresentationLayer(this, host, typeName);
                layer.CreateView();
            }
            else
                ShowEmptyPanel(viewPanel.BackColor);
        }

        /// <summary>The native preview layer (004) of a root component type, or null.</summary>
        private PresentationLayer CreateNativeLayer(string typeName, Control host)
        {
            switch (typeName)
            {
                case "OBDELIXCommandBar":
                case "OBDELIXOlExplorerCommandBar":
                case "OBDELIXOlInspectorCommandBar":
                case "OBDELIXMainMenu":
                case "OBDELIXOlExplorerMainMenu":
                case "OBDELIXOlInspectorMainMenu":
                    return new MSOCommandBarImpl(this, host);
                case "OBDELIXContextMenu":
                    return new MSOContextMenuImpl(this, host);
                case "OBDELIXRibbonTab":
                case "OBDELIXRibbonOfficeMenu":
                case "OBDELIXRibbonContextMenu":
                case "OBDELIXRibbonQuickAccessToolbar":
                    return new RibbonTabImpl(this, host);
                default:
                    return null;
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        /// <summary>
        /// Whether a native layer made its view. Under Mono Type.GetTypeFromProgID throws
        /// NotImplementedException for every ProgID, on Windows an unregistered server leaves the
        /// host window without a child window: both are no view.
        /// </summary>
        private static bool MakesView(PresentationLayer native, Control host)
        {
            try
            {
                native.CreateView();
            }
            catch (NotImplementedException)
            {
                return false;
            }
            try
            {
                return GetWindow(host.Handle, 5) != IntPtr.Zero;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        private void ShowView(Control view)
        {
            Control[] old = new Control[viewPanel.Controls.Count];
            viewPanel.Controls.CopyTo(old, 0);
            viewPanel.Controls.Clear();
            foreach (Control c in old)
                if (c != emptyLabel && c != view)
                    c.Dispose();
            viewPanel.Controls.Add(view);
        }

        private void CloseLayer()
        {
            if (layer != null)
            {
                PresentationLayer closing = layer;
                layer = null;
                closing.DestroyView();
            }
        }

        /// <summary>
        /// Destroys the preview and forgets its tree. When not complete another preview opens at
        /// once, so the old one stays on screen until then.
        /// </summary>
        public void CloseDesigner(bool complete)
        {
            CloseLayer();
            ClearControls();
            if (complete)
                ShowEmptyPanel(viewPanel.BackColor);
        }

        public void ShowEmptyPanel(Color backColor)
        {
            viewPanel.BackColor = backColor;
            emptyLabel.BackColor = backColor;
            if (layer == null)
            {
                emptyLabel.Text = "Select a command bar, menu, ribbon or backstage component to edit it here.";
                ShowView(emptyLabel);
            }
        }

        public void BeginUpdate(int controlId)
        {
            if (layer != null)
                layer.BeginUpdateView(controlId);
        }

        public void EndUpdate(int controlId)
        {
            if (layer != null)
                layer.EndUpdateView(controlId);
        }

        public void AddControl(string typeName, int controlId, int controlsRestricted, string supportedTypes, string defaultCollectionName, bool isMovable)
        {
            RegisterControl(typeName, controlId, controlsRestricted, supportedTypes, defaultCollectionName, isMovable);
            if (layer != null)
                layer.AddControlView(typeName, controlId);
        }

        public void SetParent(int parentId, string collectionName, int controlId, int index, string supportedTypes)
        {
            LinkControl(parentId, collectionName, controlId, index, supportedTypes);
            if (layer != null)
                layer.SetParentControlView(parentId, controlId, index, collectionName);
        }

        public void DeleteControl(int controlId)
        {
            PaneControl control = GetControl(controlId);
            int parentId = control != null ? control.ParentId : -1;
            UnregisterControl(controlId);
            if (layer != null)
                layer.DeleteControlView(controlId, parentId);
        }

        public void SelectControl(int controlId, string collectionName, int itemIndex)
        {
            if (layer != null)
                layer.SelectControlView(controlId, collectionName, itemIndex);
        }

        /// <summary>
        /// deleteValue: the value only stands in for an empty one (a menu separator's caption is
        /// its site name), so the preview gets it empty.
        /// </summary>
        public void UpdateProp(int controlId, string propName, object value, bool deleteValue)
        {
            if (deleteValue)
                value = value is string ? string.Empty : null;
            if (layer != null)
                layer.UpdateControlPropertyView(controlId, propName, value);
        }

        /// <summary>The name Type.GetType finds a runtime component type (ObroVik.MSO) by.</summary>
        internal static string GetRuntimeTypeName(string typeName)
        {
            Type type = typeof(ObroVik.MSO.OBDELIXCommandBar).Assembly.GetType("ObroVik.MSO." + typeName);
            return type != null ? type.AssemblyQualifiedName : typeName;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (layer != null)
                layer.UserPreferenceChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
                CloseLayer();
            }
            base.Dispose(disposing);
        }
    }
}
