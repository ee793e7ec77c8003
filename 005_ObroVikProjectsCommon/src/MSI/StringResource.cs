/*
 * Updates one RT_STRING block of a PE file. Strings are set by id through the indexer. SaveTo
 * decodes the block's 16 length-prefixed UTF-16 entries, overwrites the ones that were set,
 * re-encodes all 16 and replaces the resource. Name must be the block that GetBlockId gives for
 * the ids set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ObroVik.Projects.Common;

namespace ObroVik.MSI
{
    /// <summary>
    /// One block of a string table (RT_STRING): the 16 strings with ids (block - 1) * 16 to
    /// (block - 1) * 16 + 15. SaveTo keeps the block's other strings and writes the ones set.
    /// </summary>
    internal class StringResource
    {
        private const int RT_STRING = 6;
        private readonly Dictionary<ushort, string> strings = new Dictionary<ushort, string>();

        public ushort Language { get; set; }

        public ResourceId Name { get; set; }

        public static ushort GetBlockId(int stringId)
        {
            // There are sixteen ids per block, and blocks are numbered from 1. Id 132 gives 132 /
            // 16 + 1 = 9, the block holding ids 128 to 143.
            return (ushort)(stringId / 16 + 1);
        }

        public string this[ushort id]
        {
            get { string value; return strings.TryGetValue(id, out value) ? value : null; }
            set { strings[id] = value ?? string.Empty; }
        }

        public void SaveTo(string fileName)
        {
            PEResourceFile file = new PEResourceFile(fileName);
            PEResourceFile.Entry entry = file.Find(RT_STRING, (int)Name.Id, Language);
            if (entry == null)
                throw new InvalidDataException(string.Format("The file '{0}' has no string block {1}.", fileName, Name.Id));
            byte[] old = file.GetData(entry);
            string[] block = new string[16];
            int p = 0;
            // Each entry is a ushort count of UTF-16 chars, followed by the chars. Decoding stops
            // after 16 entries or when fewer than 2 bytes remain. Any entries left null are
            // written back as empty.
            for (int i = 0; i < 16 && p + 2 <= old.Length; i++)
            {
                int length = BitConverter.ToUInt16(old, p);
                block[i] = Encoding.Unicode.GetString(old, p + 2, length * 2);
                p += 2 + length * 2;
            }
            // An id's slot is its offset from the block's first id. In block 9, first is 128, so
            // id 132 goes to slot 4.
            int first = ((int)Name.Id - 1) * 16;
            foreach (KeyValuePair<ushort, string> s in strings)
                block[s.Key - first] = s.Value;
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            foreach (string s in block)
            {
                string value = s ?? string.Empty;
                w.Write((ushort)value.Length);
                w.Write(Encoding.Unicode.GetBytes(value));
            }
            file.Replace(fileName, entry, ms.ToArray());
        }
    }
}
