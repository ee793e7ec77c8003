namespace ObroVik.Projects.Common
{
	/// <summary>
	/// One string of a version resource's string table (for example ProductVersion).
	/// </summary>
	internal class StringTableEntry
	{
		private string key;
		private string value;

		public StringTableEntry(string key, string value)
		{
			this.key = key;
			this.value = value;
		}

		public string Key
		{
			get { return key; }
		}

		/// <summary>
		/// The value as stored, without the terminating null.
		/// </summary>
		public string StringValue
		{
			get { return value; }
			set { this.value = value ?? string.Empty; }
		}
	}
}
