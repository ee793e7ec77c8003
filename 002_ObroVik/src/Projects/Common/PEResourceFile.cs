using System;
using System.Collections.Generic;
using System.IO;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Reads the Win32 resources of a PE file (exe or dll) straight from the file, so they can be
	/// read (and a resource rewritten in place) without the Windows resource API. Used by
	/// VersionResource and StringLoader.
	/// </summary>
	internal class PEResourceFile
	{
		/// <summary>
		/// One resource: its type, id and language, and where its data lies in the file.
		/// </summary>
		internal class Entry
		{
			public int Type;
			public int Id;
			public int Language;
			public int DataEntryOffset;
			public int FileOffset;
			public int Size;
		}

		private byte[] image;
		private int optionalHeader;
		private readonly List<Entry> entries = new List<Entry>();
		private int[] sectionHeaders;
		private int[] sectionRva;
		private int[] sectionRaw;

		public PEResourceFile(string fileName)
		{
			image = File.ReadAllBytes(fileName);
			Parse();
		}

		public byte[] Image
		{
			get { return image; }
		}

		/// <summary>
		/// The resource of the given type and id; language 0 takes the first language found.
		/// Null when there is none.
		/// </summary>
		public Entry Find(int type, int id, int language)
		{
			foreach (Entry e in entries)
			{
				if (e.Type == type && e.Id == id && (language == 0 || e.Language == language))
					return e;
			}
			return null;
		}

		/// <summary>
		/// The first resource of the given type; null when there is none.
		/// </summary>
		public Entry FindFirst(int type, int language)
		{
			foreach (Entry e in entries)
			{
				if (e.Type == type && (language == 0 || e.Language == language))
					return e;
			}
			return null;
		}

		public byte[] GetData(Entry e)
		{
			byte[] data = new byte[e.Size];
			Array.Copy(image, e.FileOffset, data, 0, e.Size);
			return data;
		}

		/// <summary>
		/// Writes new data for a resource into fileName: in the place of the old data when it fits
		/// (the rest is cleared), else after the used part of the resource section when the
		/// section's file space has room (the section's size and the resource's address are set).
		/// </summary>
		public void Replace(string fileName, Entry e, byte[] data)
		{
			Array.Clear(image, e.FileOffset, e.Size);
			if (data.Length > e.Size)
			{
				int section = SectionOf(e.FileOffset);
				int header = sectionHeaders[section];
				int virtualSize = ReadInt32(header + 8);
				int rawSize = ReadInt32(header + 16);
				int start = (virtualSize + 3) & ~3;
				// Data that ends the used part of the section grows in place.
				if (((e.FileOffset - sectionRaw[section] + e.Size + 3) & ~3) == start)
					start = e.FileOffset - sectionRaw[section];
				if (start + data.Length > rawSize)
					GrowSection(section, start + data.Length);
				e.FileOffset = sectionRaw[section] + start;
				WriteInt32(e.DataEntryOffset, sectionRva[section] + start);
				WriteInt32(header + 8, start + data.Length);
			}
			Array.Copy(data, 0, image, e.FileOffset, data.Length);
			WriteInt32(e.DataEntryOffset + 4, data.Length);
			e.Size = data.Length;
			File.WriteAllBytes(fileName, image);
		}

		/// <summary>
		/// Makes the section hold size bytes. Only the base relocations (.reloc) may follow it;
		/// they are moved up, and the headers that give their place and the image size are set.
		/// </summary>
		private void GrowSection(int section, int size)
		{
			int sectionAlignment = ReadInt32(optionalHeader + 32);
			int fileAlignment = ReadInt32(optionalHeader + 36);
			int header = sectionHeaders[section];
			int rawSize = ReadInt32(header + 16);
			int newRawSize = Align(size, fileAlignment);
			int deltaRaw = newRawSize - rawSize;
			int deltaVirtual = Align(size, sectionAlignment) - Align(ReadInt32(header + 8), sectionAlignment);
			for (int i = 0; i < sectionHeaders.Length; i++)
			{
				if (sectionRva[i] > sectionRva[section] && System.Text.Encoding.ASCII.GetString(image, sectionHeaders[i], 8).TrimEnd('\0') != ".reloc")
					throw new NotSupportedException("The resource section cannot grow: other sections follow it.");
			}
			int end = sectionRaw[section] + rawSize;
			byte[] grown = new byte[image.Length + deltaRaw];
			Array.Copy(image, 0, grown, 0, end);
			Array.Copy(image, end, grown, end + deltaRaw, image.Length - end);
			image = grown;
			WriteInt32(header + 16, newRawSize);
			int dataDirectories = optionalHeader + ((ReadUInt16(optionalHeader) == 0x20b) ? 112 : 96);
			for (int i = 0; i < sectionHeaders.Length; i++)
			{
				if (sectionRva[i] <= sectionRva[section])
					continue;
				for (int d = 0; d < 16; d++)
				{
					int rva = ReadInt32(dataDirectories + d * 8);
					if (rva >= sectionRva[i] && rva < sectionRva[i] + Align(ReadInt32(sectionHeaders[i] + 8), sectionAlignment))
						WriteInt32(dataDirectories + d * 8, rva + deltaVirtual);
				}
				sectionRva[i] += deltaVirtual;
				sectionRaw[i] += deltaRaw;
				WriteInt32(sectionHeaders[i] + 12, sectionRva[i]);
				WriteInt32(sectionHeaders[i] + 20, sectionRaw[i]);
			}
			WriteInt32(optionalHeader + 56, ReadInt32(optionalHeader + 56) + deltaVirtual);
			WriteInt32(optionalHeader + 8, ReadInt32(optionalHeader + 8) + deltaRaw);
		}

		private static int Align(int value, int alignment)
		{
			return (value + alignment - 1) / alignment * alignment;
		}

		private int SectionOf(int fileOffset)
		{
			for (int i = 0; i < sectionRaw.Length; i++)
			{
				if (fileOffset >= sectionRaw[i] && fileOffset < sectionRaw[i] + ReadInt32(sectionHeaders[i] + 16))
					return i;
			}
			throw new BadImageFormatException("Bad resource address.");
		}

		private int ReadInt32(int offset)
		{
			return BitConverter.ToInt32(image, offset);
		}

		private int ReadUInt16(int offset)
		{
			return BitConverter.ToUInt16(image, offset);
		}

		private void WriteInt32(int offset, int value)
		{
			byte[] b = BitConverter.GetBytes(value);
			Array.Copy(b, 0, image, offset, 4);
		}

		private void Parse()
		{
			if (image.Length < 0x40 || image[0] != 'M' || image[1] != 'Z')
				throw new BadImageFormatException("Not a PE file.");
			int pe = ReadInt32(0x3C);
			if (ReadInt32(pe) != 0x4550)
				throw new BadImageFormatException("Not a PE file.");
			int sectionCount = ReadUInt16(pe + 6);
			int optionalSize = ReadUInt16(pe + 20);
			int optional = pe + 24;
			optionalHeader = optional;
			int magic = ReadUInt16(optional);
			int dataDirectories = optional + ((magic == 0x20b) ? 112 : 96);
			int resourceRva = ReadInt32(dataDirectories + 2 * 8);
			int sections = optional + optionalSize;
			sectionHeaders = new int[sectionCount];
			sectionRva = new int[sectionCount];
			sectionRaw = new int[sectionCount];
			int[] sectionSize = new int[sectionCount];
			for (int i = 0; i < sectionCount; i++)
			{
				int s = sections + i * 40;
				sectionHeaders[i] = s;
				sectionSize[i] = Math.Max(ReadInt32(s + 8), ReadInt32(s + 16));
				sectionRva[i] = ReadInt32(s + 12);
				sectionRaw[i] = ReadInt32(s + 20);
			}
			Func<int, int> toOffset = delegate(int rva)
			{
				for (int i = 0; i < sectionCount; i++)
				{
					if (rva >= sectionRva[i] && rva < sectionRva[i] + sectionSize[i])
						return rva - sectionRva[i] + sectionRaw[i];
				}
				throw new BadImageFormatException("Bad resource address.");
			};
			if (resourceRva == 0)
				return;
			int root = toOffset(resourceRva);
			foreach (KeyValuePair<int, int> type in ReadDirectory(root, root))
			{
				foreach (KeyValuePair<int, int> name in ReadDirectory(root, root + (type.Value & 0x7FFFFFFF)))
				{
					foreach (KeyValuePair<int, int> lang in ReadDirectory(root, root + (name.Value & 0x7FFFFFFF)))
					{
						Entry e = new Entry();
						e.Type = type.Key;
						e.Id = name.Key;
						e.Language = lang.Key;
						e.DataEntryOffset = root + lang.Value;
						e.FileOffset = toOffset(ReadInt32(e.DataEntryOffset));
						e.Size = ReadInt32(e.DataEntryOffset + 4);
						entries.Add(e);
					}
				}
			}
		}

		/// <summary>
		/// The (id, offset) pairs of a resource directory; named entries get id -1.
		/// </summary>
		private List<KeyValuePair<int, int>> ReadDirectory(int root, int directory)
		{
			List<KeyValuePair<int, int>> result = new List<KeyValuePair<int, int>>();
			int count = ReadUInt16(directory + 12) + ReadUInt16(directory + 14);
			for (int i = 0; i < count; i++)
			{
				int entry = directory + 16 + i * 8;
				int name = ReadInt32(entry);
				result.Add(new KeyValuePair<int, int>((name < 0) ? -1 : name, ReadInt32(entry + 4)));
			}
			return result;
		}
	}
}
