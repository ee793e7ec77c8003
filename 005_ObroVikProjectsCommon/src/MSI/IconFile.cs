/*
 * Reads an .ico file into two parallel lists: for each image, the first 12 bytes of its directory
 * entry and the image bytes that entry points to.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ObroVik.MSI
{
    /// <summary>
    /// An .ico file: its directory entries (the 12 bytes before the image offset) and image data.
    /// </summary>
    internal class IconFile
    {
        public IconFile(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            int count = BitConverter.ToUInt16(data, 4);
            for (int i = 0; i < count; i++)
            {
                // Directory entries are 16 bytes each and follow the 6-byte header. The size is at
                // byte 8 and the file offset at byte 12, so image 1's entry starts at byte 22.
                int entry = 6 + i * 16;
                byte[] header = new byte[12];
                Array.Copy(data, entry, header, 0, 12);
                int size = BitConverter.ToInt32(data, entry + 8);
                int offset = BitConverter.ToInt32(data, entry + 12);
                byte[] image = new byte[size];
                Array.Copy(data, offset, image, 0, size);
                Headers.Add(header);
                Images.Add(image);
            }
        }

        public List<byte[]> Headers { get; } = new List<byte[]>();

        public List<byte[]> Images { get; } = new List<byte[]>();
    }
}
