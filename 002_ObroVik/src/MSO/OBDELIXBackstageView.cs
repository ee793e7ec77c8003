using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The backstage view (the File tab); its Controls are backstage items.</summary>
	public class OBDELIXBackstageView : OBDELIXRibbonRootControl
	{
		public OBDELIXBackstageView()
			: base(typeof(OBDELIXBackstageItem))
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
	}
}
