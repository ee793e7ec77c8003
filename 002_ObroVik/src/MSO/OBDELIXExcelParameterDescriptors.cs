namespace ObroVik.MSO
{
	/// <summary>The parameters of an Excel worksheet function, in order; Owner is the function.</summary>
	public class OBDELIXExcelParameterDescriptors : OBDELIXComponentCollection<OBDELIXExcelFunctionDescriptor, OBDELIXExcelParameterDescriptor>
	{
		public OBDELIXExcelParameterDescriptors(OBDELIXExcelFunctionDescriptor owner)
			: base(owner, item => item.Collection, (item, collection) => item.Collection = (OBDELIXExcelParameterDescriptors)collection)
		{
		}
	}
}
