namespace ObroVik.MSO
{
	/// <summary>The functions of an Excel function category, in order; Owner is the category.</summary>
	public class OBDELIXExcelFunctionDescriptors : OBDELIXComponentCollection<OBDELIXExcelFunctionCategory, OBDELIXExcelFunctionDescriptor>
	{
		public OBDELIXExcelFunctionDescriptors(OBDELIXExcelFunctionCategory owner)
			: base(owner, item => item.Collection, (item, collection) => item.Collection = (OBDELIXExcelFunctionDescriptors)collection)
		{
		}
	}
}
