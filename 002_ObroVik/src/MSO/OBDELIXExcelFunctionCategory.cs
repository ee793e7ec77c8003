/*
 * Describes one worksheet function category: a name and an ordered list of function descriptors
 * that it owns. The descriptors in that list point back to the list that holds them.
 */
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>A category of Excel worksheet functions of an XLL module, and its functions in order.</summary>
	[DefaultProperty("FunctionDescriptors")]
	public class OBDELIXExcelFunctionCategory : Component
	{
		private OBDELIXExcelFunctionDescriptors functionDescriptors;

		public OBDELIXExcelFunctionCategory()
		{
			this.functionDescriptors = new OBDELIXExcelFunctionDescriptors(this);
		}

		public OBDELIXExcelFunctionCategory(IContainer container) : this()
		{
			container.Add(this);
		}

		public string CategoryName { get; set; } = string.Empty;

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.Design.OBDELIXCustomTreeViewCollectionEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public OBDELIXExcelFunctionDescriptors FunctionDescriptors
		{
			get { return this.functionDescriptors; }
			// Assigning a list, such as one made by Copy, goes through SetOwner. The list's Owner
			// becomes this category and each descriptor's Collection points at the list. A null
			// value is stored without that step.
			set
			{
				this.functionDescriptors = value;
				if (value != null)
					value.SetOwner(this);
			}
		}
	}
}
