/*
 * Abstract component designer that fills a ListBox with the names of the project's classes whose
 * direct base class has the full name of the type returned by FormType. ScanADXXForms gets the
 * edited ProjectItem from the designer host, records the containing project's Kind in ProjectKind,
 * and walks the project through ProcessItems, ProcessNamespace, ProcessClass and ProcessBases.
 * Each EnvDTE wrapper is released once it has been handled. GetDTE is a separate path that
 * searches the COM running object table for the IDE automation object that belongs to this
 * process. Initialize must run first, since it captures the change service and the component in
 * instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Globalization;
using Microsoft.Win32;
using EnvDTE;
using Diag = System.Diagnostics;
using ObroVik.Extensions.Design;
using System.Reflection;

namespace ObroVik.Extensions.Design
{
	/// <summary>
	/// Provides custom designer behavior for the add-in form components.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Code")]
	public abstract class ADXXFormsItemDesigner : System.ComponentModel.Design.ComponentDesigner
	{
		/// <summary>
		/// Looked up in Initialize from the designer's own services; it stays null when the site
		/// offers no IComponentChangeService.
		/// </summary>
		private IComponentChangeService iComponentChangeService;
		/// <summary>
		/// Gets a fresh random Guid in Initialize, so every designer instance holds a different
		/// value.
		/// </summary>
		private Guid regMenuGroup;

		//**********************************************************************
		//INTEROP calls to get the RUNNING OBJECTS.
		//**********************************************************************
		[DllImport("oleaut32.dll", 
			CharSet=CharSet.Unicode, PreserveSig=false)]
		public static extern void RegisterTypeLib (
			ITypeLib ptlib, 
			[MarshalAs(UnmanagedType.LPWStr)] string szFullPath,
			[MarshalAs(UnmanagedType.LPWStr)] string szHelpDir);

		/// <summary>
		/// With PreserveSig set to false, a failing HRESULT from either type-library call is thrown
		/// as an exception instead of being returned.
		/// </summary>
		[DllImport("oleaut32.dll", 
			CharSet=CharSet.Unicode, PreserveSig=false)]
		public static extern void UnRegisterTypeLib (
			ref Guid g, int wVerMajor, int wVerMinor, int LCID, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);
	
		/// <summary>
		/// Returns the HRESULT as an int rather than throwing; GetDTE passes 0 for the reserved
		/// argument and uses only the out table.
		/// </summary>
		[DllImport("ole32.dll")]		
		public	static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

		/// <summary>
		/// GetDTE creates one bind context per enumerated moniker, only so that it can ask for the
		/// moniker's display name.
		/// </summary>
		[DllImport("ole32.dll")]		
		public static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);

        /// <summary>
        /// Each value is a single bit except vsCMAccessProjectOrProtected, which is 12 = Project
        /// (4) | Protected (8).
        /// </summary>
        internal enum vsCMAccess
        {
            vsCMAccessAssemblyOrFamily = 0x40,
            vsCMAccessDefault = 0x20,
            vsCMAccessPrivate = 2,
            vsCMAccessProject = 4,
            vsCMAccessProjectOrProtected = 12,
            vsCMAccessProtected = 8,
            vsCMAccessPublic = 1,
            vsCMAccessWithEvents = 0x80
        }

        /// <summary>
        /// The scanning methods below compare against EnvDTE.vsCMElement, fully qualified, so this
        /// nested enum takes no part in those switches.
        /// </summary>
        internal enum vsCMElement
        {
            vsCMElementAssignmentStmt = 0x10,
            vsCMElementAttribute = 7,
            vsCMElementClass = 1,
            vsCMElementDeclareDecl = 0x18,
            vsCMElementDefineStmt = 0x19,
            vsCMElementDelegate = 9,
            vsCMElementEnum = 10,
            vsCMElementEvent = 0x26,
            vsCMElementEventsDeclaration = 0x16,
            vsCMElementFunction = 2,
            vsCMElementFunctionInvokeStmt = 14,
            vsCMElementIDLCoClass = 0x21,
            vsCMElementIDLImport = 0x1f,
            vsCMElementIDLImportLib = 0x20,
            vsCMElementIDLLibrary = 0x22,
            vsCMElementImplementsStmt = 0x12,
            vsCMElementImportStmt = 0x23,
            vsCMElementIncludeStmt = 0x1b,
            vsCMElementInheritsStmt = 0x11,
            vsCMElementInterface = 8,
            vsCMElementLocalDeclStmt = 13,
            vsCMElementMacro = 0x1d,
            vsCMElementMap = 30,
            vsCMElementMapEntry = 0x24,
            vsCMElementModule = 0x27,
            vsCMElementNamespace = 5,
            vsCMElementOptionStmt = 0x13,
            vsCMElementOther = 0,
            vsCMElementParameter = 6,
            vsCMElementProperty = 4,
            vsCMElementPropertySetStmt = 15,
            vsCMElementStruct = 11,
            vsCMElementTypeDef = 0x1a,
            vsCMElementUDTDecl = 0x17,
            vsCMElementUnion = 12,
            vsCMElementUsingStmt = 0x1c,
            vsCMElementVariable = 3,
            vsCMElementVBAttributeGroup = 0x15,
            vsCMElementVBAttributeStmt = 20,
            vsCMElementVCBase = 0x25
        }

        /// <summary>
        /// Same trimmed, case-insensitive comparison as Globals.CompareOBDELIXStrings; throws on
        /// null.
        /// </summary>
        public static bool CompareOBDELIXStrings(String str1, String str2)
        {

            // Both sides are trimmed and compared without case under the invariant culture, so "
            // .SLN" and ".sln" count as equal.
            if (String.Compare(str1.Trim(), str2.Trim(), true, CultureInfo.InvariantCulture) == 0)
                return true;
            else
                return false;
            
        }
		/// <summary>
		/// Walks the running object table in two ways. A moniker whose display name starts with
		/// "!VisualStudio.DTE" and ends with this process id is bound and returned as is. A moniker
		/// whose display name has a .sln extension is bound, and the main-window handle reachable
		/// through its Parent is compared with this process's main window; on a match the Parent is
		/// returned. When nothing matches, dteObj comes back null.
		/// </summary>
		internal static void GetDTE(out object dteObj)
		{
            // Preset so that a scan that finds nothing leaves the caller with null.
            dteObj = null;

            // Passed to Next as the fetched-count pointer. Zero means no count is written, so only
            // Next's return code tells whether a moniker arrived.
            IntPtr runningObjects = IntPtr.Zero;

			IRunningObjectTable runObjTable;
			IEnumMoniker ppenumMoniker;
			ppenumMoniker = null;
			GetRunningObjectTable(0, out runObjTable);
			runObjTable.EnumRunning(out ppenumMoniker);
			// Starts the enumeration from the first registered entry.
			ppenumMoniker.Reset();

			// Next is asked for one moniker at a time, and this single slot is reused on every
			// pass.
			IMoniker[] monikerArray = new IMoniker[1];
			string monikerName;
            string processID;
            long hws = 0;
            bool hasException = false;

            // Decimal text of the process id. For process 4321, a DTE moniker is accepted only if
            // its display name ends with "4321".
            processID = Diag.Process.GetCurrentProcess().Id.ToString();
            try{
                // Any exception from the lookup or from the cast to int sets hasException. The
                // solution-file branch then accepts the first .sln entry without checking the
                // window.
                hws = (int)(IntPtr)MainWindowFinder.Find(Diag.Process.GetCurrentProcess().Id);
            } 
            catch{
                hasException = true;
            }

			// Next returns 0 (S_OK) while it delivers a moniker and a nonzero code once the table
			// is exhausted, which ends the loop.
			while (ppenumMoniker.Next(1, monikerArray, runningObjects) == 0)
			{
				CreateBindCtx(0, out IBindCtx pCtx);
				monikerArray[0].GetDisplayName(pCtx, null, out monikerName);
				// The DTE-named entry returns the bound object itself, unlike the solution branch
				// below.
				if (monikerName.StartsWith("!VisualStudio.DTE") && monikerName.EndsWith(processID))
				{
					runObjTable.GetObject(monikerArray[0], out dteObj);
					return;
				}

				// Matches names such as "App.SLN" through the trimmed, case-insensitive comparison
				// in Globals.
				if (Path.HasExtension(monikerName) && Globals.CompareOBDELIXStrings(Path.GetExtension(monikerName), ".sln"))
				{
					runObjTable.GetObject(monikerArray[0], out dteObj);
                    Object ObjSolution;
                    Object ObjMainWindow;
                    Object hWnd;
                    long MWHWnd = 0;

                    // Late-bound chain Parent → MainWindow → HWnd. An exception from any of these
                    // calls is not caught here and leaves GetDTE.
                    ObjSolution = dteObj.GetType().InvokeMember("Parent", BindingFlags.GetProperty, null, dteObj, null);
                    ObjMainWindow = ObjSolution.GetType().InvokeMember("MainWindow", BindingFlags.GetProperty, null, ObjSolution, null);
                    hWnd = ObjMainWindow.GetType().InvokeMember("HWnd", BindingFlags.GetProperty, null, ObjMainWindow, null);

                    // HWnd may arrive as an IntPtr or as a numeric value. Both are widened to long
                    // so they can be compared with hws.
                    if (hWnd is System.IntPtr) {
                        MWHWnd = ((IntPtr)hWnd).ToInt64();
                    }
                    else{
                        MWHWnd = Convert.ToInt64(hWnd);
                    }

					// Accepted when the handles match or when the main-window lookup failed.
					// Otherwise dteObj is cleared and the next moniker is examined.
					if (hws == MWHWnd || hasException)
					{
                        // The Parent object is handed back, not the solution entry that was bound
                        // from the table.
                        dteObj = ObjSolution;
						return;
					} else 
						dteObj = null;
				}
			}
		}
		/// <summary>
		/// In charge of looping thru all the bases for the given class until the 
		/// comparisson Type string is found. (Which means it derives from the Type)
		/// </summary>
		private bool ProcessBases(CodeClass classObj, Type baseType)
		{
            // Checks only the direct bases, not the whole chain. Each base's full name is compared
            // as text with the full name of baseType, so the base may live in any assembly.
            CodeElements classBases = classObj.Bases;

            // A class with no Bases collection is reported as not deriving, and the method returns
            // false.
            if (classBases != null)
            {
                foreach (CodeElement element in classBases)
                {
                    if (element != null)
                    {
                        try
                        {
                            // Non-class bases, such as interfaces, are skipped. An exception while
                            // reading FullName is swallowed and counts as no match.
                            if (element.Kind == EnvDTE.vsCMElement.vsCMElementClass)
                            {
                                try
                                {
                                //Only process Class elements.						
                                if (element.FullName == baseType.FullName)
                                        return true;
                                }
                                catch
                                {
                                }
                            }
                        }
                        finally
                        {
                            // This runs in the finally block, so each inspected base is released
                            // even when the early return true leaves the loop.
                            if (Marshal.IsComObject(element))
                                Marshal.ReleaseComObject(element);
                        }
                    }
                }
                if (Marshal.IsComObject(classBases))
                    Marshal.ReleaseComObject(classBases);
            }
			return false;
		}
        /// <summary>
		/// Adds a Class item to the list depending if it derives from the specified
		/// Type.
		/// </summary>
		private void ProcessClass(CodeClass _class, ListBox listBox, Type baseType) 
		{
			// A null class or one without a matching direct base adds nothing. A match adds the
			// class's full name, and duplicate names are not filtered.
			if (_class != null && ProcessBases(_class, baseType))
			{
					string name = _class.FullName;
					listBox.Items.Add(name);
			}
		}

		/// <summary>
		/// Loops internally thru the different elements within the namescape.
		/// Calling the appropriate function depending on the type the external 
		/// namespaces or add the class items.
		/// </summary>
		private void ProcessNamespace(CodeNamespace nameSpace, ListBox listBox, Type baseType)
		{
			// Nested namespaces are followed recursively. Members of any kind other than namespace
			// or class are passed over.
			CodeElements members = nameSpace.Members;
			try
			{
				foreach (CodeElement member in members)
				{
					try
					{
						switch (member.Kind)
						{
							case EnvDTE.vsCMElement.vsCMElementNamespace:
								ProcessNamespace(member as CodeNamespace, listBox, baseType);
								break;
							case EnvDTE.vsCMElement.vsCMElementClass:
								ProcessClass(member as CodeClass, listBox, baseType);
								break;
						}
					}
					finally
					{
						// Each member is released in the finally block, even when processing it
						// throws.
						if (member != null && Marshal.IsComObject(member))
							Marshal.ReleaseComObject(member);
					}
				}
			}
			finally
			{
				if (members != null && Marshal.IsComObject(members))
					Marshal.ReleaseComObject(members);
			}
		}

        /// <summary>
        /// rootObj is either a Project or a ProjectItem. Items that have a code model have their
        /// top-level namespaces and classes scanned; items without one are treated as containers
        /// and scanned again through their own ProjectItems.
        /// </summary>
        internal void ProcessItems(object rootObj, ListBox listBox, Type baseType)
		{
			// ProjectItems is read by late binding so that the same call works for both Project
			// and ProjectItem. A result of any other type becomes null through as, and the method
			// then returns.
			ProjectItems objProjectItems = rootObj.GetType().InvokeMember("ProjectItems", BindingFlags.GetProperty, null, rootObj, null) as ProjectItems;
            try
            {
                if (rootObj == null) return;
			    if (objProjectItems == null) return;

			    foreach (ProjectItem item in objProjectItems)
			    {
				    if (item != null)
				    {
					    // A null code model sends the item to the recursive call below instead of
					    // the element scan.
					    FileCodeModel fcm = item.FileCodeModel;

					    if (fcm != null)
					    {
						    CodeElements elements = fcm.CodeElements;
						    if (elements != null)
						    {
							    foreach (CodeElement element in elements)
							    {
								    if (element != null)
								    {
									    try
									    {
										    switch (element.Kind)
										    {
											    case EnvDTE.vsCMElement.vsCMElementNamespace:
												    ProcessNamespace(element as CodeNamespace, listBox, baseType);
												    break;
											    case EnvDTE.vsCMElement.vsCMElementClass:
												    ProcessClass(element as CodeClass, listBox, baseType);
												    break;
										    }
									    }
									    finally
									    {
										    if (Marshal.IsComObject(element))
											    Marshal.ReleaseComObject(element);
									    }
								    }
							    }
							    if (Marshal.IsComObject(elements))
								    Marshal.ReleaseComObject(elements);
						    }

						    if (Marshal.IsComObject(fcm))
							    Marshal.ReleaseComObject(fcm);
					    }
					    else
					    {
						    ProcessItems(item, listBox, baseType);
					    }
					    // The item is released after either path, once its children or elements
					    // have been handled.
					    if (Marshal.IsComObject(item))
						    Marshal.ReleaseComObject(item);
				    }
			    }
            }
            finally
            {
                if (objProjectItems != null && Marshal.IsComObject(objProjectItems))
                    Marshal.ReleaseComObject(objProjectItems);
            }
		}

		/// <summary>
		/// Given a ListBox and IDesignerHost.
		/// Scan the the current project containing the item, adding to the given
		/// ListBox those classes that derive from the form type of this designer.
		/// </summary>
        public void ScanADXXForms(ListBox listBox, IDesignerHost host)
		{
            // Without a ProjectItem service or a containing project, the list and ProjectKind are
            // left unchanged.
            ProjectItem pi = host.GetService(typeof(ProjectItem)) as ProjectItem;
			
            if (pi != null)
			{
                Project objProject = pi.ContainingProject;

				if (objProject != null)
				{
					// BeginUpdate and EndUpdate around the scan keep the list from repainting
					// after every added name.
					listBox.BeginUpdate();
                    // Set before the scan, because OBDELIXProgIdEditor reads it right after this
                    // call to decide whether to offer its "<New...>" entry.
                    ProjectKind = objProject.Kind;
                    // The derived designer supplies the base type to look for through FormType.
                    ProcessItems(objProject, listBox, this.FormType());
					listBox.EndUpdate();

					if (Marshal.IsComObject(objProject))
						Marshal.ReleaseComObject(objProject);
				}
			}
		}

		#region ComponentDesigner Members
        //The Type this Forms ties into.
        internal  abstract Type FormType();

        /// <summary>
        /// Stays empty until ScanADXXForms finds a project. An empty kind matches neither the C#
        /// nor the VB kind in the editor.
        /// </summary>
        public string ProjectKind = String.Empty;

		public override void Initialize(IComponent component)
		{
			base.Initialize (component);

			regMenuGroup = Guid.NewGuid();
			iComponentChangeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            // The edited component is kept here, where other classes in the assembly can reach it.
            this.instance = component;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}
		#endregion
        internal object instance;
	}
}
