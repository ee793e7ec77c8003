namespace ObroVik.Design
{
	using System.Collections;
	using System.ComponentModel.Design;
	using ObroVik.MSO;

	/// <summary>
	/// Drop-down editor of ParameterName on an Excel parameter descriptor: the function descriptor
	/// editor's drop-down, listing the parameters the XLL module's root designer finds in the
	/// project's code for the function whose descriptor holds this parameter (ScanParameters).
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXExcelParameterDescriptorEditor : OBDELIXExcelFunctionDescriptorEditor
	{
		/// <summary>The parameters of the function whose descriptor holds this parameter.</summary>
		protected override ArrayList Scan(IDesigner designer, object instance)
		{
			OBDELIXExcelParameterDescriptor parameter = instance as OBDELIXExcelParameterDescriptor;
			if (parameter == null || parameter.Collection == null || parameter.Collection.Owner == null)
				return null;
			string functionName = parameter.Collection.Owner.FunctionName;
			if (designer is XLLModuleDesigner)
				return (designer as XLLModuleDesigner).ScanParameters(this.listBox, functionName);
			if (designer is XLLContainerDesigner)
				return (designer as XLLContainerDesigner).ScanParameters(this.listBox, functionName);
			return null;
		}
	}
}
