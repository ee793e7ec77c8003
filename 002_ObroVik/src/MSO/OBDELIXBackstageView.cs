using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The backstage view (the File tab); its Controls are backstage items.</summary>
	public class OBDELIXBackstageView : OBDELIXRibbonRootControl
	{
		public OBDELIXBackstageView()
		{
		}

		public OBDELIXBackstageView(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "backstage"; }
		}

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Controls":
					return new Type[] { typeof(OBDELIXBackstageItem) };
				default:
					return null;
			}
		}
	}
}
