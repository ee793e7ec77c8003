namespace ObroVik.Projects.Common
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A details list whose cells can be edited in place: a click on a cell of a column with an
	/// ActivatedEmbeddedType shows that editor over the cell (a combo box offers the column's
	/// ComboItems), and leaving it writes the text back into the cell.
	/// </summary>
	internal class OBDELIXListView : ListView
	{
		private readonly OBDELIXListViewItemCollection items;
		private Control activeEditor;
		private ListViewItem.ListViewSubItem activeCell;

		public OBDELIXListView()
		{
			this.items = new OBDELIXListViewItemCollection(this);
			this.View = View.Details;
			this.FullRowSelect = true;
			this.GridLines = true;
			this.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.MultiSelect = false;
		}

		/// <summary>The choices of a ComboBox column.</summary>
		public readonly System.Collections.Specialized.StringCollection ComboItems = new System.Collections.Specialized.StringCollection();

		public new OBDELIXListViewItemCollection Items
		{
			get { return this.items; }
		}

		/// <summary>Opens the column's editor over cell (row, column).</summary>
		public void EditCell(int row, int column)
		{
			this.EndEdit();
			OBDELIXListViewColumn col = this.Columns[column] as OBDELIXListViewColumn;
			if (col == null || col.ActivatedEmbeddedType == OBDELIXListViewActivatedEmbeddedTypes.None)
				return;
			ListViewItem item = base.Items[row];
			this.activeCell = item.SubItems[column];
			Rectangle bounds = this.activeCell.Bounds;
			if (column == 0)
				bounds.Width = this.Columns[0].Width;
			if (col.ActivatedEmbeddedType == OBDELIXListViewActivatedEmbeddedTypes.ComboBox)
			{
				ComboBox combo = new ComboBox();
				combo.DropDownStyle = ComboBoxStyle.DropDownList;
				foreach (string text in this.ComboItems)
					combo.Items.Add(text);
				if (!combo.Items.Contains(this.activeCell.Text))
					combo.Items.Insert(0, this.activeCell.Text);
				combo.SelectedItem = this.activeCell.Text;
				combo.SelectionChangeCommitted += new EventHandler(this.editor_Commit);
				this.activeEditor = combo;
			}
			else
			{
				TextBox box = new TextBox();
				box.Text = this.activeCell.Text;
				this.activeEditor = box;
			}
			this.activeEditor.Bounds = bounds;
			this.activeEditor.Leave += new EventHandler(this.editor_Commit);
			this.Controls.Add(this.activeEditor);
			this.activeEditor.Focus();
		}

		/// <summary>Writes the open editor's text into its cell and closes it.</summary>
		public void EndEdit()
		{
			Control editor = this.activeEditor;
			if (editor == null)
				return;
			this.activeEditor = null;
			if (this.activeCell != null)
				this.activeCell.Text = editor.Text;
			this.activeCell = null;
			this.Controls.Remove(editor);
			editor.Dispose();
		}

		private void editor_Commit(object sender, EventArgs e)
		{
			if (sender == this.activeEditor)
				this.EndEdit();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			ListViewHitTestInfo hit = this.HitTest(e.Location);
			if (hit.Item != null && hit.SubItem != null)
				this.EditCell(hit.Item.Index, hit.Item.SubItems.IndexOf(hit.SubItem));
		}

		/// <summary>The rows of the list as OBDELIXListViewItems.</summary>
		internal class OBDELIXListViewItemCollection
		{
			private readonly OBDELIXListView owner;

			public OBDELIXListViewItemCollection(OBDELIXListView owner)
			{
				this.owner = owner;
			}

			public OBDELIXListViewItem Add(string text)
			{
				OBDELIXListViewItem item = new OBDELIXListViewItem(text, Math.Max(1, this.owner.Columns.Count));
				((ListView)this.owner).Items.Add(item);
				return item;
			}

			public int Count
			{
				get { return ((ListView)this.owner).Items.Count; }
			}

			public OBDELIXListViewItem this[int index]
			{
				get { return (OBDELIXListViewItem)((ListView)this.owner).Items[index]; }
			}
		}
	}
}
