namespace ObroVik.MSO
{
	/// <summary>The parameters of an Excel worksheet function, in order; Owner is the function.</summary>
	public class OBDELIXExcelParameterDescriptors : OBDELIXComponentCollection<OBDELIXExcelFunctionDescriptor, OBDELIXExcelParameterDescriptor>
	{
		public OBDELIXExcelParameterDescriptors(OBDELIXExcelFunctionDescriptor owner) : base(owner)
		{
		}

		/// <summary>A new collection of the same owner holding the same items in the same order.</summary>
		public OBDELIXExcelParameterDescriptors Copy()
		{
			OBDELIXExcelParameterDescriptors copy = new OBDELIXExcelParameterDescriptors(this.Owner);
			this.CopyTo(copy);
			return copy;
		}

		protected override void SetItemCollection(OBDELIXExcelParameterDescriptor item, OBDELIXComponentCollection<OBDELIXExcelFunctionDescriptor, OBDELIXExcelParameterDescriptor> collection)
		{
			item.Collection = (OBDELIXExcelParameterDescriptors)collection;
		}

		protected override OBDELIXComponentCollection<OBDELIXExcelFunctionDescriptor, OBDELIXExcelParameterDescriptor> GetItemCollection(OBDELIXExcelParameterDescriptor item)
		{
			return item.Collection;
		}
	}
}
