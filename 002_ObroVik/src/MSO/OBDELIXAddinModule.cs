using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroVik.Projects.Common;

namespace ObroVik.MSO
{
	/// <summary>
	/// The COM add-in module: the root component an add-in project designs (its command bars,
	/// ribbon components, task panes, additional modules and events sit in its container). The
	/// registrar creates it by its public parameterless constructor and reads GetProgID,
	/// AddinName, Description, LoadBehavior, RegisterForAllUsers, SupportedApps and TaskPanes.
	/// </summary>
	[Designer("ObroVik.Design.AddinModuleDesigner, ObroVik.Design.2005", typeof(IRootDesigner))]
	public class OBDELIXAddinModule : Component
	{
		public OBDELIXAddinModule()
		{
			this.Modules = new OBDELIXAddinAdditionalModuleCollection(this);
			this.FolderPages = new OBDELIXOlFolderPageCollection(this);
			this.TaskPanes = new OBDELIXTaskPaneCollection(this);
		}

		public OBDELIXAddinModule(IContainer container) : this()
		{
			container.Add(this);
		}

		public string AddinName { get; set; } = string.Empty;

		public string Description { get; set; } = string.Empty;

		/// <summary>The Office LoadBehavior value (3: load at startup).</summary>
		public int LoadBehavior { get; set; } = 3;

		public bool RegisterForAllUsers { get; set; }

		public OBDELIXOfficeHostApp SupportedApps { get; set; }

		public ImageList Images { get; set; }

		/// <summary>Whether the add-in handles its keyboard shortcuts (set when one is added).</summary>
		public bool HandleShortcuts { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.Design.OBDELIXAddinAdditionalModuleCollectionEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public OBDELIXAddinAdditionalModuleCollection Modules { get; private set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXOlFolderPageCollection FolderPages { get; private set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.Design.OBDELIXTaskPaneCollectionEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public OBDELIXTaskPaneCollection TaskPanes { get; private set; }

		/// <summary>The add-in's ProgID: its [ProgId] or else its full type name.</summary>
		public string GetProgID()
		{
			return Marshal.GenerateProgIdForType(this.GetType());
		}

		/// <summary>The container of the module's components (a derived module returns its own).</summary>
		public virtual IContainer GetContainer()
		{
			return this.Container;
		}

		/// <summary>
		/// Removes the controls the add-in put into the Office host's command bars; the registrar
		/// calls it on unregistration. The module keeps no host command bars outside Office, so
		/// there is nothing to remove here.
		/// </summary>
		public virtual void UninstallControls()
		{
		}

		/// <summary>
		/// Called when the add-in assembly is registered for COM (regasm, the loader's
		/// RegistrationService): writes the Office add-in key of each supported host, under the
		/// machine (RegisterForAllUsers) or the user, with FriendlyName, Description and
		/// LoadBehavior, as the registrar does.
		/// </summary>
		[ComRegisterFunction]
		private static void RegisterAddin(Type type)
		{
			UpdateHostKeys(type, true);
		}

		/// <summary>Removes the Office add-in keys RegisterAddin wrote.</summary>
		[ComUnregisterFunction]
		private static void UnregisterAddin(Type type)
		{
			UpdateHostKeys(type, false);
		}

		private static void UpdateHostKeys(Type type, bool register)
		{
			OBDELIXAddinModule module = Activator.CreateInstance(type) as OBDELIXAddinModule;
			if (module == null)
				return;
			try
			{
				string progID = module.GetProgID();
				RegistryKey root = module.RegisterForAllUsers ? Registry.LocalMachine : Registry.CurrentUser;
				for (int host = (int)OBDELIXOfficeHostApp.ohaExcel; host <= (int)OBDELIXOfficeHostApp.ohaOneNote; host <<= 1)
				{
					if (((int)module.SupportedApps & host) == 0)
						continue;
					string keyName = GetHostKeyName((OBDELIXOfficeHostApp)host, progID);
					if (!register)
					{
						root.DeleteSubKeyTree(keyName, false);
						continue;
					}
					using (RegistryKey key = root.CreateSubKey(keyName))
					{
						key.SetValue("FriendlyName", string.IsNullOrEmpty(module.AddinName) ? type.Name : module.AddinName);
						key.SetValue("Description", string.IsNullOrEmpty(module.Description) ? type.Name : module.Description);
						key.SetValue("LoadBehavior", module.LoadBehavior);
						key.SetValue("CommandLineSafe", 0);
					}
				}
			}
			finally
			{
				module.Dispose();
			}
		}

		/// <summary>The host's add-in key (Software\Microsoft\Office\&lt;host&gt;\AddIns\&lt;ProgID&gt;).</summary>
		private static string GetHostKeyName(OBDELIXOfficeHostApp host, string progID)
		{
			string hostKey = OBDELIXConstants.obdelixOfficeAppKeys[Utilities.IndexOfApp((int)host)];
			if (host == OBDELIXOfficeHostApp.ohaMapPoint || host == OBDELIXOfficeHostApp.ohaVisio)
				return string.Format("Software\\Microsoft\\{0}\\AddIns\\{1}", hostKey, progID);
			return string.Format("Software\\Microsoft\\Office\\{0}\\AddIns\\{1}", hostKey, progID);
		}
	}
}
