using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.MSO
{
	/// <summary>
	/// Turns a bitmap into the OLE picture the preview servers take, through AxHost's converter.
	/// </summary>
	public class PictureConverter : AxHost
	{
		private PictureConverter() : base(string.Empty)
		{
		}

		public static IPicture ImageToIPicture(Image image)
		{
			return (IPicture)AxHost.GetIPictureFromPicture(image);
		}
	}
}
