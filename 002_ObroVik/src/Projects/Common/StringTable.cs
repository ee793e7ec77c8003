using System.Collections.Generic;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The strings of one language and code page (key "040904b0" and the like) of a version
	/// resource.
	/// </summary>
	internal class StringTable
	{
		private string key;
		private Dictionary<string, StringTableEntry> strings = new Dictionary<string, StringTableEntry>();

		public StringTable(string key)
		{
			this.key = key;
		}

		public string Key
		{
			get { return key; }
		}

		/// <summary>
		/// The strings in the order they are stored.
		/// </summary>
		public Dictionary<string, StringTableEntry> Strings
		{
			get { return strings; }
		}

		/// <summary>
		/// Reads a string (an exception when it is missing) or sets it (added when missing).
		/// </summary>
		public string this[string name]
		{
			get { return strings[name].StringValue; }
			set
			{
				StringTableEntry entry;
				if (strings.TryGetValue(name, out entry))
					entry.StringValue = value;
				else
					strings[name] = new StringTableEntry(name, value ?? string.Empty);
			}
		}
	}
}
