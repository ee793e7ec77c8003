/*
 * Mirrors the components of a component document designer into a separate designer pane and keeps
 * the two in step in both directions. Initialize wires up the host's selection and
 * component-change services and a thread keyboard hook. Selecting a supported container builds its
 * tree in the pane, keyed by hash-code ids, and later property, add and remove events are
 * forwarded to the pane. Requests from the pane (create, remove, move, select, show properties,
 * default action) come back keyed by those ids. They are applied to the host's components, usually
 * inside designer transactions and often by reassigning a copied collection so the change service
 * reports the change. The lockFeedback flag and the queue of newly added components link the two
 * directions, and a static list lets one instance close the designers of all others when its
 * selection starts changing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using VSLangProj80;
using VSLangProj;
using EnvDTE;
using EnvDTE80;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using ObroVik.MSO;
using ObroVik.Projects.Common;
using System.Runtime.InteropServices;
using RibbonSurface = ObroVik.Projects.VisualDesigner.RibbonSurface;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ObroVik.Design
{
    /// <summary>
    /// Implements IWin32Window so the instance can own its message boxes through Handle, and
    /// IDisposable so that hooks, GC handles and service subscriptions are released. The finalizer
    /// routes through the same Dispose.
    /// </summary>
    internal class VisualDesigner : IWin32Window, IDisposable
    {
         #region Variables and constants
        /// <summary>
        /// Each instance is added on construction and removed on Dispose. SelectionChanging walks
        /// this list to close the designers of every other instance, so only the designer whose
        /// selection is changing keeps its pane content.
        /// </summary>
        public static List<VisualDesigner> ActiveDesigners = new List<VisualDesigner>();
        /// <summary>
        /// Guards Dispose so the teardown runs once, even when both an explicit call and the
        /// finalizer reach it.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// When true, Initialize hosts the parent of the default view instead of the view itself,
        /// and the surface keeps its own colors.
        /// </summary>
        private bool windowsFormsSupport;
        /// <summary>
        /// Used as a ComponentDocumentDesigner. The site container of its component is the list
        /// that is searched whenever a pane id must be turned back into a component.
        /// </summary>
        private object rootDesigner;
        /// <summary>
        /// The control docked inside the surface. Its BackColor also colors the pane and the empty
        /// panel shown by CloseDesigner.
        /// </summary>
        private Control defaultView;
        private DesignerSurface designerSurface;
        /// <summary>
        /// The host whose services, transactions and components all changes go through.
        /// Pane-created components are made with its CreateComponent.
        /// </summary>
        private IDesignerHost designerHost;
        /// <summary>
        /// Null unless Initialize was asked to show the bottom designer. Nearly every pane-facing
        /// helper checks for null and does nothing without a pane.
        /// </summary>
        private DesignerPaneManager designerPane;
        /// <summary>
        /// Source of the add, change and remove events that drive the pane. It is subscribed in
        /// Initialize and unsubscribed in Dispose.
        /// </summary>
        private IComponentChangeService componentChangeService;
        /// <summary>
        /// Read for the primary selection and written when the pane selects something. Its
        /// SelectionChanging and SelectionChanged events drive the cross-instance close and the
        /// pane rebuild.
        /// </summary>
        private ISelectionService selectionService;
        /// <summary>
        /// Taken from the host's ProjectItem service. It supplies the active and main window
        /// handles, the version passed to the surface and pane, and the Properties window command.
        /// </summary>
        private DTE dteApp;
        /// <summary>
        /// The container currently opened in the pane, or null when no designer is open. The
        /// Select*Container methods set it, and only CloseDesigner clears it.
        /// </summary>
        private IComponent activeRootComponent;
        /// <summary>
        /// Components reported by ComponentAdded that the pane does not show yet. They are placed
        /// when a later collection-property change lists them, and are dropped on removal or in
        /// CloseDesigner.
        /// </summary>
        private ArrayList newComponentsList;
        /// <summary>
        /// Set while this class itself changes the selection or collections. The change, selection
        /// and keyboard handlers then skip their reaction instead of echoing the change back to the
        /// pane.
        /// </summary>
        private bool lockFeedback;
        /// <summary>
        /// Service provider handed to the surface and pane. It is stored by both constructors
        /// before anything else runs.
        /// </summary>
        private IOleServiceProvider services;
        /// <summary>
        /// Win32 hook type ids (4 is the call-window-procedure hook, 2 the keyboard hook) and the
        /// key-down and key-up message ids.
        /// </summary>
        const int WH_CALLWNDPROC = 4;
        const int WH_KEYBOARD = 2;
        const int WM_KEYDOWN = 0x100;
        const int WM_KEYUP = 0x101;
        
        // unmanaged code related  
        delegate IntPtr CallWndHookProc(int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Supplies the thread id, so the keyboard hook in Initialize covers only the thread that
        /// creates the designer rather than the whole desktop.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();
        /// <summary>
        /// Overload taking the call-window-procedure delegate. A second overload below takes the
        /// keyboard delegate, because the marshaller needs a concrete delegate type for the
        /// callback.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr SetWindowsHookEx(int idHook, CallWndHookProc lpfn, IntPtr hInstance, int threadId);
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern bool UnhookWindowsHookEx(IntPtr hhk);
        /// <summary>
        /// Both hook procedures forward through this, passing the hook handle they were installed
        /// with, so later hooks in the chain still see the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Holds a hook handle as returned by SetWindowsHookEx despite the name. Zero means no hook
        /// of this kind is installed, and Dispose only unhooks non-zero handles.
        /// </summary>
        IntPtr oldEnvdteHookProc = IntPtr.Zero;
        /// <summary>
        /// Keeps a hook delegate reachable while native code may still hold its function pointer.
        /// Dispose frees it only after the hook is removed.
        /// </summary>
        GCHandle envdteHookProcHandle;

        delegate IntPtr KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr SetWindowsHookEx(int idHook, KeyboardHookProc lpfn, IntPtr hInstance, int threadId);

        /// <summary>
        /// Handle of the thread keyboard hook installed in Initialize. It is passed to
        /// CallNextHookEx on every keystroke and to UnhookWindowsHookEx in Dispose.
        /// </summary>
        IntPtr oldKeyboardHookProc = IntPtr.Zero;
        /// <summary>
        /// The delegate must stay referenced as long as the hook is installed. Both this field and
        /// keyboardHookProcHandle hold it.
        /// </summary>
        KeyboardHookProc keyboardHookProc;
        /// <summary>
        /// Allocated in Initialize right after keyboardHookProc is created, and freed in Dispose
        /// after UnhookWindowsHookEx.
        /// </summary>
        GCHandle keyboardHookProcHandle;
        delegate void SendAsyncProc(int hwnd, uint uMsg, uint dwData, int lResult);
        /// <summary>
        /// Kept alive by sendAsyncProcHandle in the same way as the hook delegate.
        /// </summary>
        SendAsyncProc sendAsyncProc;

        GCHandle sendAsyncProcHandle;

        /// <summary>
        /// Managed mirror of the native structure a call-window-procedure hook receives through
        /// lParam. The sequential layout and the field order must match that structure for
        /// PtrToStructure to read it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        [ComVisible(false)]
        private class CWPSTRUCT
        {
            public IntPtr lParam;
            public IntPtr wParam;
            public uint message;
            public IntPtr hwnd;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Registers itself in ActiveDesigners first. Initialize must still be called before the
        /// instance does any designer work, because the host, surface, services and hook are only
        /// set there.
        /// </summary>
        public VisualDesigner(IOleServiceProvider services)
        {
            VisualDesigner.ActiveDesigners.Add(this);
            
            this.services = services;
            newComponentsList = new ArrayList();
            LoadImages();
        
        }
        /// <summary>
        /// Same as the other constructor, but it also records windowsFormsSupport, which Initialize
        /// reads to choose the hosted control and to decide whether colors are copied.
        /// </summary>
        public VisualDesigner(IOleServiceProvider services, bool windowsFormsSupport)
        {
            VisualDesigner.ActiveDesigners.Add(this);
            
            this.services = services;
            this.windowsFormsSupport = windowsFormsSupport;
            newComponentsList = new ArrayList();
            LoadImages();
        
        }
        #endregion
        #region Destructor
        /// <summary>
        /// Reaches the same one-time teardown as an explicit Dispose. After a normal Dispose the
        /// finalizer is suppressed.
        /// </summary>
        ~VisualDesigner()
        {
            Dispose();
        }
        #endregion
    
        #region IDispose implementation
        /// <summary>
        /// Teardown order: leave ActiveDesigners so other instances stop closing this one, let the
        /// surface prepare, dispose the pane, drop the queue, unsubscribe from both services,
        /// remove the hooks, and only then free the GC handles that keep the hook delegates alive.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                if (VisualDesigner.ActiveDesigners.Contains(this))
                    VisualDesigner.ActiveDesigners.Remove(this);
                // The surface gets its BeforeDestroy notice before the pane it hosts is disposed.
                if (designerSurface != null)
                {
                    designerSurface.BeforeDestroy();
                }
                if (designerPane != null)
                {
                    designerPane.Dispose();
                    designerPane = null;
                }
                if (newComponentsList != null)
                {
                    newComponentsList.Clear();
                    newComponentsList = null;
                }
                // Removal builds new delegate instances. Delegate removal matches by target and
                // method, so these detach the handlers attached in Initialize.
                if (componentChangeService != null)
                {
                    componentChangeService.ComponentChanged -= new ComponentChangedEventHandler(ComponentPropertyChanged);
                    componentChangeService.ComponentChanging -= new ComponentChangingEventHandler(ComponentPropertyChanging);
                    componentChangeService.ComponentAdding -= new ComponentEventHandler(ComponentAdding);
                    componentChangeService.ComponentAdded -= new ComponentEventHandler(ComponentAdded);
                    componentChangeService.ComponentRemoving -= new ComponentEventHandler(ComponentRemoving);
                    componentChangeService.ComponentRemoved -= new ComponentEventHandler(ComponentRemoved);
                }
                RefreshSelectionServiceInstance();
                if (selectionService != null)
                {
                    selectionService.SelectionChanged -= new EventHandler(SelectionChanged);
                    selectionService.SelectionChanging -= new EventHandler(SelectionChanging);
                }                

                // Unhooking must come before the handles below are freed. The reverse order would
                // let native code call a delegate that the collector may already have reclaimed.
                if (oldEnvdteHookProc != IntPtr.Zero)
                {
                    UnhookWindowsHookEx(oldEnvdteHookProc);
                    oldEnvdteHookProc = IntPtr.Zero;
                }
                if (oldKeyboardHookProc != IntPtr.Zero)
                {
                    UnhookWindowsHookEx(oldKeyboardHookProc);
                    oldKeyboardHookProc = IntPtr.Zero;
                }                
                if (envdteHookProcHandle.IsAllocated)
                    envdteHookProcHandle.Free();
                if (keyboardHookProcHandle.IsAllocated)
                    keyboardHookProcHandle.Free();
                if (sendAsyncProcHandle.IsAllocated)
                    sendAsyncProcHandle.Free();
            }
            // Runs on every call, including repeats after the first teardown.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Owner window for the message boxes this class shows. It returns the DTE active window
        /// when that can be read and falls back to the main window; errors while reading the active
        /// window are ignored. Before Initialize sets dteApp it returns Zero.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                if (dteApp != null)
                {
                    IntPtr hWnd = IntPtr.Zero;
                    try
                    {
                        Window wnd = dteApp.ActiveWindow;
                        if (wnd != null)
                            hWnd = (IntPtr)wnd.HWnd;
                    }
                    catch
                    {
                    }
                    if (hWnd == IntPtr.Zero)
                    {
                        hWnd = (IntPtr)dteApp.MainWindow.HWnd;
                    }
                    return hWnd;
                }
                return IntPtr.Zero;
            }
        }
        
        /// <summary>
        /// Must be called once after construction, before any event can arrive. The host must
        /// provide a ProjectItem service, whose DTE becomes dteApp. The order matters: the surface,
        /// the pane and Handle all use dteApp, and the selection service must exist before the pane
        /// is created with it.
        /// </summary>
        public void Initialize(object rootDesigner, Control defaultView, IDesignerHost designerHost, string windowName, bool showBottomDesigner, bool showTopPanel)
        {
            this.rootDesigner = rootDesigner;
            this.defaultView = defaultView;
            this.designerHost = designerHost;

            ProjectItem pi = (ProjectItem)designerHost.GetService(typeof(ProjectItem));
            this.dteApp = pi.DTE;
    
            // The DTE version is handed to both the surface and the pane.
            this.designerSurface = new DesignerSurface(this,services, this.designerHost, defaultView, windowName, dteApp.Version);
            // Only the plain hosting mode copies the default view's color to the surface and to
            // its bottom splitter.
            if (!this.windowsFormsSupport)
            {
                this.designerSurface.BackColor = defaultView.BackColor;
                this.designerSurface.BottomUISplitter.BackColor = defaultView.BackColor;
            }

            // Subscribed before the pane exists. SelectionChanged checks designerPane for null, so
            // events arriving during construction do no harm.
            selectionService = (ISelectionService)designerHost.GetService(typeof(ISelectionService));
            selectionService.SelectionChanged += new EventHandler(SelectionChanged);
            selectionService.SelectionChanging += new EventHandler(SelectionChanging);
            
            // Without showBottomDesigner no pane exists. IsDesignerActive then stays false for the
            // life of the instance, so the handlers that check it return early.
            if (showBottomDesigner)
            {
                designerPane = new DesignerPaneManager(dteApp.Version, defaultView, services, selectionService, designerSurface.BottomUISplitter, defaultView.BackColor);
                // The pane scales by DPI from a 96-DPI design basis.
                designerPane.AutoScaleDimensions= new SizeF(96, 96);
                designerPane.AutoScaleMode = AutoScaleMode.Dpi;

                // Pane events carry hash-code ids, which the designerPane_* handlers map back to
                // components of the root designer's container.
                designerPane.OnCreate += new OnCreateDelegate(designerPane_OnCreate);
                designerPane.OnRemove += new OnRemoveDelegate(designerPane_OnRemove);
                designerPane.OnChangeParent += new OnChangeParentDelegate(designerPane_OnChangeParent);
                designerPane.OnSelect += new OnSelectDelegate(designerPane_OnSelect);
                designerPane.OnShowProperties += new OnShowPropertiesDelegate(designerPane_OnShowProperties);
                designerPane.OnDefaultAction += new OnDefaultActionDelegate(designerPane_OnDefaultAction);
                designerPane.OnBeforeStateChange += new OnBeforeStateChangeDelegate(designerPane_OnBeforeStateChange);

                designerSurface.AddBottomInplaceManager(designerPane);
            }
            // In Windows Forms mode the default view's parent becomes the hosted control and fills
            // the surface. defaultView is repointed to that parent, so DefaultView and the empty
            // panel color use the parent from then on.
            if (windowsFormsSupport)
            {
                Control c = this.defaultView.Parent;
                c.Dock = DockStyle.Fill;
                this.defaultView = c;
                designerSurface.Dock = DockStyle.Fill;
            }

            // Docked Fill and brought to the front of the z-order, so the view takes the space
            // left after the surface's other docked parts are laid out.
            designerSurface.Controls.Add(this.defaultView);
            this.defaultView.Dock = DockStyle.Fill;

            this.defaultView.BringToFront();

            designerSurface.BottomDesignerVisibility = showBottomDesigner;
            designerSurface.TopPanelVisibility = showTopPanel;

            // Change events are subscribed only after the surface is built. From here on
            // ComponentAdded, ComponentPropertyChanged and ComponentRemoved keep the pane in step.
            componentChangeService = (IComponentChangeService)designerHost.GetService(typeof(IComponentChangeService));
            componentChangeService.ComponentAdding += new ComponentEventHandler(ComponentAdding);
            componentChangeService.ComponentAdded += new ComponentEventHandler(ComponentAdded);
            componentChangeService.ComponentChanged += new ComponentChangedEventHandler(ComponentPropertyChanged);
            componentChangeService.ComponentChanging += new ComponentChangingEventHandler(ComponentPropertyChanging);
            componentChangeService.ComponentRemoving += new ComponentEventHandler(ComponentRemoving);
            componentChangeService.ComponentRemoved += new ComponentEventHandler(ComponentRemoved);
            

            // Seeds the pane header with the site name of the current primary selection, without
            // marking it as shown in the designer.
            IComponent component = GetSelectedComponent();
            if (designerPane != null)
            {
                if (component != null)
                    designerPane.SetHeaderText(component.Site.Name, false);
                else
                    designerPane.SetHeaderText(null, false);
            }



            // The delegate and its GCHandle are created before the hook, so the function pointer
            // handed to SetWindowsHookEx stays valid. The hook is thread-local and is installed
            // without a module handle.
            keyboardHookProc = new KeyboardHookProc(ThreadKeyboardFilterProc);
            keyboardHookProcHandle = GCHandle.Alloc(keyboardHookProc);

            sendAsyncProc = new SendAsyncProc(SendAsyncProcHandler);
            sendAsyncProcHandle = GCHandle.Alloc(sendAsyncProc);           

            // A failed call returns Zero, and Dispose then skips UnhookWindowsHookEx for it.
            oldKeyboardHookProc = SetWindowsHookEx(WH_KEYBOARD, keyboardHookProc, IntPtr.Zero, GetCurrentThreadId());

        }
        #region Properties

        public object RootDesigner
        {
            get { return rootDesigner; }
        }
        public IDesignerHost DesignerHost
        {
            get { return designerHost; }
        }
        /// <summary>
        /// Returns the surface, not the default view. GetNativeComponentTray scans this control's
        /// direct children.
        /// </summary>
        public Control View
        {
            get { return designerSurface; }
        }

        public Control DefaultView
        {
            get { return defaultView; }
        }


        /// <summary>
        /// Both properties read false and ignore writes until Initialize has created the surface.
        /// </summary>
        public bool IsAutoArrange
        {
            get
            {
                return (designerSurface != null && designerSurface.IsAutoArrange);
            }
            set
            {
                if (designerSurface != null)
                    designerSurface.IsAutoArrange = value;
            }
        }
        public bool IsHelpPanelVisible
        {
            get
            {
                return (designerSurface != null && designerSurface.IsHelpPanelVisible);
            }
            set
            {
                if (designerSurface != null)
                    designerSurface.IsHelpPanelVisible = value;
            }
        }
  
        #endregion


        private void NativeParent_ControlAdded(object sender, ControlEventArgs e)
        {

        }
        private void NativeParent_ControlRemoved(object sender, ControlEventArgs e)
        {

        }
        /// <summary>
        /// Returns the first direct child of the surface whose type name matches "ComponentTray" by
        /// Utilities.CompareOBDELIXStrings, or null. Nested controls are not searched.
        /// </summary>
        internal Control GetNativeComponentTray()
        {
            for (int i = 0; i < View.Controls.Count; i++)
            {
                Control c = View.Controls[i];
                if (Utilities.CompareOBDELIXStrings(c.GetType().Name, "ComponentTray"))
                    return c;
            }
            return null;
        }
        private void RefreshSelectionServiceInstance()
        {
        }

        /// <summary>
        /// Returns the primary selection only when it is an IComponent, otherwise null. It is also
        /// null when nothing is selected.
        /// </summary>
        private IComponent GetSelectedComponent()
        {
            RefreshSelectionServiceInstance();
            if (selectionService != null && selectionService.SelectionCount > 0)
            {
                object primarySelection = selectionService.PrimarySelection;
                if (primarySelection is IComponent)
                    return primarySelection as IComponent;
            }
            return null;
        }

        /// <summary>
        /// Returns null, not an empty collection, when nothing is selected.
        /// </summary>
        private ICollection GetSelectedComponents()
        {
            RefreshSelectionServiceInstance();
            if (selectionService != null && selectionService.SelectionCount > 0)
            {
                return selectionService.GetSelectedComponents();
            }
            return null;
        }
        private bool IsComponentSelected(IComponent component)
        {
            RefreshSelectionServiceInstance();
            if (selectionService != null)
                return selectionService.GetComponentSelected(component);
            return false;
        }

        /// <summary>
        /// Maps a pane id back to a component by a linear search of the root container, comparing
        /// each component's GetHashCode with the id. The first match wins, and null means no match.
        /// AddControl and the other pane helpers produce ids the same way.
        /// </summary>
        private IComponent GetComponentById(int id)
        {
            IContainer cnt = (rootDesigner as ComponentDocumentDesigner).Component.Site.Container;
            if (cnt != null)
            {
                foreach (IComponent component in cnt.Components)
                {
                    if (component.GetHashCode() == id)
                        return component;
                }
            }
            return null;
        }


        /// <summary>
        /// Replaces the whole selection with this single component. Selection-service events that
        /// follow reach SelectionChanging and SelectionChanged, which close other designers and
        /// rebuild this pane.
        /// </summary>
        public void SelectComponent(IComponent component)
        {
            RefreshSelectionServiceInstance();
            if (selectionService != null)
            {
                ArrayList al = new ArrayList();
                al.Add(component);
                selectionService.SetSelectedComponents(al);
            }

        }

        /// <summary>
        /// The pane mirrors model changes only when it exists, neither collection editor has an
        /// open instance, and the pane is in its default state. While an editor is open, property
        /// and removal events are not forwarded.
        /// </summary>
        private bool IsDesignerActive()
        {
            return (designerPane != null && OBDELIXCustomTreeViewCollectionEditor.ActiveInstance == null && OBDELIXRibbonItemCollectionEditor.ActiveInstance == null && designerPane.CurrentState == DesignerPaneManager.DPState.dpsDefault);
        }

        private void ComponentRemoving(object sender, ComponentEventArgs e)
        {
        }

        private void ComponentPropertyChanging(object sender, ComponentChangingEventArgs e)
        {

        }

        private void ComponentAdding(object sender, ComponentEventArgs e)
        {

        }

        /// <summary>
        /// Removes the component from the pane. Containers are deleted directly. Child components
        /// are deleted inside a BeginUpdate/EndUpdate pair on their owner, which comes from
        /// Collection.Owner; for task-pane items and XLL descriptors it is read by reflection.
        /// Nothing changes in the pane while no container is open.
        /// </summary>
        private void ComponentRemoved(object sender, ComponentEventArgs e)
        {
            try
            {
                // A tree editor's new component that its Cancel destroys leaves the queue.
                if (newComponentsList != null)
                    newComponentsList.Remove(e.Component);
                if (!IsDesignerActive())
                    return;
                if (activeRootComponent != null)
                {
                    // A removed container is deleted from the pane even when it is not the active
                    // root.
                    if (IsSupportedMSOContainers(e.Component) || IsSupportedRibbonContainers(e.Component) || IsSupportedExtensions(e.Component) || IsSupportedXLLs(e.Component))
                    {
                        DeleteControl(e.Component);
                    }
                    else if (IsSupportedChildControl(e.Component))
                    {
                        IComponent parent = null;
                        // Only these two child kinds expose a typed Collection. Without an owner,
                        // nothing is deleted from the pane.
                        if (e.Component is OBDELIXCommandBarControl)
                        {
                            OBDELIXBaseControlCollection col = (e.Component as OBDELIXCommandBarControl).Collection;
                            if (col != null)
                            {
                                parent = col.Owner as IComponent;
                            }
                        }
                        else if (e.Component is OBDELIXRibbonCustomControl)
                        {
                            OBDELIXRibbonControlCollection col = (e.Component as IADXRibbonComponent).Collection;
                            if (col != null)
                            {
                                parent = col.Owner as IComponent;
                            }
                        }
                        if (parent != null)
                        {
                            ControlBeginUpdate(parent);
                            try
                            {
                                DeleteControl(e.Component);
                            }
                            finally
                            {
                                ControlEndUpdate(parent);
                            }
                        }
                    }
                    else if (IsSupportedChildExtensions(e.Component))
                    {
                        // Task-pane items share no base type here, so Collection and Owner are
                        // read by name through reflection. A missing member makes InvokeMember
                        // throw out of this handler after the finally block runs.
                        object col = e.Component.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, e.Component, null);
                        if (col != null)
                        {
                            IComponent parent = col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent;
                            if (parent != null)
                            {
                                ControlBeginUpdate(parent);
                                try
                                {
                                    DeleteControl(e.Component);
                                }
                                finally
                                {
                                    ControlEndUpdate(parent);
                                }
                            }
                        }
                    }
                    else if (IsSupportedChildXLLs(e.Component))
                    {
                        // Function and parameter descriptors use the same reflective lookup. A
                        // parameter descriptor's owner is its function descriptor, so the update
                        // brackets that function rather than the category.
                        object col = e.Component.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, e.Component, null);
                        if (col != null)
                        {
                            IComponent parent = col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent;
                            if (parent != null)
                            {
                                ControlBeginUpdate(parent);
                                try
                                {
                                    DeleteControl(e.Component);
                                }
                                finally
                                {
                                    ControlEndUpdate(parent);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the early return when the pane is inactive.
                CheckDesignableControls();
            }
        }

        /// <summary>
        /// Queues a child component instead of adding it to the pane at once. Its place is only
        /// known when its owner's collection property changes, which ComponentPropertyChanged
        /// handles.
        /// </summary>
        private void ComponentAdded(object sender, ComponentEventArgs e)
        {
            // Called before any check, so it also runs while the pane is inactive.
            CheckDesignableControls();
            // A tree editor's new component waits in the queue for the change the editor makes at OK.
            if (!IsDesignerActive() && OBDELIXCustomTreeViewCollectionEditor.ActiveInstance == null)
                return;
            // Containers and ribbon or backstage items are never queued. Containers enter the pane
            // only through the Select*Container methods.
            if (activeRootComponent != null)
            {
                if (IsSupportedChildControl(e.Component) ||
                    IsSupportedChildExtensions(e.Component) ||
                    IsSupportedChildXLLs(e.Component))
                {
                    newComponentsList.Add(e.Component);
                }
            }
        }

        /// <summary>
        /// Looks for an attribute declared on the property itself (inherited attributes are not
        /// considered) whose type name contains SupportedInVisualDesignerAttribute, and reads its
        /// Visible property by reflection into visible. Matching by name accepts any attribute type
        /// with that name. If none is found it returns false and leaves visible unchanged.
        /// </summary>
        private bool IsPropertySupported(PropertyInfo pinfo, ref bool visible)
        {
            Attribute[] attrs = (Attribute[])pinfo.GetCustomAttributes(false);
            foreach (Attribute a in attrs)
            {
                if (a.GetType().Name.IndexOf("SupportedInVisualDesignerAttribute") != -1)
                {
                    visible = Convert.ToBoolean(a.GetType().InvokeMember("Visible",
                            BindingFlags.GetProperty,
                            null, a, null));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the name given by the control's DefaultPropertyAttribute, or an empty string.
        /// AddControl passes it both to GetAllowedTypes and to the pane as the control's collection
        /// name.
        /// </summary>
        private string GetDefaultCollectionName(object control)
        {
            DefaultPropertyAttribute attr = (DefaultPropertyAttribute)TypeDescriptor.GetAttributes(control)[typeof(DefaultPropertyAttribute)];
            if (attr != null && !String.IsNullOrEmpty(attr.Name))
                return attr.Name;
            return String.Empty;
        }

        /// <summary>
        /// Finds which CollectionBase-derived property of control currently holds collection,
        /// comparing with Equals, and returns that property's name. It returns an empty string when
        /// no property holds it. Used to tell the pane which collection a selected ribbon item sits
        /// in.
        /// </summary>
        private string GetCollectionNameByReference(object control, object collection)
        {
            foreach(PropertyDescriptor pd in TypeDescriptor.GetProperties(control)) 
            {
                if(pd.PropertyType != null && pd.PropertyType.IsSubclassOf(typeof(CollectionBase))) 
                {
                    object value = pd.GetValue(control);
                    if(value != null && value.Equals(collection)) 
                        return pd.Name;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Forwards a property change of a supported component while a designer is open. Name
        /// changes go straight through and TrayLocation is ignored. Any other property must carry
        /// the designer attribute found by IsPropertySupported. A non-visible one is sent as a
        /// plain value, a visible CollectionBase property triggers the collection reconciliation
        /// below, and other visible properties are sent as values.
        /// </summary>
        private void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
        {
            if (!IsDesignerActive())
                return;

            // lockFeedback silences this handler while this class reassigns collections itself, as
            // in the removal step of ChangeParent and in RemoveComponent.
            if (activeRootComponent != null && !lockFeedback && IsSupportedControl(e.Component as IComponent))
            {
                if (e.Member != null)
                {
                    if(e.Member.Name == "TrayLocation")
                        return;
                    if (e.Member.Name == "Name")
                    {
                        SetControlProperty(e.Component as IComponent, e.Member, e.NewValue, e.OldValue);
                    }
                    else
                    {
                        // Looked up by name on the runtime type. A member that is not a public
                        // property ends processing here.
                        PropertyInfo pinfo = e.Component.GetType().GetProperty(e.Member.Name);
                        if (pinfo != null)
                        {
                            bool visible = false;
                            if (IsPropertySupported(pinfo, ref visible))
                            {
                                if (!visible)
                                {
                                    ControlBeginUpdate((IComponent)e.Component);
                                    try
                                    {
                                        SetControlProperty(e.Component as IComponent, e.Member, e.NewValue, e.OldValue);
                                    }
                                    finally
                                    {
                                        ControlEndUpdate((IComponent)e.Component);
                                    }
                                }
                                else
                                {
                                    // A visible collection property changed, typically because its
                                    // owner was given a copied collection after an add, remove or
                                    // move.
                                    if (pinfo.PropertyType.BaseType != null && pinfo.PropertyType.IsSubclassOf(typeof(CollectionBase)))
                                    {
                                        IList list = pinfo.GetValue(e.Component, null) as IList;

                                        // Queued components are matched against the list. Each
                                        // match leaves the queue, is added, is linked at its list
                                        // index, gets its properties and, for ribbon components,
                                        // is expanded with all its children. Example: with list
                                        // [A, N, B] and N queued, N is linked at index 1.
                                        if (newComponentsList != null && newComponentsList.Count > 0)
                                        {
                                            for (int i = 0; i < list.Count; i++)
                                            {
                                                IComponent addedComponent = (IComponent)list[i];

                                                for (int j = 0; j < newComponentsList.Count; j++)
                                                {
                                                    IComponent newComponent = (IComponent)newComponentsList[j];
                                                    if (addedComponent.Equals(newComponent))
                                                    {
                                                        newComponentsList.RemoveAt(j);
                                                        ControlBeginUpdate((IComponent)e.Component);
                                                        try
                                                        {
                                                            AddControl(newComponent);
                                                            // Controls and Items map to the owner's default slot
                                                            // and are sent as a null collection name. Any other
                                                            // property name is passed as a named slot.
                                                            if (pinfo.Name == "Controls" || pinfo.Name == "Items")
                                                                SetControlParent(e.Component as IComponent, null, newComponent, i);
                                                            else
                                                                SetControlParent(e.Component as IComponent, pinfo.Name, newComponent, i);

                                                            SetControlProperties(newComponent);
                                                            if (newComponent is IADXRibbonComponent)
                                                            {
                                                                ProcessChildren(newComponent as IADXRibbonComponent);
                                                            }
                                                        }
                                                        finally
                                                        {
                                                            ControlEndUpdate((IComponent)e.Component);
                                                        }
                                                        // Stops after the first queue match for this list
                                                        // entry and moves on to the next entry.
                                                        break;
                                                    }
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // With no queued components, the list is compared with
                                            // what the pane holds for the same slot.
                                            string collectionName = null;
                                            if (pinfo.Name != "Controls" && pinfo.Name != "Items")
                                                collectionName = pinfo.Name;

                                            int count = GetChildCount((IComponent)e.Component, collectionName);
                                            // An equal count means a reorder: each position whose
                                            // pane child id differs is relinked. Example: list [A,
                                            // B, C] against pane [A, C, B] relinks B at 1 and C at
                                            // 2.
                                            if (list.Count == count)
                                            {
                                                ControlBeginUpdate((IComponent)e.Component);
                                                try
                                                {
                                                    for (int i = 0; i < list.Count; i++)
                                                    {
                                                        if (list[i].GetHashCode() != GetChildId((IComponent)e.Component, collectionName, i))
                                                            SetControlParent((IComponent)e.Component, collectionName, list[i] as IComponent, i);
                                                    }
                                                }
                                                finally
                                                {
                                                    ControlEndUpdate((IComponent)e.Component);
                                                }
                                            }
                                            else if (list.Count > count)
                                            {
                                                // More entries than the pane knows: each entry whose
                                                // id is absent from the pane's first count children
                                                // is linked at its list index. A shorter list is
                                                // left to ComponentRemoved.
                                                ControlBeginUpdate((IComponent)e.Component);
                                                try
                                                {
                                                    for (int i = 0; i < list.Count; i++)
                                                    {
                                                        bool found = false;
                                                        // Ids are hash codes, the same values AddControl
                                                        // registered with the pane.
                                                        int idToFind = list[i].GetHashCode();
                                                        for (int j = 0; j < count; j++)
                                                        {
                                                            if (GetChildId((IComponent)e.Component, collectionName, j) == idToFind)
                                                            {
                                                                found = true;
                                                                break;
                                                            }
                                                        }
                                                        if (!found)
                                                        {
                                                            SetControlParent((IComponent)e.Component, collectionName, list[i] as IComponent, i);
                                                        }
                                                    }
                                                }
                                                finally
                                                {
                                                    ControlEndUpdate((IComponent)e.Component);
                                                }
                                            }
                                        }

                                        // Collection handling never falls through to the plain
                                        // value update below.
                                        return;
                                    }
                                    else
                                    {
                                        ControlBeginUpdate((IComponent)e.Component);
                                        try
                                        {
                                            SetControlProperty(e.Component as IComponent, e.Member, e.NewValue, e.OldValue);
                                        }
                                        finally
                                        {
                                            ControlEndUpdate((IComponent)e.Component);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a component to the container that owns its designer. Containers map to themselves,
        /// command bar controls to their command bar, ribbon controls to their ribbon root, and
        /// task-pane items to their collection's owner. An XLL parameter climbs two owners to its
        /// category, while a function descriptor's owner already is the category. Null input or an
        /// unmatched kind gives null.
        /// </summary>
        private IComponent GetRootSelection(IComponent selection)
        {
            if (selection != null)
            {
                if (IsSupportedMSOContainers(selection))
                {
                    return selection;
                }
                else if (IsSupportedRibbonContainers(selection))
                {
                    return selection;
                }
                else if (IsSupportedExtensions(selection))
                {
                    return selection;
                }
                else if (IsSupportedXLLs(selection))
                {
                    return selection;
                }
                else if (IsSupportedChildControl(selection))
                {
                    if (selection is OBDELIXCommandBarControl)
                    {
                        return (selection as OBDELIXCommandBarControl).GetCommandBar();
                    }
                    else if (selection is OBDELIXRibbonCustomControl)
                    {
                        return (selection as OBDELIXRibbonCustomControl).AsRibbon.Root;
                    }
                }
                else if (IsSupportedChildExtensions(selection))
                {
                    object col = selection.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, selection, null);
                    if (col != null)
                    {
                        return col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent;
                    }
                }
                else if (IsSupportedChildXLLs(selection))
                {
                    object col = selection.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, selection, null);
                    if (col != null)
                    {
                        IComponent owner = col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent;
                        // An owner that is a function category is the root. Otherwise the owner is
                        // treated as a function descriptor, and the search goes up one more
                        // collection.
                        if (IsSupportedXLLs(owner as IComponent))
                            return owner as IComponent;
                        else
                        {
                            col = owner.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, owner, null);
                            if (col != null)
                            {
                                return col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent;
                            }
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// While the pane cannot take a new designer, only its header is refreshed with the root of
        /// the selection. Otherwise the full rebuild runs.
        /// </summary>
        private void SelectionChanged(Object sender, EventArgs e)
        {
            if (!IsDesignerActive())
            {
                if (designerPane != null)
                {
                    IComponent selection = GetSelectedComponent();
                    selection = GetRootSelection(selection);
                    if (selection != null)
                    {
                        designerPane.SetHeaderText(selection.Site.Name, true);
                    }
                    else
                    {
                        designerPane.SetHeaderText(null, false);
                    }
                }
                return;
            }
            SelectionChangedInternal();
        }

        /// <summary>
        /// Opens the designer for the selected component's root container and selects the component
        /// in it. Containers open directly. A child first opens its root if that root is not
        /// active, and the designer closes if the root still is not active afterwards. A selection
        /// of an unsupported kind closes the designer. The method is skipped while lockFeedback is
        /// set, and exceptions are shown in a message box.
        /// </summary>
        private void SelectionChangedInternal()
        {
            if (designerPane != null && !lockFeedback)
            {
                try
                {
                    IComponent selection = GetSelectedComponent();
                    if (selection != null)
                    {
                        bool hasSelection = false;
                        try
                        {
                            if (IsSupportedMSOContainers(selection))
                            {
                                hasSelection = true;
                                SelectMSOContainer(selection);
                            }
                            else if (IsSupportedRibbonContainers(selection))
                            {
                                hasSelection = true;
                                SelectRibbonContainer(selection);
                            }
                            else if (IsSupportedChildControl(selection))
                            {
                                IComponent parent = null;
                                hasSelection = true;
                                if (selection is OBDELIXCommandBarControl)
                                {
                                    parent = (selection as OBDELIXCommandBarControl).GetCommandBar();
                                }
                                else if (selection is OBDELIXRibbonCustomControl)
                                {
                                    parent = (selection as IADXRibbonComponent).Root;
                                }
                                // A child with no reachable root cannot be placed, so the designer
                                // is closed.
                                if (parent == null)
                                {
                                    CloseDesigner(true, true);
                                    return;
                                }

                                // Switching roots rebuilds the pane. When the root is already
                                // active, only the child is selected.
                                if (activeRootComponent != parent)
                                {
                                    if (IsSupportedMSOContainers(parent))
                                    {
                                        SelectMSOContainer(parent);
                                    }
                                    else if (IsSupportedRibbonContainers(parent))
                                    {
                                        SelectRibbonContainer(parent);
                                    }
                                }

                                // Checked again because opening may not have made this parent the
                                // active root, for example when the parent is of neither container
                                // kind.
                                if (activeRootComponent != parent)
                                {
                                    CloseDesigner(true, true);
                                    return;
                                }

                                // An empty collection name with index -1 selects the control
                                // itself rather than an item slot.
                                SelectControl(selection, string.Empty, -1);
                            }
                            else if (IsSupportedExtensions(selection))
                            {
                                hasSelection = true;
                                SelectExtensionContainer(selection);
                            }
                            else if (IsSupportedXLLs(selection))
                            {
                                hasSelection = true;
                                SelectXLLContainer(selection);
                            }
                            else if (IsSupportedChildExtensions(selection))
                            {
                                hasSelection = true;

                                // The owning manager is found through Collection and Owner by
                                // reflection, as in GetRootSelection.
                                object col = selection.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, selection, null);
                                IComponent parent = col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent;
                                if (parent == null)
                                {
                                    CloseDesigner(true, true);
                                    return;
                                }

                                if (activeRootComponent != parent && IsSupportedExtensions(parent))
                                {
                                    SelectExtensionContainer(parent);
                                }

                                if (activeRootComponent != parent)
                                {
                                    CloseDesigner(true, true);
                                    return;
                                }

                                SelectControl(selection, string.Empty, -1);
                            }
                            else if (IsSupportedChildXLLs(selection))
                            {
                                hasSelection = true;

                                IComponent parent = null;
                                // A function descriptor's owner is its category. A parameter
                                // descriptor goes through its function descriptor to reach the
                                // category.
                                if (selection is OBDELIXExcelFunctionDescriptor)
                                {
                                    object col = selection.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, selection, null);
                                    parent = col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent;
                                }
                                else if (selection is OBDELIXExcelParameterDescriptor)
                                {
                                    object col = selection.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, selection, null);
                                    parent = col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent;

                                    col = parent.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, parent, null);
                                    parent = col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent;
                                }
                                if (parent == null)
                                {
                                    CloseDesigner(true, true);
                                    return;
                                }

                                if (activeRootComponent != parent && IsSupportedXLLs(parent))
                                {
                                    SelectXLLContainer(parent);
                                }

                                if (activeRootComponent != parent)
                                {
                                    CloseDesigner(true, true);
                                    return;
                                }

                                SelectControl(selection, string.Empty, -1);
                            }
                            else if (IsSupportedItemControl(selection))
                            {
                                // Ribbon and backstage items are not shown as separate controls.
                                // The pane selects their owner, plus the name and index of the
                                // collection that holds them. Example: the third entry of an
                                // owner's Items collection selects that owner with Items and index
                                // 2.
                                IComponent parent = null;
                                IComponent owner = null;
                                hasSelection = true;
                                // Only ribbon custom controls provide a root here. Other item
                                // kinds leave parent null, and the designer is closed.
                                if (selection is OBDELIXRibbonCustomControl)
                                {
                                    parent = (selection as IADXRibbonComponent).Root;
                                }
                                int index = -1;
                                string collectionName = string.Empty;
                                if (parent == null)
                                {
                                    CloseDesigner(true, true);
                                    return;
                                }

                                owner = (selection as IADXRibbonComponent).Collection.Owner;
                                IList col = (selection as IADXRibbonComponent).Collection;
                                index = col.IndexOf(selection);
                                // The collection name is found by reference, so an item is located
                                // even when its owner has several collection properties.
                                collectionName = GetCollectionNameByReference(owner, col);

                                if (activeRootComponent != parent && IsSupportedRibbonContainers(parent))
                                {
                                    SelectRibbonContainer(parent);
                                }

                                if (activeRootComponent != parent)
                                {
                                    CloseDesigner(true, true);
                                    return;
                                }

                                if (owner != null)
                                {
                                    SelectControl(owner, collectionName, index);
                                }
                            }

                        }
                        finally
                        {
                            // Runs even after the early returns above, so the header always names
                            // the root of the current selection, with hasSelection passed along.
                            selection = GetRootSelection(selection);
                            if (selection != null)
                            {
                                designerPane.SetHeaderText(selection.Site.Name, hasSelection);
                            }
                            else
                            {
                                designerPane.SetHeaderText(null, false);
                            }
                        }
                        // A selection of an unsupported kind leaves no designer open.
                        if (!hasSelection)
                            CloseDesigner(true, true);
                    }
                    else
                    {
                        // With nothing selected, both the header and the designer are cleared.
                        designerPane.SetHeaderText(null, false);
                        CloseDesigner(true, true);
                        return;

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        /// <summary>
        /// Before this designer's selection changes, every other active instance closes its
        /// designer completely but without showing its empty panel.
        /// </summary>
        private void SelectionChanging(Object sender, EventArgs e)
        {
            if (ActiveDesigners.Count > 0)
            {
                foreach (VisualDesigner vd in ActiveDesigners)
                {
                    if (!vd.Equals(this))
                    {
                        try
                        {
                            // Failures are ignored, so one instance that fails to close does not
                            // stop the rest.
                            vd.CloseDesigner(true, false);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any component whose changes the pane mirrors and that the Delete key acts on. Ribbon
        /// commands are excluded even though they match OBDELIXRibbonCustomControl.
        /// </summary>
        private bool IsSupportedControl(IComponent component)
        {
            if (component is OBDELIXCommandBarControl ||
                component is OBDELIXRibbonCustomControl ||
                component is OBDELIXCommandBar ||
                component is OBDELIXExcelFunctionCategory ||
                IsSupportedExtensions(component) ||
                IsSupportedChildExtensions(component) ||
                IsSupportedChildXLLs(component))
            {
                if (!(component is OBDELIXRibbonCommand))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// True for command bar and ribbon controls that sit inside a container. It excludes the
        /// container kinds themselves, ribbon commands, and the item kinds handled by
        /// IsSupportedItemControl.
        /// </summary>
        private bool IsSupportedChildControl(IComponent component)
        {
            if (component is OBDELIXCommandBarControl || component is OBDELIXRibbonCustomControl)
            {
                if (!(component is OBDELIXRibbonOfficeMenu) && 
                    !(component is OBDELIXRibbonTab) && 
                    !(component is OBDELIXRibbonQuickAccessToolbar) && 
                    !(component is OBDELIXBackstageView) && 
                    !(component is OBDELIXRibbonContextMenu) && 
                    !(component is OBDELIXCommandBar) && 
                    !(component is OBDELIXRibbonCommand) && 
                    !(component is OBDELIXRibbonItem) &&
                    !(component is OBDELIXBackstageItem))
                    return true;
            }
            return false;
        }

        private bool IsSupportedItemControl(IComponent component)
        {
            if (component is OBDELIXRibbonItem ||
                component is OBDELIXBackstageItem)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Task-pane and form managers are recognized by exact type name, so no type reference to
        /// them is needed here.
        /// </summary>
        private bool IsSupportedExtensions(IComponent component)
        {
            if (component != null)
            {
                string name = component.GetType().Name;
                if (name == "OBDELIXExcelTaskPanesManager" ||
                    name == "OBDELIXOlFormsManager" ||
                    name == "OBDELIXPowerPointTaskPanesManager" ||
                    name == "OBDELIXWordTaskPanesManager")
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A function category is the XLL root container and is matched by exact type name.
        /// </summary>
        private bool IsSupportedXLLs(IComponent component)
        {
            if (component != null)
            {
                string name = component.GetType().Name;
                if (name == "OBDELIXExcelFunctionCategory")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Items of the managers recognized by IsSupportedExtensions, also matched by exact type
        /// name.
        /// </summary>
        private bool IsSupportedChildExtensions(IComponent component)
        {
            if (component != null)
            {
                string name = component.GetType().Name;
                if (name == "OBDELIXExcelTaskPanesCollectionItem" ||
                    name == "OBDELIXOlFormsCollectionItem" ||
                    name == "OBDELIXPowerPointTaskPanesCollectionItem" ||
                    name == "OBDELIXWordTaskPanesCollectionItem")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Function and parameter descriptors, the two levels beneath a function category.
        /// </summary>
        private bool IsSupportedChildXLLs(IComponent component)
        {
            if (component != null)
            {
                string name = component.GetType().Name;
                if (name == "OBDELIXExcelFunctionDescriptor" ||
                    name == "OBDELIXExcelParameterDescriptor")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The only command bar container kind. SelectMSOContainer casts its argument to this type.
        /// </summary>
        private bool IsSupportedMSOContainers(IComponent component)
        {
            if (component is OBDELIXCommandBar)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ribbon root kinds. Each one opens through SelectRibbonContainer and is the Root that
        /// child ribbon controls report.
        /// </summary>
        private bool IsSupportedRibbonContainers(IComponent component)
        {
            if (component is OBDELIXRibbonOfficeMenu ||
                component is OBDELIXRibbonTab ||
                component is OBDELIXRibbonQuickAccessToolbar ||
                component is OBDELIXBackstageView ||
                component is OBDELIXRibbonContextMenu)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Components that the pane does not show but that the Delete key and DeleteBeforeExecute
        /// may still delete through the host's Delete command.
        /// </summary>
        private bool IsUnsupportedDeletableControls(IComponent component)
        {
            if (component is OBDELIXRibbonCommand ||
                component is OBDELIXBuiltInControl ||
                component is OBDELIXKeyboardShortcut ||
                component is OBDELIXOlBarShortcutManager ||
				component is ObroVik.MSO.ADXOLSolutionModule ||
				component is ObroVik.MSO.OBDELIXBaseAppEvents ||
				component is ObroVik.RTD.ADXRTDTopic ||
				component is ObroVik.SmartTag.OBDELIXSmartTag ||
				component is ObroVik.MSO.ADXMSFormsControl)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only a ribbon tab root gets the separate transparent-color update in
        /// ChangeControlProperty. Other roots receive images that were made transparent beforehand.
        /// </summary>
        private bool IsSupportedActiveXDesigner(IComponent component)
        {
            if (component is OBDELIXRibbonTab)
                return true;
            return false;
        }

        #region Hook procs
        /// <summary>
        /// Call-window-procedure hook body. It passes the message on and returns the next hook's
        /// result. Negative codes are forwarded untouched, as hook procedures must do.
        /// </summary>
        private IntPtr ThreadMessageFilterProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode < 0)
                return CallNextHookEx(oldEnvdteHookProc, nCode, wParam, lParam);
            IntPtr ret = CallNextHookEx(oldEnvdteHookProc, nCode, wParam, lParam);
            CWPSTRUCT m = (CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(CWPSTRUCT));
            return ret;
        }
        /// <summary>
        /// Keyboard hook body. A negative code must be forwarded untouched. Otherwise keys are
        /// examined unless lockFeedback is set or the tree collection editor is open. A handled key
        /// returns 1, which keeps the keystroke from the window, and every other key continues down
        /// the chain.
        /// </summary>
        private IntPtr ThreadKeyboardFilterProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode < 0)
                return CallNextHookEx(oldKeyboardHookProc, nCode, wParam, lParam);
            if (!lockFeedback && OBDELIXCustomTreeViewCollectionEditor.ActiveInstance == null)
            {
                if (ProcessKeys(nCode, wParam, lParam))
                    return new IntPtr(1);
            }
            return CallNextHookEx(oldKeyboardHookProc, nCode, wParam, lParam);
        }
        /// <summary>
        /// Handles a plain Delete key press. Bit 30 of lParam is the previous key state and bit 31
        /// the transition state, so both being zero means a first press, not an autorepeat or a
        /// release. Example: holding Delete sends later messages with bit 30 set, which are
        /// ignored. Any exception is swallowed and the key is reported as unhandled.
        /// </summary>
        private bool ProcessKeys(int nCode, IntPtr wParam, IntPtr lParam)
        {
            try
            {

                if (nCode == 0 && wParam != IntPtr.Zero && lParam != IntPtr.Zero)
                {
                    // context is 1 for an autorepeat; transition is 1 for a key release.
                    uint context = (uint)(((long)lParam & 0x40000000) >> 30);
                    uint transition = (uint)(((long)lParam & 0x80000000) >> 31);
                    int key = (int)wParam;

                    // The high bit of GetKeyState is set while a key is down. The left and right
                    // keys are checked separately for Ctrl, Shift and Alt.
                    bool isControlPressed = ((Win32.GetKeyState((int)Keys.LControlKey) & 0x8000) == 0x8000) || ((Win32.GetKeyState((int)Keys.RControlKey) & 0x8000) == 0x8000);
                    bool isShiftPressed = ((Win32.GetKeyState((int)Keys.LShiftKey) & 0x8000) == 0x8000) || ((Win32.GetKeyState((int)Keys.RShiftKey) & 0x8000) == 0x8000);
                    bool isAltPressed = ((Win32.GetKeyState((int)Keys.LMenu) & 0x8000) == 0x8000) || ((Win32.GetKeyState((int)Keys.RMenu) & 0x8000) == 0x8000);

                    //DELETE
                    if (!isControlPressed && !isShiftPressed && !isAltPressed && context == 0 && transition == 0 && key == 46)
                    {
                        Window w = dteApp.ActiveWindow;
                        // Deletes only when the DTE active window's object is this designer's own
                        // host, so a Delete typed in another designer window on the same thread
                        // leaves this selection alone.
                        if (w != null && w.Object is IDesignerHost && w.Object.Equals(designerHost))
                        {
                            IComponent selection = GetSelectedComponent();
                            // Components that are neither shown by the pane nor in the deletable
                            // list keep the default Delete handling.
                            if (IsSupportedControl(selection) || IsUnsupportedDeletableControls(selection))
                            {
                                RemoveComponent(selection);
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }


        private void SendAsyncProcHandler(int hwnd, uint uMsg, uint dwData, int lResult)
        {
            
        }
        #endregion
        private void CheckDesignableControls()
        {

        }

        /// <summary>
        /// Opens a command bar as the pane's root. If a root is already open: null closes the
        /// designer, the same root is only selected, and a different root is closed without the
        /// empty panel before the rebuild. The build adds the bar, its properties, each control at
        /// its index with its properties, and popups recursively, then selects the bar, all inside
        /// one update bracket.
        /// </summary>
        private void SelectMSOContainer(IComponent selection)
        {
            if (activeRootComponent != null)
            {
                if (selection == null)
                {
                    CloseDesigner(true, true);
                    return;
                }
                if (activeRootComponent.Equals(selection))
                {
                    SelectControl(selection, string.Empty, -1);
                    return;
                }
                else
                {
                    CloseDesigner(false, false);
                }
            }
            else if (selection == null)
                return;

            // Set before the pane is filled, so anything that checks activeRootComponent during
            // the build sees this root.
            activeRootComponent = selection;
            OBDELIXCommandBar ctrl = selection as OBDELIXCommandBar;
            // The pane picks the designer to open from the root's type name.
            OpenControlDesigner(ctrl.GetType().Name);
            try
            {
                // BeginUpdate is inside the try, so the EndUpdate in finally pairs with it even
                // when a child fails.
                ControlBeginUpdate(ctrl);
                AddControl(ctrl);

                SetControlProperties(ctrl);
                for (int i = 0; i < ctrl.Controls.Count; i++)
                {
                    OBDELIXCommandBarControl c = ctrl.Controls[i];
                    AddControl(c);
                    SetControlParent(ctrl, null, c, i);
                    SetControlProperties(c);
                    if (c is OBDELIXCommandBarPopup)
                    {
                        // Popups nest, so their contents go through AddPopupControls, which
                        // recurses for any popup inside a popup.
                        AddPopupControls((c as OBDELIXCommandBarPopup).Controls);
                    }
                }
                SelectControl(ctrl, string.Empty, -1);
            }
            finally
            {
                ControlEndUpdate(ctrl);
            }
        }

        private void LoadImages()
        {

        }
        /// <summary>
        /// Same open-or-switch rules as SelectMSOContainer, for the ribbon root kinds. Each direct
        /// child is linked at its index and expanded through ProcessChildren.
        /// </summary>
        private void SelectRibbonContainer(IComponent selection)
        {
            if (activeRootComponent != null)
            {
                if (selection == null)
                {
                    CloseDesigner(true, true);
                    return;
                }
                if (activeRootComponent.Equals(selection))
                {
                    SelectControl(selection, string.Empty, -1);
                    return;
                }
                else
                {
                    CloseDesigner(false, false);
                }
            }
            else if (selection == null)
                return;

            activeRootComponent = selection;

            IADXRibbonComponent ctrl = selection as IADXRibbonComponent;
            OpenControlDesigner(ctrl.GetType().Name);
            try
            {
                ControlBeginUpdate((IComponent)ctrl);
                AddControl((IComponent)ctrl);
                SetControlProperties((IComponent)ctrl);
                for (int i = 0; i < ctrl.Controls.Count; i++)
                {
                    IADXRibbonComponent c = ctrl.Controls[i];
                    AddControl((IComponent)c);
                    SetControlParent((IComponent)ctrl, null, (IComponent)c, i);
                    SetControlProperties((IComponent)c);
                    ProcessChildren(c);
                }
                SelectControl((IComponent)ctrl, string.Empty, -1);
            }
            finally
            {
                ControlEndUpdate((IComponent)ctrl);
            }
        }
        /// <summary>
        /// Depth-first walk that adds every descendant. Besides Controls, a ribbon component may
        /// expose FirstColumn, SecondColumn, PrimaryItem, TopItems and BottomItems. Each non-null
        /// one is first registered as an empty named slot, with slot numbers 0, 1, 0, 1 and 2 in
        /// that order, so the pane knows its allowed types even when it is empty; its children are
        /// then linked by index.
        /// </summary>
        private void ProcessChildren(IADXRibbonComponent ribbonElement)
        {
            if (ribbonElement.Controls != null)
            {
                for (int i = 0; i < ribbonElement.Controls.Count; i++)
                {
                    IADXRibbonComponent c = ribbonElement.Controls[i];
                    AddControl((IComponent)c);
                    SetControlParent((IComponent)ribbonElement, null, (IComponent)c, i);
                    SetControlProperties((IComponent)c);
                    ProcessChildren(c);
                }
            }
            if (ribbonElement.FirstColumn != null)
            {
                // Passing a null control registers the slot itself. See SetControlParent.
                SetControlParent((IComponent)ribbonElement, "FirstColumn", null, 0);
                if (ribbonElement.FirstColumn.Count > 0)
                {
                    for (int i = 0; i < ribbonElement.FirstColumn.Count; i++)
                    {
                        IADXRibbonComponent c = ribbonElement.FirstColumn[i];
                        AddControl((IComponent)c);
                        SetControlParent((IComponent)ribbonElement, "FirstColumn", (IComponent)c, i);
                        SetControlProperties((IComponent)c);
                        ProcessChildren(c);
                    }
                }
            }
            if (ribbonElement.SecondColumn != null)
            {
                SetControlParent((IComponent)ribbonElement, "SecondColumn", null, 1);
                if (ribbonElement.SecondColumn.Count > 0)
                {
                    for (int i = 0; i < ribbonElement.SecondColumn.Count; i++)
                    {
                        IADXRibbonComponent c = ribbonElement.SecondColumn[i];
                        AddControl((IComponent)c);
                        SetControlParent((IComponent)ribbonElement, "SecondColumn", (IComponent)c, i);
                        SetControlProperties((IComponent)c);
                        ProcessChildren(c);
                    }
                }
            }
            // Only the first entry of PrimaryItem is added, at index 0.
            if (ribbonElement.PrimaryItem != null)
            {
                SetControlParent((IComponent)ribbonElement, "PrimaryItem", null, 0);
                if (ribbonElement.PrimaryItem.Count > 0)
                {
                    IADXRibbonComponent c = ribbonElement.PrimaryItem[0];
                    AddControl((IComponent)c);
                    SetControlParent((IComponent)ribbonElement, "PrimaryItem", (IComponent)c, 0);
                    SetControlProperties((IComponent)c);
                    ProcessChildren(c);
                }
            }
            if (ribbonElement.TopItems != null)
            {
                SetControlParent((IComponent)ribbonElement, "TopItems", null, 1);
                if (ribbonElement.TopItems.Count > 0)
                {
                    for (int i = 0; i < ribbonElement.TopItems.Count; i++)
                    {
                        IADXRibbonComponent c = ribbonElement.TopItems[i];
                        AddControl((IComponent)c);
                        SetControlParent((IComponent)ribbonElement, "TopItems", (IComponent)c, i);
                        SetControlProperties((IComponent)c);
                        ProcessChildren(c);
                    }
                }
            }
            if (ribbonElement.BottomItems != null)
            {
                SetControlParent((IComponent)ribbonElement, "BottomItems", null, 2);
                if (ribbonElement.BottomItems.Count > 0)
                {
                    for (int i = 0; i < ribbonElement.BottomItems.Count; i++)
                    {
                        IADXRibbonComponent c = ribbonElement.BottomItems[i];
                        AddControl((IComponent)c);
                        SetControlParent((IComponent)ribbonElement, "BottomItems", (IComponent)c, i);
                        SetControlProperties((IComponent)c);
                        ProcessChildren(c);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a task-pane or forms manager. Its Items list is read by name, and each entry is
        /// linked into the Items slot at its index. A null Items list leaves only the root in the
        /// pane.
        /// </summary>
        private void SelectExtensionContainer(IComponent selection)
        {
            if (activeRootComponent != null)
            {
                if (selection == null)
                {
                    CloseDesigner(true, true);
                    return;
                }
                if (activeRootComponent.Equals(selection))
                {
                    SelectControl(selection, string.Empty, -1);
                    return;
                }
                else
                {
                    CloseDesigner(false, false);
                }
            }
            else if (selection == null)
                return;

            activeRootComponent = selection;

            OpenControlDesigner(((IComponent)selection).GetType().Name);
            try
            {
                ControlBeginUpdate(activeRootComponent);
                AddControl(activeRootComponent);
                SetControlProperties(activeRootComponent);

                IList items = activeRootComponent.GetType().InvokeMember("Items", BindingFlags.GetProperty, null, activeRootComponent, null) as IList;
                if (items != null)
                {
                    for (int iItem = 0; iItem < items.Count; iItem++)
                    {
                        IComponent c = (IComponent)items[iItem];
                        AddControl(c);
                        SetControlParent(activeRootComponent, "Items", c, iItem);
                        SetControlProperties(c);
                    }
                }
                SelectControl(activeRootComponent, string.Empty, -1);
            }
            finally
            {
                ControlEndUpdate(activeRootComponent);
            }
        }
        /// <summary>
        /// Opens a function category. Each function descriptor is linked into FunctionDescriptors,
        /// and its parameters are linked into ParameterDescriptors through ProcessXLLChildren.
        /// </summary>
        private void SelectXLLContainer(IComponent selection)
        {
            if (activeRootComponent != null)
            {
                if (selection == null)
                {
                    CloseDesigner(true, true);
                    return;
                }
                if (activeRootComponent.Equals(selection))
                {
                    SelectControl(selection, string.Empty, -1);
                    return;
                }
                else
                {
                    CloseDesigner(false, false);
                }
            }
            else if (selection == null)
                return;

            activeRootComponent = selection;

            OpenControlDesigner(((IComponent)selection).GetType().Name);
            try
            {
                ControlBeginUpdate(activeRootComponent);
                AddControl(activeRootComponent);
                SetControlProperties(activeRootComponent);

                IList items = activeRootComponent.GetType().InvokeMember("FunctionDescriptors", BindingFlags.GetProperty, null, activeRootComponent, null) as IList;
                if (items != null)
                {
                    for (int iItem = 0; iItem < items.Count; iItem++)
                    {
                        IComponent c = (IComponent)items[iItem];
                        AddControl(c);
                        SetControlParent(activeRootComponent, "FunctionDescriptors", c, iItem);
                        SetControlProperties(c);
                        // The cast requires every entry of FunctionDescriptors to be a function
                        // descriptor.
                        ProcessXLLChildren((OBDELIXExcelFunctionDescriptor)c);
                    }
                }
                SelectControl(activeRootComponent, string.Empty, -1);
            }
            finally
            {
                ControlEndUpdate(activeRootComponent);
            }
        }

        /// <summary>
        /// Parameters are leaves here; no further level is walked below them.
        /// </summary>
        private void ProcessXLLChildren(OBDELIXExcelFunctionDescriptor descriptor)
        {
            for (int iItem = 0; iItem < descriptor.ParameterDescriptors.Count; iItem++)
            {
                OBDELIXExcelParameterDescriptor c = descriptor.ParameterDescriptors[iItem];
                AddControl(c);
                SetControlParent(descriptor, "ParameterDescriptors", c, iItem);
                SetControlProperties(c);
            }
        }

        /// <summary>
        /// The pane chooses its designer by this type name. Without a pane this does nothing.
        /// </summary>
        private void OpenControlDesigner(string typeName)
        {
            if (designerPane != null)
                designerPane.OpenDesigner(typeName);
        }

        /// <summary>
        /// Update calls are keyed by the component's hash id. Every caller pairs this with
        /// ControlEndUpdate in a finally block.
        /// </summary>
        private void ControlBeginUpdate(IComponent component)
        {
            if (designerPane != null)
                designerPane.BeginUpdate(component.GetHashCode());
        }

        private void ControlEndUpdate(IComponent component)
        {
            if (designerPane != null)
                designerPane.EndUpdate(component.GetHashCode());
        }

        /// <summary>
        /// Registers a control with the pane by hash id, along with the child types it accepts as a
        /// semicolon-separated list of type names. Ribbon components get that list from their
        /// non-public GetAllowedTypes method; other controls use fixed lists. For example, a
        /// function category accepts only "OBDELIXExcelFunctionDescriptor".
        /// </summary>
        private void AddControl(IComponent control)
        {
            if (designerPane != null)
            {
                // The default collection name is both the argument to GetAllowedTypes and the
                // collection name given to the pane for this control.
                string parentCollectionName = GetDefaultCollectionName(control);
                if (control is IADXRibbonComponent)
                {
                    IADXRibbonComponent rc = control as IADXRibbonComponent;
                    MethodInfo mi = control.GetType().GetMethod("GetAllowedTypes", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (mi != null)
                    {
                        Type[] types = mi.Invoke(control, new object[] { parentCollectionName }) as Type[];
                        if (types != null)
                        {
                            string supported = string.Empty;
                            for (int iType = 0; iType < types.Length; iType++)
                            {
                                if (!string.IsNullOrEmpty(supported))
                                    supported += ";";
                                supported += types[iType].Name;
                            }
                            designerPane.AddControl(control.GetType().Name, control.GetHashCode(), rc.ControlsRestricted, supported, parentCollectionName, rc.IsMovable);
                        }
                        else
                        {
                            // A null result still registers the control, with an empty
                            // allowed-type list.
                            designerPane.AddControl(control.GetType().Name, control.GetHashCode(), rc.ControlsRestricted, String.Empty, parentCollectionName, rc.IsMovable);
                        }
                    }
                    else
                    {
                        // Ribbon types without a non-public GetAllowedTypes also register with an
                        // empty allowed list.
                        designerPane.AddControl(control.GetType().Name, control.GetHashCode(), rc.ControlsRestricted, String.Empty, parentCollectionName, rc.IsMovable);
                    }
                }
                else
                {
                    string supported = string.Empty;
                    if (control is OBDELIXCommandBar)
                    {
                        supported = "OBDELIXCommandBarAdvancedControl;OBDELIXCommandBarButton;OBDELIXCommandBarComboBox;" +
                                    "OBDELIXCommandBarControl;OBDELIXCommandBarDropDownList;OBDELIXCommandBarEdit;OBDELIXCommandBarPopup";
                    }
                    else if (control is OBDELIXCommandBarPopup)
                    {
                        supported = "OBDELIXCommandBarButton;OBDELIXCommandBarComboBox;" +
                                    "OBDELIXCommandBarControl;OBDELIXCommandBarDropDownList;OBDELIXCommandBarEdit;OBDELIXCommandBarPopup";
                    }
                    else if (control is OBDELIXExcelFunctionCategory)
                    {
                        supported = "OBDELIXExcelFunctionDescriptor";
                    }
                    else if (control is OBDELIXExcelFunctionDescriptor)
                    {
                        supported = "OBDELIXExcelParameterDescriptor";
                    }
                    // Non-ribbon controls always register as movable with a restriction value of
                    // 0. Kinds not listed above, such as task-pane items and parameter
                    // descriptors, get an empty allowed list.
                    designerPane.AddControl(control.GetType().Name, control.GetHashCode(), 0, supported, parentCollectionName, true);
                }
            }
        }

        /// <summary>
        /// With a control, links the control's id at index under the parent's slot. With a null
        /// control, it registers the named slot itself, sending control id -1 and, for ribbon
        /// parents, the allowed types from GetAllowedTypes for that collection name joined by
        /// semicolons. A null collection name means the parent's default slot.
        /// </summary>
        private void SetControlParent(IComponent parent, string parentCollectionName, IComponent control, int index)
        {
            if (designerPane != null)
            {
                if (control == null)
                {
                    string supported = String.Empty;
                    if (parent is IADXRibbonComponent)
                    {
                        MethodInfo mi = parent.GetType().GetMethod("GetAllowedTypes", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (mi != null)
                        {
                            Type[] types = mi.Invoke(parent, new object[] { parentCollectionName }) as Type[];
                            if (types != null)
                            {
                                for (int i = 0; i < types.Length; i++)
                                {
                                    if (!string.IsNullOrEmpty(supported))
                                        supported += ";";
                                    supported += types[i].Name;
                                }
                            }
                        }
                    }
                    designerPane.SetParent(parent.GetHashCode(), parentCollectionName, -1, index, supported);
                }
                else
                    designerPane.SetParent(parent.GetHashCode(), parentCollectionName, control.GetHashCode(), index, null);
            }
        }

        /// <summary>
        /// The pane deletes by hash id. Without a pane this does nothing.
        /// </summary>
        private void DeleteControl(IComponent control)
        {
            if (designerPane != null)
            {
                designerPane.DeleteControl(control.GetHashCode());
            }
        }

        /// <summary>
        /// Pushes the Name property and every property carrying an attribute named like
        /// SupportedInVisualDesignerAttribute, in property-descriptor order. It is used right after
        /// AddControl, so each new control appears with its current values.
        /// </summary>
        private void SetControlProperties(IComponent component)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);
            if (pdc.Count > 0)
            {
                for (int i = 0; i < pdc.Count; i++)
                {
                    PropertyDescriptor pd = pdc[i];
                    bool set = false;

                    foreach (object attr in pd.Attributes)
                    {
                        if (attr.GetType().Name.IndexOf("SupportedInVisualDesignerAttribute") != -1)
                        {
                            set = true;
                            break;
                        }
                    }
                    // Name is always sent. ChangeControlProperty may turn it into a Caption
                    // update.
                    if (set || pd.Name == "Name")
                        ChangeControlProperty(component, pd.Name, pd.GetValue(component));
                }
            }
        }

        /// <summary>
        /// oldValue is not used. The pane receives only the new value, through
        /// ChangeControlProperty.
        /// </summary>
        private void SetControlProperty(IComponent component, MemberDescriptor member, object newValue, object oldValue)
        {
            if (component != null && member != null)
                ChangeControlProperty(component, member.Name, newValue);
        }

        /// <summary>
        /// Decides whether the pane should show the site name as the caption. The first of Caption,
        /// CommandBarName, CategoryName, FunctionName and ParameterName that the component has
        /// decides: the name is used if that property is hidden from browsing or empty. Example: a
        /// browsable Caption of "Save" gives false. A component with none of them gives true.
        /// </summary>
        private bool IsUseNameAsCaption(IComponent component)
        {
            PropertyDescriptor pd;
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(component);

            pd = pdc["Caption"];
            if (pd != null)
            {
                return (!pd.IsBrowsable || String.IsNullOrEmpty((string)pd.GetValue(component)));
            }
            pd = pdc["CommandBarName"];
            if (pd != null)
            {
                return (!pd.IsBrowsable || String.IsNullOrEmpty((string)pd.GetValue(component)));
            }
            pd = pdc["CategoryName"];
            if (pd != null)
            {
                return (!pd.IsBrowsable || String.IsNullOrEmpty((string)pd.GetValue(component)));
            }
            pd = pdc["FunctionName"];
            if (pd != null)
            {
                return (!pd.IsBrowsable || String.IsNullOrEmpty((string)pd.GetValue(component)));
            }
            pd = pdc["ParameterName"];
            if (pd != null)
            {
                return (!pd.IsBrowsable || String.IsNullOrEmpty((string)pd.GetValue(component)));
            }
            return true;
        }

        /// <summary>
        /// Returns a new bitmap that the caller disposes. A Bitmap is cloned, and any other object
        /// type returns null. Icons are sized from the table by index: +4 for a large ribbon
        /// control, plus 1 to 4 at 120, 144, 168 and 192 DPI and above. Example: a large control at
        /// 144 DPI gets index 6, a 48-pixel image, while a normal one at 96 DPI gets 16 pixels.
        /// </summary>
        private Bitmap GetNormalizedImage(object imageObj, object component)
        {
            Bitmap ret = null;

            if (imageObj is Bitmap)
            {
                ret = ((Bitmap)imageObj).Clone() as Bitmap;
            }
            else if (imageObj is byte[] || imageObj is Icon)
            {
                int size = 0;
                int[] sizes = new int[] { 16, 20, 24, 28, 32, 40, 48, 56, 64 };
                // Only ribbon components have a Size. Every other component starts from the
                // smallest entry.
                if (component is IADXRibbonComponent && (component as IADXRibbonComponent).Size == OBDELIXRibbonXControlSize.Large)
                {
                    size = 4;
                }
                if (Utilities.DPI >= 192)
                {
                    size += 4;
                }
                else if (Utilities.DPI >= 168)
                {
                    size += 3;
                }
                else if (Utilities.DPI >= 144)
                {
                    size += 2;
                }
                else if (Utilities.DPI >= 120)
                {
                    size += 1;
                }

                if (imageObj is byte[])
                {
                    using (MemoryStream stream = new MemoryStream((byte[])imageObj))
                    {
                        using (System.Drawing.Image _img = System.Drawing.Image.FromStream(stream))
                        {
                            // Icon data in a byte array is redrawn at the chosen size. Any other
                            // image format keeps its own size.
                            if (_img.RawFormat.Equals(ImageFormat.Icon))
                                ret = new Bitmap(_img, sizes[size], sizes[size]);
                            else
                                ret = _img.Clone() as Bitmap;
                        }
                    }
                }
                else
                {
                    // An Icon object is resized by picking the matching size from the icon before
                    // conversion.
                    using (Icon _icon = new Icon((Icon)imageObj, sizes[size], sizes[size]))
                    {
                        ret = _icon.ToBitmap();
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Turns one property change into pane updates keyed by the component's hash id. Empty
        /// caption-like values fall back to the site name, and a Name change becomes a Caption
        /// update when IsUseNameAsCaption allows. String collections are flattened, ribbon Items
        /// are rebuilt, and any image-related member resends the whole image. Everything else is
        /// sent as is, followed by the dependent properties its RefreshPropertiesListAttribute
        /// lists.
        /// </summary>
        private void ChangeControlProperty(IComponent component, string member, object newValue)
        {
            bool deleteValue = false;

            if (designerPane == null)
                return;
            if (component != null && member != null)
            {
                object value = newValue;
                Attribute attr = null;

                if (member == "Caption" || member == "CommandBarName" || member == "CategoryName" || member == "FunctionName" || member == "ParameterName")
                {
                    // Example: an empty Caption on a control sited as button1 is sent as
                    // "button1".
                    if (String.IsNullOrEmpty((string)value))
                    {
                        // deleteValue becomes true only for an empty caption-like value on a menu
                        // separator.
                        value = component.Site.Name;
                        if (component is OBDELIXRibbonMenuSeparator)
                            deleteValue = true;
                    }
                }
                else if (member == "Name")
                {
                    // Name changes are sent under Caption only when the name serves as the
                    // caption. Otherwise the Name update goes to the pane unchanged.
                    if (IsUseNameAsCaption(component))
                    {
                        member = "Caption";
                        value = component.Site.Name;
                    }
                }
                else if (member == "Abbreviations")
                {
                    PropertyDescriptor pd = TypeDescriptor.GetProperties(component)[member];
                    if (pd != null)
                    {
                        // Abbreviations are sent as a string array, split on CRLF and semicolons
                        // from the collection's string form. An empty collection sends an empty
                        // array.
                        StringCollection sc = pd.GetValue(component) as StringCollection;
                        if (sc.Count > 0)
                        {
                            value = sc.ToString().Replace("\r\n", ";").Split(new char[] { ';' });
                        }
                        else
                            value = new string[0];
                    }
                }
                else if (member == "Items")
                {
                    PropertyDescriptor pd = TypeDescriptor.GetProperties(component)[member];
                    if (pd != null)
                    {
                        if (pd.PropertyType.IsSubclassOf(typeof(StringCollection)))
                        {
                            value = (pd.GetValue(component) as StringCollection).ToString();
                        }
                        else if (pd.PropertyType.IsSubclassOf(typeof(CollectionBase)) && component is IADXRibbonComponent)
                        {
                            // A ribbon Items collection is rebuilt in the pane: DeleteItems,
                            // CreateItems, then AddItem with each item's id, followed by each
                            // item's designer properties through recursion. An empty list is only
                            // deleted. Either way the method returns here with no plain update.
                            IADXRibbonComponent rc = component as IADXRibbonComponent;
                            if (rc.Items != null && rc.Items.Count > 0)
                            {
                                designerPane.UpdateProp(component.GetHashCode(), "DeleteItems", null, deleteValue);
                                designerPane.UpdateProp(component.GetHashCode(), "CreateItems", null, deleteValue);
                                for (int i = 0; i < rc.Items.Count; i++)
                                {
                                    OBDELIXRibbonCustomControl item = rc.Items[i];
                                    int id = item.GetHashCode();
                                    designerPane.UpdateProp(component.GetHashCode(), "AddItem", id, deleteValue);
                                    // TypeDescriptor filters the item's properties to those
                                    // carrying a matching SupportedInVisualDesignerAttribute.
                                    PropertyDescriptorCollection pdsc = TypeDescriptor.GetProperties(item,
                                        new Attribute[] { new SupportedInVisualDesignerAttribute() });
                                    if (pdsc.Count > 0)
                                    {
                                        for (int j = 0; j < pdsc.Count; j++)
                                        {
                                            PropertyDescriptor pds = pdsc[j];
                                            ChangeControlProperty(item, pds.Name, pds.GetValue(item));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                designerPane.UpdateProp(component.GetHashCode(), "DeleteItems", null, deleteValue);
                            }
                            return;
                        }
                    }
                }
                else if (member == "Image" || member == "ImageList" ||
                         member == "ImageTransparentColor" || member == "ImageUrl" ||
                         member == "HTMLText" || member == "Glyph")
                {
                    // Whichever image member changed, the current image state is rebuilt: the
                    // Image index first, or the Glyph object when the index is -1. The result goes
                    // to the pane as Image. ImageTransparentColor is either sent separately
                    // (ribbon tab root) or applied to the bitmap beforehand (other roots). No
                    // glyph and no valid index sends a null Image.
                    int imageIndex = -1;
                    object imageObj = null;
                    string captionOrImageUrl = String.Empty;
                    string htmlText = String.Empty;

                    // The Image property, when present, is read as an int index. Without it the
                    // index stays -1 and the Glyph is used.
                    PropertyDescriptor pd = TypeDescriptor.GetProperties(component)["Image"];
                    if (pd != null)
                        imageIndex = (int)pd.GetValue(component);
                    if (imageIndex == -1)
                    {
                        pd = TypeDescriptor.GetProperties(component)["Glyph"];
                        if (pd != null)
                            imageObj = pd.GetValue(component);
                    }
                    if (String.IsNullOrEmpty(captionOrImageUrl) && String.IsNullOrEmpty(htmlText))
                    {
                        if (imageObj != null)
                        {
                            Bitmap img = null;
                            try
                            {
                                img = GetNormalizedImage(imageObj, component);
                                // The Transparent color is skipped here, so only a real key color
                                // is sent.
                                if (IsSupportedActiveXDesigner(activeRootComponent))
                                {
                                    designerPane.UpdateProp(component.GetHashCode(), "Image", img, deleteValue);
                                    if (img != null)
                                    {
                                        pd = TypeDescriptor.GetProperties(component)["ImageTransparentColor"];
                                        if (pd != null)
                                        {
                                            Color c = (Color)pd.GetValue(component);
                                            if (!c.Equals(Color.FromKnownColor(KnownColor.Transparent)))
                                                designerPane.UpdateProp(component.GetHashCode(), "ImageTransparentColor", c.ToArgb(), deleteValue);
                                        }
                                    }
                                }
                                else
                                {
                                    if (img != null)
                                    {
                                        pd = TypeDescriptor.GetProperties(component)["ImageTransparentColor"];
                                        if (pd != null)
                                        {
                                            Color c = (Color)pd.GetValue(component);
                                            // MakeTransparent failures are ignored, and the bitmap
                                            // is sent unchanged.
                                            if (!c.Equals(Color.FromKnownColor(KnownColor.Transparent)))
                                            {
                                                try
                                                {
                                                    img.MakeTransparent(c);
                                                }
                                                catch (Exception) { }
                                            }
                                        }
                                    }
                                    designerPane.UpdateProp(component.GetHashCode(), "Image", img, deleteValue);
                                }
                            }
                            finally
                            {
                                // The bitmap is disposed right after UpdateProp, so the pane
                                // cannot rely on it after the call returns.
                                if (img != null)
                                {
                                    img.Dispose();
                                }
                            }
                        }
                        else if (imageIndex > -1)
                        {
                            ImageList il = null;
                            pd = TypeDescriptor.GetProperties(component)["ImageList"];
                            if (pd != null)
                            {
                                il = pd.GetValue(component) as ImageList;
                            }
                            // Without its own ImageList, the component falls back to an Images
                            // property on the host's root component.
                            if (il == null)
                            {

                                pd = TypeDescriptor.GetProperties(designerHost.RootComponent).Find("Images", false);
                                if (pd != null)
                                    il = pd.GetValue(designerHost.RootComponent) as ImageList;
                            }
                            // An index at or past the image count sends nothing at all, not even a
                            // null Image.
                            if (il != null && il.Images.Count > 0 && imageIndex < il.Images.Count)
                            {
                                Bitmap img = null;
                                try
                                {
                                    // The image list returns a fresh image, which is disposed in
                                    // the finally block like the glyph bitmap.
                                    img = il.Images[imageIndex].Clone() as Bitmap;
                                    if (IsSupportedActiveXDesigner(activeRootComponent))
                                    {
                                        designerPane.UpdateProp(component.GetHashCode(), "Image", img, deleteValue);
                                        if (img != null)
                                        {
                                            pd = TypeDescriptor.GetProperties(component)["ImageTransparentColor"];
                                            if (pd != null)
                                            {
                                                Color c = (Color)pd.GetValue(component);
                                                // Unlike the glyph path, here the color is sent even
                                                // when it is Transparent.
                                                designerPane.UpdateProp(component.GetHashCode(), "ImageTransparentColor", c.ToArgb(), deleteValue);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (img != null)
                                        {
                                            pd = TypeDescriptor.GetProperties(component)["ImageTransparentColor"];
                                            if (pd != null)
                                            {
                                                Color c = (Color)pd.GetValue(component);
                                                if (!c.Equals(Color.FromKnownColor(KnownColor.Transparent)))
                                                {
                                                    try
                                                    {
                                                        img.MakeTransparent(c);
                                                    }
                                                    catch (Exception) { }
                                                }
                                            }
                                        }
                                        designerPane.UpdateProp(component.GetHashCode(), "Image", img, deleteValue);
                                    }
                                }
                                finally
                                {
                                    if (img != null)
                                    {
                                        img.Dispose();
                                    }
                                }
                            }
                        }

                        else
                        {
                            // Reached when there is no glyph and the index is -1 or below, which
                            // clears the image in the pane.
                            designerPane.UpdateProp(component.GetHashCode(), "Image", null, deleteValue);
                        }
                    }

                    return;
                }
                else
                {
                    // Generic properties may name dependent properties to refresh through
                    // RefreshPropertiesListAttribute.
                    PropertyDescriptor pd = TypeDescriptor.GetProperties(component)[member];
                    if (pd != null)
                    {
                        attr = pd.Attributes[typeof(RefreshPropertiesListAttribute)];
                    }
                }

                designerPane.UpdateProp(component.GetHashCode(), member, value, deleteValue);
                // After the main value, each listed dependent property is read again and sent, so
                // the pane shows the values the change affected. Names that do not resolve are
                // skipped.
                if (attr != null)
                {
                    ArrayList list = ((RefreshPropertiesListAttribute)attr).Properties;
                    PropertyDescriptor pd = null;
                    for (int i = 0; i < list.Count; i++)
                    {
                        pd = TypeDescriptor.GetProperties(component)[(string)list[i]];
                        if (pd != null)
                        {
                            designerPane.UpdateProp(component.GetHashCode(), pd.Name, pd.GetValue(component), deleteValue);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// The child count comes from the pane's own record for the parent's slot, so
        /// ComponentPropertyChanged can compare it with the model. Without a pane it is 0.
        /// </summary>
        private int GetChildCount(IComponent parent, string collectionName)
        {
            if (designerPane != null)
            {
                return designerPane.GetChildCount(parent.GetHashCode(), collectionName);
            }
            return 0;
        }

        /// <summary>
        /// Returns the id the pane holds at index within the parent's slot. Without a pane it is 0.
        /// </summary>
        private int GetChildId(IComponent parent, string collectionName, int index)
        {
            if (designerPane != null)
            {
                return designerPane.GetChildId(parent.GetHashCode(), collectionName, index);
            }
            return 0;
        }

        /// <summary>
        /// Returns -1 without a pane.
        /// </summary>
        private int GetChildIndex(IComponent parent, string collectionName, IComponent control)
        {
            if (designerPane != null)
            {
                return designerPane.GetChildIndex(parent.GetHashCode(), collectionName, control.GetHashCode());
            }
            return -1;
        }

        /// <summary>
        /// Recursively adds popup contents, linking each control to the collection's owner at its
        /// index.
        /// </summary>
        private void AddPopupControls(OBDELIXCommandBarPopupControlCollection collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                OBDELIXCommandBarControl c = collection[i];
                AddControl(c);
                SetControlParent(collection.Owner as IComponent, null, c, i);
                SetControlProperties(c);
                if (c is OBDELIXCommandBarPopup)
                {
                    AddPopupControls((c as OBDELIXCommandBarPopup).Controls);
                }
            }
        }

        /// <summary>
        /// An empty collection name with itemIndex -1 selects the component itself; otherwise the
        /// entry at itemIndex in that collection.
        /// </summary>
        private void SelectControl(IComponent component, string collectionName, int itemIndex)
        {
            if (designerPane != null)
                designerPane.SelectControl(component.GetHashCode(), collectionName, itemIndex);
        }


        /// <summary>
        /// Closes the designer if a root is open: the new-component queue is cleared, the pane
        /// closes with complete passed through, and activeRootComponent is reset even if the pane
        /// throws. With showEmptyPanel the pane then shows an empty panel in the default view's
        /// color, whether or not a root was open.
        /// </summary>
        internal void CloseDesigner(bool complete, bool showEmptyPanel)
        {
            if (designerPane != null)
            {
                if (activeRootComponent != null)
                {
                    try
                    {
                        if (newComponentsList != null)
                            newComponentsList.Clear();

                        designerPane.CloseDesigner(complete);
                    }
                    finally
                    {
                        activeRootComponent = null;
                    }
                }
                if (showEmptyPanel)
                    designerPane.ShowEmptyPanel(this.defaultView.BackColor);
            }
        }

        /// <summary>
        /// Rebuilds the pane from the current selection when the pane can take a designer. The open
        /// root is closed first, so the Select*Container methods rebuild instead of only
        /// reselecting.
        /// </summary>
        internal void RefreshActiveDesigner()
        {
            if (IsDesignerActive())
            {
                if (designerPane != null && activeRootComponent != null)
                {
                    CloseDesigner(true, true);
                }
                SelectionChangedInternal();
            }
        }

        /// <summary>
        /// Creates the component the pane asked for. The parent is found by id, and the type name
        /// must resolve through Type.GetType, which throws for an unknown name. Inside one
        /// transaction the component is created, initialized and added to the parent's collection
        /// (Controls unless a name is given). The parent's property is then set to a copy, so the
        /// reported change lets ComponentPropertyChanged place the component that ComponentAdded
        /// queued.
        /// </summary>
        private void designerPane_OnCreate(string controlType, int parentId, string parentCollectionName)
        {
            if (activeRootComponent != null)
            {
                try
                {
                    IContainer cnt = (rootDesigner as ComponentDocumentDesigner).Component.Site.Container;
                    if (cnt != null)
                    {
                        foreach (IComponent parentRef in cnt.Components)
                        {
                            if (parentRef.GetHashCode() == parentId)
                            {
                                // Resolved with throwOnError, so an unknown type name surfaces in
                                // the message box below.
                                Type type = Type.GetType(controlType, true);
                                if (type == null)
                                    break;

                                string collectionName = "Controls";
                                if (!string.IsNullOrEmpty(parentCollectionName))
                                    collectionName = parentCollectionName;

                                object col = parentRef.GetType().InvokeMember(collectionName, BindingFlags.GetProperty, null, parentRef, null);
                                if (col == null)
                                    break;

                                IComponent newControl = null;

                                using (DesignerTransaction transaction = designerHost.CreateTransaction(String.Format("Creating a new '{0}' component...", controlType)))
                                {
                                    // Creating it through the host sites it in the container and
                                    // raises ComponentAdded, which queues it for the pane.
                                    newControl = designerHost.CreateComponent(type);

                                    try
                                    {
                                        IDesigner designer = designerHost.GetDesigner(newControl);
                                        if (designer is ComponentDesigner)
                                            (designer as ComponentDesigner).InitializeNewComponent(null);

                                        // Ribbon collections take the parent's Ribbons object as a
                                        // second Add argument.
                                        if (parentRef is IADXRibbonComponent)
                                        {
                                            OBDELIXRibbons ribbonForTest = (OBDELIXRibbons)parentRef.GetType().InvokeMember("Ribbons", BindingFlags.GetProperty, 
                                                null, parentRef, null);
                                            col.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, col, new object[] 
                                            { 
                                                newControl, ribbonForTest
                                            });
                                        }
                                        else
                                        {
                                            col.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, col, new object[] 
                                            { 
                                                newControl 
                                            });
                                        }

                                        // Assigning a new collection instance through the property
                                        // descriptor raises the component change. The old instance
                                        // is then emptied and disposed so it no longer holds the
                                        // components.
                                        TypeDescriptor.GetProperties(parentRef)[collectionName].SetValue(parentRef,
                                            col.GetType().InvokeMember("Copy", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, col, null));

                                        (col as IList).Clear();
                                        col.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, col, null);

                                        // A new split button gets a menu child straight away,
                                        // placed the same way. IsControlRemovable keeps that menu
                                        // from being removed on its own.
                                        if (newControl is OBDELIXRibbonSplitButton)
                                        {
                                            OBDELIXRibbonSplitButton button = newControl as OBDELIXRibbonSplitButton;
                                            type = Type.GetType("ObroVik.MSO.OBDELIXRibbonMenu", true);
                                            IComponent newMenu = designerHost.CreateComponent(type);

                                            designer = designerHost.GetDesigner(newMenu);
                                            if (designer is ComponentDesigner)
                                                (designer as ComponentDesigner).InitializeNewComponent(null);

                                            button.Controls.Add(newMenu as OBDELIXRibbonCustomControl, button.Ribbons);

                                            OBDELIXRibbonControlCollection btnCollection = button.Controls;

                                            TypeDescriptor.GetProperties(button)["Controls"].SetValue(button,
                                                button.Controls.Copy());

                                            (btnCollection as IList).Clear();
                                            (btnCollection as IDisposable).Dispose();
                                        }
                                    }
                                    catch
                                    {
                                        // Any failure rolls the transaction back before the
                                        // exception reaches the message box below.
                                        transaction.Cancel();
                                        throw;
                                    }
                                    transaction.Commit();
                                }
                                // Only the first component with a matching id is used.
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        /// <summary>
        /// A removal requested by the pane goes through the same confirm-and-delete path as the
        /// Delete key. An unknown id gives null, which RemoveComponent ignores.
        /// </summary>
        private void designerPane_OnRemove(int controlId)
        {
            if (activeRootComponent != null)
            {
                RemoveComponent(GetComponentById(controlId));
            }
        }

        /// <summary>
        /// A menu owned by a split button cannot be removed. Every other component can.
        /// </summary>
        private bool IsControlRemovable(IComponent component)
        {
            if (component is OBDELIXRibbonMenu)
            {
                OBDELIXRibbonMenu menu = (component as OBDELIXRibbonMenu);
                if (menu.Collection != null && menu.Collection.Owner is OBDELIXRibbonSplitButton)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Confirms and deletes a component through the host's Delete menu command, then moves the
        /// selection. For child components, its collection index and whether its root is selected
        /// are noted first. If the root is selected, the designer is closed and SelectionChanged
        /// rebuilds it after the delete. Otherwise the previous sibling, or the owner for index 0,
        /// becomes selected.
        /// </summary>
        private void RemoveComponent(IComponent component)
        {
            RefreshSelectionServiceInstance();
            if (component != null)
            {
                if (!IsControlRemovable(component))
                    return;

                // Held while the dialog is open, so neither the keyboard hook nor the change
                // handlers react meanwhile. The outer finally always resets it.
                lockFeedback = true;
                // Yes by default, so the delete goes ahead when the dialog is turned off.
                DialogResult dlgRes = DialogResult.Yes;
                try
                {
                    // show standard message 
                    if (IsDeleteDialogAllowed())
                    {
                        MessageBoxEx msgBox = null;
                        try
                        {
                            msgBox = MessageBoxExManager.CreateMessageBox("DeleteComponent");
                            msgBox.Caption = "ObroVik for Microsoft Office and .NET";
                            msgBox.Text = "Do you want to delete the selected component(s)?";
                            msgBox.StartPosition = FormStartPosition.Manual;
                            // The dialog is positioned against the DTE main window and owned by
                            // this instance's Handle.
                            msgBox.MainWindowHandle = (IntPtr)dteApp.MainWindow.HWnd;
                            MessageBoxExButton yesBtn = new MessageBoxExButton();
                            yesBtn.Text = "Yes";
                            yesBtn.Value = "Yes";
                            yesBtn.HelpText = "";
                            MessageBoxExButton noBtn = new MessageBoxExButton();
                            noBtn.Text = "No";
                            noBtn.Value = "No";
                            noBtn.HelpText = "";
                            noBtn.IsCancelButton = true;
                            msgBox.AddButton(yesBtn);
                            msgBox.AddButton(noBtn);
                            msgBox.Icon = MessageBoxExIcon.Question;
                            msgBox.SaveResponseText = "Don't ask me again";
                            msgBox.AllowSaveResponse = true;
                            msgBox.UseSavedResponse = false;
                            msgBox.Font = SystemFonts.MessageBoxFont;

                            if (msgBox.Show(this) == "No")
                                dlgRes = DialogResult.No;
                            // "Don't ask me again" writes the setting that makes
                            // IsDeleteDialogAllowed return false from then on.
                            if (msgBox.SaveResponse)
                            {
                                DisableDeleteMessageBox();
                            }
                        }
                        finally
                        {
                            // The named dialog is released whether or not Show completed.
                            if (msgBox != null)
                                MessageBoxExManager.DeleteMessageBox("DeleteComponent");
                        }
                    }

                    if (dlgRes == DialogResult.Yes)
                    {
                        // Feedback is reopened before deciding. It is set again only around the
                        // Delete command itself.
                        lockFeedback = false;
                        // Without the menu command service nothing is deleted.
                        IMenuCommandService mcs = designerHost.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
                        if (mcs != null)
                        {
                            if (IsSupportedMSOContainers(component) ||
                                IsSupportedRibbonContainers(component) ||
                                IsSupportedExtensions(component) ||
                                IsSupportedXLLs(component) ||
                                IsUnsupportedDeletableControls(component))
                            {
                                // Roots and components the pane does not show rely on the Delete
                                // command's own removal events. No reselection is done here.
                                mcs.GlobalInvoke(StandardCommands.Delete);
                            }
                            else if (IsSupportedChildControl(component))
                            {
                                if (component is OBDELIXCommandBarControl)
                                {
                                    OBDELIXBaseControlCollection col = (component as OBDELIXCommandBarControl).Collection;
                                    if (col != null)
                                    {
                                        bool isSelected = false;
                                        int index = col.IndexOf((OBDELIXCommandBarControl)component);
                                        IComponent rootSelection = GetRootSelection(component);
                                        if (rootSelection != null)
                                        {
                                            isSelected = IsComponentSelected(rootSelection);
                                        }

                                        // Closing first means the pane is not edited piecemeal
                                        // while the root it shows loses a child. SelectionChanged
                                        // then reopens it from the new selection.
                                        if (isSelected)
                                        {
                                            CloseDesigner(true, true);
                                        }
                                        lockFeedback = true;
                                        try
                                        {
                                            mcs.GlobalInvoke(StandardCommands.Delete);
                                        }
                                        finally
                                        {
                                            lockFeedback = false;
                                        }
                                        if (isSelected)
                                        {
                                            SelectionChanged(selectionService, EventArgs.Empty);
                                            return;
                                        }
                                        // Example: deleting the control at index 2 selects the one
                                        // now at index 1. Index 0 selects the collection's owner.
                                        if (index > 0)
                                        {
                                            SelectComponent(col[index - 1]);
                                            return;
                                        }
                                        else
                                        {
                                            SelectComponent(col.Owner as IComponent);
                                            return;
                                        }
                                    }
                                }
                                else if (component is OBDELIXRibbonCustomControl)
                                {
                                    OBDELIXRibbonControlCollection col = (component as IADXRibbonComponent).Collection;
                                    if (col != null)
                                    {
                                        bool isSelected = false;
                                        int index = col.IndexOf((OBDELIXRibbonCustomControl)component);
                                        IComponent rootSelection = GetRootSelection(component);
                                        if (rootSelection != null)
                                        {
                                            isSelected = IsComponentSelected(rootSelection);
                                        }

                                        if (isSelected)
                                        {
                                            CloseDesigner(true, true);
                                        }
                                        lockFeedback = true;
                                        try
                                        {
                                            mcs.GlobalInvoke(StandardCommands.Delete);
                                        }
                                        finally
                                        {
                                            lockFeedback = false;
                                        }
                                        if (isSelected)
                                        {
                                            SelectionChanged(selectionService, EventArgs.Empty);
                                            return;
                                        }
                                        if (index > 0)
                                        {
                                            SelectComponent(col[index - 1]);
                                            return;
                                        }
                                        else
                                        {
                                            SelectComponent(col.Owner as IComponent);
                                            return;
                                        }
                                    }
                                }
                            }
                            else if (IsSupportedChildExtensions(component))
                            {
                                IList col = component.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, component, null) as IList;
                                if (col != null)
                                {
                                    bool isSelected = false;
                                    int index = col.IndexOf(component);
                                    IComponent rootSelection = GetRootSelection(component);
                                    if (rootSelection != null)
                                    {
                                        isSelected = IsComponentSelected(rootSelection);
                                    }

                                    if (isSelected)
                                    {
                                        CloseDesigner(true, true);
                                    }
                                    lockFeedback = true;
                                    try
                                    {
                                        mcs.GlobalInvoke(StandardCommands.Delete);
                                    }
                                    finally
                                    {
                                        lockFeedback = false;
                                    }
                                    if (isSelected)
                                    {
                                        SelectionChanged(selectionService, EventArgs.Empty);
                                        return;
                                    }
                                    // The owner's Items property is set to a copy of the
                                    // collection so the change is reported, as in
                                    // designerPane_OnCreate.
                                    IComponent owner = (IComponent)col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null);
                                    if (owner != null)
                                    {
                                        IList copy = col.GetType().InvokeMember("Copy", BindingFlags.InvokeMethod, null, col, null) as IList;

                                        if (copy != null)
                                        {
                                            TypeDescriptor.GetProperties(owner)["Items"].SetValue(owner, copy);
                                            col.Clear();
                                            col = copy;
                                        }
                                    }
                                    // An empty collection selects its owner. Otherwise the
                                    // previous entry is selected, with the index clamped to the
                                    // list. Example: index 0 becomes -1 and is clamped to 0, the
                                    // item that moved up.
                                    if (col.Count == 0)
                                    {
                                        SelectComponent(col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent);
                                        return;
                                    }

                                    index -= 1;
                                    if (index < 0)
                                        index = 0;
                                    if (index >= col.Count)
                                        index = col.Count - 1;

                                    SelectComponent((IComponent)col[index]);
                                    return;
                                }
                            }
                            else if (IsSupportedChildXLLs(component))
                            {
                                IList col = component.GetType().InvokeMember("Collection", BindingFlags.GetProperty, null, component, null) as IList;
                                if (col != null)
                                {
                                    bool isSelected = false;
                                    int index = col.IndexOf(component);
                                    IComponent rootSelection = GetRootSelection(component);
                                    if (rootSelection != null)
                                    {
                                        isSelected = IsComponentSelected(rootSelection);
                                    }

                                    if (isSelected)
                                    {
                                        CloseDesigner(true, true);
                                    }
                                    lockFeedback = true;
                                    try
                                    {
                                        mcs.GlobalInvoke(StandardCommands.Delete);
                                    }
                                    finally
                                    {
                                        lockFeedback = false;
                                    }
                                    if (isSelected)
                                    {
                                        SelectionChanged(selectionService, EventArgs.Empty);
                                        return;
                                    }

                                    IComponent owner = (IComponent)col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null);
                                    // The descriptor collection is copied and reassigned according
                                    // to the owner's kind, so the change is reported. col then
                                    // refers to the copy used for reselection.
                                    if (owner is OBDELIXExcelFunctionDescriptor)
                                    {
                                        OBDELIXExcelParameterDescriptors paramDesr = (owner as OBDELIXExcelFunctionDescriptor).ParameterDescriptors;
                                        col = paramDesr.Copy();
                                        TypeDescriptor.GetProperties(owner)["ParameterDescriptors"].SetValue(owner, col);

                                        (paramDesr as IList).Clear();
                                        paramDesr.Dispose();
                                    }
                                    else if (owner is OBDELIXExcelFunctionCategory)
                                    {
                                        OBDELIXExcelFunctionDescriptors funDesr = (owner as OBDELIXExcelFunctionCategory).FunctionDescriptors;
                                        col = funDesr.Copy();
                                        TypeDescriptor.GetProperties(owner)["FunctionDescriptors"].SetValue(owner, col);

                                        (funDesr as IList).Clear();
                                        funDesr.Dispose();
                                    }

                                    if (index > 0)
                                    {
                                        SelectComponent((IComponent)col[index - 1]);
                                        return;
                                    }
                                    else
                                    {
                                        SelectComponent(col.GetType().InvokeMember("Owner", BindingFlags.GetProperty, null, col, null) as IComponent);
                                        return;
                                    }
                                }


                            }
                        }
                    }
                }
                finally
                {
                    lockFeedback = false;
                }
            }
        }
        /// <summary>
        /// Reads ShowDeleteMessageBox from the per-user key, which is created if absent. A missing
        /// value counts as 1, and only 1 allows the dialog. Without a key the dialog is allowed.
        /// </summary>
        private bool IsDeleteDialogAllowed()
        {
            using (OBDELIXRegistry regKey = OBDELIXRegistry.CurrentUser.CreateKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\"))
            {
                if (regKey.CurrentKey != null)
                {
                    return ((int)regKey.CurrentKey.GetValue("ShowDeleteMessageBox", 1) == 1);
                }
            }
            return true;
        }
        /// <summary>
        /// Stores 0, which makes IsDeleteDialogAllowed return false from then on.
        /// </summary>
        private void DisableDeleteMessageBox()
        {
            using (OBDELIXRegistry regKey = OBDELIXRegistry.CurrentUser.CreateKey(@"SOFTWARE\ObroVik\User Settings\ObroVik 9 for Microsoft Office and .NET\"))
            {
                if (regKey.CurrentKey != null)
                {
                    regKey.CurrentKey.SetValue("ShowDeleteMessageBox", 0);
                }
            }
        }
        /// <summary>
        /// Moves a control between collections when the pane drags it. One pass over the root
        /// container finds the old parent, the control and the new parent by id, and ChangeParent
        /// runs once all three are known. Old and new parent may be the same component. If any id
        /// is missing nothing happens, and errors are shown in a message box.
        /// </summary>
        private void designerPane_OnChangeParent(int parentId, int controlId, string controlCollectionName, int newParentId, string newParentCollectionName, int index)
        {

            if (activeRootComponent != null)
            {
                IComponent parent = null;
                IComponent control = null;
                IComponent newParent = null;

                try
                {
                    IContainer cnt = (rootDesigner as ComponentDocumentDesigner).Component.Site.Container;
                    if (cnt != null)
                    {
                        int cid;
                        foreach (IComponent c in cnt.Components)
                        {
                            cid = c.GetHashCode();
                            if (parentId == cid)
                            {
                                parent = c;
                            }
                            if (controlId == cid)
                            {
                                control = c;
                            }
                            if (newParentId == cid)
                            {
                                newParent = c;
                            }
                            if (parent != null && control != null && newParent != null)
                            {
                                ChangeParent(parent, control, controlCollectionName, newParent, newParentCollectionName, index);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        /// <summary>
        /// Moves a component within one transaction. Removal from the old collection and the
        /// reassignment of its copy run with lockFeedback set, so the shrink is not mirrored. The
        /// insertion is reported normally, so the pane is reconciled with the final order. An index
        /// at or past the count appends; example: index 5 into a list of 3 adds at the end. Any
        /// failure cancels the transaction and rethrows.
        /// </summary>
        private void ChangeParent(IComponent parent, IComponent component, string controlCollectionName, IComponent newParent, String newParentCollectionName, int index)
        {
            using (DesignerTransaction transaction = designerHost.CreateTransaction(String.Format("Moving the '{0}' component...", component.Site.Name)))
            {
                string collectionName = "Controls";
                if (!string.IsNullOrEmpty(controlCollectionName))
                    collectionName = controlCollectionName;
                try
                {
                    object col = parent.GetType().InvokeMember(collectionName, BindingFlags.GetProperty, null, parent, null);
                    if (col != null)
                    {
                        try
                        {
                            lockFeedback = true;

                            IList list = col as IList;
                            // IndexOf gives -1 when the component is not in the old collection.
                            // RemoveAt then throws, which cancels the transaction.
                            int oldIndex = list.IndexOf(component);
                            list.RemoveAt(oldIndex);

                            TypeDescriptor.GetProperties(parent)[collectionName].SetValue(parent,
                                col.GetType().InvokeMember("Copy", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, col, null));

                            (col as IList).Clear();
                            col.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, col, null);
                        }
                        finally
                        {
                            lockFeedback = false;
                        }
                    }

                    // The target collection name is chosen separately from the source name, so a
                    // control can move between differently named slots.
                    collectionName = "Controls";

                    if (!String.IsNullOrEmpty(newParentCollectionName))
                        collectionName = newParentCollectionName;

                    col = newParent.GetType().InvokeMember(collectionName, BindingFlags.GetProperty, null, newParent, null);

                    if (col != null)
                    {
                        IList list = col as IList;

                        if (index >= list.Count)
                            list.Add(component);
                        else
                            list.Insert(index, component);

                        // The copy reassignment raises the reported change, and the emptied
                        // original is disposed.
                        TypeDescriptor.GetProperties(newParent)[collectionName].SetValue(newParent,
                               col.GetType().InvokeMember("Copy", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, col, null));

                        (col as IList).Clear();
                        col.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, col, null);
                    }
                }
                catch
                {
                    transaction.Cancel();
                    throw;
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Applies a selection made in the pane to the host, using the pane's selection mode. A
        /// collection name with a non-negative index selects that entry of the named collection,
        /// and an index out of range is ignored. Otherwise the component itself is selected.
        /// lockFeedback is set meanwhile, so SelectionChangedInternal does not push the change back
        /// to the pane.
        /// </summary>
        private void designerPane_OnSelect(int controlId, string collectionName, int index, SelectionTypes mode)
        {
            RefreshSelectionServiceInstance();
            if (activeRootComponent != null && !lockFeedback && selectionService != null)
            {
                IContainer cnt = (rootDesigner as ComponentDocumentDesigner).Component.Site.Container;
                if (cnt != null)
                {
                    foreach (IComponent parentRef in cnt.Components)
                    {
                        if (parentRef.GetHashCode() == controlId)
                        {
                            lockFeedback = true;
                            try
                            {
                                if (!String.IsNullOrEmpty(collectionName) && index >= 0)
                                {
                                    IList col = (IList)parentRef.GetType().InvokeMember(collectionName, BindingFlags.GetProperty, null, parentRef, null);
                                    if (index < col.Count)
                                        selectionService.SetSelectedComponents(new object[] { col[index] }, mode);
                                }
                                else
                                {
                                    selectionService.SetSelectedComponents(new object[] { parentRef }, mode);
                                }
                            }
                            finally
                            {
                                lockFeedback = false;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the DTE Properties window command when the id names a component. The component is
        /// not passed to the command.
        /// </summary>
        private void designerPane_OnShowProperties(int controlId)
        {
            if (activeRootComponent != null)
            {
                IComponent component = GetComponentById(controlId);
                if (component != null)
                {
                    try
                    {
                        dteApp.ExecuteCommand("View.PropertiesWindow", "");

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the event named by the component's DefaultEventAttribute, binds a uniquely named
        /// handler if none is bound yet, and opens its code through the event binding service.
        /// Components without a default event or an event service do nothing.
        /// </summary>
        private void designerPane_OnDefaultAction(int controlId)
        {
            if (activeRootComponent != null)
            {
                IComponent component = GetComponentById(controlId);
                if (component != null)
                {
                    try
                    {
                        IEventBindingService eventService = component.Site.GetService(typeof(IEventBindingService)) as IEventBindingService;
                        if (eventService != null)
                        {
                            object[] attributes = component.GetType().GetCustomAttributes(typeof(DefaultEventAttribute), false);
                            if (attributes != null && attributes.Length > 0)
                            {
                                string eventName = (attributes[0] as DefaultEventAttribute).Name;


                                EventDescriptorCollection events = TypeDescriptor.GetEvents(component);
                                if (events != null && events.Count > 0)
                                {
                                    EventDescriptor edDefault = null;
                                    foreach (EventDescriptor ed in events)
                                    {
                                        if (ed.Name == eventName)
                                        {
                                            edDefault = ed;
                                            break;
                                        }
                                    }
                                    if (edDefault != null)
                                    {
                                        PropertyDescriptor prop = eventService.GetEventProperty(edDefault);
                                        if (prop != null)
                                        {
                                            if (prop.GetValue(component) == null)
                                            {
                                                string name = eventService.CreateUniqueMethodName(component, edDefault);
                                                prop.SetValue(component, name);
                                            }
                                            eventService.ShowCode(component, edDefault);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, "ObroVik for Microsoft Office and .NET", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }
            }
        }

        /// <summary>
        /// When the pane returns to its default state, the designer is rebuilt from the selection.
        /// Any other state closes it.
        /// </summary>
        private void designerPane_OnBeforeStateChange(DesignerPaneManager.DPState newState)
        {
            if (newState == DesignerPaneManager.DPState.dpsDefault)
                SelectionChangedInternal();
            else
                CloseDesigner(true, true);
        }

        internal void CutBeforeExecute(ref bool CancelDefault)
        {
        }
        internal void CopyBeforeExecute(ref bool CancelDefault)
        {
        }
        internal void PasteBeforeExecute(ref bool CancelDefault)
        {
        }
        /// <summary>
        /// Called before the IDE Delete command runs. When the dialog is enabled and this
        /// designer's host is the active window with a deletable selection, it shows the same
        /// confirmation as RemoveComponent.
        /// </summary>
        internal void DeleteBeforeExecute(ref bool CancelDefault)
        {
            if (IsDeleteDialogAllowed())
            {
                if (dteApp != null && this.designerHost != null)
                {
                    Window w = dteApp.ActiveWindow;
                    if (w != null && w.Object is IDesignerHost && w.Object.Equals(this.designerHost))
                    {
                        IComponent selection = GetSelectedComponent();
                        if (IsSupportedControl(selection) || IsUnsupportedDeletableControls(selection))
                        {
                            // show standard message 
                            MessageBoxEx msgBox = null;
                            try
                            {
                                msgBox = MessageBoxExManager.CreateMessageBox("DeleteComponent");
                                msgBox.Caption = "ObroVik for Microsoft Office and .NET";
                                msgBox.Text = "Do you want to delete the selected component(s)?";
                                msgBox.StartPosition = FormStartPosition.Manual;
                                msgBox.MainWindowHandle = (IntPtr)dteApp.MainWindow.HWnd;
                                MessageBoxExButton yesBtn = new MessageBoxExButton();
                                yesBtn.Text = "Yes";
                                yesBtn.Value = "Yes";
                                yesBtn.HelpText = "";
                                MessageBoxExButton noBtn = new MessageBoxExButton();
                                noBtn.Text = "No";
                                noBtn.Value = "No";
                                noBtn.HelpText = "";
                                noBtn.IsCancelButton = true;
                                msgBox.AddButton(yesBtn);
                                msgBox.AddButton(noBtn);
                                msgBox.Icon = MessageBoxExIcon.Question;
                                msgBox.SaveResponseText = "Don't ask me again";
                                msgBox.AllowSaveResponse = true;
                                msgBox.UseSavedResponse = false;
                                msgBox.Font = SystemFonts.MessageBoxFont;

                                // Answering No cancels the default delete. Yes leaves
                                // CancelDefault unchanged, so the command proceeds.
                                if (msgBox.Show(this) == "No")
                                    CancelDefault = true;
                                if (msgBox.SaveResponse)
                                {
                                    DisableDeleteMessageBox();
                                }
                            }
                            finally
                            {
                                if (msgBox != null)
                                    MessageBoxExManager.DeleteMessageBox("DeleteComponent");
                            }
                        }
                    }
                }
            }
        }
    }
}
