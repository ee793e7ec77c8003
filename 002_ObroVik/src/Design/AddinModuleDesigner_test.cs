/*
 * A root designer that advertises only the default view technology and returns its inherited
 * Control as the design view, whatever technology is asked for.
 */
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ObroVik.Design
{
	[ComVisible(false)]
	public class AddinModuleDesigner_test : ComponentDocumentDesigner, IRootDesigner
	{
		public AddinModuleDesigner_test()
		{
		}

		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get
			{
				return new ViewTechnology[] { ViewTechnology.Default };
			}
		}

		object IRootDesigner.GetView(ViewTechnology technology)
		{
			return this.Control;
		}
	}
}
