/*
 * Lets a designer edit a list of context-menu names for an OBDELIXRibbonContextMenu through a
 * modal grid dialog whose drop-down choices depend on which host flags are set. EditValue first
 * rebuilds the combo column's choice list by testing each flag in the instance's Ribbons value and
 * appending that host's names. It then copies the current StringCollection into grid rows and
 * shows the reused StringListEditor form through the designer's editor service. Only when the
 * dialog returns OK does it read the rows back into a new collection, which becomes the returned
 * value. GetEditStyle tells the property grid to offer the modal button that leads to EditValue.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Collections.Specialized;   
using System.Runtime.InteropServices;
using ObroVik.MSO;
namespace ObroVik.Design
{
    /// <summary>
    /// ComVisible(false) keeps this design-time editor out of any COM type library exported from
    /// the assembly, even if the assembly itself is COM-visible. The class derives from
    /// UITypeEditor, so the property grid creates it and calls GetEditStyle to decide how to
    /// present the property, then EditValue when the user opens the editor. All of its state lives
    /// in the two fields below, and that state carries over from one EditValue call to the next on
    /// the same editor instance.
    /// </summary>
    [ComVisible(false)]
    public class OBDELIXRibbonCTXNamesCollectionEditor : UITypeEditor
    {
        /// <summary>
        /// Holds the single dialog form that every EditValue call on this editor reuses. Because
        /// the same form survives between calls, both its combo column items and its grid rows
        /// still hold the previous call's content when EditValue starts. EditValue clears both
        /// before refilling them, so stale names from another instance or another flag set never
        /// show up. The form exposes the grid as dataGridView and the combo column as CTXName, and
        /// EditValue uses both members directly.
        /// </summary>
        private StringListEditor editorForm = null;
        /// <summary>
        /// Caches the editor service obtained from the provider during the most recent EditValue
        /// call. It is overwritten at the start of every call and is only used inside that same
        /// call to show the dialog. It stays null until the first call that supplies a provider
        /// offering the service.
        /// </summary>
        private IWindowsFormsEditorService edSvc = null;
        /// <summary>
        /// Builds the editor and prepares its dialog ahead of time. No editing happens here; the
        /// form only receives its content when EditValue runs.
        /// </summary>
        public OBDELIXRibbonCTXNamesCollectionEditor()
            : base()
        {
            // The form is created once, here, rather than on each edit. That is why EditValue must
            // reset the column items and grid rows every time instead of relying on a fresh form.
            editorForm = new StringListEditor();
        }
        #region UITypeEditor overrides                                               
        /// <summary>
        /// Returns the edited list of names for the property. It needs a context whose Instance is
        /// set and a provider. Without them, or without an editor service, it returns the incoming
        /// value untouched. With them, it builds the choice list from the instance's Ribbons flags,
        /// loads the incoming StringCollection into the grid and shows the dialog. On OK it returns
        /// a new StringCollection built from the grid. On any other dialog result it returns the
        /// same collection object it received. Any exception inside the body is shown to the user
        /// and the incoming value is returned.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            // All three checks must pass before any work is done. A missing context, instance or
            // provider skips straight to the return, so the caller gets back exactly the value it
            // passed in.
            if (context != null && context.Instance != null && provider != null)
            {
                // Everything from fetching the service to reading the grid back is wrapped in one
                // try block. Any exception thrown along the way therefore ends up in the catch
                // below, and not in the designer host. Examples are a value that is not a
                // StringCollection, a null value, or an Instance of another type. In those cases
                // value is still the original argument, because it is only reassigned at the very
                // end of the success path.
                try
                {
                    // Asks the provider for the Windows Forms editor service, which is the object
                    // able to show a modal dialog parented to the designer. GetService returns
                    // null when the provider does not offer that service, and the cast of null
                    // then just yields null.
                    edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                    // Without an editor service there is no way to show the dialog. The whole edit
                    // is skipped, the grid and column are left as they were, and the incoming
                    // value is returned unchanged.
                    if (edSvc != null)
                    {
                        // The as-cast yields null when Instance is not an
                        // OBDELIXRibbonContextMenu. The first read of obj.Ribbons below then
                        // throws a NullReferenceException, which the catch reports in a message
                        // box while the original value is returned. When the cast succeeds,
                        // Ribbons is the only member of the instance this editor reads.
                        OBDELIXRibbonContextMenu obj = context.Instance as OBDELIXRibbonContextMenu;
                        // Takes the form's combo-box column, whose Items list supplies the
                        // drop-down choices in each grid row. The flag tests below fill this list,
                        // so it decides which names the user can pick in the dialog.
                        DataGridViewComboBoxColumn col = editorForm.CTXName;
                        // Empties the choices left over from the previous edit on the reused form.
                        // Without this call, names from hosts whose flags were set on an earlier
                        // instance would stay selectable, and running the editor twice on the same
                        // instance would list every name twice.
                        col.Items.Clear();
                        // Becomes true as soon as any Outlook-related flag block runs. It drives a
                        // single shared entry that is added once, after the Word block, no matter
                        // how many Outlook flags are set. The non-Outlook blocks, such as Excel,
                        // Word or Visio, leave it untouched.
                        bool isOffice = false;

                        // Every host test follows this pattern. Ribbons and one enum member are
                        // both converted to long and combined with a bitwise AND, and a nonzero
                        // result means that member's bits are set in Ribbons. The tests are
                        // independent if statements, not else-if, so several hosts can contribute
                        // at once and their names are appended in the order of the tests. For
                        // example, Excel plus OutlookTask adds 89 Excel names, one Task name and
                        // then the shared Office entry, 91 choices in all. A Ribbons value of zero
                        // adds no choices at all.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.Excel) != 0)
                        {
                            // The Excel block appends 89 names, each prefixed with "Excel." and
                            // listed alphabetically. They are appended rather than inserted, so
                            // they keep this order in the column unless the column itself sorts
                            // its items. The Excel block does not set isOffice.
                            col.Items.Add("Excel.ContextMenu3DModel");
                            col.Items.Add("Excel.ContextMenuActiveXControl");
                            col.Items.Add("Excel.ContextMenuAutoFill");
                            col.Items.Add("Excel.ContextMenuCell");
                            col.Items.Add("Excel.ContextMenuCellLayout");
                            col.Items.Add("Excel.ContextMenuChartArea");
                            col.Items.Add("Excel.ContextMenuChartAxis");
                            col.Items.Add("Excel.ContextMenuChartAxisLabel");
                            col.Items.Add("Excel.ContextMenuChartAxisTitle");
                            col.Items.Add("Excel.ContextMenuChartBackWall");
                            col.Items.Add("Excel.ContextMenuChartDataLabel");
                            col.Items.Add("Excel.ContextMenuChartDataLabels");
                            col.Items.Add("Excel.ContextMenuChartDataPoint");
                            col.Items.Add("Excel.ContextMenuChartDataSeries");
                            col.Items.Add("Excel.ContextMenuChartDataTable");
                            col.Items.Add("Excel.ContextMenuChartDisplayUnit");
                            col.Items.Add("Excel.ContextMenuChartDownBars");
                            col.Items.Add("Excel.ContextMenuChartDropLines");
                            col.Items.Add("Excel.ContextMenuChartErrorBars");
                            col.Items.Add("Excel.ContextMenuChartFloor");
                            col.Items.Add("Excel.ContextMenuChartGridlines");
                            col.Items.Add("Excel.ContextMenuChartHighLowLine");
                            col.Items.Add("Excel.ContextMenuChartLeaderLines");
                            col.Items.Add("Excel.ContextMenuChartLegend");
                            col.Items.Add("Excel.ContextMenuChartLegendEntry");
                            col.Items.Add("Excel.ContextMenuChartParetoLine");
                            col.Items.Add("Excel.ContextMenuChartPlotArea");
                            col.Items.Add("Excel.ContextMenuChartSeriesLine");
                            col.Items.Add("Excel.ContextMenuChartSideWall");
                            col.Items.Add("Excel.ContextMenuChartSketchMode");
                            col.Items.Add("Excel.ContextMenuChartTitle");
                            col.Items.Add("Excel.ContextMenuChartTrendline");
                            col.Items.Add("Excel.ContextMenuChartTrendlineLabel");
                            col.Items.Add("Excel.ContextMenuChartUpBars");
                            col.Items.Add("Excel.ContextMenuChartWalls");
                            col.Items.Add("Excel.ContextMenuColumn");
                            col.Items.Add("Excel.ContextMenuColumnLayout");
                            col.Items.Add("Excel.ContextMenuColumnTouch");
                            col.Items.Add("Excel.ContextMenuConnectorClassic");
                            col.Items.Add("Excel.ContextMenuCurve");
                            col.Items.Add("Excel.ContextMenuCurveNode");
                            col.Items.Add("Excel.ContextMenuCurveSegment");
                            col.Items.Add("Excel.ContextMenuDesktop");
                            col.Items.Add("Excel.ContextMenuDialogPly");
                            col.Items.Add("Excel.ContextMenuDrawnObject");
                            col.Items.Add("Excel.ContextMenuFormControl");
                            col.Items.Add("Excel.ContextMenuFormulaBar");
                            col.Items.Add("Excel.ContextMenuGraphic");
                            col.Items.Add("Excel.ContextMenuGraphicsCompatibility");
                            col.Items.Add("Excel.ContextMenuInk");
                            col.Items.Add("Excel.ContextMenuListRange");
                            col.Items.Add("Excel.ContextMenuListRangeLayout");
                            col.Items.Add("Excel.ContextMenuMacroCell");
                            col.Items.Add("Excel.ContextMenuObjectEditPoint");
                            col.Items.Add("Excel.ContextMenuObjectEditSegment");
                            col.Items.Add("Excel.ContextMenuObjectsGroup");
                            col.Items.Add("Excel.ContextMenuOfficeWebExtension");
                            col.Items.Add("Excel.ContextMenuOleObject");
                            col.Items.Add("Excel.ContextMenuPhoneticEdit");
                            col.Items.Add("Excel.ContextMenuPicture");
                            col.Items.Add("Excel.ContextMenuPictureClassic");
                            col.Items.Add("Excel.ContextMenuPivotTable");
                            col.Items.Add("Excel.ContextMenuPivotTableSimpleTouch");
                            col.Items.Add("Excel.ContextMenuPivotTableTouch");
                            col.Items.Add("Excel.ContextMenuPreviewer");
                            col.Items.Add("Excel.ContextMenuQuery");
                            col.Items.Add("Excel.ContextMenuQueryLayout");
                            col.Items.Add("Excel.ContextMenuRightDragDrop");
                            col.Items.Add("Excel.ContextMenuRow");
                            col.Items.Add("Excel.ContextMenuRowLayout");
                            col.Items.Add("Excel.ContextMenuRowTouch");
                            col.Items.Add("Excel.ContextMenuShape");
                            col.Items.Add("Excel.ContextMenuShapeConnector");
                            col.Items.Add("Excel.ContextMenuShapeFreeform");
                            col.Items.Add("Excel.ContextMenuSlicer");
                            col.Items.Add("Excel.ContextMenuSmartArtBackground");
                            col.Items.Add("Excel.ContextMenuSmartArtContentPane");
                            col.Items.Add("Excel.ContextMenuSmartArtEdit1DShape");
                            col.Items.Add("Excel.ContextMenuSmartArtEdit1DShapeText");
                            col.Items.Add("Excel.ContextMenuSmartArtEditSmartArt");
                            col.Items.Add("Excel.ContextMenuSmartArtEditText");
                            col.Items.Add("Excel.ContextMenuTextEdit");
                            col.Items.Add("Excel.ContextMenuTimeSlicer");
                            col.Items.Add("Excel.ContextMenuTimeSlicerLevel");

                            // This name and the ones after it continue the same alphabetical
                            // sequence and belong to the same Excel block. The blank lines around
                            // it do not start a separate group.
                            col.Items.Add("Excel.ContextMenuTitleBar");

                            col.Items.Add("Excel.ContextMenuWorkbook");
                            col.Items.Add("Excel.ContextMenuWorkbookPly");
                            col.Items.Add("Excel.ContextMenuXmlRange");
                            col.Items.Add("Excel.ContextMenuXmlRangeLayout");
                        }
                        // The OneNote block adds 31 names with the "OneNote." prefix, after any
                        // Excel names. It does not set isOffice, so OneNote alone never brings in
                        // the shared Office entry.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OneNote) != 0)
                        {
                            col.Items.Add("OneNote.ContextMenuAuthenticationFailure");
                            col.Items.Add("OneNote.ContextMenuBullets");
                            col.Items.Add("OneNote.ContextMenuConflictPage");
                            col.Items.Add("OneNote.ContextMenuConvertShredded");
                            col.Items.Add("OneNote.ContextMenuConvertVersion");
                            col.Items.Add("OneNote.ContextMenuDownloadMeetingFileInfoBar");
                            col.Items.Add("OneNote.ContextMenuEquation");
                            col.Items.Add("OneNote.ContextMenuFileAttachment");
                            col.Items.Add("OneNote.ContextMenuInkDrawing");
                            col.Items.Add("OneNote.ContextMenuLassoSelection");
                            col.Items.Add("OneNote.ContextMenuLegacySection");
                            col.Items.Add("OneNote.ContextMenuLinkedNotes");
                            col.Items.Add("OneNote.ContextMenuNotebook");
                            col.Items.Add("OneNote.ContextMenuNotebookArea");
                            col.Items.Add("OneNote.ContextMenuNumbering");
                            col.Items.Add("OneNote.ContextMenuOutlineElementHandle");
                            col.Items.Add("OneNote.ContextMenuOutlineHandle");
                            col.Items.Add("OneNote.ContextMenuOutlookTask");
                            col.Items.Add("OneNote.ContextMenuOutOfSpace");
                            col.Items.Add("OneNote.ContextMenuPage");
                            col.Items.Add("OneNote.ContextMenuPageArea");
                            col.Items.Add("OneNote.ContextMenuPageIndicator");
                            col.Items.Add("OneNote.ContextMenuPicture");
                            col.Items.Add("OneNote.ContextMenuSearchScope");
                            col.Items.Add("OneNote.ContextMenuSection");
                            col.Items.Add("OneNote.ContextMenuSectionArea");
                            col.Items.Add("OneNote.ContextMenuSectionGroup");
                            col.Items.Add("OneNote.ContextMenuSpell");
                            col.Items.Add("OneNote.ContextMenuTag");
                            col.Items.Add("OneNote.ContextMenuText");
                            col.Items.Add("OneNote.ContextMenuVersionPage");
                        }
                        // The OutlookAppointment flag adds two "Outlook.Appointment." names and
                        // sets isOffice. This block and every other Outlook block below set that
                        // same variable, which is what brings in the single shared entry after the
                        // Word block.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookAppointment) != 0)
                        {
                            col.Items.Add("Outlook.Appointment.ContextMenuAttachments");
                            col.Items.Add("Outlook.Appointment.ContextMenuCalendarMoreActions");
                            isOffice = true;
                        }
                        // OutlookContact adds one "Outlook.Contact." name and also sets isOffice.
                        // If OutlookAppointment was already set, the assignment has no further
                        // effect, because isOffice only ever goes from false to true.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookContact) != 0)
                        {
                            col.Items.Add("Outlook.Contact.ContextMenuContactsMoreActions");
                            isOffice = true;
                        }
                        // OutlookExplorer adds the largest Outlook group, 79 names with the
                        // "Outlook.Explorer." prefix. Most of them begin with ContextMenu, and six
                        // at the end begin with Menu. Like the other Outlook blocks it sets
                        // isOffice.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookExplorer) != 0)
                        {
                            col.Items.Add("Outlook.Explorer.ContextMenuAcceptInvitation");
                            col.Items.Add("Outlook.Explorer.ContextMenuAcceptInvitationNoResponseRecurring");
                            col.Items.Add("Outlook.Explorer.ContextMenuAcceptInvitationRecurring");
                            col.Items.Add("Outlook.Explorer.ContextMenuAddAttendees");
                            col.Items.Add("Outlook.Explorer.ContextMenuAttachmentMRUGallery");
                            col.Items.Add("Outlook.Explorer.ContextMenuAttachments");
                            col.Items.Add("Outlook.Explorer.ContextMenuAttachMoreActions");
                            col.Items.Add("Outlook.Explorer.ContextMenuCalendarItem");
                            col.Items.Add("Outlook.Explorer.ContextMenuCalendarMoreActions");
                            col.Items.Add("Outlook.Explorer.ContextMenuCalendarView");
                            col.Items.Add("Outlook.Explorer.ContextMenuCalendarViewFreeBusyBar");
                            col.Items.Add("Outlook.Explorer.ContextMenuCalendarViewTimeBar");
                            col.Items.Add("Outlook.Explorer.ContextMenuCancelMeeting");
                            col.Items.Add("Outlook.Explorer.ContextMenuCancelRecurringMeeting");
                            col.Items.Add("Outlook.Explorer.ContextMenuCardView");
                            col.Items.Add("Outlook.Explorer.ContextMenuCategories");
                            col.Items.Add("Outlook.Explorer.ContextMenuContactAttendees");
                            col.Items.Add("Outlook.Explorer.ContextMenuContactItem");
                            col.Items.Add("Outlook.Explorer.ContextMenuContactsMoreActions");
                            col.Items.Add("Outlook.Explorer.ContextMenuDeclineInvitation");
                            col.Items.Add("Outlook.Explorer.ContextMenuDeclineInvitationNoResponseRecurring");
                            col.Items.Add("Outlook.Explorer.ContextMenuDeclineInvitationRecurring");
                            col.Items.Add("Outlook.Explorer.ContextMenuFilterAndArrangement");
                            col.Items.Add("Outlook.Explorer.ContextMenuFlaggedContactItem");
                            col.Items.Add("Outlook.Explorer.ContextMenuFlaggedMailItem");
                            col.Items.Add("Outlook.Explorer.ContextMenuFolder");
                            col.Items.Add("Outlook.Explorer.ContextMenuGroupHeader");
                            col.Items.Add("Outlook.Explorer.ContextMenuGroupMembershipActions");
                            col.Items.Add("Outlook.Explorer.ContextMenuGroupsCalendarFolder");
                            col.Items.Add("Outlook.Explorer.ContextMenuGroupsFolder");
                            col.Items.Add("Outlook.Explorer.ContextMenuGroupsRoot");
                            col.Items.Add("Outlook.Explorer.ContextMenuIconView");
                            col.Items.Add("Outlook.Explorer.ContextMenuJournalItem");
                            col.Items.Add("Outlook.Explorer.ContextMenuJournalMoreActions");
                            col.Items.Add("Outlook.Explorer.ContextMenuMailItem");
                            col.Items.Add("Outlook.Explorer.ContextMenuMailMoreActions");
                            col.Items.Add("Outlook.Explorer.ContextMenuMailMove");
                            col.Items.Add("Outlook.Explorer.ContextMenuMailRespond");
                            col.Items.Add("Outlook.Explorer.ContextMenuMoreActions");
                            col.Items.Add("Outlook.Explorer.ContextMenuMultipleItems");
                            col.Items.Add("Outlook.Explorer.ContextMenuNavPaneAccount");
                            col.Items.Add("Outlook.Explorer.ContextMenuNavPaneRootFolder");
                            col.Items.Add("Outlook.Explorer.ContextMenuNewEvent");
                            col.Items.Add("Outlook.Explorer.ContextMenuNewItem");
                            col.Items.Add("Outlook.Explorer.ContextMenuNoteItem");
                            col.Items.Add("Outlook.Explorer.ContextMenuNotesMoreActions");
                            col.Items.Add("Outlook.Explorer.ContextMenuNoteSystemMenu");
                            col.Items.Add("Outlook.Explorer.ContextMenuProposeNewTime");
                            col.Items.Add("Outlook.Explorer.ContextMenuQuickFlags");
                            col.Items.Add("Outlook.Explorer.ContextMenuRemoteDocument");
                            col.Items.Add("Outlook.Explorer.ContextMenuRunningLateMenu");
                            col.Items.Add("Outlook.Explorer.ContextMenuSearchRoot");
                            col.Items.Add("Outlook.Explorer.ContextMenuShortcut");
                            col.Items.Add("Outlook.Explorer.ContextMenuStore");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableArrangeBy");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableSortFlaggedUnflagged");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableSortHeaderAvailable");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableSortHighLow");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableSortLargeSmall");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableSortLaterToday");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableSortNewOld");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableSortOldNew");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableSortPostsMessages");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableSortWithNone");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableSortZA");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableView");
                            col.Items.Add("Outlook.Explorer.ContextMenuTableViewColumn");
                            col.Items.Add("Outlook.Explorer.ContextMenuTaskItem");
                            col.Items.Add("Outlook.Explorer.ContextMenuTasksMoreActions");
                            col.Items.Add("Outlook.Explorer.ContextMenuTentativeInvitation");
                            col.Items.Add("Outlook.Explorer.ContextMenuTentativeInvitationNoResponseRecurring");
                            col.Items.Add("Outlook.Explorer.ContextMenuTentativeInvitationRecurring");
                            col.Items.Add("Outlook.Explorer.ContextMenuTimelineView");
                            // The six names from here to the end of the block use the Menu prefix
                            // instead of ContextMenu. They are still ordinary choices in the same
                            // combo column and are stored exactly as written if the user picks
                            // them.
                            col.Items.Add("Outlook.Explorer.MenuCalendarNewItem");
                            col.Items.Add("Outlook.Explorer.MenuContactsNewItem");
                            col.Items.Add("Outlook.Explorer.MenuJournalNewItem");
                            col.Items.Add("Outlook.Explorer.MenuMailNewItem");
                            col.Items.Add("Outlook.Explorer.MenuNotesNewItem");
                            col.Items.Add("Outlook.Explorer.MenuTasksNewItem");
                            isOffice = true;
                        }
                        // The OutlookMail flag maps to a name under "Outlook.Mail.Compose.", so
                        // the flag name and the string prefix differ here. Anyone looking for
                        // names by flag name should keep this mapping in mind.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookMail) != 0)
                        {
                            col.Items.Add("Outlook.Mail.Compose.ContextMenuAttachments");
                            isOffice = true;
                        }
                        // OutlookMailRead adds three names under "Outlook.Mail.Read." and sets
                        // isOffice. This keeps read-side names separate from the compose-side name
                        // added by the OutlookMail block above.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookMailRead) != 0)
                        {
                            col.Items.Add("Outlook.Mail.Read.ContextMenuAttachments");
                            col.Items.Add("Outlook.Mail.Read.ContextMenuAttachMoreActions");
                            col.Items.Add("Outlook.Mail.Read.ContextMenuMailMoreActions");
                            isOffice = true;
                        }
                        // OutlookMeetingRequest adds two names under
                        // "Outlook.MeetingRequest.Read." and sets isOffice.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookMeetingRequest) != 0)
                        {
                            col.Items.Add("Outlook.MeetingRequest.Read.ContextMenuAttachments");
                            col.Items.Add("Outlook.MeetingRequest.Read.ContextMenuMailMoreActions");
                            isOffice = true;
                        }
                        // OutlookMultimediaMessage adds a single name under
                        // "Outlook.MultimediaMessage.Read." and sets isOffice.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookMultimediaMessage) != 0)
                        {
                            col.Items.Add("Outlook.MultimediaMessage.Read.ContextMenuAttachments");
                            isOffice = true;
                        }
                        // OutlookPost adds two names under "Outlook.Post.Read." and sets isOffice.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookPost) != 0)
                        {
                            col.Items.Add("Outlook.Post.Read.ContextMenuAttachments");
                            col.Items.Add("Outlook.Post.Read.ContextMenuMailMoreActions");
                            isOffice = true;
                        }
                        // OutlookReport adds one name under "Outlook.Report." and sets isOffice.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookReport) != 0)
                        {
                            col.Items.Add("Outlook.Report.ContextMenuMailMoreActions");
                            isOffice = true;
                        }
                        // The OutlookResponse flag produces names under
                        // "Outlook.MeetingResponse.Read.", so the prefix does not repeat the flag
                        // name. This differs from the OutlookResponseSend block below, which uses
                        // "Outlook.Response.Send.".
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookResponse) != 0)
                        {
                            col.Items.Add("Outlook.MeetingResponse.Read.ContextMenuAttachments");
                            col.Items.Add("Outlook.MeetingResponse.Read.ContextMenuMailMoreActions");
                            isOffice = true;
                        }
                        // OutlookRss adds two names whose prefix is written "Outlook.RSS." in
                        // capitals, unlike the flag name. Any code that compares these names as
                        // strings must match that exact casing.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookRss) != 0)
                        {
                            col.Items.Add("Outlook.RSS.ContextMenuAttachments");
                            col.Items.Add("Outlook.RSS.ContextMenuMailMoreActions");
                            isOffice = true;
                        }
                        // OutlookTask adds one name under "Outlook.Task." and sets isOffice.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookTask) != 0)
                        {
                            col.Items.Add("Outlook.Task.ContextMenuTasksMoreActions");
                            isOffice = true;
                        }
                        // OutlookResponseSend adds one name under "Outlook.Response.Send." and
                        // sets isOffice. It is the last of the Outlook blocks.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.OutlookResponseSend) != 0)
                        {
                            col.Items.Add("Outlook.Response.Send.ContextMenuAttachments");
                            isOffice = true;
                        }
                        // The PowerPoint block adds 84 alphabetically ordered names with the
                        // "PowerPoint." prefix. It leaves isOffice untouched, so PowerPoint on its
                        // own does not produce the shared Office entry.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.PowerPoint) != 0)
                        {
                            col.Items.Add("PowerPoint.ContextMenu3DModel");
                            col.Items.Add("PowerPoint.ContextMenuActiveXControl");
                            col.Items.Add("PowerPoint.ContextMenuAudio");
                            col.Items.Add("PowerPoint.ContextMenuChartArea");
                            col.Items.Add("PowerPoint.ContextMenuChartAxis");
                            col.Items.Add("PowerPoint.ContextMenuChartAxisTitle");
                            col.Items.Add("PowerPoint.ContextMenuChartBackWall");
                            col.Items.Add("PowerPoint.ContextMenuChartDataLabel");
                            col.Items.Add("PowerPoint.ContextMenuChartDataLabels");
                            col.Items.Add("PowerPoint.ContextMenuChartDataPoint");
                            col.Items.Add("PowerPoint.ContextMenuChartDataSeries");
                            col.Items.Add("PowerPoint.ContextMenuChartDataTable");
                            col.Items.Add("PowerPoint.ContextMenuChartDisplayUnit");
                            col.Items.Add("PowerPoint.ContextMenuChartDownBars");
                            col.Items.Add("PowerPoint.ContextMenuChartDropLines");
                            col.Items.Add("PowerPoint.ContextMenuChartErrorBars");
                            col.Items.Add("PowerPoint.ContextMenuChartFloor");
                            col.Items.Add("PowerPoint.ContextMenuChartGridlines");
                            col.Items.Add("PowerPoint.ContextMenuChartHighLowLine");
                            col.Items.Add("PowerPoint.ContextMenuChartLeaderLines");
                            col.Items.Add("PowerPoint.ContextMenuChartLegend");
                            col.Items.Add("PowerPoint.ContextMenuChartLegendEntry");
                            col.Items.Add("PowerPoint.ContextMenuChartParetoLine");
                            col.Items.Add("PowerPoint.ContextMenuChartPlotArea");
                            col.Items.Add("PowerPoint.ContextMenuChartSeriesLine");
                            col.Items.Add("PowerPoint.ContextMenuChartSideWall");
                            col.Items.Add("PowerPoint.ContextMenuChartSketchMode");
                            col.Items.Add("PowerPoint.ContextMenuChartTitle");
                            col.Items.Add("PowerPoint.ContextMenuChartTrendline");
                            col.Items.Add("PowerPoint.ContextMenuChartTrendlineLabel");
                            col.Items.Add("PowerPoint.ContextMenuChartUpBars");
                            col.Items.Add("PowerPoint.ContextMenuChartWalls");
                            col.Items.Add("PowerPoint.ContextMenuClearRecordings");
                            col.Items.Add("PowerPoint.ContextMenuCommentMarker");
                            col.Items.Add("PowerPoint.ContextMenuCurve");
                            col.Items.Add("PowerPoint.ContextMenuDrawnObject");
                            col.Items.Add("PowerPoint.ContextMenuEndShow");
                            col.Items.Add("PowerPoint.ContextMenuFrame");
                            col.Items.Add("PowerPoint.ContextMenuGraphic");
                            col.Items.Add("PowerPoint.ContextMenuGraphicOleClassic");
                            col.Items.Add("PowerPoint.ContextMenuGraphicsCompatibility");
                            col.Items.Add("PowerPoint.ContextMenuGuide");
                            col.Items.Add("PowerPoint.ContextMenuInk");
                            col.Items.Add("PowerPoint.ContextMenuInteractiveIndex");
                            col.Items.Add("PowerPoint.ContextMenuLabelSection");
                            col.Items.Add("PowerPoint.ContextMenuMotionPath");
                            col.Items.Add("PowerPoint.ContextMenuNotesEditText");
                            col.Items.Add("PowerPoint.ContextMenuObjectEditPoint");
                            col.Items.Add("PowerPoint.ContextMenuObjectEditSegment");
                            col.Items.Add("PowerPoint.ContextMenuObjectsGroup");
                            col.Items.Add("PowerPoint.ContextMenuOfficePreviewHandlerPowerPoint");
                            col.Items.Add("PowerPoint.ContextMenuOfficeWebExtension");
                            col.Items.Add("PowerPoint.ContextMenuPathPoint");
                            col.Items.Add("PowerPoint.ContextMenuPathSegment");
                            col.Items.Add("PowerPoint.ContextMenuPicture");
                            col.Items.Add("PowerPoint.ContextMenuPodiumMonitorSettings");
                            col.Items.Add("PowerPoint.ContextMenuRevision");
                            col.Items.Add("PowerPoint.ContextMenuRightDragDrop");
                            col.Items.Add("PowerPoint.ContextMenuRPVDeviceSelection");
                            col.Items.Add("PowerPoint.ContextMenuRPVSettings");
                            col.Items.Add("PowerPoint.ContextMenuSectionLink");
                            col.Items.Add("PowerPoint.ContextMenuShape");
                            col.Items.Add("PowerPoint.ContextMenuShapeConnector");
                            col.Items.Add("PowerPoint.ContextMenuShapeFreeform");
                            col.Items.Add("PowerPoint.ContextMenuShowBrowse");
                            col.Items.Add("PowerPoint.ContextMenuShowHyperlink");
                            col.Items.Add("PowerPoint.ContextMenuShowPointerOptions");
                            col.Items.Add("PowerPoint.ContextMenuSlideGap");
                            col.Items.Add("PowerPoint.ContextMenuSlideShow");
                            col.Items.Add("PowerPoint.ContextMenuSlideSorter");
                            col.Items.Add("PowerPoint.ContextMenuSlideSync");
                            col.Items.Add("PowerPoint.ContextMenuSmartArtBackground");
                            col.Items.Add("PowerPoint.ContextMenuSmartArtContentPane");
                            col.Items.Add("PowerPoint.ContextMenuSmartArtEdit1DShape");
                            col.Items.Add("PowerPoint.ContextMenuSmartArtEdit1DShapeText");
                            col.Items.Add("PowerPoint.ContextMenuSmartArtEditSmartArt");
                            col.Items.Add("PowerPoint.ContextMenuSmartArtEditText");
                            col.Items.Add("PowerPoint.ContextMenuSpell");
                            col.Items.Add("PowerPoint.ContextMenuTable");
                            col.Items.Add("PowerPoint.ContextMenuTableWhole");
                            col.Items.Add("PowerPoint.ContextMenuTextEdit");
                            col.Items.Add("PowerPoint.ContextMenuTextEditOutline");
                            col.Items.Add("PowerPoint.ContextMenuThumbnail");
                            col.Items.Add("PowerPoint.ContextMenuVideo");
                        }
                        // The Project block adds 77 names with the "Project." prefix, following
                        // the same append-in-order pattern as the other hosts. It does not set
                        // isOffice.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.Project) != 0)
                        {
                            col.Items.Add("Project.ContextMenuAssignment");
                            col.Items.Add("Project.ContextMenuAssignmentCell");
                            col.Items.Add("Project.ContextMenuCalendarView");
                            col.Items.Add("Project.ContextMenuCalendarViewBar");
                            col.Items.Add("Project.ContextMenuChartArea");
                            col.Items.Add("Project.ContextMenuChartAxis");
                            col.Items.Add("Project.ContextMenuChartAxisTitle");
                            col.Items.Add("Project.ContextMenuChartBackWall");
                            col.Items.Add("Project.ContextMenuChartDataLabel");
                            col.Items.Add("Project.ContextMenuChartDataLabels");
                            col.Items.Add("Project.ContextMenuChartDataPoint");
                            col.Items.Add("Project.ContextMenuChartDataSeries");
                            col.Items.Add("Project.ContextMenuChartDataTable");
                            col.Items.Add("Project.ContextMenuChartDisplayUnit");
                            col.Items.Add("Project.ContextMenuChartDownBars");
                            col.Items.Add("Project.ContextMenuChartDropLines");
                            col.Items.Add("Project.ContextMenuChartErrorBars");
                            col.Items.Add("Project.ContextMenuChartFloor");
                            col.Items.Add("Project.ContextMenuChartGridlines");
                            col.Items.Add("Project.ContextMenuChartHighLowLine");
                            col.Items.Add("Project.ContextMenuChartLeaderLines");
                            col.Items.Add("Project.ContextMenuChartLegend");
                            col.Items.Add("Project.ContextMenuChartLegendEntry");
                            col.Items.Add("Project.ContextMenuChartParetoLine");
                            col.Items.Add("Project.ContextMenuChartPlotArea");
                            col.Items.Add("Project.ContextMenuChartSeriesLine");
                            col.Items.Add("Project.ContextMenuChartSideWall");
                            col.Items.Add("Project.ContextMenuChartTitle");
                            col.Items.Add("Project.ContextMenuChartTrendline");
                            col.Items.Add("Project.ContextMenuChartTrendlineLabel");
                            col.Items.Add("Project.ContextMenuChartUpBars");
                            col.Items.Add("Project.ContextMenuChartWalls");
                            col.Items.Add("Project.ContextMenuColumn");
                            col.Items.Add("Project.ContextMenuDrawObject");
                            col.Items.Add("Project.ContextMenuEngagement");
                            col.Items.Add("Project.ContextMenuEngagementCell");
                            col.Items.Add("Project.ContextMenuGanttChart");
                            col.Items.Add("Project.ContextMenuGanttChartBar");
                            col.Items.Add("Project.ContextMenuGanttChartTimescale");
                            col.Items.Add("Project.ContextMenuGraphicsCompatibility");
                            col.Items.Add("Project.ContextMenuGroupBySummary");
                            col.Items.Add("Project.ContextMenuITeamPlannerTimescale");
                            col.Items.Add("Project.ContextMenuNetworkDiagram");
                            col.Items.Add("Project.ContextMenuNetworkDiagramBox");
                            col.Items.Add("Project.ContextMenuObjectBackground");
                            col.Items.Add("Project.ContextMenuObjectEditPoint");
                            col.Items.Add("Project.ContextMenuObjectEditSegment");
                            col.Items.Add("Project.ContextMenuObjectsGroup");
                            col.Items.Add("Project.ContextMenuPicture");
                            col.Items.Add("Project.ContextMenuResource");
                            col.Items.Add("Project.ContextMenuResourceCell");
                            col.Items.Add("Project.ContextMenuResourceForm");
                            col.Items.Add("Project.ContextMenuResourceGraph");
                            col.Items.Add("Project.ContextMenuResourceGraphResource");
                            col.Items.Add("Project.ContextMenuResourceUsageDetails");
                            col.Items.Add("Project.ContextMenuRowColumnHead");
                            col.Items.Add("Project.ContextMenuShape");
                            col.Items.Add("Project.ContextMenuShapeConnector");
                            col.Items.Add("Project.ContextMenuShapeFreeform");
                            col.Items.Add("Project.ContextMenuSmartArtEdit1DShapeText");
                            col.Items.Add("Project.ContextMenuSmartArtEditText");
                            col.Items.Add("Project.ContextMenuTable");
                            col.Items.Add("Project.ContextMenuTableWhole");
                            col.Items.Add("Project.ContextMenuTask");
                            col.Items.Add("Project.ContextMenuTaskCell");
                            col.Items.Add("Project.ContextMenuTaskForm");
                            col.Items.Add("Project.ContextMenuTaskUsageDetails");
                            col.Items.Add("Project.ContextMenuTeamPlannerAssignment");
                            col.Items.Add("Project.ContextMenuTeamPlannerBackground");
                            col.Items.Add("Project.ContextMenuTeamPlannerResource");
                            col.Items.Add("Project.ContextMenuTextEdit");
                            col.Items.Add("Project.ContextMenuTimelineView");
                            col.Items.Add("Project.ContextMenuTimelineViewTask");
                            col.Items.Add("Project.ContextMenuTimelineViewTimelineBar");
                            col.Items.Add("Project.ContextMenuTimescale");
                            col.Items.Add("Project.ContextMenuViewBar");
                            col.Items.Add("Project.ContextMenuViewHeader");
                        }
                        // The Publisher block adds 31 names with the "Publisher." prefix and does
                        // not set isOffice.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.Publisher) != 0)
                        {
                            col.Items.Add("Publisher.ContextMenuBuildingBlockFormatting");
                            col.Items.Add("Publisher.ContextMenuCurve");
                            col.Items.Add("Publisher.ContextMenuCurveNode");
                            col.Items.Add("Publisher.ContextMenuCurveSegment");
                            col.Items.Add("Publisher.ContextMenuDrawnObject");
                            col.Items.Add("Publisher.ContextMenuHtmlCodeFragment");
                            col.Items.Add("Publisher.ContextMenuHtmlControl");
                            col.Items.Add("Publisher.ContextMenuMultiple");
                            col.Items.Add("Publisher.ContextMenuMultipleText");
                            col.Items.Add("Publisher.ContextMenuObjectsGroup");
                            col.Items.Add("Publisher.ContextMenuOleObject");
                            col.Items.Add("Publisher.ContextMenuPageNavigationContextualBetweenPages");
                            col.Items.Add("Publisher.ContextMenuPageNavigationMaster");
                            col.Items.Add("Publisher.ContextMenuPageNavigationSection");
                            col.Items.Add("Publisher.ContextMenuPageNavPaneForegroundView");
                            col.Items.Add("Publisher.ContextMenuPageNavPaneMasterView");
                            col.Items.Add("Publisher.ContextMenuPicture");
                            col.Items.Add("Publisher.ContextMenuPreview");
                            col.Items.Add("Publisher.ContextMenuRightDragDrop");
                            col.Items.Add("Publisher.ContextMenuRulerGuide");
                            col.Items.Add("Publisher.ContextMenuSpell");
                            col.Items.Add("Publisher.ContextMenuTable");
                            col.Items.Add("Publisher.ContextMenuText");
                            col.Items.Add("Publisher.ContextMenuTextEdit");
                            col.Items.Add("Publisher.ContextMenuTextEditOverflow");
                            col.Items.Add("Publisher.ContextMenuTextInsertionPoint");
                            col.Items.Add("Publisher.ContextMenuTextInsertionPointOverflow");
                            col.Items.Add("Publisher.ContextMenuTextOverflow");
                            col.Items.Add("Publisher.ContextMenuTextTable");
                            col.Items.Add("Publisher.ContextMenuWordArt");
                            col.Items.Add("Publisher.ContextMenuWorkspace");
                        }
                        // The Visio block adds 43 names, all under the longer "Visio.Drawing."
                        // prefix, and does not set isOffice.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.Visio) != 0)
                        {
                            col.Items.Add("Visio.Drawing.ContextMenuCommentMarker");
                            col.Items.Add("Visio.Drawing.ContextMenuConnectionPoint");
                            col.Items.Add("Visio.Drawing.ContextMenuDrawingPage");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerDocument");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerLayer");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerLayers");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerMaster");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerMasters");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerPage");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerPages");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerPatterns");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerShape");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerShapes");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerStyle");
                            col.Items.Add("Visio.Drawing.ContextMenuExplorerStyles");
                            col.Items.Add("Visio.Drawing.ContextMenuFullScreen");
                            col.Items.Add("Visio.Drawing.ContextMenuMaster");
                            col.Items.Add("Visio.Drawing.ContextMenuMasterExplorerDocument");
                            col.Items.Add("Visio.Drawing.ContextMenuMasterExplorerMaster");
                            col.Items.Add("Visio.Drawing.ContextMenuOleObject");
                            col.Items.Add("Visio.Drawing.ContextMenuPageNavigation");
                            col.Items.Add("Visio.Drawing.ContextMenuPageTab");
                            col.Items.Add("Visio.Drawing.ContextMenuShape");
                            col.Items.Add("Visio.Drawing.ContextMenuShape1D");
                            col.Items.Add("Visio.Drawing.ContextMenuShapeSheet");
                            col.Items.Add("Visio.Drawing.ContextMenuSpelling");
                            col.Items.Add("Visio.Drawing.ContextMenuText");
                            col.Items.Add("Visio.Drawing.ContextMenuTextDrag");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowDrawingExplorer");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowExternalData");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowExternalDataItem");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowExternalDataTab");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowFormulaTracing");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowIssues");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowIssuesItem");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowMasterExplorer");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowPanZoom");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowShapeData");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowShapes");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowShapesMoreShapes");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowShapesStencil");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowSizePosition");
                            col.Items.Add("Visio.Drawing.ContextMenuWindowStyleExplorer");
                        }
                        // The Word block adds 120 names with the "Word." prefix, the most of any
                        // single flag. It is the last host block before the shared entry is
                        // considered, and it does not set isOffice.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.Word) != 0)
                        {
                            col.Items.Add("Word.ContextMenu3DModel");
                            col.Items.Add("Word.ContextMenuActiveXControl");
                            col.Items.Add("Word.ContextMenuAddressBlock");
                            col.Items.Add("Word.ContextMenuBroadcast");
                            col.Items.Add("Word.ContextMenuCanvas");
                            col.Items.Add("Word.ContextMenuCanvasClassic");
                            col.Items.Add("Word.ContextMenuChartArea");
                            col.Items.Add("Word.ContextMenuChartAxis");
                            col.Items.Add("Word.ContextMenuChartAxisTitle");
                            col.Items.Add("Word.ContextMenuChartBackWall");
                            col.Items.Add("Word.ContextMenuChartDataLabel");
                            col.Items.Add("Word.ContextMenuChartDataLabels");
                            col.Items.Add("Word.ContextMenuChartDataPoint");
                            col.Items.Add("Word.ContextMenuChartDataSeries");
                            col.Items.Add("Word.ContextMenuChartDataTable");
                            col.Items.Add("Word.ContextMenuChartDisplayUnit");
                            col.Items.Add("Word.ContextMenuChartDownBars");
                            col.Items.Add("Word.ContextMenuChartDropLines");
                            col.Items.Add("Word.ContextMenuChartErrorBars");
                            col.Items.Add("Word.ContextMenuChartFloor");
                            col.Items.Add("Word.ContextMenuChartGridlines");
                            col.Items.Add("Word.ContextMenuChartHighLowLine");
                            col.Items.Add("Word.ContextMenuChartLeaderLines");
                            col.Items.Add("Word.ContextMenuChartLegend");
                            col.Items.Add("Word.ContextMenuChartLegendEntry");
                            col.Items.Add("Word.ContextMenuChartParetoLine");
                            col.Items.Add("Word.ContextMenuChartPlotArea");
                            col.Items.Add("Word.ContextMenuChartSeriesLine");
                            col.Items.Add("Word.ContextMenuChartSideWall");
                            col.Items.Add("Word.ContextMenuChartSketchMode");
                            col.Items.Add("Word.ContextMenuChartTitle");
                            col.Items.Add("Word.ContextMenuChartTrendline");
                            col.Items.Add("Word.ContextMenuChartTrendlineLabel");
                            col.Items.Add("Word.ContextMenuChartUpBars");
                            col.Items.Add("Word.ContextMenuChartWalls");
                            col.Items.Add("Word.ContextMenuCoAuthoringState");
                            col.Items.Add("Word.ContextMenuComment");
                            col.Items.Add("Word.ContextMenuConflicts");
                            col.Items.Add("Word.ContextMenuConnectorClassic");
                            col.Items.Add("Word.ContextMenuCurve");
                            col.Items.Add("Word.ContextMenuCurveNode");
                            col.Items.Add("Word.ContextMenuCurveSegment");
                            col.Items.Add("Word.ContextMenuDiagram");
                            col.Items.Add("Word.ContextMenuDocumentStructureNode");
                            col.Items.Add("Word.ContextMenuDrawnObject");
                            col.Items.Add("Word.ContextMenuDropCap");
                            col.Items.Add("Word.ContextMenuEndnote");
                            col.Items.Add("Word.ContextMenuEquation");
                            col.Items.Add("Word.ContextMenuField");
                            col.Items.Add("Word.ContextMenuFieldAutoSignatureList");
                            col.Items.Add("Word.ContextMenuFieldAutoTextList");
                            col.Items.Add("Word.ContextMenuFieldDisplay");
                            col.Items.Add("Word.ContextMenuFieldDisplayListNumbers");
                            col.Items.Add("Word.ContextMenuFieldForm");
                            col.Items.Add("Word.ContextMenuFloatingPicture");
                            col.Items.Add("Word.ContextMenuFooterArea");
                            col.Items.Add("Word.ContextMenuFootnote");
                            col.Items.Add("Word.ContextMenuFrame");
                            col.Items.Add("Word.ContextMenuFramesetBorder");
                            col.Items.Add("Word.ContextMenuGrammar");
                            col.Items.Add("Word.ContextMenuGrammarReading");
                            col.Items.Add("Word.ContextMenuGraphic");
                            col.Items.Add("Word.ContextMenuGreetingLine");
                            col.Items.Add("Word.ContextMenuHeaderArea");
                            col.Items.Add("Word.ContextMenuHeading");
                            col.Items.Add("Word.ContextMenuHeadingLinked");
                            col.Items.Add("Word.ContextMenuHeadingTable");
                            col.Items.Add("Word.ContextMenuHyperlink");
                            col.Items.Add("Word.ContextMenuInk");
                            col.Items.Add("Word.ContextMenuInkComment");
                            col.Items.Add("Word.ContextMenuInlineActiveXControl");
                            col.Items.Add("Word.ContextMenuInlineBusinessCard");
                            col.Items.Add("Word.ContextMenuInlinePicture");
                            col.Items.Add("Word.ContextMenuList");
                            col.Items.Add("Word.ContextMenuListTable");
                            col.Items.Add("Word.ContextMenuLockedReadingMode");
                            col.Items.Add("Word.ContextMenuMailMergeBarcode");
                            col.Items.Add("Word.ContextMenuNavigationPane");
                            col.Items.Add("Word.ContextMenuObjectEditPoint");
                            col.Items.Add("Word.ContextMenuObjectEditSegment");
                            col.Items.Add("Word.ContextMenuObjectsGroup");
                            col.Items.Add("Word.ContextMenuOfficePreviewHandlerWord");
                            col.Items.Add("Word.ContextMenuOleObject");
                            col.Items.Add("Word.ContextMenuOrganizationChart");
                            col.Items.Add("Word.ContextMenuPageNumberingOptions");
                            col.Items.Add("Word.ContextMenuPicture");
                            col.Items.Add("Word.ContextMenuPictureTable");
                            col.Items.Add("Word.ContextMenuReadOnlyMailHyperlink");
                            col.Items.Add("Word.ContextMenuReadOnlyMailList");
                            col.Items.Add("Word.ContextMenuReadOnlyMailListTable");
                            col.Items.Add("Word.ContextMenuReadOnlyMailPictureTable");
                            col.Items.Add("Word.ContextMenuReadOnlyMailTable");
                            col.Items.Add("Word.ContextMenuReadOnlyMailTableCell");
                            col.Items.Add("Word.ContextMenuReadOnlyMailTableWhole");
                            col.Items.Add("Word.ContextMenuReadOnlyMailText");
                            col.Items.Add("Word.ContextMenuReadOnlyMailTextTable");
                            col.Items.Add("Word.ContextMenuRevision");
                            col.Items.Add("Word.ContextMenuRichTextFont");
                            col.Items.Add("Word.ContextMenuRichTextFontParagraph");
                            col.Items.Add("Word.ContextMenuScriptAnchor");
                            col.Items.Add("Word.ContextMenuShape");
                            col.Items.Add("Word.ContextMenuShapeConnector");
                            col.Items.Add("Word.ContextMenuShapeFreeform");
                            col.Items.Add("Word.ContextMenuSmartArtBackground");
                            col.Items.Add("Word.ContextMenuSmartArtContentPane");
                            col.Items.Add("Word.ContextMenuSmartArtEdit1DShape");
                            col.Items.Add("Word.ContextMenuSmartArtEdit1DShapeText");
                            col.Items.Add("Word.ContextMenuSmartArtEditSmartArt");
                            col.Items.Add("Word.ContextMenuSmartArtEditText");
                            col.Items.Add("Word.ContextMenuSpell");
                            col.Items.Add("Word.ContextMenuTable");
                            col.Items.Add("Word.ContextMenuTableCell");
                            col.Items.Add("Word.ContextMenuTableWhole");
                            col.Items.Add("Word.ContextMenuTableWholeLinked");
                            col.Items.Add("Word.ContextMenuText");
                            col.Items.Add("Word.ContextMenuTextEdit");
                            col.Items.Add("Word.ContextMenuTextEffect");
                            col.Items.Add("Word.ContextMenuTextLinked");
                            col.Items.Add("Word.ContextMenuTextTable");
                            col.Items.Add("Word.ContextMenuXmlError");
                        }
                        // The shared "Office." entry is added at most once, and only when at least
                        // one Outlook flag block ran. It lands after the Word names and before any
                        // InfoPath names. For example, with OutlookMail and OutlookTask set, the
                        // list is the Compose name, the Task name, then this entry, three choices
                        // in all. With only Word set, isOffice stays false and this entry is left
                        // out.
                        if (isOffice)
                        {
                            col.Items.Add("Office.IMLayerUI.ContextMenuContactCardRecipient");
                        }
                        // The InfoPathDesigner flag adds six "InfoPath.Designer." names. Unlike
                        // most blocks they are not in alphabetical order, and they keep the order
                        // given here. These blocks come after the isOffice check and never set it.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.InfoPathDesigner) != 0)
                        {
                            col.Items.Add("InfoPath.Designer.ContextMenuDesktop");
                            col.Items.Add("InfoPath.Designer.ContextMenuTableWhole");
                            col.Items.Add("InfoPath.Designer.ContextMenuSpell");
                            col.Items.Add("InfoPath.Designer.ContextMenuHyperlink");
                            col.Items.Add("InfoPath.Designer.ContextMenuFormControl");
                            col.Items.Add("InfoPath.Designer.ContextMenuPicture");
                        }
                        // The InfoPathFiller flag adds seven "InfoPath.Filler." names, again in
                        // the listed order rather than alphabetically. It is the final block, so
                        // these names always end the choice list.
                        if ((((long)obj.Ribbons) & (long)ObroVik.MSO.OBDELIXRibbonXMLNamespaces.InfoPathFiller) != 0)
                        {
                            col.Items.Add("InfoPath.Filler.ContextMenuDesktop");
                            col.Items.Add("InfoPath.Filler.ContextMenuTableWhole");
                            col.Items.Add("InfoPath.Filler.ContextMenuSpell");
                            col.Items.Add("InfoPath.Filler.ContextMenuHyperlink");
                            col.Items.Add("InfoPath.Filler.ContextMenuComment");
                            col.Items.Add("InfoPath.Filler.ContextMenuText");
                            col.Items.Add("InfoPath.Filler.ContextMenuPicture");
                        }

                        // The incoming value must be a StringCollection. Any other type makes this
                        // cast throw, and the catch then reports it. From here on, names refers to
                        // the same object the caller passed in, not to a copy of it.
                        StringCollection names = (StringCollection)value;
                        // Removes the rows shown during the previous edit on the reused form. This
                        // way the grid starts from exactly the current collection's contents.
                        editorForm.dataGridView.Rows.Clear();
                        // An empty collection skips the loop and leaves the grid with no rows. A
                        // null value never gets this far, because reading Count on it throws and
                        // the catch handles the failure.
                        if (names.Count > 0)
                        {
                            for (int i = 0; i < names.Count; i++)
                            {
                                // Each stored name becomes one row with a single cell in the first
                                // column, and the collection's order is preserved. The choice list
                                // was filled before the rows were added, so it is already in place
                                // when the rows appear.
                                editorForm.dataGridView.Rows.Add(new object[] { names[i] });
                            }
                        }
                        // Shows the form modally through the designer's editor service and waits
                        // for it to close. Only a result of OK replaces the list. Cancel or any
                        // other result skips the block, so names still points at the untouched
                        // original collection.
                        if (edSvc.ShowDialog(editorForm) == DialogResult.OK)
                        {
                            // This call empties the collection object the caller passed in,
                            // because names still refers to it at this point. Only afterwards is
                            // names pointed at a fresh collection. Any other holder of the
                            // original object will therefore see it empty after an OK.
                            names.Clear();
                            // The result is always a new StringCollection instance, so the
                            // property setter receives a different object from the one it
                            // supplied.
                            names = new StringCollection();
                            // Walks every row the grid reports, in display order, so the saved
                            // list keeps the order the user left in the grid. RowCount can include
                            // the grid's trailing new-row placeholder, whose cell holds no string
                            // value.
                            for (int i = 0; i < editorForm.dataGridView.RowCount; i++)
                            {
                                // Only the first cell of each row is read, matching the single
                                // value written per row when the grid was loaded.
                                object obj2 = editorForm.dataGridView.Rows[i].Cells[0].Value;
                                // Only cells holding an actual string are kept. Rows whose cell
                                // value is null, such as an untouched new row or a cleared cell,
                                // are dropped instead of being saved as empty entries. Duplicate
                                // names are not filtered, so the same name can appear more than
                                // once in the result.
                                if (obj2 is String)
                                {
                                    names.Add(obj2.ToString());
                                }
                            }
                        }
                        // On the OK path this hands back the newly built collection. On the cancel
                        // path names is still the original object, so the same collection comes
                        // back unchanged.
                        value = names;
                    }
                }
                catch (Exception ex)
                {
                    // Reports any failure in the edit to the user in an error message box, using
                    // the exception's message and its Source as the caption. The method then falls
                    // through to the return. If the failure happened before the final assignment,
                    // value is still the caller's original argument.
                    MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // This is the single exit point of the method. Every path, whether skipped, cancelled,
            // committed or failed, returns through here.
            return value;
        }
        /// <summary>
        /// Tells the property grid which editing UI to offer for the property. The Modal answer
        /// makes the grid show an ellipsis button that leads to EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal is reported only when a context with an instance is present, the same
            // condition EditValue requires before doing any work.
            if (context != null && context.Instance != null)
            {
                return UITypeEditorEditStyle.Modal;
            }

            // Without a context or instance, the method defers to the base behaviour instead of
            // promising a dialog that EditValue would not open.
            return base.GetEditStyle(context);
        }
        #endregion
    }
}
