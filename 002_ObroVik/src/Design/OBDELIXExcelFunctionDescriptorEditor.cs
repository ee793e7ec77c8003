namespace ObroVik.Design
{
	using System.Collections;
	using System.ComponentModel.Design;
	using System.Windows.Forms;

	/// <summary>
	/// Drop-down editor of FunctionName on an Excel function descriptor: the functions the XLL
	/// module's root designer finds in the project's code.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OBDELIXExcelFunctionDescriptorEditor : OBDELIXExcelDescriptorNameEditor
	{
		protected override ArrayList Scan(IDesigner designer, object instance, ListBox listBox)
		{
			if (designer is XLLModuleDesigner)
				return (designer as XLLModuleDesigner).ScanFunctions(listBox);
			if (designer is XLLContainerDesigner)
				return (designer as XLLContainerDesigner).ScanFunctions(listBox);
			return null;
		}
	}
}
