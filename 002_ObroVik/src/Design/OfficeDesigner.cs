/*
 * Hosts a command-bar design surface for designer components. The constructor tries to create a
 * COM command-bar object from a ProgID chosen by process bitness. Connect builds that object's
 * tool window in the handle it is given, and PerformAction adds a control when a command-bar
 * component is added. Destroy tears the COM object down and clears the SortedList of serialization
 * contexts. Each COM call is guarded by a null check, so an unregistered ProgID leaves a designer
 * that shows nothing but does not fail.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Collections;

namespace ObroVik.Design
{
	internal class OfficeDesigner : IADXDesignerInstance
	{
		private const ObroVik.MSO.OBDELIXControlType CommandBarControlType = (ObroVik.MSO.OBDELIXControlType)4;

		private Type[] baseTypes;
		private ObroVik.MSO.IADXCommandBar commandbarDesigner;
		private IntPtr window = IntPtr.Zero;
		private IDesignerHost designerHost;
		private SortedList serializationContexts;

		public OfficeDesigner(Type[] baseTypes, IDesignerHost dh)
		{
			this.baseTypes = baseTypes;
			this.designerHost = dh;
			this.serializationContexts = new SortedList();
			// Passing false makes a missing registration yield null instead of throwing, and an
			// object of another interface also ends as null through the as cast.
			Type type = Type.GetTypeFromProgID((Environment.Is64BitProcess) ? "ObdelixNETDesign64.ObdelixCommandBar" : "ObdelixNETDesign.ObdelixCommandBar", false);
			if (type != null)
				this.commandbarDesigner = Activator.CreateInstance(type) as ObroVik.MSO.IADXCommandBar;	
		}

		public SortedList SerializationContexts
		{
			get { return this.serializationContexts; }
		}

		public IDesignerHost DesignerHost
		{
			get { return this.designerHost; }
		}

		void IADXDesignerInstance.Connect(IntPtr window)
		{
			this.window = window;
			if (this.commandbarDesigner != null)
				this.commandbarDesigner.CreateCommandBar((int)this.window, ObroVik.MSO.OBDELIXDockingStyle.dsToolWindow);
		}

		void IADXDesignerInstance.Destroy()
		{
			if (this.commandbarDesigner != null)
			{
				// Contexts are cleared only when a COM object exists. DestroyCommandBar failures
				// are ignored so the reference is still released and the field nulled, which makes
				// a second Destroy a no-op.
				this.serializationContexts.Clear();
				try
				{
					this.commandbarDesigner.DestroyCommandBar();
				}
				catch
				{
				}
				System.Runtime.InteropServices.Marshal.ReleaseComObject(this.commandbarDesigner);
				this.commandbarDesigner = null;				
			}
		}

		public Type[] BaseTypes
		{
			get { return this.baseTypes; }
		}

		void IADXDesignerInstance.SetCallbackEntryPoint(string name, object refObj)
		{
		}

		void IADXDesignerInstance.PerformAction(ActionNames action, System.ComponentModel.IComponent component, object oldValue, object newValue, System.ComponentModel.MemberDescriptor memberName)
		{
			switch (action)
			{
				case ActionNames.anComponentAdded:
					ObroVik.MSO.OBDELIXCommandBar commandBar = component as ObroVik.MSO.OBDELIXCommandBar;
					if (commandBar != null && this.commandbarDesigner != null)
					{
						// The add is wrapped in BeginUpdate and EndUpdate, and the component's
						// CommandBarTag links the new control back to it.
						this.commandbarDesigner.ToolBar.BeginUpdate("");
						this.commandbarDesigner.ToolBar.AddControl(CommandBarControlType, "", commandBar.CommandBarTag, "");
						this.commandbarDesigner.ToolBar.EndUpdate("");
					}
					break;
				case ActionNames.anComponentChanging:
					break;
				case ActionNames.anComponentChanged:
					break;
				case ActionNames.anComponentRemoving:
					break;
				case ActionNames.anComponentRemoved:
					break;
				case ActionNames.anComponentRenamed:
					break;
				case ActionNames.anSelectionChanging:
					break;
				case ActionNames.anSelectionChanged:
					break;
				case ActionNames.anDesignerActivated:
					break;
				case ActionNames.anActiveTabChanged:
					break;
			}
		}


		public void SynchronizeProperties(object component, string initialId)
		{
		}

	}
}
