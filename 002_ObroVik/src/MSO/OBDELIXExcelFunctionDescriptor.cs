/*
 * Describes one worksheet function: its name, a back reference to the category's list that holds
 * it, and an ordered parameter list it owns. A parameter reaches its category through Collection,
 * Owner, Collection, Owner.
 */
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>An Excel worksheet function of an XLL module: its name and its parameters in order.</summary>
	[DefaultProperty("ParameterDescriptors")]
	public class OBDELIXExcelFunctionDescriptor : Component
	{
		private OBDELIXExcelParameterDescriptors parameterDescriptors;

		public OBDELIXExcelFunctionDescriptor()
		{
			this.parameterDescriptors = new OBDELIXExcelParameterDescriptors(this);
		}

		public OBDELIXExcelFunctionDescriptor(IContainer container) : this()
		{
			container.Add(this);
		}

		/// <summary>
		/// OBDELIXExcelFunctionDescriptors sets this when the descriptor is added, inserted or set.
		/// It clears it on removal or clearing, unless the descriptor has meanwhile joined another
		/// list. It is null until the descriptor joins one.
		/// </summary>
		[Browsable(false)]
		public OBDELIXExcelFunctionDescriptors Collection { get; internal set; }

		[Editor("ObroVik.Design.OBDELIXExcelFunctionDescriptorEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public string FunctionName { get; set; } = string.Empty;

		[SupportedInVisualDesigner]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXExcelParameterDescriptors ParameterDescriptors
		{
			get { return this.parameterDescriptors; }
			// As in the category, SetOwner makes this function the Owner of the assigned list and
			// rejoins each parameter to it.
			set
			{
				this.parameterDescriptors = value;
				if (value != null)
					value.SetOwner(this);
			}
		}
	}
}
