using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;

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
	}
}
