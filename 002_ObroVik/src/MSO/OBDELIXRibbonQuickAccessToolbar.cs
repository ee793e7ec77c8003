using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The quick access toolbar (one per module).</summary>
	public class OBDELIXRibbonQuickAccessToolbar : OBDELIXRibbonRootControl
	{
		public OBDELIXRibbonQuickAccessToolbar()
		{
		}

		public OBDELIXRibbonQuickAccessToolbar(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "qat"; }
		}

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Controls":
					return new Type[] { typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonSeparator) };
				default:
					return null;
			}
		}
	}
}
