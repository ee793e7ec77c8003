/*
 * Holds one related product as a kind from a fixed drop-down and a product code. Every edit marks
 * it dirty and repaints the owning list box, so the shown DisplayText stays current. Build adds
 * "kind:code" to an element's RelatedProducts; SaveToFile and LoadFromFile keep the same two
 * values as the Kind and Code attributes of a Relationship element.
 */
using System.Windows.Forms;
using System.Xml;
using ObroVik.Installer.Prerequisites.Manifests;

namespace ObroVik.Installer.Prerequisites
{
    /// <summary>
    /// One related product of a package: how it is related (depends on, includes, excludes) and its
    /// product code. The list of relationships shows DisplayText.
    /// </summary>
    internal class Relationship : UserControl
    {
        private readonly ListBox owner;
        private readonly ComboBox kind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        private readonly TextBox productCode = new TextBox { Dock = DockStyle.Top };

        public Relationship(ListBox owner)
        {
            this.owner = owner;
            kind.Items.AddRange(new object[] { "DependsOnProduct", "IncludesProduct", "EitherProducts" });
            // Set before the handlers are attached, so this first selection does not mark the
            // control dirty.
            kind.SelectedIndex = 0;
            kind.SelectedIndexChanged += (s, e) => Changed();
            productCode.TextChanged += (s, e) => Changed();
            Controls.Add(productCode);
            Controls.Add(new Label { Text = "Product code:", Dock = DockStyle.Top });
            Controls.Add(kind);
        }

        public bool IsDirty { get; private set; }

        public string DisplayText
        {
            // The code is not trimmed here, e.g. "DependsOnProduct: ABC ", while Build writes
            // "DependsOnProduct:ABC".
            get { return kind.Text + ": " + productCode.Text; }
        }

        public void Build(Element nodeToAddTo, BootstrapperProduct rootProduct)
        {
            nodeToAddTo.RelatedProducts.Add(kind.Text + ":" + productCode.Text.Trim());
        }

        public void LoadFromFile(XmlElement node)
        {
            kind.SelectedItem = node.GetAttribute("Kind");
            productCode.Text = node.GetAttribute("Code");
            // Setting the two controls above runs Changed, so IsDirty is cleared only after both
            // are set.
            IsDirty = false;
        }

        public void SaveToFile(XmlElement nodeToAddTo)
        {
            XmlElement element = nodeToAddTo.OwnerDocument.CreateElement("Relationship");
            element.SetAttribute("Kind", kind.Text);
            element.SetAttribute("Code", productCode.Text);
            nodeToAddTo.AppendChild(element);
            IsDirty = false;
        }

        private void Changed()
        {
            IsDirty = true;
            // A Relationship may have no owning list; then only IsDirty changes.
            if (owner != null)
                owner.Refresh();
        }
    }
}
