/*
 * Rewrites an icon group resource and the icons it lists in a PE file, using the images of an .ico
 * file. Set Name and Language before calling SaveTo. SaveTo reads the existing group and keeps its
 * icon ids and its count, capped at the number of .ico images. It builds a new group directory
 * from the .ico headers, replaces each listed RT_ICON by id, and then replaces the group itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObroVik.Projects.Common;

namespace ObroVik.MSI
{
    /// <summary>
    /// An icon group resource (RT_GROUP_ICON) made from an .ico file. SaveTo writes the icon's
    /// images over the icons (RT_ICON) the file's group of that id names, and the group itself.
    /// </summary>
    internal class IconDirectoryResource
    {
        private const int RT_ICON = 3;
        private const int RT_GROUP_ICON = 14;
        private readonly IconFile icon;

        public IconDirectoryResource(IconFile icon)
        {
            this.icon = icon;
        }

        public ushort Language { get; set; }

        public ResourceId Name { get; set; }

        public void SaveTo(string fileName)
        {
            PEResourceFile file = new PEResourceFile(fileName);
            PEResourceFile.Entry group = file.Find(RT_GROUP_ICON, (int)Name.Id, Language);
            if (group == null)
                throw new InvalidDataException(string.Format("The file '{0}' has no icon group {1}.", fileName, Name.Id));
            byte[] old = file.GetData(group);
            // Only as many images as both the old group and the .ico hold are used. An old group
            // of 3 icons and an .ico of 5 images gives 3, so images 3 and 4 are dropped.
            int count = Math.Min(BitConverter.ToUInt16(old, 4), icon.Images.Count);
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((ushort)0);
            w.Write((ushort)1);
            w.Write((ushort)count);
            List<int> ids = new List<int>();
            for (int i = 0; i < count; i++)
            {
                // Group entries are 14 bytes each and follow the 6-byte header, with the icon id
                // at byte 12. So entry 1's id is at 6 + 14 + 12 = 32.
                int id = BitConverter.ToUInt16(old, 6 + i * 14 + 12);
                ids.Add(id);
                w.Write(icon.Headers[i], 0, 8);
                w.Write(icon.Images[i].Length);
                w.Write((ushort)id);
            }
            for (int i = 0; i < count; i++)
            {
                // Each replacement reads the file again, because the previous Replace has written
                // fileName. An id with no RT_ICON is skipped, but the group still lists it.
                PEResourceFile current = new PEResourceFile(fileName);
                PEResourceFile.Entry entry = current.Find(RT_ICON, ids[i], Language);
                if (entry != null)
                    current.Replace(fileName, entry, icon.Images[i]);
            }
            PEResourceFile last = new PEResourceFile(fileName);
            last.Replace(fileName, last.Find(RT_GROUP_ICON, (int)Name.Id, Language), ms.ToArray());
        }
    }
}
