/*
 * Keeps a grid of extra package files, each with a path, a home site URL, a public key, a hash and
 * an update-on-build flag, and moves that data in three directions. LoadFromFile fills the grid
 * from saved LooseFile elements and SaveToFile writes the rows back, storing paths relative to the
 * project folder where possible. Build turns each row into a PackageFile on a Product or Package.
 * Editing a File cell or pressing Refresh reads the key and hash from disk through
 * AutoDetectAndFillFileSecurity. m_Dirty records unsaved changes; edits set it, and loading or
 * saving clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ObroVik.Installer.Prerequisites.Manifests;

namespace ObroVik.Installer.Prerequisites
{
	internal partial class UILooseFiles : UserControl
	{
		private const string FileNameAttributeName = "FileName";
		private const string LooseFileElementName = "LooseFile";
		private bool m_Dirty;
		public const string SaveFileElementName = "LooseFiles";
		/// <summary>
		/// Starts true so that cell changes made before the Load event do not read files from disk;
		/// UILooseFiles_Load and LoadFromFile both set it to false.
		/// </summary>
		private bool lockGridChanges = true;

		public UILooseFiles()
		{
			lock (__ENCList) __ENCList.Add(new WeakReference(this));
			m_Dirty = false;
			InitializeComponent();
		}

		private void AddButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog1.Multiselect = true;
			OpenFileDialog1.Filter = "All Files (*.*)|*.*";
			// Setting each new row's File cell raises CellValueChanged, which fills that row's key
			// and hash when the grid is unlocked. Only the last added row ends up selected.
			if (OpenFileDialog1.ShowDialog(PrerequisitesForm.Instance) == DialogResult.OK)
			{
				DataGridViewRow gridRow = null;
				foreach (string fileName in OpenFileDialog1.FileNames)
				{
					int index = GridView1.Rows.Add();
					gridRow = GridView1.Rows[index];
					gridRow.Cells["File"].Value = fileName;
					m_Dirty = true;
				}
				if (gridRow != null)
				{
					gridRow.Selected = true;
				}
			}

			UpdateUIState();
		}

		public void Build(Element nodeToAddTo, BootstrapperProduct rootProduct)
		{
			bool homeSiteEmpty = false;
			// Commits a pending edit so that text still being typed in the current row is read
			// below.
			if (this.GridView1.IsCurrentRowDirty) this.GridView1.EndEdit();
			foreach (DataGridViewRow gridRow in GridView1.Rows)
			{
				if (gridRow.IsNewRow) continue;

				string filePath = Convert.ToString(gridRow.Cells["File"].Value);

				var looseFile = new PackageFile(filePath);

				// When true, the key and hash are read again from the file at build time. If that
				// read throws, the value stored in the grid is used instead.
				bool autoDetectSecurity = Convert.ToBoolean(gridRow.Cells["UpdateOnBuild"].Value);

				string publicKey = Convert.ToString(gridRow.Cells["PublicKey"].Value);
				// The placeholder that GetPublicKey writes for unsigned files counts as no key, so
				// such a file gets no PublicKey.
				if (!string.IsNullOrEmpty(publicKey) && publicKey != "<<File is not Digitally Signed>>")
				{
					if (autoDetectSecurity)
					{
						try
						{
							looseFile.PublicKey = PackageFile.ReadPublicKeyFromFile(new FileInfo(filePath));
						}
						catch (Exception)
						{
							looseFile.PublicKey = publicKey;
						}
					}
					else
						looseFile.PublicKey = publicKey;
				}

				string hash = Convert.ToString(gridRow.Cells["Hash"].Value);

				// The hash is only re-read when the grid already holds one. A row with an empty
				// Hash cell builds with no hash, even when its flag is set.
				if (!string.IsNullOrEmpty(hash))
				{
					if (autoDetectSecurity)
					{
						try
						{
							looseFile.FileHash = PackageFile.ReadHashFromFile(new FileInfo(filePath));
						}
						catch (Exception)
						{
							looseFile.FileHash = hash;
						}
					}
					else
						looseFile.FileHash = hash;
				}

				looseFile.Homesite = Convert.ToString(gridRow.Cells["HomeSiteUrl"].Value);
				// One row without a home site is enough. For example, with rows A (URL set) and B
				// (no URL), B sets this flag and the node gets IfNotHomesite.
				if (string.IsNullOrEmpty(looseFile.Homesite)) homeSiteEmpty = true;

				// Any node that is not a Product is cast to Package.
				if (nodeToAddTo is Product)
				{
					((Product)nodeToAddTo).PackageFiles.Files.Add(looseFile);
				}
				else
				{
					((Package)nodeToAddTo).PackageFiles.Files.Add(looseFile);
				}
			}
			// homeSiteEmpty is only set by real rows, so the placeholder new row counted in
			// Rows.Count cannot trigger this on its own.
			if (this.GridView1.Rows.Count > 0 & homeSiteEmpty)
			{
				if (nodeToAddTo is Product)
				{
					((Product)nodeToAddTo).PackageFiles.CopyAllPackageFiles = PackageFilesNode.CopyAllFilesValues.IfNotHomesite;
				}
				else
				{
					((Package)nodeToAddTo).PackageFiles.CopyAllPackageFiles = PackageFilesNode.CopyAllFilesValues.IfNotHomesite;
				}
			}
		}

		public void LoadFromFile(XmlElement nodeToLoadFrom)
		{
			XmlNodeList projectPackagesData = nodeToLoadFrom.SelectNodes(LooseFileElementName);
			
			// Stops CellValueChanged from re-reading files while stored keys and hashes are put
			// back into the cells.
			lockGridChanges = true;
			try
			{
				foreach (XmlElement prodInfo in projectPackagesData)
				{
					string filePath;

					if (prodInfo.Attributes[FileNameAttributeName] != null)
					{
						filePath = prodInfo.Attributes[FileNameAttributeName].Value;
						if (!string.IsNullOrEmpty(filePath))
						{
							// A relative path has its directory resolved against the project
							// folder, and then the file name is appended.
							if (!Path.IsPathRooted(filePath))
								filePath = Path.Combine(Helpers.AbsolutePathFromRelative(Path.GetDirectoryName(filePath),
									PrerequisitesForm.Instance.ProjectProperties.ProjectDir),
									Path.GetFileName(filePath));

							int index = GridView1.Rows.Add();
							var row = GridView1.Rows[index];
							row.Cells["File"].Value = filePath;

							if (prodInfo.Attributes["HomeSiteUrl"] != null)
								row.Cells["HomeSiteUrl"].Value = prodInfo.Attributes["HomeSiteUrl"].Value;

							if (prodInfo.Attributes["PublicKey"] != null)
								row.Cells["PublicKey"].Value = prodInfo.Attributes["PublicKey"].Value;

							if (prodInfo.Attributes["Hash"] != null)
								row.Cells["Hash"].Value = prodInfo.Attributes["Hash"].Value;

							// A missing attribute means false. The text is parsed as a boolean, so
							// "True" or "False" as written by SaveToFile round-trips.
							if (prodInfo.Attributes["UpdateOnBuild"] != null)
							{
								row.Cells["UpdateOnBuild"].Value = Convert.ToBoolean(prodInfo.Attributes["UpdateOnBuild"].Value);
							}
							else
							{
								row.Cells["UpdateOnBuild"].Value = false;
							}
						}
					}

				}
			}
			finally
			{
				lockGridChanges = false;
			}

			// Filling cells raised CellValueChanged, which set m_Dirty; clearing it here marks the
			// freshly loaded state as unchanged.
			m_Dirty = false;
		}

		private void RemoveButton_Click(object sender, EventArgs e)
		{
			HandleDelete();
			UpdateUIState();
		}

		public void SaveToFile(XmlElement nodeToAddTo)
		{

			XmlElement looseFilesNode = nodeToAddTo.OwnerDocument.CreateElement(SaveFileElementName);

			// Commits the current edit so that it is included in the saved data.
			if (this.GridView1.IsCurrentRowDirty) this.GridView1.EndEdit();
			foreach (DataGridViewRow gridRow in GridView1.Rows)
			{
				if (gridRow.IsNewRow) continue;

				var filePath = Convert.ToString(gridRow.Cells["File"].Value);

				// Rows with an empty path are left out of the output. All five attributes are
				// written even when their values are empty.
				if (!string.IsNullOrEmpty(filePath))
				{
					XmlElement looseFileElement = nodeToAddTo.OwnerDocument.CreateElement(LooseFileElementName);

					XmlAttribute attr = nodeToAddTo.OwnerDocument.CreateAttribute(FileNameAttributeName);
					attr.Value = Path.Combine(Helpers.RelativizePathIfPossible(Path.GetDirectoryName(filePath), PrerequisitesForm.Instance.ProjectProperties.ProjectDir),
						Path.GetFileName(filePath));
					looseFileElement.Attributes.Append(attr);

					attr = nodeToAddTo.OwnerDocument.CreateAttribute("HomeSiteUrl");
					attr.Value = Convert.ToString(gridRow.Cells["HomeSiteUrl"].Value);
					looseFileElement.Attributes.Append(attr);

					attr = nodeToAddTo.OwnerDocument.CreateAttribute("PublicKey");
					attr.Value = Convert.ToString(gridRow.Cells["PublicKey"].Value);
					looseFileElement.Attributes.Append(attr);

					attr = nodeToAddTo.OwnerDocument.CreateAttribute("Hash");
					attr.Value = Convert.ToString(gridRow.Cells["Hash"].Value);
					looseFileElement.Attributes.Append(attr);

					attr = nodeToAddTo.OwnerDocument.CreateAttribute("UpdateOnBuild");
					attr.Value = Convert.ToString(gridRow.Cells["UpdateOnBuild"].Value);
					looseFileElement.Attributes.Append(attr);
					
					looseFilesNode.AppendChild(looseFileElement);
				}

			}

			// The LooseFiles element is appended even when no row was written.
			nodeToAddTo.AppendChild(looseFilesNode);

			m_Dirty = false;
		}

		public bool IsDirty => m_Dirty;

		private void CheckBox1_CheckedChanged(object sender, EventArgs e)
		{
			m_Dirty = true;
		}

		private void UILooseFiles_Load(object sender, EventArgs e)
		{
			UpdateUIState();
			lockGridChanges = false;
		}

		private void UpdateUIState()
		{
			// Remove and Refresh are enabled only when a row is selected and it is not the
			// placeholder row for new entries.
			if (GridView1.Rows.Count >= 0 && GridView1.SelectedRows.Count > 0)
			{
				if (GridView1.SelectedRows.Count == 1 && GridView1.SelectedRows[0].IsNewRow)
				{
					RemoveButton.Enabled = false;
					RefreshButton.Enabled = false;
				}
				else
				{
					RemoveButton.Enabled = true;
					RefreshButton.Enabled = true;
				}
			}
			else
			{
				RemoveButton.Enabled = false;
				RefreshButton.Enabled = false;
			}
		}

		/// <summary>
		/// Removes the single selected real row. If any of its cells is in edit mode, the row is
		/// left in place and nothing changes.
		/// </summary>
		private void HandleDelete()
		{
			if (GridView1.SelectedRows.Count == 1)
			{
				if (!GridView1.SelectedRows[0].IsNewRow)
				{
					for (int c = 0; c < GridView1.SelectedRows[0].Cells.Count; c++)
					{
						if (GridView1.SelectedRows[0].Cells[c].IsInEditMode) return;
					}
					GridView1.Rows.Remove(GridView1.SelectedRows[0]);
					m_Dirty = true;
				}
			}
		}

		private void DeleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			HandleDelete();
		}

		private void GridView1_SelectionChanged(object sender, EventArgs e)
		{
			UpdateUIState();
		}

		private void GridView1_UserAddedRow(object sender, DataGridViewRowEventArgs e)
		{
			m_Dirty = true;
		}

		private void GridView1_UserDeletedRow(object sender, DataGridViewRowEventArgs e)
		{
			m_Dirty = true;
		}

		private void GridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{

		}

		/// <summary>
		/// Returns true only when a hash was read. An empty path or a failed read clears the cell
		/// and returns false.
		/// </summary>
		private bool GetFileHash(string filePath, DataGridViewCell sourceCell)
		{
			try
			{
				if (!string.IsNullOrEmpty(filePath))
					sourceCell.Value = PackageFile.ReadHashFromFile(new FileInfo(filePath));
				else
				{
					sourceCell.Value = string.Empty;
					return false;
				}
			}
			catch (Exception)
			{
				sourceCell.Value = string.Empty;
				return false;
			}
			return true;
		}

		/// <summary>
		/// A failed read writes the unsigned-file placeholder, which Build and SaveToFile keep as
		/// ordinary text, and returns false. An empty path clears the cell instead.
		/// </summary>
		private bool GetPublicKey(string filePath, DataGridViewCell sourceCell)
		{
			try
			{
				if (!string.IsNullOrEmpty(filePath))
					sourceCell.Value = PackageFile.ReadPublicKeyFromFile(new FileInfo(filePath));
				else
				{
					sourceCell.Value = string.Empty;
					return false;
				}
			}
			catch (Exception)
			{
				sourceCell.Value = "<<File is not Digitally Signed>>";
				return false;
			}
			return true;
		}

		private void AutoDetectAndFillFileSecurity(string filePath, DataGridViewRow row)
		{
			bool foundPublicKey = GetPublicKey(filePath, row.Cells["PublicKey"]);
			bool foundFileHash = GetFileHash(filePath, row.Cells["Hash"]);
			// The flag is set if either read succeeded. For example, an unsigned file whose hash
			// was read gets the placeholder key, a filled hash and true.
			row.Cells["UpdateOnBuild"].Value = foundPublicKey || foundFileHash;
		}

		private void GridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// The lock keeps the key, hash and flag cells written below from running this handler
			// again.
			if (!lockGridChanges)
			{
				var fileCellIndex = GridView1.Columns["File"].Index;

				try
				{

					// Only edits to the File column trigger reading from disk; other columns just
					// mark the control dirty.
					if (e.ColumnIndex == fileCellIndex)
					{
						lockGridChanges = true;

						DataGridViewCell cell = GridView1.Rows[e.RowIndex].Cells[fileCellIndex];
						AutoDetectAndFillFileSecurity(Convert.ToString(cell.Value), GridView1.Rows[e.RowIndex]);
					}
				}
				finally
				{
					lockGridChanges = false;
				}
			}
			// Runs even while locked, which is why LoadFromFile clears m_Dirty afterwards.
			m_Dirty = true;
		}

		private void RefreshButton_Click(object sender, EventArgs e)
		{
			if (GridView1.SelectedRows.Count == 1)
			{
				var row = GridView1.SelectedRows[0];
				if (!row.IsNewRow)
				{
					// Committing the edit may itself raise CellValueChanged and fill the row. The
					// call below then reads the key and hash again using the committed path.
					if (GridView1.IsCurrentRowDirty) GridView1.EndEdit();
					AutoDetectAndFillFileSecurity(Convert.ToString(row.Cells["File"].Value), row);
				}
			}
		}
	}
}
