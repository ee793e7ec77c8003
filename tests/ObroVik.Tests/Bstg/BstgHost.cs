/*
 * Test helper that creates a designer view by type name from the designer's assembly, docks it in
 * a shown 900×600 form and reaches the view's own members by reflection. A test constructs it,
 * adds controls with Add, which asserts that each step returns OK, then reads state through
 * Selected, SiblingIds and Field, and disposes it to close the form.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using ObroVik.Design.BstgDesigner;
using Xunit;

namespace ObroVik.Tests.Bstg
{
    /// <summary>
    /// xUnit runs this collection's tests one at a time, not in parallel with other collections.
    /// </summary>
    [CollectionDefinition("Bstg", DisableParallelization = true)]
    public class BstgCollection { }

    /// <summary>
    /// Shows a designer view in a form, as a host does, and reaches its per-view events and
    /// properties by name (each view declares its own).
    /// </summary>
    sealed class BstgHost : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly BstgControl View;

        static BstgHost()
        {
            // A host reports window-message exceptions and goes on.
            Application.ThreadException += delegate { };
        }

        public BstgHost(string viewName)
        {
            // An unknown view name gives a null type and CreateInstance throws; the view type
            // needs a public parameterless constructor.
            View = (BstgControl)Activator.CreateInstance(typeof(BstgControl).Assembly.GetType("ObroVik.Design.BstgDesigner." + viewName));
            Form.Size = new System.Drawing.Size(900, 600);
            View.Dock = DockStyle.Fill;
            Form.Controls.Add(View);
            Form.Show();
            // Pumping pending messages lets the view get its handle and layout before a test calls
            // it.
            Application.DoEvents();
        }

        public void BeginUpdate() { View.GetType().GetMethod("BeginUpdate").Invoke(View, null); }
        public void EndUpdate() { View.GetType().GetMethod("EndUpdate").Invoke(View, null); }

        public void On(string eventName, Delegate handler)
        {
            View.GetType().GetEvent(eventName).AddEventHandler(View, handler);
        }

        public BstgControl Selected
        {
            get { return (BstgControl)View.GetType().GetProperty("SelectedControl").GetValue(View, null); }
        }

        public T Field<T>(object target, string name)
        {
            // The field is looked up on BstgControl itself, so it must be a non-public instance
            // field declared there, not on a derived view.
            return (T)typeof(BstgControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>The IDs of a control's siblings, in order.</summary>
        public List<int> SiblingIds(int id)
        {
            List<int> ids = new List<int>();
            foreach (BstgControl c in Field<List<BstgControl>>(View.GetControlByID(id).Parent, "LeftControls"))
                ids.Add(c.ID);
            return ids;
        }

        /// <summary>AddControl(kind, id) then SetParentControl(parent, id, index, collection).</summary>
        public void Add(BstgControlsTypes kind, int id, int parentId, int index, string collection)
        {
            Assert.Equal(BstgResult.OK, View.AddControl(kind, id));
            Assert.Equal(BstgResult.OK, View.SetParentControl(parentId, id, index, collection));
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            // Processes the messages that closing and disposing the form queued.
            Application.DoEvents();
        }
    }
}
