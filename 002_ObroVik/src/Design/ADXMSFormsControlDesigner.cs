/*
 * A design-time component designer that accepts a component only on a surface whose root is an
 * OBDELIXDocumentModule and exposes that root through Module.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.Win32;
using ObroVik.MSO;

namespace ObroVik.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXMSFormsControlDesigner : System.ComponentModel.Design.ComponentDesigner
	{
		#region Constructor
		public ADXMSFormsControlDesigner():base()
		{
		}	
		#endregion Constructor
		
		#region Protected fields
		/// <summary>
		/// Set only by Initialize, so it stays null until Initialize completes without throwing.
		/// </summary>
		private OBDELIXDocumentModule tModule;			
		#endregion Protected fields

		#region Public properties
		/// <summary>
		/// Read-only access to the root module captured during Initialize.
		/// </summary>
		public OBDELIXDocumentModule Module
		{
			get
			{
				return tModule;
			}
		}
		#endregion Public properties
		
		#region Base methods override
		public override void Initialize(IComponent component)
		{
			// The base call runs first so the component is sited and GetService can reach the
			// designer host.
			base.Initialize (component);
			
  			IDesignerHost d = GetService(typeof(IDesignerHost)) as IDesignerHost;

			// Placement is allowed only when the design surface's root component is an
			// OBDELIXDocumentModule; any other root, including none, throws and the component cannot
			// be added.
			if (!(d.RootComponent is OBDELIXDocumentModule))
			{
				throw new Exception("It isn't possible to place the component here!");
			}
			else
			{
				this.tModule = d.RootComponent as OBDELIXDocumentModule;
			}
		}	

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}		
		#endregion Base methods override
	}
}
