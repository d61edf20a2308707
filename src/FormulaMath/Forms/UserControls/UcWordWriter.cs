/*
 * Keeps a list of Excel cells chosen for documentation, shows them in an ObjectListView, and
 * writes them into the active Word document, either one at a time through an editor control or as
 * one Word table row per selected cell. Cells come in from Excel through Add, which appends them
 * to documentationProject.Model.Items; Loadem turns the model into DisplayObject rows, and
 * CreateTreeOfObjects binds those rows to the list. A change of list selection runs RefreshEditor,
 * which builds the editor and the table-action panels; both end in WordActions calls made through
 * GetWordActions. Every Word access goes through the WordApp property, which calls Word_Start
 * again when a COM probe fails. Init must be given a DocumentationProject before the list can show
 * anything, and the constructor's LiveChecker push is paired with the pop in Dispose.
 */
using BrightIdeasSoftware;
using ExcelAddinHelpers;
using Extensions;
using JalbeVex.Common.Services.Enums;
using JalbeVex.Common.Services.Events;
using JalbeVex.Common.View.Controls.Forms;
using JalbeVex.CommonForExcelAddins.Extensions;
using JalbeVex.CommonForExcelAddins.Parsers;
using FormulaEvaluation;
using FormulaMath.Forms.UserControls.Editors;
using FormulaMath.Models.Documentation;
using FormulaMath.Models.Documentation.WordActions;
using FormulaMath.Models.MathView;
using FormulaMath.Services;
using FormulaMath.StaticExternal;
using FormulaMath.UDF;
using Native;
using ObjectTracking;
using OfficeDocuments;
using UiHelpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;
#pragma warning disable S1110 // Redundant parentheses should be removed


namespace FormulaMath.Forms.UserControls
{
    public partial class UcWordWriter : UserControl, JalbeVex.IDisposableEx
    {
        /// <summary>
        /// Backing field for DisposableId; it stays Guid.Empty until a non-empty id is assigned.
        /// </summary>
        private Guid disposableId;
        public Guid DisposableId
        {
            get => disposableId;
            // An assigned Guid.Empty is ignored, so an id that has been set can be replaced by
            // another non-empty id but never cleared.
            set
            {
                if (value == Guid.Empty)
                    return;
                disposableId = value;
            }
        }
        /// <summary>
        /// The push runs in the constructor and the matching pop in Dispose, so each live instance
        /// is registered exactly once while it exists.
        /// </summary>
        public void LiveCheckerQueuePush() => LiveChecker.Push(this);
        public void LiveCheckerQueuePop() => LiveChecker.Pop(this);
        /// <summary>
        /// Explicit interface member that reports Control.IsDisposed, so the interface and the
        /// control never disagree.
        /// </summary>
        bool JalbeVex.IDisposableEx.IsDisposed => IsDisposed;


        /// <summary>
        /// Has the same signature as InsertDocObject, which is the handler the editor's OnClicked
        /// event is wired to in RefreshEditor.
        /// </summary>
        public delegate void PropClickEvent(BaseDocObject obj, object tag, DisplayTemplate displayTemplate);
        public delegate void StatusEvent(string text, Color? color);
        /// <summary>
        /// Raised only through SetStatus; while no handler is attached, status messages are
        /// dropped.
        /// </summary>
        public StatusEvent OnStatusChanged;
        public ExcelInfoServiceEvents.EmptyEvent OnWordDocsRefreshed;
        private Word.Application wordApplication;
        private Word.Document wordDocument;
        /// <summary>
        /// Created on the first GetWordActions call from whatever WordApp returns at that moment,
        /// then reused on every later call.
        /// </summary>
        private WordActions wordActions;
        private DocumentationProject documentationProject;
        private List<EditedOffsetRange> editedOffsetRanges = new List<EditedOffsetRange>();
        /// <summary>
        /// Lists of doc objects keyed by proxy id; OnReferencesOfDocObjectChanged indexes into it
        /// directly, so every id the checker reports must already be a key, and
        /// DisposeManagedResources disposes every object held here.
        /// </summary>
        private readonly Dictionary<long, List<BaseDocObject>> docObjectsPendingChecksByProxyId = new Dictionary<long, List<BaseDocObject>>();
        private readonly Dictionary<string, List<BaseDocObject>> docObjectsPendingChecksByWordDocument = new Dictionary<string, List<BaseDocObject>>();
        /// <summary>
        /// Only used when non-null: Init subscribes to its trigger, and the table-row insert turns
        /// its offset update mode on and back off around the insert.
        /// </summary>
        private DocumentAutoChecker autoChecker;
        /// <summary>
        /// Receives the Word window height read in FakeWordDummyCall; the value itself is never
        /// used, because the read only serves to test whether Word still answers.
        /// </summary>
        public int DummyInt = 0;
        public ExcelInfoServiceEvents.EmptyEvent OnWordStarted;
        public ExcelInfoServiceEvents.EmptyEvent OnWordClosed;
        private bool disposedValue = false;
        /// <summary>
        /// One combo per Word table cell for value-cell options; CreateTableActionsPanel replaces
        /// the list through its ref parameter, and buttonInsertTableRow_Click reads combo i for
        /// Word cell i + 1.
        /// </summary>
        private List<ComboBox> hackyComboListValueCells = new List<ComboBox>();
        /// <summary>
        /// Same role as the value-cell list, but for formula-cell options, which can include
        /// "Equation [template]" entries.
        /// </summary>
        private List<ComboBox> hackyComboListFormulaCells = new List<ComboBox>();
        /// <summary>
        /// Set by WordApp_DocumentBeforeClose and read once by Poll_Activated, which then sets it
        /// to null; IsNullOrEmpty treats the initial empty string and null alike as no pending
        /// close.
        /// </summary>
        private string lastKnownNameOfClosedDocument = string.Empty;
        /// <summary>
        /// Document count seen at the last activation poll; a larger count on the next poll raises
        /// the docs-refreshed event.
        /// </summary>
        private int CurrentWordOpenedDocumentsCount;
        private List<DisplayObject> ObjectList_DataSource;
        /// <summary>
        /// Runs InitializeComponent first, because the height change and the sort setup below need
        /// the designer controls to exist.
        /// </summary>
        public UcWordWriter()
        {
            InitializeComponent();
            // Collapses the table-actions area to one pixel;
            // WordDocument_EnableDisableOtherControlsDependingOnSomethingSelected gives it a real
            // height once a suitable Word table row is selected.
            panelTableActions2.Height = 1;
            LiveCheckerQueuePush();
            // Setting SelectedIndex to 0 fires comboBoxSort_SelectedIndexChanged, which runs
            // Populate; because no project is set yet, Loadem returns null and the list is bound
            // to null, so it stays empty.
            comboBoxSort_Init();
        }

        /// <summary>
        /// Returns at once when the control is already disposed, so a second call does nothing;
        /// LiveCheckerQueuePop runs last, after all cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            DisposeManagedResources();
            DisposeNativeResources();
            GC.SuppressFinalize(this);
            LiveCheckerQueuePop();
        }

        /// <summary>
        /// Releases the Word objects first, then the project and offset ranges, then the auto
        /// checker and the shared project instance, then every pending doc object, and finally the
        /// components and the base control.
        /// </summary>
        public void DisposeManagedResources()
        {
            try
            {
                KillWordObjects();
                documentationProject?.Dispose();
                documentationProject = null;
                editedOffsetRanges.Clear();
                editedOffsetRanges = null;
                autoChecker?.Dispose();
                autoChecker = null;
                DocumentationProject.KillInstance();
                foreach (var docObjectList in docObjectsPendingChecksByProxyId.Values)
                    foreach (var docObjectToCheck in docObjectList)
                        docObjectToCheck.Dispose();
                foreach (var docObjectList in docObjectsPendingChecksByWordDocument.Values)
                    foreach (var docObjectToCheck in docObjectList)
                        docObjectToCheck.Dispose();
                components?.Dispose();
                base.Dispose(true);
            }
            catch (Exception ex) { try { if (!Global.ExcelIsShuttingDown) ServiceLocator.GetLogger()?.LogError(ex); } catch { } }
        }

        public void DisposeNativeResources()
        {
            // no native resources to manage yet
        }


        /// <summary>
        /// Reads the document's Name only to test whether the COM object is still alive; any
        /// exception gives null, and a null field is returned as null without a probe.
        /// </summary>
        internal Word.Document GetLiveDocument()
        {
            try
            {
                if (wordDocument != null)
                    _ = wordDocument.Name;
            }
            catch (Exception)
            {
                return null;
            }

            return wordDocument;
        }

        /// <summary>
        /// Stores the document, clears the status, brings the document to the front in Word, and
        /// then rebuilds the editor so that the table actions reflect the new document.
        /// </summary>
        internal void SetActiveDocument(Word.Document document)
        {
            if (IsDisposed)
                return;
            wordDocument = document;
            SetStatus();
            wordDocument?.Activate();
            RefreshEditor();
        }

        /// <summary>
        /// Subscribes to layout changes before anything else so that later layout edits refresh the
        /// editor; Populate comes last, so the list is filled once the project is in place.
        /// </summary>
        public void Init(DocumentationProject project)
        {
            documentationProject = project;
            documentationProject.OnCellLayoutsChanged += DocumentationProject_OnCellLayoutChanged;
            SetupObjectListView();
            // The auto checker is hooked only if it already exists when Init runs.
            if (autoChecker != null)
                autoChecker.OnTrigger += OnReferencesOfDocObjectChanged;
            RefreshEditor();
            SetStatus();
            Populate();
        }

        private void SetupObjectListView()
        {
            // The Type column shows only the icon drawn in OnObjectListView_FormatCell, so its
            // text is blanked here.
            olvColumnType.AspectToStringConverter = delegate { return string.Empty; }; // hide some cell values in UI
            // Sorting is done by ObjectListView_Sort, which orders rows by the hidden Row, Column
            // and TypeSort columns rather than by the text that is shown.
            objectListView1.CustomSorter = ObjectListView_Sort;
        }

        private void comboBoxSort_Init()
        {
            // The item texts must match the string that Loadem compares against: "Position" is
            // handled, and any other selection makes Loadem throw NotImplementedException.
            comboBoxSort.Items.Clear();
            comboBoxSort.Items.Add("Position");
            comboBoxSort.Items.Add("Calculation Order");
            comboBoxSort.SelectedIndex = 0;
        }

        /// <summary>
        /// Refreshes each pending doc object registered under the given proxy id in Word: value
        /// cells through RefreshValueCells, formula cells in linear format with the configured
        /// decimal-place rules; any other object type is skipped.
        /// </summary>
        private void OnReferencesOfDocObjectChanged(long id)
        {
            foreach (var item in docObjectsPendingChecksByProxyId[id])
            {
                if (item is DocValueCell)
                    GetWordActions().RefreshValueCells(item as DocValueCell);
                else if (item is DocFormulaCell)
                    GetWordActions().RefreshFormulaCells(UnicodeMathEquationProcessor.Modes.LinearFormat, item as DocFormulaCell, Settings.Instance.WordWriter_DecimalPlaceRules);
            }
        }

        /// <summary>
        /// Returns null after disposal. Otherwise Word is started when no application object is
        /// held, and the Documents read below serves as a liveness probe on every access: if it
        /// throws, the Word objects are dropped and Word_Start runs again.
        /// </summary>
        public Word.Application WordApp
        {
            get
            {
                if (IsDisposed)
                    return null;
                if (wordApplication == null)
                    Word_Start();
                try
                {
                    var x = wordApplication.Documents;
                }
                catch
                {
                    KillWordObjects();
                    Word_Start();
                }
                return wordApplication;
            }
        }

        private void Word_Started()
        {
            if (!IsDisposed && OnWordStarted != null)
                OnWordStarted();
        }

        private void Word_KilledOrClosed()
        {
            KillWordObjects();
            if (!IsDisposed && OnWordClosed != null) OnWordClosed();
        }

        /// <summary>
        /// Word may raise this event on another thread, so the call is re-dispatched onto the UI
        /// thread through Invoke before any control is touched.
        /// </summary>
        private void WordSelection_Changed(Word.Selection selection)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke((MethodInvoker)delegate { WordSelection_Changed(selection); });
                    return;
                }
                // The table-action panels are rebuilt only when the selection's suitability
                // actually changes, not on every caret move inside the same state.
                var status = WordSelection_SelectionIsOk();
                if (status != WordCellPositionReasonableForInsertion)
                {
                    WordCellPositionReasonableForInsertion = status;
                    WordDocument_EnableDisableOtherControlsDependingOnSomethingSelected();
                }
            }
            catch (Exception ex) { ServiceLocator.GetLogger()?.LogErrorSilent(ex); }
        }

        /// <summary>
        /// The liveness probe runs on a new thread, so a Word instance that has stopped answering
        /// does not block the UI thread; a failed probe ends in Word_Crashed.
        /// </summary>
        private void PollingWordActivated_Activated(Word.Document wordDoc, Word.Window window)
        {
            try
            {
                if (IsDisposed)
                    return;
                new Thread(FakeWordDummyCall).Start();
            }
            catch (Exception ex) { ServiceLocator.GetLogger()?.LogErrorSilent(ex); }
        }

        /// <summary>
        /// The name is recorded before the document closes, because the closed document can no
        /// longer be read afterwards; Poll_Activated uses the name to tell a real close from a
        /// cancelled one.
        /// </summary>
        private void WordApp_DocumentBeforeClose(Word.Document doc, ref bool cancel)
        {
            try
            {
                lastKnownNameOfClosedDocument = doc.Name;
            }
            catch (Exception ex) { ServiceLocator.GetLogger()?.LogErrorSilent(ex); }
        }

        /// <summary>
        /// When a close is pending, the open documents are searched for the recorded name, and the
        /// closed handling runs only if the name is gone. Otherwise a rising count, for example 2
        /// on the last poll and 3 now, raises the refresh. The count is then stored in every case,
        /// so a drop in the count never raises the refresh by itself.
        /// </summary>
        private void Poll_Activated(Word.Document wordDoc, Word.Window window)
        {
            try
            {
                if (!string.IsNullOrEmpty(lastKnownNameOfClosedDocument))
                {
                    var found = false;
                    foreach (Word.Document item in WordApp.Documents)
                        if (item.Name == lastKnownNameOfClosedDocument)
                        { found = true; break; }
                    lastKnownNameOfClosedDocument = null;
                    if (!found)
                        WordDocument_Closed();
                }
                else if (WordApp != null)
                {
                    // Counting documents probes the COM connection, and Word_Start runs when the
                    // probe fails.
                    try { var x = WordApp.Documents.Count; }
                    catch { Word_Start(); }
                    if (WordApp.Documents.Count > CurrentWordOpenedDocumentsCount)
                        WordDocument_OpenDocumentCountChanged();
                }
                CurrentWordOpenedDocumentsCount = WordApp == null ? 0 : WordApp.Documents.Count;
            }
            catch (Exception ex) { ServiceLocator.GetLogger()?.LogErrorSilent(ex); }
        }

        /// <summary>
        /// Drops the Word objects and then reports the close, so OnWordClosed listeners see Word as
        /// gone.
        /// </summary>
        private void Word_Crashed() { KillWordObjects(); Word_KilledOrClosed(); }

        /// <summary>
        /// Does nothing while Excel is shutting down; when called off the UI thread, it re-enters
        /// itself on the UI thread through the parameterless invoker.
        /// </summary>
        private void WordDocument_OpenDocumentCountChanged()
        {
            if (Global.ExcelIsShuttingDown) return;
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)WordDocument_OpenDocumentCountChanged_Invoker);
                return;
            }
            UcTreeWordObjects_OnWordDocsRefreshed();
        }

        /// <summary>
        /// Marshals to the UI thread the same way as the count-change handler before raising the
        /// docs-refreshed event.
        /// </summary>
        private void WordDocument_Closed()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)WordDocument_Closed_Invoker);
                return;
            }
            UcTreeWordObjects_OnWordDocsRefreshed();
        }

        internal FormulaMath.Models.Documentation.WordActions.WordActions GetWordActions()
        {
            wordActions ??= new WordActions(WordApp);
            return wordActions;
        }

        /// <summary>
        /// Null when no item is selected in the sort combo.
        /// </summary>
        private string Sort { get => comboBoxSort.SelectedItem as string; }

        /// <summary>
        /// Returns null when there is no project or model. In Position mode, all value cells come
        /// first, ordered by row and then column, and all formula cells follow in the same order:
        /// with inputs at B3 and A5 and a formula at A1, the rows come out as B3, A5, A1. Any other
        /// mode throws.
        /// </summary>
        private List<DisplayObject> Loadem()
        {
            if (documentationProject?.Model == null)
                return null;
            
            var result = new List<DisplayObject>();
            string offsetColumn;
            string columnText;
            if (Sort == "Position")
            {
                var orderedValueCells = documentationProject.Model.ItemsByType<DocValueCell>().OrderBy(x => x.UnderlyingCell.Row).ThenBy(x => x.UnderlyingCell.Column);
                var orderedFormulaCells = documentationProject.Model.ItemsByType<DocFormulaCell>().OrderBy(x => x.UnderlyingCell.Row).ThenBy(x => x.UnderlyingCell.Column);

                foreach (var item in orderedValueCells)
                {
                    offsetColumn = ColumnOffsets.GetOffsetColumnText(item.UnderlyingCell, item.ExtraColumnInfo.VariableName);
                    // The column-offset text is used as the display name when it is non-empty;
                    // otherwise the item's own DisplayName is used.
                    columnText = string.IsNullOrEmpty(offsetColumn) ? item.DisplayName : offsetColumn;
                    result.Add(new DisplayObject("Input", columnText, item.Text, item, item.UnderlyingCell.get_AddressLocal(), item.UnderlyingCell.Row, item.UnderlyingCell.Column));
                }

                foreach (var item in orderedFormulaCells)
                {
                    offsetColumn = ColumnOffsets.GetOffsetColumnText(item.UnderlyingCell, item.ExtraColumnInfo.VariableName);
                    columnText = string.IsNullOrEmpty(offsetColumn) ? item.DisplayName : offsetColumn;
                    result.Add(new DisplayObject("Formula", columnText, item.Text, item, item.UnderlyingCell.get_AddressLocal(), item.UnderlyingCell.Row, item.UnderlyingCell.Column));
                }

                return result;
            }
            else
                throw new NotImplementedException("Sorting by calc order not implemented yet.");
        }



        private void Populate()
        {
            CreateTreeOfObjects();
        }

        private void newGroupToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
        }

        private void addCellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Blocks in the Excel cell picker and returns null or an empty string on cancel, in
            // which case nothing is added.
            var cells = GetSelectedCells_CellAddress();
            if (string.IsNullOrEmpty(cells))
                return;

            // The returned address, possibly several areas joined by the chooser dialog, is
            // resolved against the sheet that is active now.
            var val = (ExcelDnaHelper.Instance.App.ActiveSheet as Excel.Worksheet).Range[cells] as Excel.Range;

            if (val == null)
            {
                MessageBox.Show(this, @"Please select a cell before clicking 'Add'", @"Invalid selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Cursor = Cursors.WaitCursor;
            var list = new List<object>();

            // Each single cell of the range becomes its own list entry, so one doc object is
            // created per cell.
            foreach (Excel.Range item in val.Cells)
                list.Add(item);
            Add(list);

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Converts Excel ranges, charts and pictures into doc objects and passes imported images
        /// and custom tables through unchanged, then adds them all to the parent and rebuilds the
        /// list. Because objects are only collected inside the loop, an unsupported type throws
        /// before any of them has been added to the model.
        /// </summary>
        private void Add(List<object> list)
        {
            BaseDocObject docParent = null;
            var newItems = new List<BaseDocItem>();
            foreach (var item in list)
            {
                if (item is Excel.Range)
                {
                    var range = item as Excel.Range;
                    // New cells get proxy id 0 and are attached to docParent.
                    long proxyId = 0;
                    BaseDocCell docObject = null;
                    // A range whose GetFormulaKind result equals the enum default becomes a
                    // DocFormulaCell; any other result makes it a DocValueCell.
                    if (RangeExtensions.GetFormulaKind(range) == default)
                        docObject = new DocFormulaCell(range, proxyId, docParent, this.documentationProject);
                    else
                        docObject = new DocValueCell(range, proxyId, docParent, this.documentationProject);
                    newItems.Add(docObject);
                    continue;
                }

                if (item is Excel.Chart)
                {
                    var chart = item as Excel.Chart;
                    newItems.Add(new DocChart(0, docParent, chart.Name, chart, documentationProject));
                    continue;
                }

                if (item is Excel.Picture)
                {
                    var picture = item as Excel.Picture;
                    newItems.Add(new DocPicture(0, docParent, picture.Name, picture, documentationProject));
                    continue;
                }

                if (item is DocImageImported)
                {
                    newItems.Add(item as BaseDocItem);
                    continue;
                }

                if (item is DocCustomTable)
                {
                    newItems.Add(item as DocCustomTable);
                    continue;
                }

                throw new NotImplementedException();
            }

            // Items added at the top level or to a group are appended without any duplicate check.
            if (docParent == null)
                documentationProject.Model.Items.AddRange(newItems);
            else if (docParent is DocGroup)
                (docParent as DocGroup).Items.AddRange(newItems);
            else if (docParent is DocCustomTable)
            {
                // Inside a custom table, an item already present is not added again: cells match
                // on AddressFull, groups, charts and pictures on Name, and imported images on both
                // SourceName and SourceType.
                var table = docParent as DocCustomTable;
                foreach (var item in newItems)
                {
                    if (item is DocValueCell)
                    {
                        if (!table.Items.Any(x => x is DocValueCell && ((DocValueCell)x).AddressFull == (item as DocValueCell).AddressFull))
                            table.Items.Add(item);
                    }
                    else if (item is DocFormulaCell)
                    {
                        if (!table.Items.Any(x => x is DocFormulaCell && ((DocFormulaCell)x).AddressFull == (item as DocFormulaCell).AddressFull))
                            table.Items.Add(item);
                    }
                    else if (item is DocGroup)
                    {
                        if (!table.Items.Any(x => x is DocGroup && ((DocGroup)x).Name == (item as DocGroup).Name))
                            table.Items.Add(item);
                    }
                    else if (item is DocChart)
                    {
                        if (!table.Items.Any(x => x is DocChart && ((DocChart)x).Name == (item as DocChart).Name))
                            table.Items.Add(item);
                    }
                    else if (item is DocPicture)
                    {
                        if (!table.Items.Any(x => x is DocPicture && ((DocPicture)x).Name == (item as DocPicture).Name))
                            table.Items.Add(item);
                    }
                    else if (item is DocImageImported)
                    {
                        if (!table.Items.Any(x => x is DocImageImported && ((DocImageImported)x).SourceName == (item as DocImageImported).SourceName && ((DocImageImported)x).SourceType == (item as DocImageImported).SourceType))
                            table.Items.Add(item);
                    }
                    else
                        throw new NotImplementedException();
                }
            }

            // The list is rebuilt from the model after every add, so new cells show up in Loadem's
            // order.
            Populate();
            // First throws InvalidOperationException when the list passed in was empty, which
            // happens after the list has already been refreshed.
            var firstNewItem = newItems.First();
        }

        private void newTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is modal, so the table is read from the form only after the user closes
            // it.
            var formNewTable = new FormNewTable(documentationProject);
            formNewTable.ShowDialog();
            var newTable = formNewTable.Table;
        }

        private string GetSelectedCells_CellAddress()
        {
            // Hides the control so Excel's InputBox can be seen; the worker thread waits 100 ms
            // and then brings the Excel main window to the top, because InputBox blocks the UI
            // thread until it returns.
            Hide();
            new Thread(() => { Thread.Sleep(100); NativeWindowMethods.BringWindowToTop(ServiceLocator.GetHost().GetMainWindowHandle(), false); }).Start();
            try
            {
                // Type 8 makes Excel's InputBox return a Range reference; a cancel returns the
                // Boolean false, which is caught by the bool check below.
                var rangeTest = ExcelDnaHelper.Instance.App.InputBox("Select cells", Type.Missing, Type.Missing, 2000, 1000, Type.Missing, Type.Missing, 8);
                if (rangeTest is bool)
                    return null;
                var adr = (rangeTest as dynamic).Address.ToString();
                var range = ExcelDnaHelper.Instance.App.Range[adr] as Excel.Range;
                range = ExcelDnaHelper.Instance.App.Intersect((range.Worksheet as Excel._Worksheet).UsedRange, range);
                // Cells wholly outside the used range leave nothing to add.
                if (range == null) return null;
                adr = range.get_Address();
                // A single cell is returned at once, while several cells go through
                // FormCellChooser so the user can narrow the set; a cancelled chooser returns
                // null.
                if (range.Count == 1) return adr;
                var form = new FormCellChooser(adr);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    adr = form.Addresses;
                    return adr;
                }
                return null;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs on success, cancel and error alike, so the control is always shown again
                // and its form is brought back to the front.
                Show();
                ParentForm.Activate();
                NativeWindowMethods.BringWindowToTop(ParentForm.Handle, false);
            }
        }

        /// <summary>
        /// Holds the last result of WordSelection_SelectionIsOk, so WordSelection_Changed can tell
        /// when the state has flipped.
        /// </summary>
        private bool WordCellPositionReasonableForInsertion = false;
        /// <summary>
        /// True when there is no live document, or when the Word selection lies in a table and
        /// covers exactly one row; for example, a caret in a table cell gives true and a two-row
        /// selection gives false. Any COM error gives false.
        /// </summary>
        private bool WordSelection_SelectionIsOk()
        {
            try
            {
                return GetLiveDocument() == null || (WordApp != null && WordApp?.Selection?.Tables?.Count > 0 && WordApp?.Selection?.Rows?.Count == 1);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Has three outcomes: with nothing selected in the list, both insert buttons are disabled;
        /// when the Word selection is not a single table row, only the new-table button is enabled;
        /// otherwise one combo panel per cell kind is built for the current Word row and the
        /// actions area is sized to fit them.
        /// </summary>
        private void WordDocument_EnableDisableOtherControlsDependingOnSomethingSelected()
        {
            IList<BaseDocObject> records = null;
            Word.Row currentWordRow;
            var topHeightOfTableActions = panelTableActionHeader.Height + 30; // 30 = guess work on missed height
            bool anyValueCells;
            bool anyFormulaCells;
            try
            {
                ControlRedrawExtensions.SuspendDrawing(this);
                // The actions area is hidden first and made visible again only at the end of the
                // successful branch, so every early exit leaves it hidden.
                this.panelTableActions2.Visible = false;
                this.hackyComboListValueCells.Clear();
                this.hackyComboListFormulaCells.Clear();
                this.panelTableContainer.Controls.Clear();

                if (this.objectListView1.SelectedObjects.Count == 0)
                {
                    this.buttonInsertTableRow.Enabled = false;
                    this.splitButtonNewWordTable.Enabled = false;
                    this.panelTableActions2.Enabled = false;
                    labelTableActionsStatus.Visible = true;
                }
                else if (!WordSelection_SelectionIsOk())
                {
                    this.buttonInsertTableRow.Enabled = false;
                    this.splitButtonNewWordTable.Enabled = true;
                }
                else
                {
                    this.splitButtonNewWordTable.Enabled = false;
                    this.buttonInsertTableRow.Enabled = true;
                    this.panelTableActions2.Enabled = true;
                    labelTableActionsStatus.Visible = false;

                    // If the row cannot be read from Word, the method returns with the panel
                    // hidden; the finally block still resumes drawing.
                    try { if (WordApp?.Selection?.Rows?.First == null) return; } catch { return; }

                    records = objectListView1.SelectedObjects.Cast<DisplayObject>().Select(x => x.Payload).ToList();
                    currentWordRow = WordApp.Selection.Rows.First;
                    topHeightOfTableActions = panelTableActionHeader.Height + 30; // 30 = guess work on missed height
                    anyValueCells = records.Any(x => x is DocValueCell);
                    anyFormulaCells = records.Any(x => x is DocFormulaCell);
                    var top = 0;
                    // Panels are stacked with 5 px gaps: a value panel ending at 40 puts the
                    // formula panel at 45; if that one ends at 85, the running height is 90, and
                    // adding a 29 px header plus 5 gives 124.
                    if (anyValueCells)
                    {
                        var layoutPanelSingleProductValueActions = CreateTableActionsPanel(typeof(DocValueCell), currentWordRow, ref hackyComboListValueCells);
                        layoutPanelSingleProductValueActions.Top = top;
                        this.panelTableContainer.Controls.Add(layoutPanelSingleProductValueActions);
                        top = layoutPanelSingleProductValueActions.Bottom + 5;
                        topHeightOfTableActions = top;
                    }
                    if (anyFormulaCells)
                    {
                        var layoutPanelSingleProductFormulaActions = CreateTableActionsPanel(typeof(DocFormulaCell), currentWordRow, ref hackyComboListFormulaCells);
                        layoutPanelSingleProductFormulaActions.Top = top;
                        this.panelTableContainer.Controls.Add(layoutPanelSingleProductFormulaActions);
                        top = layoutPanelSingleProductFormulaActions.Bottom + 5;
                        topHeightOfTableActions = top;

                    }
                    topHeightOfTableActions += panelTableActionHeader.Height + 5; // +5 = spacing
                    this.panelTableActions2.Height = topHeightOfTableActions;
                    this.panelTableActions2.Visible = true;
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.GetLogger()?.LogError(ex);
            }
            finally
            {
                ControlRedrawExtensions.ResumeDrawing(this);
            }
        }

        /// <summary>
        /// The caller's list is replaced with a new one, so the Clear calls made earlier only empty
        /// the old lists. The grid has the caption in column 0 of row 1, and for each Word cell n
        /// (counting from zero) the label "Col n+1" in row 0 and a combo in row 1 of column n + 1:
        /// a three-cell row gives Col 1 to Col 3.
        /// </summary>
        private static TableLayoutPanel CreateTableActionsPanel(Type contextType, Word.Row wordRow, ref List<ComboBox> optionsCombo)
        {
            optionsCombo = new List<ComboBox>();

            var layoutPanelSingleProductValueActions = new TableLayoutPanel{AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, BackColor = Color.White };
            
            string[] comboDropDownValues = null;
            int comboWidth;
            Label labelCaption;

            if (contextType == typeof(DocValueCell))
                comboDropDownValues = Enum.GetNames(typeof(WordActions.ValueCellOptions)).OrderBy(x => x).ToArray();
            else
            {
                // The plain "Equation" option is replaced by one "Equation [name]" entry per
                // display template, sorted by name; buttonInsertTableRow_Click parses the template
                // name back out of the brackets.
                var list = Enum.GetNames(typeof(WordActions.FormulaCellOptions)).Where(x => x != "Equation").OrderBy(x => x).ToList();
                foreach (var item in Settings.Instance.EquationDisplayTemplates.Select(x => x.Name).OrderBy(x => x))
                    list.Add("Equation [" + item + "]");
                comboDropDownValues = list.ToArray();
            }

            comboWidth = 0;
            labelCaption = new Label
            {
                Text = contextType == typeof(DocValueCell) ? "Value cells:" : "Formula cells:",
                TextAlign = ContentAlignment.MiddleLeft,
                AutoSize = false,
                Dock = DockStyle.Fill,
            };
            layoutPanelSingleProductValueActions.Controls.Add(labelCaption, 0, 1);
            for (int cellIndex = 0; cellIndex < wordRow.Cells.Count; cellIndex++)
            {
                var comboBox = new ComboBox();
                optionsCombo.Add(comboBox);
                comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                // The leading empty item means "leave this column alone"; the insert loop skips
                // any combo whose selection is empty.
                comboBox.Items.Add(string.Empty);
                comboBox.Items.AddRange(comboDropDownValues);
                // Only the first combo is measured, since every combo in the panel holds the same
                // items.
                if (comboWidth == 0)
                {
                    comboBox.AutoSize_Width(false);
                    comboWidth = comboBox.Width;
                }
                var labNew = new Label
                {
                    Text = $"Col {cellIndex + 1}",
                    TextAlign = ContentAlignment.BottomCenter,
                    AutoSize = false,
                    Dock = DockStyle.Fill,
                };
                var relativeCol0Index = cellIndex + 1;
                layoutPanelSingleProductValueActions.Controls.Add(labNew, relativeCol0Index, 0);
                layoutPanelSingleProductValueActions.Controls.Add(comboBox, relativeCol0Index, 1);
            }
            return layoutPanelSingleProductValueActions;
        }

        internal void RefreshEditor()
        {
            // With nothing selected in the list, it returns without touching the status, the table
            // actions or the editor panel.
            if (objectListView1.SelectedObject == null && objectListView1.SelectedObjects.Count == 0)
                return;

            try
            {
                ControlRedrawExtensions.SuspendDrawing(this);
                // With no live document, a red status is shown and the table actions are left as
                // they are; otherwise the status is cleared and the table actions are rebuilt.
                if (GetLiveDocument() == null)
                    SetStatus("No target document set", Color.Red);
                else
                {
                    SetStatus("");
                    WordDocument_EnableDisableOtherControlsDependingOnSomethingSelected();
                }

                // The editor is rebuilt only when exactly one row is selected; a multi-selection
                // leaves the editor panel empty.
                panelEditor.Controls.Clear();

                if (objectListView1.SelectedObject != null)
                    if (!(objectListView1.SelectedObjects?.Count > 1))
                    {
                        ControlRedrawExtensions.SuspendDrawing(panelSingleValueActions);
                        var obj = (objectListView1.SelectedObject as DisplayObject).Payload;
                        if (obj != null)
                        {
                            if (obj is DocFormulaCell)
                            {
                                var cell = obj as DocFormulaCell;
                                var editF = new UcEditorFormulaCell();
                                editF.Init(cell, documentationProject);
                                editF.OnClicked += InsertDocObject;
                                editF.Dock = DockStyle.Fill;
                                editF.OnColumnOffsetSchemeChanged += new ExcelInfoServiceEvents.EmptyEvent(this.UcEditorFormulaCell_OnColumnOffsetSchemeChanged);
                                panelEditor.Controls.Add(editF);
                            }
                            else if (obj is DocValueCell)
                            {
                                var cell = obj as DocValueCell;
                                var editF = new UcEditorFormulaCell();
                                editF.Init(cell, documentationProject);
                                editF.OnClicked += InsertDocObject;
                                editF.Dock = DockStyle.Fill;
                                editF.OnColumnOffsetSchemeChanged += new ExcelInfoServiceEvents.EmptyEvent(this.UcEditorFormulaCell_OnColumnOffsetSchemeChanged);
                                panelEditor.Controls.Add(editF);
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                ServiceLocator.GetLogger()?.LogError(ex);
            }
            finally
            {
                ControlRedrawExtensions.ResumeDrawing(panelSingleValueActions);
                ControlRedrawExtensions.ResumeDrawing(this);
            }
        }


        public SettingsEnums.MathViewRangeStyles SelectedReferenceStyle { get; set; }
        /// <summary>
        /// Maps the view's reference style to the local style enum. The enum's default value is
        /// checked first and always maps to Address, and a value with no mapping throws
        /// NotImplementedException.
        /// </summary>
        private SettingsEnums.ReferenceStylesLocal ReferenceStyle_ConvertToLocal()
        {
            if (SelectedReferenceStyle == default(SettingsEnums.MathViewRangeStyles))
                return SettingsEnums.ReferenceStylesLocal.Address;
            if (SelectedReferenceStyle == SettingsEnums.MathViewRangeStyles.CellToLeft)
                return SettingsEnums.ReferenceStylesLocal.CellToLeft;
            if (SelectedReferenceStyle == SettingsEnums.MathViewRangeStyles.CellAbove)
                return SettingsEnums.ReferenceStylesLocal.CellAbove;
            if (SelectedReferenceStyle == SettingsEnums.MathViewRangeStyles.FormattedValue)
                return SettingsEnums.ReferenceStylesLocal.FormattedValue;
            if (SelectedReferenceStyle == SettingsEnums.MathViewRangeStyles.Name)
                return SettingsEnums.ReferenceStylesLocal.Name;
            if (SelectedReferenceStyle == SettingsEnums.MathViewRangeStyles.TableHeader)
                return SettingsEnums.ReferenceStylesLocal.TableHeader;
            if (SelectedReferenceStyle == SettingsEnums.MathViewRangeStyles.Value)
                return SettingsEnums.ReferenceStylesLocal.Value;
            throw new NotImplementedException();
        }

        /// <summary>
        /// Checks Word state in a fixed order: running, at least one document open, a selection, a
        /// selected range, no enclosing content control and no existing equation. The first failed
        /// check shows a warning and returns, so nothing is inserted. Only after all checks pass
        /// does it reset the content controls, show the splash and dispatch on the object's type.
        /// </summary>
        private void InsertDocObject(BaseDocObject docObject, object option, DisplayTemplate displayTemplate)
        {
            if (WordApp == null)
            {
                MessageBox.Show(this, @"Word is not running. Please start Microsoft Word.", @"Word not running", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (WordApp.Documents?.Count == 0)
            {
                MessageBox.Show(this, @"No Word document is open.", @"No Word document", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (WordApp.Selection == null)
            {
                MessageBox.Show(this, @"Nothing selected in Word document. Please place your cursor where you want to insert.", @"Word selection not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (WordApp.Selection.Range == null)
            {
                MessageBox.Show(this, @"No selected range object found in Word document. Please place your cursor where you want to insert.", @"Word selection not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (WordApp.Selection.Range.ParentContentControl != null)
            {
                MessageBox.Show(this, @"Cannot insert into a content-control. Please place your caret/cursor where you want to insert, outside of any content controls.", @"Invalid insert position", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (WordApp.Selection.Range.OMaths?.Count > 0)
            {
                MessageBox.Show(this, @"Cannot insert into an existing equation object. Please place your caret/cursor where you want to insert, outside of any equation object.", @"Invalid insert position", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Cursor = Cursors.WaitCursor;
            GetWordActions().ResetContentControlsByTagName();

            var splash = new FormSplash("Inserting...");
            var referenceStyle = ReferenceStyle_ConvertToLocal();
            try
            {
                SetStatus("Inserting...");
                // Pumps messages so the "Inserting..." status is painted before the splash and the
                // long Word calls.
                Application.DoEvents();
                splash.Show(this);

                if (docObject is DocValueCell)
                {
                    var docCell = docObject as DocValueCell;
                    var docOption = (WordActions.ValueCellOptions)option;
                    GetWordActions().InsertValueCell(docCell, docOption, ReferenceStyle_ConvertToLocal() == SettingsEnums.ReferenceStylesLocal.EditableEquation);
                    WordDocument_InsertCompleted(docCell);
                }
                else if (docObject is DocFormulaCell)
                {
                    var docCell = docObject as DocFormulaCell;
                    var docOption = (WordActions.FormulaCellOptions)option;
                    var doEditableEquation = referenceStyle == SettingsEnums.ReferenceStylesLocal.EditableEquation;
                    var newReferenceStyleLocal = SettingsEnums.MathViewRangeStyles.Address;
                    // A Formula option becomes Equation for every local style in the list;
                    // CellAbove is not in the list, so with CellAbove a Formula option stays
                    // Formula and the range style stays Address.
                    if (docOption == WordActions.FormulaCellOptions.Formula)
                        if (referenceStyle == SettingsEnums.ReferenceStylesLocal.EditableEquation ||
                        referenceStyle == SettingsEnums.ReferenceStylesLocal.Address ||
                        referenceStyle == SettingsEnums.ReferenceStylesLocal.CellToLeft ||
                        referenceStyle == SettingsEnums.ReferenceStylesLocal.FormattedValue ||
                        referenceStyle == SettingsEnums.ReferenceStylesLocal.Name ||
                        referenceStyle == SettingsEnums.ReferenceStylesLocal.TableHeader ||
                        referenceStyle == SettingsEnums.ReferenceStylesLocal.Value)
                            docOption = WordActions.FormulaCellOptions.Equation;

                    // For an Equation, the local style is mapped back to the matching view style:
                    // Name gives Name, Value gives Value, and a style with no match throws.
                    if (docOption == WordActions.FormulaCellOptions.Equation)
                        if (referenceStyle == SettingsEnums.ReferenceStylesLocal.Address)
                            newReferenceStyleLocal = SettingsEnums.MathViewRangeStyles.Address;
                        else if (referenceStyle == SettingsEnums.ReferenceStylesLocal.CellToLeft)
                            newReferenceStyleLocal = SettingsEnums.MathViewRangeStyles.CellToLeft;
                        else if (referenceStyle == SettingsEnums.ReferenceStylesLocal.CellAbove)
                            newReferenceStyleLocal = SettingsEnums.MathViewRangeStyles.CellAbove;
                        else if (referenceStyle == SettingsEnums.ReferenceStylesLocal.FormattedValue)
                            newReferenceStyleLocal = SettingsEnums.MathViewRangeStyles.FormattedValue;
                        else if (referenceStyle == SettingsEnums.ReferenceStylesLocal.Name)
                            newReferenceStyleLocal = SettingsEnums.MathViewRangeStyles.Name;
                        else if (referenceStyle == SettingsEnums.ReferenceStylesLocal.TableHeader)
                            newReferenceStyleLocal = SettingsEnums.MathViewRangeStyles.TableHeader;
                        else if (referenceStyle == SettingsEnums.ReferenceStylesLocal.Value)
                            newReferenceStyleLocal = SettingsEnums.MathViewRangeStyles.Value;
                        else
                            throw new NotImplementedException();

                    // The display template's text is read here, so formula insertion needs a
                    // non-null displayTemplate; a null one ends in the catch below, which logs the
                    // error.
                    var insertOk = GetWordActions().InsertFormulaCell(UnicodeMathEquationProcessor.Modes.LinearFormat, docCell, docOption, doEditableEquation, newReferenceStyleLocal, displayTemplate.TemplateText, Settings.Instance.WordWriter_DecimalPlaceRules, Settings.Instance.WordWriter_MakeUpdatable);
                    if (!insertOk)
                        MessageBox.Show(this, @"Failed to insert. Check that you're not tryig to insert into another object.", @"Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    WordDocument_InsertCompleted(docCell);
                }
                else if (docObject is DocCustomTable)
                    GetWordActions().InsertTable(UnicodeMathEquationProcessor.Modes.LinearFormat, docObject as DocCustomTable, MathViewerSettings.CurrentMultiplcationChar);
                else if (docObject is DocChart)
                    GetWordActions().InsertChart(docObject as DocChart);
                else if (docObject is DocPicture)
                    GetWordActions().InsertPicture(docObject as DocPicture);
                else if (docObject is DocImageImported)
                    GetWordActions().InsertImportedImage(docObject as DocImageImported);
                else
                    throw new NotImplementedException();
            }
            catch (Exception ex)
            {
                // Insert errors are logged and not rethrown; the finally block then reports
                // "Finished" regardless of the outcome.
                ServiceLocator.GetLogger()?.LogError(ex);
            }
            finally
            {
                SetStatus("Finished");
                Cursor = Cursors.Default;
                // Word is brought to the front after every attempt, successful or not, and the
                // splash is closed last.
                WordApp.Activate();
                splash.Close();
            }
        }

        private void WordDocument_InsertCompleted(BaseDocCell baseDocCell)
        {
        }

        /// <summary>
        /// With no arguments, it sends an empty text and a null colour, which listeners receive as
        /// a cleared status.
        /// </summary>
        private void SetStatus(string text = "", Color? color = null)
        {
            if (OnStatusChanged != null)
                OnStatusChanged(text, color);
        }

        /// <summary>
        /// Any document change is passed on as a docs-refreshed event; errors are logged silently.
        /// </summary>
        private void WordDocument_Changed(Word.Document document)
        {
            try
            {
                UcTreeWordObjects_OnWordDocsRefreshed();
            }
            catch (Exception ex) { ServiceLocator.GetLogger()?.LogErrorSilent(ex); }
        }

        // tree click events

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void gotoToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        // tools > graphs
        private void addChartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selected = ExcelDnaHelper.Instance.App.Selection;
            // The selection is classified by its reference type name; a ChartArea selection is
            // resolved to its parent chart.
            var typeName = ExcelDnaHelper.Instance.SelectionInfo.ReferenceTypeName(selected);

            if (typeName == nameof(Excel.Chart))
            {
                var chart = ExcelDnaHelper.Instance.App.Selection as Excel.Chart;
                return;
            }

            if (typeName == "ChartArea")
            {
                var chartArea = ExcelDnaHelper.Instance.App.Selection as Excel.ChartArea;
                var chartObj = chartArea.Parent as Excel.Chart;
                return;
            }

            return;
        }

        // tools > images
        private void addImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selected = ExcelDnaHelper.Instance.App.Selection;
            return;
        }

        //tools > stats
        private void addPlotToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Does nothing unless the clipboard holds an image; the name typed by the user becomes
            // the imported image's SourceName.
            if (System.Windows.Forms.Clipboard.ContainsImage())
            {
                var str = "Enter name for image...";
                UserTextPrompt.MessageBoxGetUserText(ref str, "Enter name", 200);
                var image = System.Windows.Forms.Clipboard.GetImage();
                var imgSrc = new DocImageImported(0, null, DocImageImported.SourceTypes.Clipboard, str, documentationProject);
                // The image is stored as base64 text on the doc object rather than as an image
                // object.
                imgSrc.ImageBase64 = OfficeHelper.ImageToBase64(image); // to base64
                Add(new List<object> { imgSrc });
            }
        }

        private void browseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var browse = new OpenFileDialog();
            browse.Filter = "Pnh Files|*.png;*.gif;*.jpg;*.jpeg";
            browse.Title = "Select an image file";

            if (browse.ShowDialog() == DialogResult.OK)
            {
                var image = Image.FromFile(browse.FileName);
                // The full file path becomes the SourceName, so within a custom table a second
                // import of the same path with the File source type is treated as a duplicate.
                var imgSrc = new DocImageImported(0, null, DocImageImported.SourceTypes.File, browse.FileName, documentationProject);
                imgSrc.ImageBase64 = OfficeHelper.ImageToBase64(image); // to base64
                Add(new List<object> { imgSrc });
            }
        }

        //custom table tools

        private void convertToTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void convertToGroupToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void editCustomTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void buttonAddSelection_Click(object sender, EventArgs e)
        {
            AddSelectedCells();
        }

        /// <summary>
        /// Uses Excel's current selection directly instead of the InputBox picker, and always shows
        /// the chooser dialog, even for one cell. A selection that is not a Range shows a warning
        /// instead.
        /// </summary>
        private void AddSelectedCells()
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                Application.DoEvents();
                var selection = ServiceLocator.GetHost().App.Selection;
                if (selection is Excel.Range)
                {
                    var selectedRange = selection as Excel.Range;
                    var usedCells = ServiceLocator.GetHost().App.Intersect((selectedRange.Worksheet as Excel._Worksheet).UsedRange, selectedRange);
                    // A selection lying wholly outside the used range adds nothing.
                    if (usedCells == null)
                        return;
                    var addresses = usedCells.get_Address();
                    var list = new List<object>();
                    var form = new FormCellChooser(addresses);
                    if (form.ShowDialog(this) != DialogResult.OK)
                        return;
                    addresses = form.Addresses;
                    foreach (Excel.Range cell in (selectedRange.Worksheet as Excel._Worksheet).Range[addresses].Cells)
                        list.Add(cell);
                    Add(list);
                    return;
                }
                MessageBox.Show(this, @"Not handled yet: ???", @"Unhandled type", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // The cursor is reset on every exit path, including the early returns.
                Cursor = Cursors.Default;
            }
        }

        private void buttonClearTree_Click(object sender, EventArgs e)
        {
            // Empties the model's top-level items and rebuilds the list, which is then empty.
            documentationProject.Model.Items.Clear();
            CreateTreeOfObjects();
        }

        private void comboBoxSort_SelectedIndexChanged(object sender, EventArgs e)
        {
            Populate();
        }

        private void CreateTreeOfObjects()
        {
            // A null source from Loadem leaves the list empty; drawing and list updates are
            // suspended so the rebind is painted only once.
            ObjectList_DataSource = Loadem();
            ControlRedrawExtensions.SuspendDrawing(objectListView1);
            objectListView1.BeginUpdate();
            objectListView1.SetObjects(ObjectList_DataSource);
            objectListView1.EndUpdate();
            ControlRedrawExtensions.ResumeDrawing(objectListView1);
        }

        private void objectListView1_SizeChanged(object sender, EventArgs e)
        {
        }

        private void OnObjectListView_CellEditStarting(object sender, CellEditEventArgs e)
        {
            // Only switches to the wait cursor when a cell edit begins.
            Cursor = Cursors.WaitCursor;
        }

        private void OnObjectListView_FormatCell(object sender, FormatCellEventArgs e)
        {
            var obj = (DisplayObject)e.Model;
            // Draws the icon for the Type column, whose text is blanked in SetupObjectListView:
            // image 3 for "Input" and image 4 for "Formula". Any other type name throws, and
            // Loadem produces only these two.
            if (e.Column == olvColumnType)
            {
                if (obj.ObjectTypeName == "Input")
                    e.SubItem.Decoration = new ImageDecoration(imageList1.Images[3], ContentAlignment.MiddleCenter);
                else if (obj.ObjectTypeName == "Formula")
                    e.SubItem.Decoration = new ImageDecoration(imageList1.Images[4], ContentAlignment.MiddleCenter);
                else
                    throw new NotImplementedException();
            }

        }

        private void labelTableActionsStatus_Click(object sender, EventArgs e)
        {

        }

        private void panelEditor_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Every change of list selection rebuilds the editor and the table actions.
        /// </summary>
        private void objectListView1_SelectionChanged(object sender, EventArgs e)
        {
            RefreshEditor();
        }

        private void UcEditorFormulaCell_OnColumnOffsetSchemeChanged()
        {
            RefreshEditor();
        }

        private void DocumentationProject_OnCellLayoutChanged(ColumnOffsets columnOffsets)
        {
            RefreshEditor();
        }

        /// <summary>
        /// Inserts one Word table row per selected list item, starting at the caret's row, and
        /// fills each column whose combo has a choice. Offset update mode and the range-monitor
        /// busy flag stay on for the whole operation and are cleared in finally. Errors are logged
        /// and stop the loop, so items after a failing one are not inserted.
        /// </summary>
        private void buttonInsertTableRow_Click(object sender, EventArgs e)
        {
            var insertAFormula = false;
            GetWordActions().ResetContentControlsByTagName();

            if (autoChecker != null) autoChecker.IsInOffsetUpdateMode = true;
            try
            {
                Cursor = Cursors.WaitCursor;
                CellMonitorFunctions.BusySettingRangesToMonitorForChanges = true;
                // Get table
                var table = WordApp.Selection.Rows[1].Parent as Word.Table;
                var curWordRow = WordApp.Selection.Rows[1];
                var isEmptyRow = OfficeHelper.IsEmptyRow(curWordRow);
                var curRowIdx = curWordRow.Index;
                // An empty current row is reused: the index is moved back one so the first
                // pre-increment lands on it. With the caret on empty row 4 and 3 items, 2 rows are
                // added and rows 4 to 6 are filled; on a non-empty row 4, 3 rows are added and
                // rows 5 to 7 are filled.
                if (isEmptyRow) curRowIdx--;
                var numItemsToAdd = objectListView1.SelectedObjects.Count;

                // Do we need/have where to add?
                if (numItemsToAdd > 0)
                {
                    try
                    {
                        // Math held in content controls in the current row is collected before
                        // rows are inserted and added back afterwards, so it survives the row
                        // insertion.
                        var mathObjectsByTag = OfficeHelper.CollectMathInContentControls(curWordRow.Range);
                        var rowsToInsert = isEmptyRow ? numItemsToAdd - 1 : numItemsToAdd;
                        if (rowsToInsert > 0)
                        {
                            WordApp.Selection.InsertRowsBelow(rowsToInsert);
                        }
                        OfficeHelper.AddContentControlsForMath(WordApp.Selection.Document, mathObjectsByTag);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(this, "Failed to insert a new row because the current row contains a locked item. Add a new row manually in Word (or select a blank existing row), then try again.", @"Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // When inserting rows fails, a warning is shown and it returns; the
                        // finally block still clears the busy flags.
                        return;
                    }

                }

                foreach (DisplayObject selectedObj in objectListView1.SelectedObjects)
                {
                    // get row for our selected product to insert
                    curRowIdx++;
                    if (selectedObj.ObjectTypeName == "Formula")
                    {
                        var wordRow = table.Rows[curRowIdx];
                        for (var relativeCol0Idx = 0; relativeCol0Idx < hackyComboListFormulaCells.Count; relativeCol0Idx++)
                        {
                            var cv = hackyComboListFormulaCells[relativeCol0Idx].SelectedItem as string;
                            if (!string.IsNullOrEmpty(cv))
                            {
                                // Combo i drives Word cell i + 1, because Word's cell collection
                                // starts at 1.
                                var wordCell = wordRow.Cells[relativeCol0Idx + 1];
                                // The cell's text is replaced by one space, and the selection is
                                // collapsed just after the cell start, so the formula goes into an
                                // empty cell.
                                wordCell.Range.Text = " ";
                                WordApp.Selection.Start = wordCell.Range.Start + 1;
                                WordApp.Selection.End = wordCell.Range.Start + 1;

                                var docFormulaCell = selectedObj.Payload as DocFormulaCell;
                                string optionalEquationTemplate = null;
                                if (cv.StartsWith("Equation"))
                                {
                                    // "Equation [My Tpl]" gives the template name "My Tpl",
                                    // because only the first space splits the option; the option
                                    // is then cut back to "Equation". The template must match
                                    // exactly one display template, or Single throws.
                                    var templateName = cv.Substring(cv.IndexOf(" ")).Trim(' ', '[', ']');
                                    optionalEquationTemplate = Settings.Instance.EquationDisplayTemplates.Single(x => x.Name == templateName).TemplateText;
                                    cv = cv.Substring(0, cv.IndexOf(" "));
                                }
                                var cellOption = (WordActions.FormulaCellOptions)Enum.Parse(typeof(WordActions.FormulaCellOptions), cv);
                                var insertOk = GetWordActions().InsertFormulaCell(JalbeVex.CommonForExcelAddins.Parsers.UnicodeMathEquationProcessor.Modes.LinearFormat, docFormulaCell, cellOption, insertAFormula, SelectedReferenceStyle, optionalEquationTemplate, Settings.Instance.WordWriter_DecimalPlaceRules, Settings.Instance.WordWriter_MakeUpdatable);
                                if (!insertOk)
                                    MessageBox.Show(this, @"Failed to insert. Check that you're not trying to insert into another object.", @"Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                WordDocument_InsertCompleted(docFormulaCell);
                            }
                        }

                        continue;
                    }

                    if (selectedObj.ObjectTypeName == "Input")
                    {
                        var wordRow = table.Rows[curRowIdx];
                        for (var relativeCol0Idx = 0; relativeCol0Idx < hackyComboListValueCells.Count; relativeCol0Idx++)
                        {
                            var cv = hackyComboListValueCells[relativeCol0Idx].SelectedItem as string;
                            if (!string.IsNullOrEmpty(cv))
                            {
                                // Value cells are inserted with the whole Word cell selected,
                                // unlike formula cells, which are inserted at a collapsed caret.
                                wordRow.Cells[relativeCol0Idx + 1].Select();
                                var docValueCell = selectedObj.Payload as DocValueCell;
                                var cellOption = (WordActions.ValueCellOptions)Enum.Parse(typeof(WordActions.ValueCellOptions), cv);
                                var insertOk = GetWordActions().InsertValueCell(docValueCell, cellOption, insertAFormula);
                                if (!insertOk)
                                    MessageBox.Show(this, @"Failed to insert. Check that you're not trying to insert into another object.", @"Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                WordDocument_InsertCompleted(docValueCell);
                            }
                        }
                        continue;
                    }

                    // A selected row whose type name is neither "Formula" nor "Input" throws here,
                    // which ends the loop in the catch below.
                    throw new NotImplementedException();
                }

                return;
            }
            catch (Exception ex)
            {
                Global.LoggerService?.LogError(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
                CellMonitorFunctions.BusySettingRangesToMonitorForChanges = false;
                if (autoChecker != null) autoChecker.IsInOffsetUpdateMode = false;
            }
        }

        /// <summary>
        /// Name and Address sort by the hidden Row column and then the hidden Column column, and
        /// Type sorts by the hidden TypeSort column; any other column leaves the current sorter
        /// unchanged.
        /// </summary>
        private void ObjectListView_Sort(OLVColumn column, SortOrder order)
        {
            if (column == olvColumnName || column == olvColumnAddress)
                objectListView1.ListViewItemSorter = new ColumnComparer(olvColumnRow, order, olvColumnColumn, order);
            else if (column == olvColumnType)
                objectListView1.ListViewItemSorter = new ColumnComparer(olvColumnTypeSort, order);
        }

        /// <summary>
        /// Runs on a worker thread. Reading the active window's height forces a round trip to Word,
        /// and any exception is handled as a Word crash.
        /// </summary>
        private void FakeWordDummyCall()
        {
            try
            {
                if (IsDisposed)
                    return;
                DummyInt = WordApp.ActiveWindow.Height;
                return;
            }
            catch { Word_Crashed(); }
        }
        /// <summary>
        /// A parameterless wrapper so the method can be cast to MethodInvoker when it is marshalled
        /// to the UI thread.
        /// </summary>
        private void WordDocument_OpenDocumentCountChanged_Invoker()
        {
            WordDocument_OpenDocumentCountChanged();
        }
        /// <summary>
        /// Raises OnWordDocsRefreshed only when a handler is attached.
        /// </summary>
        private void UcTreeWordObjects_OnWordDocsRefreshed()
        {
            if (OnWordDocsRefreshed != null)
                OnWordDocsRefreshed();
        }
        /// <summary>
        /// A parameterless wrapper for marshalling the close handling onto the UI thread.
        /// </summary>
        private void WordDocument_Closed_Invoker()
        {
            WordDocument_Closed();
        }

        /// <summary>
        /// Each of the eight dropdown items passes its own column count, 1 to 8, to
        /// SplitButton_ChooseColumnCount.
        /// </summary>
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SplitButton_ChooseColumnCount(1);
        }
        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            SplitButton_ChooseColumnCount(2);
        }

        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            SplitButton_ChooseColumnCount(3);
        }
        private void toolStripMenuItem4_Click(object sender, EventArgs e)
        {
            SplitButton_ChooseColumnCount(4);
        }

        private void toolStripMenuItem5_Click(object sender, EventArgs e)
        {
            SplitButton_ChooseColumnCount(5);
        }
        private void toolStripMenuItem6_Click(object sender, EventArgs e)
        {
            SplitButton_ChooseColumnCount(6);
        }
        private void toolStripMenuItem7_Click(object sender, EventArgs e)
        {
            SplitButton_ChooseColumnCount(7);
        }

        private void toolStripMenuItem8_Click(object sender, EventArgs e)
        {
            SplitButton_ChooseColumnCount(8);
        }

        private void splitButtonNewWordTable_Click(object sender, EventArgs e)
        {
            // Clicking the face of the split button only shows this hint; the column count can
            // only be chosen from the dropdown.
            MessageBox.Show(this, "Select how many columns by clicking the dropdown on this button.", "Choose columns", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// One row of the list. ObjectTypeName is "Input" or "Formula" and decides the icon, the
        /// sort and the insert branch; Row and Column feed the hidden sort columns, and Payload is
        /// the doc object that gets inserted.
        /// </summary>
        [DebuggerDisplay("{Name}. Row: {Row}, Column: {Column}")]
        public class DisplayObject
        {
            public DisplayObject(string objectTypeName, string name, string valueText, BaseDocObject payload, string address, int row, int column)
            {
                this.ObjectTypeName = objectTypeName;
                this.Name = name;
                this.ValueText = valueText;
                this.Payload = payload;
                this.Address = address;
                this.Row = row;
                this.Column = column;
                // Row 3 and column 2 give "3,2".
                this.RowAndColumn = string.Format("{0},{1}", this.Row, this.Column);
            }

            public string ObjectTypeName { get; private set; }
            public string Name { get; private set; }
            public string ValueText { get; private set; }
            public string Address { get; private set; }
            public BaseDocObject Payload { get; private set; }

            public int Row { get; private set; }
            public int Column { get; private set; }

            public string RowAndColumn { get; private set; }
        }

    }
}
