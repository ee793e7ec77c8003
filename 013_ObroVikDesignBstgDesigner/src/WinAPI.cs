using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Cursor helper of the designer. CreateCursor turns a bitmap into a cursor with the given hot
	/// spot by writing it as a 32-bit cursor resource (.cur) in memory and loading that, so it
	/// needs no user32 call.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	internal static class WinAPI
	{
		internal static Cursor CreateCursor(Bitmap bmp, int xHotSpot, int yHotSpot)
		{
			int width = bmp.Width;
			int height = bmp.Height;
			// The AND mask rows are padded to 32 bits; the 32-bit colour rows need no padding.
			int maskStride = ((width + 31) / 32) * 4;
			int imageSize = 40 + width * height * 4 + maskStride * height;

			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			// header: reserved, type 2 = cursor, one image
			writer.Write((short)0);
			writer.Write((short)2);
			writer.Write((short)1);
			// directory entry: a size of 256 is written as 0
			writer.Write((byte)(width >= 256 ? 0 : width));
			writer.Write((byte)(height >= 256 ? 0 : height));
			writer.Write((byte)0);
			writer.Write((byte)0);
			writer.Write((short)xHotSpot);
			writer.Write((short)yHotSpot);
			writer.Write(imageSize);
			writer.Write(6 + 16);
			// BITMAPINFOHEADER; the height counts the colour rows and the mask rows
			writer.Write(40);
			writer.Write(width);
			writer.Write(height * 2);
			writer.Write((short)1);
			writer.Write((short)32);
			writer.Write(0);
			writer.Write(width * height * 4 + maskStride * height);
			writer.Write(0);
			writer.Write(0);
			writer.Write(0);
			writer.Write(0);
			// colour rows, bottom-up, BGRA
			for (int y = height - 1; y >= 0; y--)
				for (int x = 0; x < width; x++)
				{
					Color c = bmp.GetPixel(x, y);
					writer.Write(c.B);
					writer.Write(c.G);
					writer.Write(c.R);
					writer.Write(c.A);
				}
			// AND mask, bottom-up: a set bit leaves the screen pixel, so transparent pixels get 1
			for (int y = height - 1; y >= 0; y--)
			{
				byte[] row = new byte[maskStride];
				for (int x = 0; x < width; x++)
					if (bmp.GetPixel(x, y).A == 0)
						row[x / 8] |= (byte)(0x80 >> (x % 8));
				writer.Write(row);
			}
			writer.Flush();
			stream.Position = 0;
			return new Cursor(stream);
		}
	}
}
