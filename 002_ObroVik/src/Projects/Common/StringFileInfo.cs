using System.Collections.Generic;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The StringFileInfo block of a version resource: its string tables, the first being the
	/// Default one that the indexer reads and writes.
	/// </summary>
	internal class StringFileInfo
	{
		private List<StringTable> tables = new List<StringTable>();

		public List<StringTable> Tables
		{
			get { return tables; }
		}

		public StringTable Default
		{
			get
			{
				if (tables.Count == 0)
					tables.Add(new StringTable("040904b0"));
				return tables[0];
			}
		}

		public string this[string name]
		{
			get { return Default[name]; }
			set { Default[name] = value; }
		}
	}
}
