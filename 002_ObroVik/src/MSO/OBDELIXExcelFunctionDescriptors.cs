namespace ObroVik.MSO
{
	/// <summary>The functions of an Excel function category, in order; Owner is the category.</summary>
	public class OBDELIXExcelFunctionDescriptors : OBDELIXComponentCollection<OBDELIXExcelFunctionCategory, OBDELIXExcelFunctionDescriptor>
	{
		public OBDELIXExcelFunctionDescriptors(OBDELIXExcelFunctionCategory owner) : base(owner)
		{
		}

		/// <summary>A new collection of the same owner holding the same items in the same order.</summary>
		public OBDELIXExcelFunctionDescriptors Copy()
		{
			OBDELIXExcelFunctionDescriptors copy = new OBDELIXExcelFunctionDescriptors(this.Owner);
			this.CopyTo(copy);
			return copy;
		}

		protected override void SetItemCollection(OBDELIXExcelFunctionDescriptor item, OBDELIXComponentCollection<OBDELIXExcelFunctionCategory, OBDELIXExcelFunctionDescriptor> collection)
		{
			item.Collection = (OBDELIXExcelFunctionDescriptors)collection;
		}

		protected override OBDELIXComponentCollection<OBDELIXExcelFunctionCategory, OBDELIXExcelFunctionDescriptor> GetItemCollection(OBDELIXExcelFunctionDescriptor item)
		{
			return item.Collection;
		}
	}
}
