/*
 * Provides design-time support for OBDELIXCommandBarAdvancedControl. Initialize throws unless the
 * designer host's root component is an OBDELIXAddinModule or OBDELIXAddinAdditionalModule, then
 * subscribes to component change events; each change reported for the designed control bumps its
 * UpdateCounter, and Dispose unsubscribes.
 */
namespace ObroVik.Design
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using ObroVik.MSO;
	using System.Runtime.InteropServices;

	[ComVisible(false)]
	public class OBDELIXCommandBarAdvancedControlDesigner : ComponentDesigner
	{
		private OBDELIXCommandBarAdvancedControl commandBarControl = null;
		private IComponentChangeService iComponentChangeService;

		public OBDELIXCommandBarAdvancedControlDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			IDesignerHost designerHost = this.GetService(typeof (IDesignerHost)) as IDesignerHost;
			commandBarControl = component as OBDELIXCommandBarAdvancedControl;
			if(! (designerHost.RootComponent is OBDELIXAddinModule || designerHost.RootComponent is OBDELIXAddinAdditionalModule))
			{
				throw new Exception("It isn't possible to place the OBDELIXCommandBarAdvancedControl component here!");
			}
			// The service may be absent, so handlers are attached only when it is found, and
			// Dispose checks the same field before detaching.
			iComponentChangeService = (IComponentChangeService) this.GetService(typeof (IComponentChangeService));
			if (iComponentChangeService != null)
			{
				iComponentChangeService.ComponentChanged +=new ComponentChangedEventHandler(ComponentPropertyChanged);  
				iComponentChangeService.ComponentRemoved +=new ComponentEventHandler(ComponentRemoved);  
			}
		}

		public void ComponentRemoved(object sender, ComponentEventArgs e) 
		{
		}

		public void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e) 
		{
			// The service reports changes to every component on the design surface, so only
			// changes to this designer's own control are counted.
			if (commandBarControl == e.Component)
			{
				commandBarControl.UpdateCounter++;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(iComponentChangeService != null)
			{
				// Detaching with new delegate instances works because delegate equality compares
				// target and method.
				iComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(ComponentPropertyChanged);
				iComponentChangeService.ComponentRemoved -= new ComponentEventHandler(ComponentRemoved);
			}
			base.Dispose(disposing);
		}
	}
}
