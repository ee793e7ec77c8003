/*
 * Describes one parameter of a worksheet function by name, with a back reference to the list that
 * holds it.
 */
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A parameter of an Excel worksheet function of an XLL module.</summary>
	public class OBDELIXExcelParameterDescriptor : Component
	{
		public OBDELIXExcelParameterDescriptor()
		{
		}

		public OBDELIXExcelParameterDescriptor(IContainer container) : this()
		{
			container.Add(this);
		}

		/// <summary>
		/// OBDELIXExcelParameterDescriptors maintains this: it is set on add, insert or set, and
		/// cleared on removal unless the parameter has joined another list.
		/// </summary>
		[Browsable(false)]
		public OBDELIXExcelParameterDescriptors Collection { get; internal set; }

		[Editor("ObroVik.Design.OBDELIXExcelParameterDescriptorEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public string ParameterName { get; set; } = string.Empty;
	}
}
