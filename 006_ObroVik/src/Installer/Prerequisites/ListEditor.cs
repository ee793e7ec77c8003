/*
 * Edits a list of text entries, tracks unsaved edits in IsDirty, and stores the list as XML.
 * SaveToFile appends one elementName element under the given node, with one itemName child per
 * entry in list order and the text in its Value attribute. LoadFromFile reads itemName children
 * straight from the node it is given, so it needs the elementName element itself, not its parent.
 * Subclasses pass the two names and read Entries to fill their manifest lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace ObroVik.Installer.Prerequisites
{
    /// <summary>
    /// The plain editor of a list of text entries that the prerequisites controls share: a list, a
    /// text box and Add/Remove buttons; saved as child elements with a Value attribute.
    /// </summary>
    internal class ListEditor : UserControl
    {
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly TextBox entry = new TextBox { Dock = DockStyle.Fill };
        private readonly string elementName;
        private readonly string itemName;

        protected ListEditor(string elementName, string itemName)
        {
            this.elementName = elementName;
            this.itemName = itemName;
            Button add = new Button { Text = "Add", Dock = DockStyle.Right, Width = 70 };
            Button remove = new Button { Text = "Remove", Dock = DockStyle.Right, Width = 70 };
            // Blank or whitespace-only text is ignored and the rest is stored trimmed, so "  x64 "
            // becomes "x64"; the same text can be added twice.
            add.Click += (s, e) => { if (entry.Text.Trim().Length > 0) { list.Items.Add(entry.Text.Trim()); entry.Clear(); IsDirty = true; } };
            // Without a selected entry, Remove changes nothing and IsDirty stays as it was.
            remove.Click += (s, e) => { if (list.SelectedIndex >= 0) { list.Items.RemoveAt(list.SelectedIndex); IsDirty = true; } };
            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 26 };
            bottom.Controls.Add(entry);
            bottom.Controls.Add(add);
            bottom.Controls.Add(remove);
            Controls.Add(list);
            Controls.Add(bottom);
            Size = new Size(400, 240);
        }

        public bool IsDirty { get; private set; }

        /// <summary>
        /// Yielded lazily from the current items; the cast holds because only strings are ever
        /// added.
        /// </summary>
        protected IEnumerable<string> Entries
        {
            get
            {
                foreach (object item in list.Items)
                    yield return (string)item;
            }
        }

        public void LoadFromFile(XmlElement nodeToLoadFrom)
        {
            list.Items.Clear();
            foreach (XmlElement item in nodeToLoadFrom.SelectNodes(itemName))
                list.Items.Add(item.GetAttribute("Value"));
            // The list now matches the file, so it is not dirty.
            IsDirty = false;
        }

        public void SaveToFile(XmlElement nodeToAddTo)
        {
            XmlElement root = nodeToAddTo.OwnerDocument.CreateElement(elementName);
            foreach (string value in Entries)
            {
                XmlElement item = nodeToAddTo.OwnerDocument.CreateElement(itemName);
                item.SetAttribute("Value", value);
                root.AppendChild(item);
            }
            nodeToAddTo.AppendChild(root);
            IsDirty = false;
        }
    }
}
