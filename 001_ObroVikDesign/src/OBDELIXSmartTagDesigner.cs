/*
 * Designs an OBDELIXSmartTag: Initialize stores the component as topic and refuses placement
 * unless the design root is an OBDELIXSmartTagModule, and AssociatedComponents later lists the
 * tag's actions from topic.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

namespace ObroVik.Design
{
	[ComVisible(false)]
	public class OBDELIXSmartTagDesigner : System.ComponentModel.Design.ComponentDesigner
	{
	    public override System.Collections.ICollection AssociatedComponents
		{
			get 
			{
				// Copies each action into a new list sized to the action count; topic must already
				// be set by Initialize.
				System.Collections.ArrayList list1 = new System.Collections.ArrayList(this.topic.Actions.Count);
				foreach (ObroVik.SmartTag.OBDELIXSmartTagAction action1 in this.topic.Actions)
				{
					list1.Add(action1);
				}
				return list1;
			}
		}

		public override void Initialize(System.ComponentModel.IComponent component)
		{
			base.Initialize(component);
			IDesignerHost host = this.GetService(typeof (IDesignerHost)) as IDesignerHost;
			this.topic = component as ObroVik.SmartTag.OBDELIXSmartTag;
			// Rejects the component with an exception whenever the root being designed is anything
			// other than an OBDELIXSmartTagModule.
			if (!(host.RootComponent is ObroVik.SmartTag.OBDELIXSmartTagModule))
			{
				throw new Exception("It isn't possible to place the OBDELIXSmartTag component here!");
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private ObroVik.SmartTag.OBDELIXSmartTag topic;
	}
}

#pragma warning restore 1591
