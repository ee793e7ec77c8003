using System.ComponentModel;
using System.Linq;
using ObroVik.MSO;
using Xunit;

namespace ObroVik.Tests.Runtime
{
    // The runtime's child collections keep their order and tell each item where it is (Collection, Owner);
    // the designers and tree editors move items by Remove/Insert and replace a collection by its Copy.
    public class RuntimeCollectionTests
    {
        [Fact]
        public void CommandBarControlsKeepTheirOrderAndKnowTheirOwner()
        {
            var bar = new OBDELIXCommandBar();
            var a = new OBDELIXCommandBarButton();
            var b = new OBDELIXCommandBarEdit();
            var popup = new OBDELIXCommandBarPopup();
            bar.Controls.Add(a);
            bar.Controls.Add(b);
            // Inserting at 1 puts the popup between a and b and pushes b to index 2.
            bar.Controls.Insert(1, popup);
            var inner = new OBDELIXCommandBarComboBox();
            popup.Controls.Add(inner);

            Assert.Equal(new object[] { a, popup, b }, new object[] { bar.Controls[0], bar.Controls[1], bar.Controls[2] });
            Assert.Same(bar, a.Collection.Owner);
            Assert.Same(popup, inner.Collection.Owner);
            // GetCommandBar follows the Owner links from the combo box through the popup up to the
            // bar.
            Assert.Same(bar, inner.GetCommandBar());

            // move b to the front, as the editors' up button does
            bar.Controls.Remove(b);
            // Remove clears the item's Collection, and Insert sets it again.
            Assert.Null(b.Collection);
            bar.Controls.Insert(0, b);
            // Inserting b at 0 moves a and the popup to 1 and 2.
            Assert.Equal(new object[] { b, a, popup }, new object[] { bar.Controls[0], bar.Controls[1], bar.Controls[2] });
            Assert.Same(bar.Controls, b.Collection);
            Assert.Equal(1, bar.Controls.IndexOf(a));
        }

        [Fact]
        public void ACopyGivenToTheOwnerKeepsTheItemsWhenTheOldCollectionIsCleared()
        {
            var popup = new OBDELIXCommandBarPopup();
            var x = new OBDELIXCommandBarButton();
            var y = new OBDELIXCommandBarButton();
            popup.Controls.Add(x);
            popup.Controls.Add(y);

            OBDELIXCommandBarPopupControlCollection old = popup.Controls;
            // Setting the value through the property descriptor, as the editors do, replaces the
            // collection and moves the items to the copy.
            TypeDescriptor.GetProperties(popup)["Controls"].SetValue(popup, old.Copy());
            // Clearing and disposing the old collection must not take the items out of the copy or
            // reset their Collection.
            old.Clear();
            old.Dispose();

            Assert.NotSame(old, popup.Controls);
            Assert.Equal(new object[] { x, y }, new object[] { popup.Controls[0], popup.Controls[1] });
            Assert.Same(popup.Controls, x.Collection);
            Assert.Same(popup, y.Collection.Owner);

            var category = new OBDELIXExcelFunctionCategory();
            var function = new OBDELIXExcelFunctionDescriptor { FunctionName = "SUMX" };
            var parameter = new OBDELIXExcelParameterDescriptor();
            category.FunctionDescriptors.Add(function);
            function.ParameterDescriptors.Add(parameter);
            // Owner is typed, so the parameter reaches its function's FunctionName without a cast.
            Assert.Equal("SUMX", parameter.Collection.Owner.FunctionName);
            Assert.Same(category, function.Collection.Owner);
        }

        [Fact]
        public void RibbonComponentsKnowTheirRootAndWhatTheyTake()
        {
            var tab = new OBDELIXRibbonTab();
            var group = new OBDELIXRibbonGroup();
            var split = new OBDELIXRibbonSplitButton();
            // ToggleButton makes the XmlType "toggleButton".
            var button = new OBDELIXRibbonButton { ToggleButton = true };
            tab.Controls.Add(group);
            group.Controls.Add(split);
            split.Controls.Add(button);

            Assert.Same(tab, button.Root);
            Assert.Same(tab, tab.Root);
            Assert.Same(split, button.Collection.Owner);
            Assert.Equal("toggleButton", button.XmlType);
            // A tab takes groups but not buttons. A group takes buttons.
            Assert.True(tab.IsControlAllowed(group, "Controls"));
            Assert.False(tab.IsControlAllowed(button, "Controls"));
            Assert.True(group.IsControlAllowed(button, "Controls"));
            Assert.Equal(2, split.ControlsRestricted);
            // A plain button has no child collection.
            Assert.Null(button.Controls);
            // The copy keeps the split button's Restricted value of 2.
            Assert.Equal(2, ((OBDELIXRibbonControlCollection)split.Controls.Copy()).Restricted);
        }

        [Fact]
        public void AModuleGivesTheContainerItWasAddedTo()
        {
            var container = new Container();
            var module = new OBDELIXAddinModule(container);
            var bar = new OBDELIXCommandBar(container);

            Assert.Same(container, module.GetContainer());
            Assert.Contains(bar, module.GetContainer().Components.Cast<IComponent>());
            // Without a container, GetContainer gives null.
            Assert.Null(new OBDELIXAddinModule().GetContainer());
        }
    }
}
