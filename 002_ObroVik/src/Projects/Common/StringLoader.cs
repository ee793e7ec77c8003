using System;
using System.Text;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Reads strings from the string table (RT_STRING) of a PE file by their ids.
	/// </summary>
	internal class StringLoader : IDisposable
	{
		private const int RT_STRING = 6;

		private PEResourceFile file;

		public StringLoader(string fileName)
		{
			file = new PEResourceFile(fileName);
		}

		/// <summary>
		/// The string with the given id; an empty string when there is none.
		/// </summary>
		public string Load(int id)
		{
			if (file == null)
				throw new ObjectDisposedException("StringLoader");
			// Strings are stored in blocks of 16: block id/16 + 1 holds string id at index id % 16.
			PEResourceFile.Entry entry = file.Find(RT_STRING, id / 16 + 1, 0);
			if (entry == null)
				return string.Empty;
			byte[] data = file.GetData(entry);
			int p = 0;
			for (int i = 0; i < 16 && p + 2 <= data.Length; i++)
			{
				int length = BitConverter.ToUInt16(data, p);
				p += 2;
				if (i == id % 16)
					return Encoding.Unicode.GetString(data, p, Math.Min(length * 2, data.Length - p));
				p += length * 2;
			}
			return string.Empty;
		}

		public void Dispose()
		{
			file = null;
		}
	}
}
