/*
 * Integration tests for the Word Writer. Each test opens the form through Global.GetModellerForm,
 * adds cells from a small sheet to the DocumentationProject model, and works the form's controls.
 * It then checks the Word content it writes, the project XML after a save and a load, imported
 * images, or the value-cell editor. DocumentationProject.Instance is shared state: OpenWordWriter
 * asserts its model is empty when the form opens, and every test closes the form in finally. Pump
 * runs the fixture's queued macros so work triggered by a click or a selection change has finished
 * before the next step.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FormulaMath.Forms;
using FormulaMath.Forms.UserControls;
using FormulaMath.Forms.UserControls.Editors;
using FormulaMath.Models.Documentation;
using FormulaMath.Models.MathView;
using FormulaMath.Services;
using JalbeVex.Common.Services.Enums;
using JalbeVex.CommonForExcelAddins.Parsers;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace FormulaMath.Tests
{
    /// <summary>
    /// The Word Writer behind the licence gate: opened as OnButtonModeller_Click opens it, filled through "Add to model",
    /// and worked through its own controls, writing into the Word stand-in.
    /// </summary>
    [Collection("AddIn")]
    public class WordWriterTests
    {
        private readonly AddInFixture addIn;

        public WordWriterTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        [Fact]
        public void InsertingAFormulaCellAsAnEquationWritesItInATaggedContentControl()
        {
            Excel.Worksheet sheet = NewSheet();
            FormWordWriter form = OpenWordWriter(sheet, "B3");
            try
            {
                Word.Document document = form.WordWriter.WordApp.Documents.Add();
                ListView list = Find<ListView>(form, "objectListView1");
                // Pump lets the selection-change handling finish, so the Equation button acts on
                // the selected cell.
                list.Items[0].Selected = true;
                Pump();
                Find<Button>(form, "Equation").PerformClick();
                Pump();

                // Single holds because only B3 was added to the model.
                DocFormulaCell cell = (DocFormulaCell)DocumentationProject.Instance.Model.Items.Single();
                Word.ContentControl control = document.ContentControls.Cast<Word.ContentControl>().Single();
                // The tag joins the cell's Id, the insertion kind, "EQ", the Address range style
                // and the "{Formula}" template, separated by colons.
                Assert.Equal(cell.Id + ":Equation:EQ:Address:{Formula}", control.Tag);
                // Word's OMaths collection is 1-based.
                string equation = control.Range.OMaths[1].Range.Text;
                Assert.Contains("×", equation);
                // The expected text is built from the same Settings values the writer reads, so
                // the check still holds when those settings change.
                Assert.Equal(cell.GetFormulaAsLinearFormat(UnicodeMathEquationProcessor.Modes.LinearFormat, SettingsEnums.MathViewRangeStyles.Address,
                    MathViewerSettings.GetMultiplicationChar(Settings.Instance.Math_MultiplicationSymbol), "{Formula}", Settings.Instance.WordWriter_DecimalPlaceRules), equation);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void InsertRowPerCellFillsOneTableRowPerSelectedCell()
        {
            Excel.Worksheet sheet = NewSheet();
            FormWordWriter form = OpenWordWriter(sheet, "B1:B2");
            try
            {
                Word.Document document = form.WordWriter.WordApp.Documents.Add();
                // The document is made active so the table-row insert writes into it.
                form.WordWriter.SetActiveDocument(document);
                Word.Table table = document.Tables.Add(form.WordWriter.WordApp.Selection.Range, 1, 2);
                table.Rows[1].Cells[1].Select();
                foreach (ListViewItem item in Find<ListView>(form, "objectListView1").Items)
                    item.Selected = true;
                Pump();
                // There is one combo box per table column, and each chooses which cell field fills
                // that column.
                ComboBox[] columns = Find<Panel>(form, "panelTableContainer").Controls[0].Controls.OfType<ComboBox>().ToArray();
                columns[0].SelectedItem = "VariableName";
                columns[1].SelectedItem = "Value";
                // One row is written per selected cell, starting at the selected first row. With
                // B1:B2 selected, the expected rows are the labels from column A with their
                // values: Length|2 and Width|3.
                Find<Button>(form, "buttonInsertTableRow").PerformClick();

                Assert.Equal(new[] { "Length|2", "Width|3" }, table.Rows.Cast<Word.Row>().Select(row =>
                    string.Join("|", row.Cells.Cast<Word.Cell>().Select(cell => cell.Range.Text.TrimEnd('\r', '\a')))));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ProjectXmlSurvivesASaveAndALoad()
        {
            Excel.Worksheet sheet = NewSheet();
            FormWordWriter form = OpenWordWriter(sheet, "B1:B3");
            // A GUID file name keeps runs from colliding on the temp path.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fdp");
            try
            {
                DocumentationProject.Instance.FilePath = file;
                // The fields not set here stay null, as the assertion on layouts[1] checks.
                DocumentationProject.Instance.CellLayouts_Add(new ColumnOffsets("Name and unit") { VariableName = -1, Unit = 1, UnitIsFormat = true });
                // The XML is captured before saving, so the comparison after Load tests the full
                // round trip.
                string saved = DocumentationProject.Instance.ToXml().OuterXml;
                DocumentationProject.Instance.Save();
                DocumentationProject.Load(file);

                Assert.Equal(saved, DocumentationProject.Instance.ToXml().OuterXml);
                Assert.Contains("doc-formula-cell", saved);
                ColumnOffsets[] layouts = DocumentationProject.Instance.CellLayouts.ToArray();
                // After loading, the built-in layout comes first and the added one second.
                Assert.Equal(new[] { true, false }, layouts.Select(layout => layout.IsBuiltIn));
                Assert.Equal(new object[] { -1, null, 1, null, true }, new object[] { layouts[1].VariableName, layouts[1].Description, layouts[1].Unit, layouts[1].Comment, layouts[1].UnitIsFormat });
            }
            finally
            {
                form.Close();
                File.Delete(file);
            }
        }

        [Fact]
        public void ImportedImagesJoinTheModelAndKeepTheirPictureThroughASaveAndALoad()
        {
            Excel.Worksheet sheet = NewSheet();
            FormWordWriter form = OpenWordWriter(sheet, "B1");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fdp");
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            try
            {
                // The 4×3 size is checked later on the file-imported image.
                using (Bitmap bitmap = new Bitmap(4, 3))
                    bitmap.Save(png, ImageFormat.Png);
                // Loading through a MemoryStream leaves the PNG file unlocked, so finally can
                // delete it.
                System.Windows.Forms.Clipboard.SetImage(Image.FromStream(new MemoryStream(File.ReadAllBytes(png))));
                // Paste asks for a name, and OK accepts the proposed one.
                EquationTests.Dialog("Enter name", dialog => Find<Button>(dialog, "OK").PerformClick(), () => MenuItem(form, "pasteToolStripMenuItem").PerformClick());
                // The file dialog's first empty combo box is the file-name box: the path is typed
                // there, then Open is clicked.
                EquationTests.Dialog("Select an image file", dialog => { All(dialog).OfType<ComboBox>().First(box => box.Text == "").Text = png; Find<Button>(dialog, "Open").PerformClick(); },
                    () => MenuItem(form, "browseToolStripMenuItem").PerformClick());

                DocImageImported[] images = DocumentationProject.Instance.Model.ItemsByType<DocImageImported>().ToArray();
                // The images are expected in insertion order: clipboard first, then file.
                Assert.Equal(new[] { DocImageImported.SourceTypes.Clipboard, DocImageImported.SourceTypes.File }, images.Select(image => image.SourceType).ToArray());
                Assert.Equal(new Size(4, 3), images[1].Image.Size);
                DocumentationProject.Instance.FilePath = file;
                DocumentationProject.Instance.Save();
                DocumentationProject.Load(file);
                // Equal Base64 strings show the picture bytes survived the save and the load.
                Assert.Equal(images.Select(image => image.ImageBase64), DocumentationProject.Instance.Model.ItemsByType<DocImageImported>().Select(image => image.ImageBase64));
            }
            finally
            {
                form.Close();
                File.Delete(file);
                File.Delete(png);
            }
        }

        [Fact]
        public void ValueCellEditorKeepsTheChosenColumnSchemeOnTheCell()
        {
            Excel.Worksheet sheet = NewSheet();
            FormWordWriter form = OpenWordWriter(sheet, "B1");
            try
            {
                DocValueCell cell = (DocValueCell)DocumentationProject.Instance.Model.Items.Single();
                // Sorting by name makes the chosen scheme the same on every run.
                ColumnOffsets scheme = DocumentationManager.ColumnOffsetTemplates.OrderBy(offsets => offsets.Name).First();
                UcEditorValueCell editor = new UcEditorValueCell();
                string seen = "";
                // The handler reads the cell when the event fires, so the assertion proves the
                // cell is already updated before the event is raised.
                editor.OnColumnOffsetSchemeChanged += () => seen = cell.ExtraColumnInfoId;
                editor.Init(cell);
                ComboBox combo = Find<ComboBox>(editor, "comboBoxColumnOffsets");

                combo.SelectedItem = scheme;
                Assert.Equal(scheme.Id, seen);
                // Choosing the first entry is expected to clear the cell's scheme to null.
                combo.SelectedIndex = 0;
                Assert.Null(cell.ExtraColumnInfoId);
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>
        /// Reads a private field of UcWordWriter by name. If the field is missing, GetField returns
        /// null and the call throws.
        /// </summary>
        private static ToolStripMenuItem MenuItem(FormWordWriter form, string name) =>
            (ToolStripMenuItem)typeof(UcWordWriter).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.WordWriter);

        /// <summary>
        /// Labels in A, values in B1:B2 and their product in B3.
        /// </summary>
        private Excel.Worksheet NewSheet()
        {
            Excel.Worksheet sheet = (Excel.Worksheet)addIn.NewWorkbook().Worksheets[1];
            sheet.Range["A1"].Value2 = "Length";
            sheet.Range["B1"].Value2 = 2;
            sheet.Range["A2"].Value2 = "Width";
            sheet.Range["B2"].Value2 = 3;
            sheet.Range["A3"].Value2 = "Area";
            sheet.Range["B3"].Formula = "=B1*B2";
            return sheet;
        }

        /// <summary>
        /// Opens the Word Writer as its ribbon button does, then adds the cells with "Add to model".
        /// </summary>
        private FormWordWriter OpenWordWriter(Excel.Worksheet sheet, string cells)
        {
            FormWordWriter form = (FormWordWriter)Global.GetModellerForm();
            form.Show();
            Assert.Empty(DocumentationProject.Instance.Model.Items);
            sheet.Range[cells].Select();
            // Adds the current Excel selection to the model.
            form.WordWriter.AddExcelSelection();
            Pump();
            return form;
        }

        /// <summary>
        /// Matches on Name or Text and returns the first hit in depth-first order. It throws if
        /// nothing matches.
        /// </summary>
        private static T Find<T>(Control parent, string nameOrText) where T : Control =>
            All(parent).OfType<T>().First(control => control.Name == nameOrText || control.Text == nameOrText);

        /// <summary>
        /// Recursive depth-first walk that yields each control before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(All(control)));

        private void Pump() => addIn.RunMacros();
    }
}
