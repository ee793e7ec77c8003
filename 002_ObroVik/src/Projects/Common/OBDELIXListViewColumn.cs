/*
 * Extends ColumnHeader with two settings: the editor kind that OBDELIXListView reads when a cell
 * of the column is clicked, and a ContentAlignment that is reduced to the header's horizontal
 * alignment.
 */
namespace ObroVik.Projects.Common
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A column of OBDELIXListView: its header and the editor (ActivatedEmbeddedType) that a click
	/// on one of its cells opens.
	/// </summary>
	internal class OBDELIXListViewColumn : ColumnHeader
	{
		private OBDELIXListViewActivatedEmbeddedTypes activatedEmbeddedType = OBDELIXListViewActivatedEmbeddedTypes.None;
		private ContentAlignment textAlignment = ContentAlignment.MiddleLeft;

		public OBDELIXListViewColumn(string name)
		{
			this.Name = name;
		}

		public OBDELIXListViewActivatedEmbeddedTypes ActivatedEmbeddedType
		{
			get { return this.activatedEmbeddedType; }
			set { this.activatedEmbeddedType = value; }
		}

		public ContentAlignment TextAlignment
		{
			get { return this.textAlignment; }
			set
			{
				this.textAlignment = value;
				// Only the horizontal part is kept, since TextAlign has no vertical setting:
				// TopRight, MiddleRight or BottomRight give Right, and every Left value gives
				// Left.
				switch (value)
				{
					case ContentAlignment.TopCenter:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.BottomCenter:
						this.TextAlign = HorizontalAlignment.Center;
						break;
					case ContentAlignment.TopRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.BottomRight:
						this.TextAlign = HorizontalAlignment.Right;
						break;
					default:
						this.TextAlign = HorizontalAlignment.Left;
						break;
				}
			}
		}
	}
}
