using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using ObroVik.RTD;

namespace ObroVik.Design
{
	/// <summary>
	///   Represents the designer for the ADXRTDTopic component.
	/// </summary>
	[ComVisible(false)]
	public class ADXRTDTopicDesigner: ComponentDesigner
	{
		/// <summary>
		/// Holds null when the component is not an ADXRTDTopic.
		/// </summary>
		private ObroVik.RTD.ADXRTDTopic topic;

		/// <summary>
		///   Creates an instance of the object.
		/// </summary>
		public ADXRTDTopicDesigner()
		{
		}
		
		/// <summary>
		///   This method is called by the designer host to initialize an instance of a component that was not constructed from an existing resource store.
		/// </summary>
		public override void Initialize(IComponent component)
		{
			// The base call must come first so that GetService can reach the designer host of the
			// surface.
			base.Initialize (component);
			IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			topic = component as ADXRTDTopic;
			// Throwing here rejects the drop, so a topic can only be placed on a surface whose
			// root component is an ADXRTDServerModule; any other root, such as a form, fails.
			if (!(host.RootComponent is ADXRTDServerModule))
				throw new Exception("It isn't possible to place the ADXRTDTopic component here!");
		}

		/// <summary>
		/// Releases the resources used by the designer when it is destroyed.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			base.Dispose (disposing);
		}
	}
}
