namespace ObroVik.Design
{
	using System.Collections;
	using System.ComponentModel.Design;
	using System.Windows.Forms;
	using ObroVik.MSO;

	/// <summary>
	/// Drop-down editor of ParameterName on an Excel parameter descriptor: the parameters of its
	/// function that the XLL module's root designer finds in the project's code.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXExcelParameterDescriptorEditor : OBDELIXExcelDescriptorNameEditor
	{
		protected override ArrayList Scan(IDesigner designer, object instance, ListBox listBox)
		{
			OBDELIXExcelParameterDescriptor parameter = instance as OBDELIXExcelParameterDescriptor;
			if (parameter == null || parameter.Collection == null || parameter.Collection.Owner == null)
				return null;
			string functionName = parameter.Collection.Owner.FunctionName;
			if (designer is XLLModuleDesigner)
				return (designer as XLLModuleDesigner).ScanParameters(listBox, functionName);
			if (designer is XLLContainerDesigner)
				return (designer as XLLContainerDesigner).ScanParameters(listBox, functionName);
			return null;
		}
	}
}
