/*
 * Builds a formula report as a six-column DocX table, saves it to a temporary .docx, opens that
 * file in a hidden Word instance and renders it to page images through XPS. The constructor starts
 * Word on a background task. WriteFormulaReport waits for that task, builds the table with the
 * static row helpers and leaves the result open in Word as Document. SaveAsDocx, SaveAsPdf and
 * SaveAsHtml write that open document, so WriteFormulaReport must run before them. Dispose closes
 * the document, quits Word and deletes the temporary .docx. ScriptFormattingEnabled and the
 * borders are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xceed.Words.NET;
using DocXTable = Xceed.Words.NET.Table;
using FormulaMath.Services;
using JalbeVex.CommonForExcelAddins.Utilities;
using ExcelAddinHelpers;
using ExportModels;
using OfficeDocuments;

namespace DocumentExport
{
    /// <summary>
    /// Owns one hidden Word application and at most one open Word document, both released in
    /// Dispose.
    /// </summary>
    internal sealed class FormulaReportExporter : IDisposable
    {
        /// <summary>
        /// Builds the shared font and borders once for all instances. gridBorder has the no-line
        /// style, so edges and inner lines drawn with it don't show. separatorBorder, thick and
        /// black, draws the visible rules.
        /// </summary>
        static FormulaReportExporter()
        {
            _timesNewRomanFontFamily = new FontFamily("Times New Roman");
            gridBorder = new Border(Xceed.Words.NET.BorderStyle.Tcbs_none, BorderSize.one, 0, Color.Blue);
            separatorBorder = new Border(Xceed.Words.NET.BorderStyle.Tcbs_thick, BorderSize.one, 0, Color.Black);
            thinBorder = new Border(Xceed.Words.NET.BorderStyle.Tcbs_single, BorderSize.one, 0, Color.Black);
        }

        #region Statics

        /// <summary>
        /// Applied by setTableStyle to the first paragraph of every cell in a styled row.
        /// </summary>
        private static readonly FontFamily _timesNewRomanFontFamily;
        internal static Border gridBorder;
        internal static Border separatorBorder;
        internal static Border thinBorder;

        private static bool _leaveWordOpen;

        /// <summary>
        /// Static, so the constructor of any instance changes it for all of them;
        /// AddInputParameterRow reads it when it writes units.
        /// </summary>
        public static bool ScriptFormattingEnabled { get; set; }

        public static bool LeaveWordOpen
        {
            set { _leaveWordOpen = value; }
        }
        #endregion

        /// <summary>
        /// Path of the temporary .docx from the latest export. WriteFormulaReport deletes the
        /// previous file before it picks a new name, and Dispose deletes the last one.
        /// </summary>
        string _tempFile;
        bool _disposed = false;
        /// <summary>
        /// Set on the background thread by openWordApp and polled by waitForWordAppToOpen on the
        /// calling thread.
        /// </summary>
        bool _wordFullyLoaded;
        readonly Task _wordStart;
        /// <summary>
        /// The folder is created on demand in WriteFormulaReport just before the first save.
        /// </summary>
        readonly string _tempFolder = Path.Combine(Path.GetTempPath(), "FormulaMath");
        #region Props

        /// <summary>
        /// Empty until WriteFormulaReport runs; each export replaces it with the list of image
        /// files made from the XPS output.
        /// </summary>
        public List<string> PageImageFiles = new List<string>();
        
        #endregion

        #region Constructor, Destructor

        /// <summary>
        /// Report exporter constructor. Starts Word in the background and sets the global export options.
        /// </summary>
        /// <param name="scriptFormattingEnabled">Whether units are written with subscript and superscript formatting.</param>
        /// <param name="leaveWordOpen">Whether Word should be left open.</param>
        public FormulaReportExporter(bool scriptFormattingEnabled, bool leaveWordOpen)
        {
            // The task is kept, so waitForWordAppToOpen rethrows an exception in startWord instead
            // of waiting for _wordFullyLoaded forever.
            _wordStart = Task.Factory.StartNew(startWord);
            // Setting these static properties here also changes the options of any other live
            // exporter.
            ScriptFormattingEnabled = scriptFormattingEnabled;
            LeaveWordOpen = leaveWordOpen;
        } 

        ~FormulaReportExporter()
        {
            // This runs on the finalizer thread, where a throw would end the process. Dispose calls
            // GC.SuppressFinalize only as its last step, so any throw earlier in Dispose leaves
            // this to run later.
            System.Diagnostics.Debug.WriteLine("Dispose wasn't called!");
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The document is closed before Word quits, and the temp file is deleted only after both.
        /// Word holds its open documents, so the file can be removed only once Word has let go of
        /// it. A failing Quit is swallowed, so the temp file is still removed and the finalizer is
        /// still suppressed.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            object missing1, missing2, saveChanges, saveOnQuit;

            // close current doc
            if (Document != null)
            {
                saveChanges = false;
                missing1 = Type.Missing;
                missing2 = Type.Missing;
                // Closes without saving, so changes made after the last Save in WriteFormulaReport
                // are discarded.
                Document.Close(ref saveChanges, ref missing1, ref missing2);
                Document = null;
            }

            // Close word 
            if (Word != null)
            {
                try
                {
                    saveOnQuit = false;
                    missing1 = Type.Missing;
                    missing2 = Type.Missing;

                    Word.Quit(ref saveOnQuit, ref missing1, ref missing2);
                    Word = null;
                }
                catch { }
            }

            // File.Exists returns false for a null path, so this is skipped when no report was
            // ever written.
            if (File.Exists(_tempFile))
                File.Delete(_tempFile);

            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Runs on the background task. The flag is set last, so a waiter sees it only after Word
        /// has been assigned and hidden.
        /// </summary>
        void openWordApp()
        {
            Word = new Microsoft.Office.Interop.Word.Application();
            Word.Visible = false;
            _wordFullyLoaded = true;
        }

        /// <summary>
        /// Closes the result of an earlier WriteFormulaReport call without saving, so the same
        /// exporter can build a new report.
        /// </summary>
        void closeDocument()
        {
            if (Document != null)
            {
                Document.Close(false, Type.Missing, Type.Missing);
                Document = null;
            }
        }

        Microsoft.Office.Interop.Word.Application Word;

        /// <summary>
        /// Creates the report in memory; the file is later written under _tempFile by SaveAs, not
        /// under the name given here. The margins use Word's conversion, 0.5 cm to about 14.17
        /// points, so Word must already be running.
        /// </summary>
        void createDocXDocument()
        {
            reportDocument = DocX.Create("DocX.docx", DocumentTypes.Document);
            reportDocument.MarginLeft = Word.CentimetersToPoints(0.5f);
            reportDocument.MarginRight = Word.CentimetersToPoints(0.5f);
            reportDocument.MarginTop = Word.CentimetersToPoints(0.5f);
            reportDocument.MarginBottom = Word.CentimetersToPoints(0.5f);
        }

        void waitForWordAppToOpen()
        {
            // This polls every 50 ms and blocks the calling thread until openWordApp completes,
            // or rethrows what made it fail.
            while (!_wordFullyLoaded && !_wordStart.IsFaulted)
                System.Threading.Thread.Sleep(50);
            // Returns at once if startWord completed; if it faulted, this rethrows its exception
            // on the calling thread.
            _wordStart.GetAwaiter().GetResult();
        }

        /// <summary>
        /// The numOfRows rows created here stay blank at the top, because AddRows always appends
        /// after the last row.
        /// </summary>
        DocXTable createNewDocXTable(int numOfRows)
        {
            var t = reportDocument.AddTable(numOfRows, 6);
            t.Design = TableDesign.TableGrid;


            var table = reportDocument.InsertTable(t);

            table.SetBorder(TableBorderType.InsideV, gridBorder);
            table.SetBorder(TableBorderType.InsideH, gridBorder);
            table.AutoFit = AutoFit.Window;
            // Six percentages that add up to 100: name, value, units, comments, cell reference and
            // a reference column.
            table.SetWidthsPercentage(new float[] { 20, 23, 6, 24, 10, 17 }, null);

            t.SetBorder(TableBorderType.Top, gridBorder);
            t.SetBorder(TableBorderType.Bottom, gridBorder);
            t.SetBorder(TableBorderType.Left, gridBorder);
            t.SetBorder(TableBorderType.Right, gridBorder);

            return table;
        }

        /// <summary>
        /// Appends one row whose cells 0 to 4 become a single 18 pt bold title cell, leaving column
        /// 5 separate so the vertical rule drawn by SetLastColumnBorder still lines up.
        /// </summary>
        internal static void AddSectionHeader(Table table, string text)
        { 
            AddRows(table);

            table.Rows[table.Rows.Count - 1].MergeCells(0, 4);


            var content0 = table.Rows[table.Rows.Count - 1].Cells[0].Paragraphs[0];

            content0.Append(text);
            content0.Color(Color.Black);
            content0.Bold();
            content0.FontSize(18d);

            setTableStyle(table, table.Rows.Count - 1);
        }

        /// <summary>
        /// Rows are always inserted at the end, so the helpers can address the newest row as
        /// Rows.Count - 1. For example, AddRows(table, 2) adds a blank spacer and then the row that
        /// the caller fills.
        /// </summary>
        internal static void AddRows(Table table, int numOfRows = 1, double? height = null)
        {
            for (int index = 0; index < numOfRows; index++)
            {
                var row = table.InsertRow(table.Rows.Count);
                if (height.HasValue)
                    row.Height = height.Value;
            }
        }

        /// <summary>
        /// Same layout as AddSectionHeader, at 14 pt for group titles.
        /// </summary>
        internal static void AddSubHeader(Table table, string text)
        {
            AddRows(table);

            table.Rows[table.Rows.Count - 1].MergeCells(0, 4);


            var content0 = table.Rows[table.Rows.Count - 1].Cells[0].Paragraphs[0];

            content0.Append(text);
            content0.Color(Color.Black);
            content0.Bold();
            content0.FontSize(14d);

            setTableStyle(table, table.Rows.Count - 1);
        }

        /// <summary>
        /// Only Paragraphs[0] of each cell is styled, which is the paragraph every helper writes
        /// into.
        /// </summary>
        private static void setTableStyle(Table table, int r)
        {
            foreach (var cell in table.Rows[r].Cells)
            {
                cell.Paragraphs[0].Font(_timesNewRomanFontFamily);
            }
        }

        /// <summary>
        /// Gives every cell of row r a thick bottom border unless its index is listed in cols. With
        /// the six cells of an unmerged row and cols {5}, cells 0 to 4 get the rule and the
        /// reference column stays open.
        /// </summary>
        internal static void SetRowBottomBorder(Table table, int r, int[] cols)
        {
            for (int c = 0; c < table.Rows[r].Cells.Count; c++)
            {
                if (!IntArrayExtensions.Contains(c, cols))
                    table.Rows[r].Cells[c].SetBorder(TableCellBorderType.Bottom, separatorBorder);
            }
        }

        /// <summary>
        /// With fromLastCol 1 this marks the last cell of every row. Merges here only join cells 0
        /// to 4 or 1 to 4, so in every row the last cell is column 5 and the line stays continuous.
        /// </summary>
        internal static void SetLastColumnBorder(Table table, TableCellBorderType side, int fromLastCol)
        {
            foreach (var row in table.Rows)
            {
                row.Cells[row.Cells.Count - fromLastCol].SetBorder(side, separatorBorder);
            }
        }

        /// <summary>
        /// Column 5 gets no title; the cell-reference title is right-aligned and grey to match the
        /// data rows below.
        /// </summary>
        internal static void AddColumnHeaders(Table table)
        {
            AddRows(table);
            setTableStyle(table, table.Rows.Count - 1);

            // Column Names
            table.Rows[table.Rows.Count - 1].Cells[0].Paragraphs[0].Append("Single inputs");
            table.Rows[table.Rows.Count - 1].Cells[1].Paragraphs[0].Append("Value");
            table.Rows[table.Rows.Count - 1].Cells[2].Paragraphs[0].Append("Units");
            table.Rows[table.Rows.Count - 1].Cells[3].Paragraphs[0].Append("Comments");
            table.Rows[table.Rows.Count - 1].Cells[4].Paragraphs[0].Append("Cell Ref.");
            
            table.Rows[table.Rows.Count - 1].Cells[1].Paragraphs[0].Alignment = Xceed.Words.NET.Alignment.right;
            table.Rows[table.Rows.Count - 1].Cells[4].Paragraphs[0].Alignment = Xceed.Words.NET.Alignment.right;
            table.Rows[table.Rows.Count - 1].Cells[4].Paragraphs[0].Color(Color.Gray);

            setTableStyle(table, table.Rows.Count - 1);
        }

        /// <summary>
        /// Writes one input as name (as an equation), value, units, description, address and
        /// reference. A blank unit is shown as "-".
        /// </summary>
        internal static void AddInputParameterRow(Table table, ParameterItem single)
        {
            AddRows(table);

            table.Rows[table.Rows.Count - 1].Cells[0].Paragraphs[0].AppendEquation(single.Name);
            table.Rows[table.Rows.Count - 1].Cells[1].Paragraphs[0].Append(single.Value);
            if (string.IsNullOrWhiteSpace(single.Unit))
                table.Rows[table.Rows.Count - 1].Cells[2].Paragraphs[0].Append("-");
            else if (ScriptFormattingEnabled)
            {
                var isSubscriptFormatting = new Formatting { Script = Script.subscript };
                var isSuperscriptFormatting = new Formatting { Script = Script.superscript };
                var isPlainFormatting = new Formatting { Script = Script.none };

                // The unit is split into text runs, and each run is appended with the script
                // formatting its flags call for.
                foreach (var textTransformItem in TextTransformer.ParseLinearFormat(single.Unit, FormulaMath.Services.Settings.Instance.TextTransformGroupingCharacters))
                {
                    Formatting currentFormatting;

                    // Subscript is checked first, so a run flagged as both is written as
                    // subscript.
                    if (textTransformItem.GetFlags().GetSubscript())
                        currentFormatting = isSubscriptFormatting;
                    else if (textTransformItem.GetFlags().GetSuperscript())
                        currentFormatting = isSuperscriptFormatting;
                    else
                        currentFormatting = isPlainFormatting;

                    table.Rows[table.Rows.Count - 1].Cells[2].Paragraphs[0].Append(textTransformItem.Text, currentFormatting);
                }
            }
            else
                table.Rows[table.Rows.Count - 1].Cells[2].Paragraphs[0].Append(single.Unit);
            table.Rows[table.Rows.Count - 1].Cells[3].Paragraphs[0].Append(single.Description);
            table.Rows[table.Rows.Count - 1].Cells[4].Paragraphs[0].Append(single.Address);
            table.Rows[table.Rows.Count - 1].Cells[5].Paragraphs[0].Append(single.Ref);
            table.Rows[table.Rows.Count - 1].Cells[5].Paragraphs[0].Italic();

            table.Rows[table.Rows.Count - 1].Cells[1].Paragraphs[0].Alignment = Xceed.Words.NET.Alignment.right;
            table.Rows[table.Rows.Count - 1].Cells[4].Paragraphs[0].Alignment = Xceed.Words.NET.Alignment.right;
            table.Rows[table.Rows.Count - 1].Cells[4].Paragraphs[0].Color(Color.Gray);
            table.Rows[table.Rows.Count - 1].Cells[5].Paragraphs[0].Alignment = Xceed.Words.NET.Alignment.right;
            table.Rows[table.Rows.Count - 1].Cells[5].Paragraphs[0].Color(Color.Gray);

            setTableStyle(table, table.Rows.Count - 1);
        }

        /// <summary>
        /// Writes an optional description row, then the name row with its equation, then the
        /// evaluated row, then two blank rows. The comment is joined after the description with a
        /// space, so Description "Area" and Comment "net" give "Area net".
        /// </summary>
        internal static void AddFormulaRow(Table table, ExcelCellInfo formulaCell)
        {
            string description = !string.IsNullOrEmpty(formulaCell.Comment)
                ? formulaCell.Description + " " + formulaCell.Comment
                : formulaCell.Description;

            if (!string.IsNullOrWhiteSpace(description))
            {
                AddRows(table);
                table.Rows[table.Rows.Count - 1].MergeCells(0, 4);
                table.Rows[table.Rows.Count - 1].Cells[0].Paragraphs[0].Append(description);
                table.Rows[table.Rows.Count - 1].Cells[0].Paragraphs[0].Alignment = Xceed.Words.NET.Alignment.left;
                table.Rows[table.Rows.Count - 1].Cells[0].Paragraphs[0].Color(Color.Black);

                setTableStyle(table, table.Rows.Count - 1);
            }
            // The first of the two rows is a spacer; the name and equation go into the second.
            AddRows(table, 2);
            table.Rows[table.Rows.Count - 1].Cells[0].Paragraphs[0].AppendEquation(formulaCell.Name);
            table.Rows[table.Rows.Count - 1].Cells[0].Paragraphs[0].Append("  [" + formulaCell.Address + "]").Color(Color.Gray);
            table.Rows[table.Rows.Count - 1].Cells[0].Paragraphs[0].FontSize(7d);

            table.Rows[table.Rows.Count - 1].Cells[1].Paragraphs[0].AppendEquation(formulaCell.GetEquation());

            // Column 5 is written before the merge below, because afterwards the row has only
            // three cells and index 5 no longer exists.
            table.Rows[table.Rows.Count - 1].Cells[5].Paragraphs[0].Append(formulaCell.Ref);
            table.Rows[table.Rows.Count - 1].Cells[5].Paragraphs[0].Italic();
            table.Rows[table.Rows.Count - 1].Cells[5].Paragraphs[0].Alignment = Xceed.Words.NET.Alignment.left;
            table.Rows[table.Rows.Count - 1].Cells[5].Paragraphs[0].Color(Color.Gray);

            // Joins columns 1 to 4 so the equation spans the value, units, comments and
            // cell-reference columns.
            table.Rows[table.Rows.Count - 1].MergeCells(1, 4);

            setTableStyle(table, table.Rows.Count - 1);

            AddRows(table, 2);
            table.Rows[table.Rows.Count - 1].Cells[1].Paragraphs[0].AppendEquation(formulaCell.GetValueEquation());
            // Shows the computed value and unit in the reference column, for example "= 12.5 kN".
            table.Rows[table.Rows.Count - 1].Cells[5].Paragraphs[0].Append("= " + formulaCell.GetValueText() + " " + formulaCell.Unit);
            table.Rows[table.Rows.Count - 1].Cells[5].Paragraphs[0].Color(Color.Black);

            table.Rows[table.Rows.Count - 1].MergeCells(1, 4);

            setTableStyle(table, table.Rows.Count - 1);

            // Two blank rows separate this formula from the next one.
            AddRows(table, 2);
        }

        /// <summary>
        /// Writes the sections and groups of the export into a DocX table, opens the result in Word
        /// and renders it to images through XPS.
        /// </summary>
        /// <param name="exportSection">The sections to write.</param>
        /// <param name="numOfRows">The initial number of table rows.</param>
        public void WriteFormulaReport(ExportSection exportSection, int numOfRows)
        {
            // Blocks until Word is running, because the margins, the open and the rendering below
            // all go through Word.
            waitForWordAppToOpen();

            // Closes the Word document of any earlier export without saving it.
            closeDocument();
            
            createDocXDocument();

            var table = createNewDocXTable(numOfRows);
            // Column 5 is left out of the horizontal rules so only the report columns are
            // underlined.
            var excludedColumns = new int[] { 5 };

            // Titles are numbered from one: the second section titled "Loads" becomes "2   Loads",
            // and its first group becomes "2.1 ...".
            for (int sectionIndex = 0; sectionIndex < exportSection.GetItems().Count; sectionIndex++)
            {
                var section = exportSection.GetItems()[sectionIndex];

                // Table - Title
                AddSectionHeader(table, string.Format("{0}   {1}", sectionIndex + 1, section.GetTitle()));
                AddRows(table, 2);

                for (int groupIndex = 0; groupIndex < section.GetGroups().Count; groupIndex++)
                {
                    var group = section.GetGroups()[groupIndex];

                    AddSubHeader(table, string.Format("{0}.{1} {2}", sectionIndex + 1, groupIndex + 1, group.GetTitle()));
                    AddRows(table, 2);

                    // Row - Column names
                    AddColumnHeaders(table);
                    // Underlines the column header row just added, except the reference column.
                    SetRowBottomBorder(table, table.RowCount - 1, excludedColumns);
                    AddRows(table, 2);

                    // Rows - Data
                    foreach (var single in group.GetItems())
                    {
                        AddInputParameterRow(table, single);
                        // A short spacer row with height 5 separates consecutive inputs.
                        AddRows(table, 1, 5d);
                    }
                    AddRows(table, 1);
                    SetRowBottomBorder(table, table.RowCount - 1, excludedColumns);
                    AddRows(table, 1);

                    foreach (var link in group.GetLinks())
                        AddFormulaRow(table, link);
                    AddRows(table, 1);
                    SetRowBottomBorder(table, table.RowCount - 1, excludedColumns);
                }
            }
            // Draws one continuous vertical rule to the left of the reference column through every
            // row.
            SetLastColumnBorder(table, TableCellBorderType.Left, 1);

            // Removes the previous export's temp file before its path is replaced.
            if (File.Exists(_tempFile))
                File.Delete(_tempFile);
            // A GUID without hyphens gives a new 32-character file name for each export.
            _tempFile = Path.Combine(_tempFolder, Guid.NewGuid().ToString().Replace("-", "") + ".docx");
            var tableXML = reportDocument.Tables[0].Xml;
            var xml2 = reportDocument.Xml;
            if (!Directory.Exists(_tempFolder))
                Directory.CreateDirectory(_tempFolder);
            // The DocX object is disposed after saving, so a new one must be created by
            // createDocXDocument before the next table is built.
            reportDocument.SaveAs(_tempFile);
            reportDocument.Dispose();
            // The opened document stays open after this method returns; the SaveAs methods and
            // Dispose use it.
            Document = Word.Documents.Open(_tempFile);
            prepareWordDocument(Document);
            // Saves the built-up equations and padding back into the temp .docx.
            Document.Save();

            // Exporting into XPS.
            var xpsFileName = _tempFile.Substring(0, _tempFile.Length - 4) + ".xps";
            Document.SaveAs2(xpsFileName, FileFormat: Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXPS);
            // Replaces the page image list with the images made from this export's XPS file.
            PageImageFiles = OfficeHelper.ConvertXpsToBitmaps(xpsFileName);
        }

        /// <summary>
        /// BuildUp turns each equation written in linear form by AppendEquation into Word's
        /// built-up display. Tables[1] is the first table, because Word's collections start at 1.
        /// </summary>
        private void prepareWordDocument(Microsoft.Office.Interop.Word.Document doc)
        {
            foreach (Microsoft.Office.Interop.Word.OMath omath in doc.OMaths)
                omath.BuildUp();

            doc.Tables[1].BottomPadding = Word.CentimetersToPoints(0.05f);
        }

        /// <summary>
        /// Returns the chosen path, or null if the dialog is cancelled. Document must already be
        /// open from WriteFormulaReport. The cursor is reset in finally even if the save throws.
        /// </summary>
        public string SaveAsDocx()
        {
            var saveFile = new SaveFileDialog();

            // Filter
            saveFile.Filter = "Word files (*.docx)|*.docx|All files (*.*)|*.*";
            saveFile.DefaultExt = "docx";

            if (saveFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    Document.SaveAs2(saveFile.FileName);
                    return saveFile.FileName;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
            return null;
        }

        /// <summary>
        /// Same flow as SaveAsDocx, but exported as PDF.
        /// </summary>
        public string SaveAsPdf()
        {
            var saveFile = new SaveFileDialog();

            // Filter
            saveFile.Filter = "PDF files (*.pdf)|*.pdf|All files (*.*)|*.*";
            saveFile.DefaultExt = "pdf";

            if (saveFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    Document.SaveAs2(saveFile.FileName, Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatPDF);
                    return saveFile.FileName;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                } 
            }
            return null;
        }

        /// <summary>
        /// Same flow as SaveAsDocx, but exported as HTML.
        /// </summary>
        public string SaveAsHtml()
        {
            var saveFile = new SaveFileDialog();

            // Filter
            saveFile.Filter = "HTML files (*.html)|*.html|All files (*.*)|*.*";
            saveFile.DefaultExt = "html";

            if (saveFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    Document.SaveAs2(saveFile.FileName, Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatHTML);
                    return saveFile.FileName;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                } 
            }
            return null;
        }

        /// <summary>
        /// Body of the constructor's background task; an exception here is stored in _wordStart and
        /// rethrown by waitForWordAppToOpen.
        /// </summary>
        void startWord()
        {
            openWordApp();
        }


        /// <summary>
        /// Rebuilt by createDocXDocument on each export and disposed once the temp file is saved.
        /// </summary>
        public DocX reportDocument;


        /// <summary>
        /// The Word document opened from the temp file; null before the first export and after
        /// closeDocument or Dispose.
        /// </summary>
        Microsoft.Office.Interop.Word.Document Document;
    }
}
