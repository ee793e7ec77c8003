/*
 * Names one additional module that an add-in module loads, for use as an item of
 * OBDELIXAddinAdditionalModuleCollection.
 */
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>An additional module an add-in module loads, named by its ProgID.</summary>
	public class OBDELIXAddinAdditionalModuleItem : Component
	{
		public OBDELIXAddinAdditionalModuleItem()
		{
		}

		public OBDELIXAddinAdditionalModuleItem(IContainer container) : this()
		{
			container.Add(this);
		}

		/// <summary>
		/// The ProgID starts as an empty string rather than null, so it is always a string even
		/// before the ProgID editor sets one.
		/// </summary>
		[Editor("ObroVik.Design.OBDELIXProgIdEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("ObroVik.Extensions.Design.OBDELIXForCheckingPurposesConverter, ObroVik.Design.2005")]
		public string ModuleProgID { get; set; } = string.Empty;
	}
}
