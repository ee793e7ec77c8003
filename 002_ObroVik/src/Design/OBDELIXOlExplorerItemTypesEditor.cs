/*
 * Two drop-down editors turn Outlook item-kind flag values into a list of checkboxes and back.
 * Each builds a CheckedListBox once, with rows in a fixed order where row i stands for bit 1 << i:
 * eight rows for OBDELIXOlExplorerItemTypes, eighteen for OBDELIXOlInspectorItemTypes. EditValue
 * ticks the rows from the incoming bits and shows the list. After it closes, the value is rebuilt
 * by OR-ing the named member for each checked row onto OlNotInitialized. Neither editor closes the
 * drop-down on a click, so several boxes can be toggled before it is dismissed.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

namespace ObroVik.Design
{
	/// <summary>
	/// Drop-down editor that shows one checkbox per Explorer item kind and maps them to and from
	/// the flag bits of OBDELIXOlExplorerItemTypes.
	/// </summary>
	[ComVisible(false)]
	public class OBDELIXOlExplorerItemTypesEditor : UITypeEditor
	{
		/// <summary>
		/// Fetched from the provider again on every EditValue call.
		/// </summary>
		private IWindowsFormsEditorService edSvc = null;
		/// <summary>
		/// Created once and reused for every edit; each call overwrites all check states from the
		/// incoming value.
		/// </summary>
		private CheckedListBox listBox = null;

		public OBDELIXOlExplorerItemTypesEditor()
		{
			listBox = new CheckedListBox();
			// A single click toggles a box instead of only selecting the row.
			listBox.CheckOnClick = true;
			listBox.BorderStyle = BorderStyle.None;

			// BeginUpdate and EndUpdate hold off repainting while the rows are added.
			listBox.BeginUpdate();
			// Row order matters: the index must match the bit read in EditValue and the member
			// OR-ed back, e.g. row 0 Mail goes with bit 0x0001 and OlMailItem.
			listBox.Items.Add("Mail");
			listBox.Items.Add("Appointment");
			listBox.Items.Add("Contact");
			listBox.Items.Add("Task");
			listBox.Items.Add("Journal");
			listBox.Items.Add("Note");
			listBox.Items.Add("Post");
			listBox.Items.Add("DistributionList");
			listBox.EndUpdate();
			listBox.Height = 150;
		}

		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			if( context != null && context.Instance != null && provider != null )
			{
				
				try
				{
					edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
					if( edSvc != null )
					{
						// A value of another type throws here; the catch reports it and the value
						// is returned unchanged.
						ObroVik.MSO.OBDELIXOlExplorerItemTypes types = (ObroVik.MSO.OBDELIXOlExplorerItemTypes)value;

						// Row i is checked when bit 1 << i is set, e.g. 0x0005 checks Mail
						// (0x0001) and Contact (0x0004) and clears the other six.
						listBox.SetItemCheckState(0, ((int)types & 0x0001) == 0x0001 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(1, ((int)types & 0x0002) == 0x0002 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(2, ((int)types & 0x0004) == 0x0004 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(3, ((int)types & 0x0008) == 0x0008 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(4, ((int)types & 0x0010) == 0x0010 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(5, ((int)types & 0x0020) == 0x0020 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(6, ((int)types & 0x0040) == 0x0040 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(7, ((int)types & 0x0080) == 0x0080 ? CheckState.Checked : CheckState.Unchecked);

						// Blocks until the user dismisses the drop-down, for example by clicking
						// outside it.
						edSvc.DropDownControl(listBox);

						// The result is rebuilt from OlNotInitialized and the checked rows only,
						// so bits of the incoming value outside the eight rows are not carried
						// over.
						types = ObroVik.MSO.OBDELIXOlExplorerItemTypes.OlNotInitialized;
						if( listBox.GetItemCheckState(0) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlExplorerItemTypes.OlMailItem;
						if( listBox.GetItemCheckState(1) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlExplorerItemTypes.OlAppointmentItem;
						if( listBox.GetItemCheckState(2) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlExplorerItemTypes.OlContactItem;
						if( listBox.GetItemCheckState(3) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlExplorerItemTypes.OlTaskItem;
						if( listBox.GetItemCheckState(4) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlExplorerItemTypes.OlJournalItem;
						if( listBox.GetItemCheckState(5) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlExplorerItemTypes.OlNoteItem;
						if( listBox.GetItemCheckState(6) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlExplorerItemTypes.OlPostItem;
						if( listBox.GetItemCheckState(7) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlExplorerItemTypes.OlDistributionListItem;
        
						// The rebuilt value is returned whether or not any box was toggled.
						value = types;
					}
				}
				catch(Exception e)
				{
					// The error text is shown, and the value as it stood is returned.
					System.Windows.Forms.MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Without a component instance the base style applies, which for UITypeEditor is None,
			// so no drop-down button appears.
			if( context != null && context.Instance != null )
			{
				return  UITypeEditorEditStyle.DropDown;
			}

			return base.GetEditStyle(context);
		}
	}

	/// <summary>
	/// Same checkbox-to-flags mapping as the Explorer editor, over the eighteen kinds of
	/// OBDELIXOlInspectorItemTypes, bits 0x00000001 through 0x00020000.
	/// </summary>
	[ComVisible(false)]
	public class OBDELIXOlInspectorItemTypesEditor : UITypeEditor
	{
		private IWindowsFormsEditorService edSvc = null;
		/// <summary>
		/// Built once in the constructor and refilled with check states on every edit.
		/// </summary>
		private CheckedListBox listBox = null;

		public OBDELIXOlInspectorItemTypesEditor()
		{
			listBox = new CheckedListBox();
			// One click toggles a row's box directly.
			listBox.CheckOnClick = true;
			listBox.BorderStyle = BorderStyle.None;

			listBox.BeginUpdate();
			// Row index equals bit position: Recipient is row 0 (0x00000001), Mail row 9
			// (0x00000200), Report row 17 (0x00020000).
			listBox.Items.Add("Recipient");
			listBox.Items.Add("Appointment");
			listBox.Items.Add("MeetingRequest");
			listBox.Items.Add("MeetingCancellation");
			listBox.Items.Add("MeetingResponseNegative");
			listBox.Items.Add("MeetingResponsePositive");
			listBox.Items.Add("MeetingResponseTentative");
			listBox.Items.Add("Contact");
			listBox.Items.Add("Journal");
			listBox.Items.Add("Mail");
			listBox.Items.Add("Post");
			listBox.Items.Add("Task");
			listBox.Items.Add("TaskRequest");
			listBox.Items.Add("TaskRequestUpdate");
			listBox.Items.Add("TaskRequestAccept");
			listBox.Items.Add("TaskRequestDecline");
			listBox.Items.Add("DistributionList");
			listBox.Items.Add("Report");
			listBox.EndUpdate();
			// Height and width are set explicitly for this longer list of eighteen rows.
			listBox.Height = 290;
			listBox.Width = 180;
		}

		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			if( context != null && context.Instance != null && provider != null )
			{
				
				try
				{
					edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
					if( edSvc != null )
					{
						// The cast throws for a value of another type; the catch reports it and
						// the original value comes back.
						ObroVik.MSO.OBDELIXOlInspectorItemTypes types = (ObroVik.MSO.OBDELIXOlInspectorItemTypes)value;

						// For example, 0x00000201 checks Recipient (row 0) and Mail (row 9) and
						// clears every other row.
						listBox.SetItemCheckState( 0, ((int)types & 0x00000001) == 0x00000001 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState( 1, ((int)types & 0x00000002) == 0x00000002 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState( 2, ((int)types & 0x00000004) == 0x00000004 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState( 3, ((int)types & 0x00000008) == 0x00000008 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState( 4, ((int)types & 0x00000010) == 0x00000010 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState( 5, ((int)types & 0x00000020) == 0x00000020 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState( 6, ((int)types & 0x00000040) == 0x00000040 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState( 7, ((int)types & 0x00000080) == 0x00000080 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState( 8, ((int)types & 0x00000100) == 0x00000100 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState( 9, ((int)types & 0x00000200) == 0x00000200 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(10, ((int)types & 0x00000400) == 0x00000400 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(11, ((int)types & 0x00000800) == 0x00000800 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(12, ((int)types & 0x00001000) == 0x00001000 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(13, ((int)types & 0x00002000) == 0x00002000 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(14, ((int)types & 0x00004000) == 0x00004000 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(15, ((int)types & 0x00008000) == 0x00008000 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(16, ((int)types & 0x00010000) == 0x00010000 ? CheckState.Checked : CheckState.Unchecked);
						listBox.SetItemCheckState(17, ((int)types & 0x00020000) == 0x00020000 ? CheckState.Checked : CheckState.Unchecked);

						// Blocks until the drop-down is dismissed; checking boxes does not close
						// it.
						edSvc.DropDownControl(listBox);

						// Rebuilt from the checked rows alone, so unchecking every row yields
						// OlNotInitialized and bits above 0x00020000 are dropped.
						types = ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlNotInitialized;
						if( listBox.GetItemCheckState(0) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlRecipientItem;
						if( listBox.GetItemCheckState(1) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlAppointmentItem;
						if( listBox.GetItemCheckState(2) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlMeetingRequestItem;
						if( listBox.GetItemCheckState(3) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlMeetingCancellationItem;
						if( listBox.GetItemCheckState(4) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlMeetingResponseNegativeItem;
						if( listBox.GetItemCheckState(5) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlMeetingResponsePositiveItem;
						if( listBox.GetItemCheckState(6) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlMeetingResponseTentativeItem;
						if( listBox.GetItemCheckState(7) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlContactItem;
						if( listBox.GetItemCheckState(8) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlJournalItem;
						if( listBox.GetItemCheckState(9) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlMailItem;
						if( listBox.GetItemCheckState(10) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlPostItem;
						if( listBox.GetItemCheckState(11) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlTaskItem;
						if( listBox.GetItemCheckState(12) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlTaskRequestItem;
						if( listBox.GetItemCheckState(13) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlTaskRequestUpdateItem;
						if( listBox.GetItemCheckState(14) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlTaskRequestAcceptItem;
						if( listBox.GetItemCheckState(15) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlTaskRequestDeclineItem;
						if( listBox.GetItemCheckState(16) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlDistributionListItem;
						if( listBox.GetItemCheckState(17) == CheckState.Checked )
							types |= ObroVik.MSO.OBDELIXOlInspectorItemTypes.OlReportItem;
        
						// Replaces the incoming value even when no box changed.
						value = types;
					}
				}
				catch(Exception e)
				{
					// Failures are shown in a message box, and the value is returned as it stood.
					System.Windows.Forms.MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// A drop-down is offered only while a component instance is being edited.
			if( context != null && context.Instance != null )
			{
				return  UITypeEditorEditStyle.DropDown;
			}

			return base.GetEditStyle(context);
		}
	}
}
