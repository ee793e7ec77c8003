/*
 * Reads a PE file's version resource into a 52-byte fixed-info buffer and a list of child blocks,
 * lets callers change them, and writes the rebuilt resource back. LoadFrom and SaveTo find the
 * same resource entry through PEResourceFile. Parse walks the block tree with ReadBlock and
 * ReadChildren, turning StringFileInfo into StringFileInfo, StringTable and StringTableEntry
 * objects and keeping every other child as raw bytes. Build serialises the children in their
 * stored order with WriteBlock. The version properties only touch the fixed buffer, so they work
 * before or after LoadFrom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The version resource (VS_VERSIONINFO) of a PE file: the fixed file and product versions
	/// and the StringFileInfo strings. LoadFrom reads it from the file; SaveTo writes it back in
	/// the place of the file's version resource (the new block must not be longer than the old).
	/// Blocks other than StringFileInfo (VarFileInfo) are kept as they are.
	/// </summary>
	internal class VersionResource
	{
		private const int RT_VERSION = 16;

		/// <summary>
		/// Chooses which language's resource LoadFrom and SaveTo use; it starts at 0, and Parse
		/// never changes it.
		/// </summary>
		private ushort language;
		/// <summary>
		/// The VS_FIXEDFILEINFO value; Build writes all 52 bytes as the root value, so it stays all
		/// zero unless Parse copied one in or a setter wrote it.
		/// </summary>
		private byte[] fixedFileInfo = new byte[52];
		/// <summary>
		/// Children of the root in file order; each value is either a StringFileInfo or the raw
		/// bytes of a whole block, header included.
		/// </summary>
		private List<KeyValuePair<string, object>> children = new List<KeyValuePair<string, object>>();

		public ushort Language
		{
			get { return language; }
			set { language = value; }
		}

		/// <summary>
		/// The StringFileInfo block (a StringFileInfo) by its key; null for others.
		/// </summary>
		public object this[string key]
		{
			get
			{
				foreach (KeyValuePair<string, object> child in children)
				{
					// If two StringFileInfo children share a key, the first one is returned.
					if (child.Key == key && child.Value is StringFileInfo)
						return child.Value;
				}
				return null;
			}
		}

		public string FileVersion
		{
			// Offset 8 is dwFileVersionMS, which follows dwSignature and dwStrucVersion; offset 16
			// is dwProductVersionMS.
			get { return GetVersion(8); }
			set { SetVersion(8, value); }
		}

		public string ProductVersion
		{
			get { return GetVersion(16); }
			set { SetVersion(16, value); }
		}

		public void LoadFrom(string fileName)
		{
			PEResourceFile file = new PEResourceFile(fileName);
			// Prefers the version resource with ID 1 and otherwise takes the first one in that
			// language.
			PEResourceFile.Entry entry = file.Find(RT_VERSION, 1, language) ?? file.FindFirst(RT_VERSION, language);
			if (entry == null)
				throw new InvalidDataException("The file '" + fileName + "' has no version resource.");
			Parse(file.GetData(entry));
		}

		public void SaveTo(string fileName)
		{
			PEResourceFile file = new PEResourceFile(fileName);
			PEResourceFile.Entry entry = file.Find(RT_VERSION, 1, language) ?? file.FindFirst(RT_VERSION, language);
			if (entry == null)
				throw new InvalidDataException("The file '" + fileName + "' has no version resource.");
			file.Replace(fileName, entry, Build());
		}

		#region Fixed file info

		private string GetVersion(int offset)
		{
			uint ms = BitConverter.ToUInt32(fixedFileInfo, offset);
			uint ls = BitConverter.ToUInt32(fixedFileInfo, offset + 4);
			return string.Format("{0}.{1}.{2}.{3}", ms >> 16, ms & 0xFFFF, ls >> 16, ls & 0xFFFF);
		}

		private void SetVersion(int offset, string value)
		{
			string[] parts = value.Split('.', ',');
			uint[] v = new uint[4];
			for (int i = 0; i < 4 && i < parts.Length; i++)
				v[i] = uint.Parse(parts[i].Trim());
			Array.Copy(BitConverter.GetBytes((v[0] << 16) | v[1]), 0, fixedFileInfo, offset, 4);
			Array.Copy(BitConverter.GetBytes((v[2] << 16) | v[3]), 0, fixedFileInfo, offset + 4, 4);
		}

		#endregion

		#region Reading

		/// <summary>
		/// Offsets into the resource bytes; End is exclusive and equals Start plus the block's
		/// wLength.
		/// </summary>
		private struct Block
		{
			public int Start;
			public int End;
			public int ValueLength;
			public int Type;
			public string Key;
			public int ValueStart;
			public int ChildrenStart;
		}

		private static int Align(int offset)
		{
			// Rounds up to a multiple of 4, for example 13 becomes 16 and 16 stays 16.
			return (offset + 3) & ~3;
		}

		private static Block ReadBlock(byte[] data, int start)
		{
			Block b = new Block();
			b.Start = start;
			b.End = start + BitConverter.ToUInt16(data, start);
			b.ValueLength = BitConverter.ToUInt16(data, start + 2);
			b.Type = BitConverter.ToUInt16(data, start + 4);
			int p = start + 6;
			StringBuilder key = new StringBuilder();
			// The key is UTF-16 up to a two-byte null, and the bound stops the scan at the end of
			// the buffer.
			while (p + 1 < data.Length && (data[p] != 0 || data[p + 1] != 0))
			{
				key.Append((char)BitConverter.ToUInt16(data, p));
				p += 2;
			}
			b.Key = key.ToString();
			b.ValueStart = Align(p + 2);
			// Type 1 means text, and ValueLength then counts characters, so it is doubled to get
			// bytes.
			int valueBytes = (b.Type == 1) ? b.ValueLength * 2 : b.ValueLength;
			b.ChildrenStart = Align(b.ValueStart + valueBytes);
			return b;
		}

		private static List<Block> ReadChildren(byte[] data, Block parent)
		{
			List<Block> result = new List<Block>();
			int p = parent.ChildrenStart;
			// A child needs at least the 6 header bytes inside the parent.
			while (p + 6 <= parent.End)
			{
				Block child = ReadBlock(data, p);
				// A zero length would leave p unchanged and loop forever, so reading stops.
				if (child.End <= p)
					break;
				result.Add(child);
				p = Align(child.End);
			}
			return result;
		}

		private void Parse(byte[] data)
		{
			Block root = ReadBlock(data, 0);
			// The root value is copied only when it is at least 52 bytes; otherwise the buffer
			// keeps what it had.
			if (root.ValueLength >= 52)
				Array.Copy(data, root.ValueStart, fixedFileInfo, 0, 52);
			children.Clear();
			foreach (Block child in ReadChildren(data, root))
			{
				if (child.Key == "StringFileInfo")
				{
					StringFileInfo info = new StringFileInfo();
					foreach (Block tableBlock in ReadChildren(data, child))
					{
						StringTable table = new StringTable(tableBlock.Key);
						foreach (Block s in ReadChildren(data, tableBlock))
						{
							int chars = s.ValueLength;
							// The read is limited to the block's end, and trailing null
							// terminators are trimmed.
							string value = (chars > 0) ? Encoding.Unicode.GetString(data, s.ValueStart, Math.Min(chars * 2, s.End - s.ValueStart)) : string.Empty;
							// A repeated key within a table overwrites the earlier entry.
							table.Strings[s.Key] = new StringTableEntry(s.Key, value.TrimEnd('\0'));
						}
						info.Tables.Add(table);
					}
					children.Add(new KeyValuePair<string, object>(child.Key, info));
				}
				else
				{
					// The block is kept byte for byte so Build can write it back unchanged.
					byte[] raw = new byte[child.End - child.Start];
					Array.Copy(data, child.Start, raw, 0, raw.Length);
					children.Add(new KeyValuePair<string, object>(child.Key, raw));
				}
			}
		}

		#endregion

		#region Writing

		/// <summary>
		/// wLength is written as 0 first and patched at the end with the total length, stored
		/// little-endian, once the value and the children are in place.
		/// </summary>
		private static byte[] WriteBlock(string key, byte[] value, int valueLength, int type, List<byte[]> blocks)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write((ushort)0);
			w.Write((ushort)valueLength);
			w.Write((ushort)type);
			w.Write(Encoding.Unicode.GetBytes(key + "\0"));
			Pad(w);
			if (value != null)
				w.Write(value);
			foreach (byte[] block in blocks)
			{
				Pad(w);
				w.Write(block);
			}
			w.Flush();
			byte[] result = ms.ToArray();
			result[0] = (byte)(result.Length & 0xFF);
			result[1] = (byte)(result.Length >> 8);
			return result;
		}

		private static void Pad(BinaryWriter w)
		{
			// Padding is measured from the start of this block's own stream; this matches file
			// alignment because the parent pads before each child.
			while (w.BaseStream.Length % 4 != 0)
				w.Write((byte)0);
		}

		private byte[] Build()
		{
			List<byte[]> blocks = new List<byte[]>();
			foreach (KeyValuePair<string, object> child in children)
			{
				StringFileInfo info = child.Value as StringFileInfo;
				if (info == null)
				{
					blocks.Add((byte[])child.Value);
					continue;
				}
				List<byte[]> tables = new List<byte[]>();
				foreach (StringTable table in info.Tables)
				{
					List<byte[]> strings = new List<byte[]>();
					foreach (StringTableEntry entry in table.Strings.Values)
					{
						// The terminator is included, so "1.0" gives 8 bytes and a wValueLength of
						// 4 characters.
						byte[] value = Encoding.Unicode.GetBytes(entry.StringValue + "\0");
						strings.Add(WriteBlock(entry.Key, value, value.Length / 2, 1, new List<byte[]>()));
					}
					// Table and StringFileInfo blocks have no value, only children.
					tables.Add(WriteBlock(table.Key, null, 0, 1, strings));
				}
				blocks.Add(WriteBlock(child.Key, null, 0, 1, tables));
			}
			// The root is a binary block (type 0) whose value is the fixed-info buffer.
			return WriteBlock("VS_VERSION_INFO", fixedFileInfo, fixedFileInfo.Length, 0, blocks);
		}

		#endregion
	}
}
