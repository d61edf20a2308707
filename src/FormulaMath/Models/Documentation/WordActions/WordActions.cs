/*
 * Writes spreadsheet cell content into the active Word document and keeps that content
 * refreshable. Value and formula cells become runs of normal, subscript or superscript text. These
 * runs are written at the selection, either inside a rich text content control or as an equation
 * wrapped in a group control. Each control's tag records the cell Id and option, so
 * RefreshValueCells and RefreshFormulaCells can find the controls later, parse the tag back and
 * rewrite them. Charts and pictures are embedded through a temporary image file, and tables arrive
 * as Word Open XML built with a scratch Excel worksheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FormattedText;
using JalbeVex.Common;
using JalbeVex.Common.Services.Enums;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.Parsers;
using FormulaEvaluation;
using FormulaMath.Models.MathView;
using Microsoft.Office.Interop.Word;
using OfficeDocuments;
using static JalbeVex.Common.Utility;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace FormulaMath.Models.Documentation.WordActions
{
    internal sealed class WordActions : DisposableEx
    {
        /// <summary>
        /// Fields parsed by position from a colon-separated content control tag; the refresh
        /// methods read back only Type, range style and formula text.
        /// </summary>
        private sealed class WordTagInfo
        {
            private string ownerId;

            private string id;

            private string type;

            private string detail;

            private string formulaText;

            private string rangeStyle;

            public string Id
            {
                set
                {
                    id = value;
                }
            }

            public string Type
            {
                get
                {
                    return type;
                }
                set
                {
                    type = value;
                }
            }

            public void SetOwnerId(string value)
            {
                ownerId = value;
            }

            public void SetDetail(string value)
            {
                detail = value;
            }

            public string GetFormulaText()
            {
                return formulaText;
            }

            public void SetFormulaText(string value)
            {
                formulaText = value;
            }

            public string GetRangeStyle()
            {
                return rangeStyle;
            }

            public void SetRangeStyle(string value)
            {
                rangeStyle = value;
            }
        }
        /// <summary>
        /// Asked before a content control's content changes; returning false cancels the change.
        /// </summary>
        public delegate bool ContentControlPredicate(ContentControl contentControl);

        /// <summary>
        /// Member names are written into content control tags and parsed back with Enum.Parse, so
        /// renaming a member breaks refresh of tags already stored in documents.
        /// </summary>
        public enum ValueCellOptions
        {
            Description,
            VariableName,
            Unit,
            Comment,
            Text,
            Value
        }

        /// <summary>
        /// Equation forces the equation path in InsertFormulaCell, and Plot makes BuildFormulaRuns
        /// throw NotSupportedException; the names are stored in tags like ValueCellOptions.
        /// </summary>
        public enum FormulaCellOptions
        {
            Description,
            VariableName,
            Unit,
            Comment,
            Text,
            Value,
            Formula,
            Equation,
            Plot
        }

        protected Word.Application wordApplication;

        /// <summary>
        /// Scratch workbook owned by this instance, created in the constructor and closed without
        /// saving on disposal; its first sheet is passed to table export.
        /// </summary>
        private Excel.Workbook _tempWorkbook;

        private Excel.Worksheet tempWorksheet;

        /// <summary>
        /// True only while an Insert method runs, so the before-update handler does not cancel this
        /// class's own writes.
        /// </summary>
        private bool isInserting;

        /// <summary>
        /// Optional; while it is null, no content update is cancelled.
        /// </summary>
        public ContentControlPredicate CanUpdateContentControl;

        /// <summary>
        /// Lazy cache of content controls from all open documents, keyed by full tag. Controls
        /// added after the cache is built stay invisible to refresh until
        /// ResetContentControlsByTagName clears it.
        /// </summary>
        private Dictionary<string, List<ContentControl>> contentControlsByTag;

        public WordActions(Word.Application application)
        {
            wordApplication = application;
            // The Guid gives each instance its own workbook name.
            _tempWorkbook = ExcelDnaHelper.Instance.CreateTempWorkbook($"FormulaMath.WordActions{Guid.NewGuid()}");
            tempWorksheet = _tempWorkbook.Worksheets[1] as Excel.Worksheet;
        }

        public override void DisposeManagedResources()
        {
            tempWorksheet = null;
            // The scratch workbook is discarded without saving its changes.
            _tempWorkbook.Close(false);
            _tempWorkbook = null;
        }

        public override void DisposeNativeResources()
        {
        }

        /// <summary>
        /// Leaves cancel untouched during inserts, when no predicate is set, or when the control's
        /// contents are locked; otherwise it cancels whenever the predicate returns false.
        /// </summary>
        private void OnContentControlBeforeContentUpdate(ContentControl contentControl, ref bool cancel)
        {
            if (!isInserting && CanUpdateContentControl != null && !contentControl.LockContents)
            {
                cancel = !CanUpdateContentControl(contentControl);
            }
        }

        /// <summary>
        /// Null values and values with empty text become a single space, so the written range is
        /// never empty; for example, null gives one normal run " " and 3.5 gives "3.5".
        /// </summary>
        internal static RunSequence CreateTextSequence(object value)
        {
            string strText = " ";
            if (value != null)
            {
                string text = value.ToString();
                if (!string.IsNullOrEmpty(text))
                {
                    strText = text;
                }
            }
            return new RunSequence(strText, TextRun.ScriptStyle.Normal);
        }

        /// <summary>
        /// Reads the cell at the given column offset on the same row and splits its text into runs
        /// wherever the script style changes. A null offset, or an offset landing left of column 1,
        /// returns one empty normal run; for example, column 2 with offset -2 gives 0.
        /// </summary>
        private static RunSequence ReadCellRuns(BaseDocCell docCell, int? columnOffset)
        {
            if (columnOffset.HasValue && docCell.UnderlyingCell.Column + columnOffset.Value >= 1)
            {
                Excel.Range range = docCell.UnderlyingCell.Offset[0, columnOffset];
                RunSequence runs = new RunSequence();
                // Undefined matches no real style, so the first character always opens a new run
                // and currentRun is set before any append.
                TextRun.ScriptStyle previousStyle = TextRun.ScriptStyle.Undefined;
                TextRun currentRun = null;
                // Only string values are read character by character; numbers and other values
                // become a single normal run of their ToString text.
                if (range.Value is string)
                {
                    for (int i = 1; i <= range.Characters.Count; i++)
                    {
                        Excel.Characters characters = range.Characters[i, 1];
                        TextRun.ScriptStyle charStyle = TextRun.ScriptStyle.Normal;
                        // When a character reports both flags, subscript wins.
                        if ((bool)characters.Font.Subscript)
                        {
                            charStyle = TextRun.ScriptStyle.Subscript;
                        }
                        else if ((bool)characters.Font.Superscript)
                        {
                            charStyle = TextRun.ScriptStyle.Superscript;
                        }
                        // Example: "H2O" with the 2 subscripted gives the runs H (Normal), 2
                        // (Subscript), O (Normal).
                        if (charStyle != previousStyle)
                        {
                            previousStyle = charStyle;
                            currentRun = new TextRun(characters.Text, charStyle);
                            runs.Runs().Add(currentRun);
                        }
                        else
                        {
                            currentRun.Text += characters.Text;
                        }
                    }
                }
                else
                {
                    currentRun = new TextRun(range.Value?.ToString(), TextRun.ScriptStyle.Normal);
                    runs.Runs().Add(currentRun);
                }
                // An empty string cell yields no characters and so no runs; a space run is added
                // so callers always get at least one run.
                if (runs.Runs().Count == 0)
                {
                    runs.Runs().Add(new TextRun(" ", TextRun.ScriptStyle.Normal));
                }
                // A null ToString result, or an empty first run, is replaced by a space.
                if (string.IsNullOrEmpty(runs.Runs()[0].Text))
                {
                    runs.Runs()[0].Text = " ";
                }
                return runs;
            }
            return new RunSequence("", TextRun.ScriptStyle.Normal);
        }

        /// <summary>
        /// Sets the whole text in one assignment, then walks the runs by cumulative length to set
        /// each slice's font. This relies on range.Start staying put after the text change.
        /// </summary>
        private void WriteRuns(Word.Range range, RunSequence runs)
        {
            StringBuilder stringBuilder = new StringBuilder(100);
            foreach (TextRun item in runs.Runs())
            {
                stringBuilder.Append(item.Text);
            }
            range.Text = stringBuilder.ToString();
            int position = range.Start;
            foreach (TextRun run in runs.Runs())
            {
                // Example: a start of 10 with runs H, 2, O formats 10–11, 11–12 and 12–13 as
                // normal, subscript and normal.
                int runEnd = position + run.Text.Length;
                Document document = range.Document;
                object start = position;
                object end = runEnd;
                Font font = document.Range(ref start, ref end).Font;
                position = runEnd;
                if (run.Style() == TextRun.ScriptStyle.Subscript)
                {
                    font.Subscript = 1;
                }
                else if (run.Style() == TextRun.ScriptStyle.Superscript)
                {
                    font.Superscript = 1;
                }
                else
                {
                    // Normal runs clear both flags so neither script flag stays on from the
                    // range's earlier formatting.
                    font.Subscript = 0;
                    font.Superscript = 0;
                }
            }
            // Leaves a collapsed selection one character past the written text.
            wordApplication.Selection.Start = position + 1;
            wordApplication.Selection.End = wordApplication.Selection.Start;
        }

        /// <summary>
        /// Returns false instead of throwing on any failure. Plain mode puts a rich text control
        /// tagged Id:option at the selection. Equation mode writes the runs at the selection, turns
        /// that range into an equation, and wraps it in a group control tagged Id:option:EQ.
        /// </summary>
        public bool InsertValueCell(DocValueCell valueCell, ValueCellOptions option, bool asEquation)
        {
            try
            {
                // Set before any document change so the before-update handler lets these writes
                // through; the finally block clears it on every path.
                isInserting = true;
                if (!asEquation)
                {
                    ContentControl contentControl = wordApplication.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlRichText);
                    contentControl.Tag = $"{valueCell.Id}:{option}";
                    contentControl.Title = $"ValueCell_{option}";
                    contentControl.LockContents = false;
                    WriteRuns(contentControl.Range, BuildValueRuns(valueCell, option));
                }
                else
                {
                    Word.Range range = wordApplication.Selection.Range;
                    WriteRuns(range, BuildValueRuns(valueCell, option));
                    // OMaths.Add gives back the equation's range, which is selected so the new
                    // group control wraps it.
                    range = wordApplication.Selection.OMaths.Add(range);
                    range.Select();
                    ContentControl contentControl = wordApplication.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlGroup);
                    contentControl.Tag = $"{valueCell.Id}:{option}:EQ";
                    contentControl.Title = $"ValueCell_{option}";
                    // Moves the insertion point past the group control.
                    wordApplication.Selection.Start = contentControl.Range.End + 1;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                isInserting = false;
            }
        }

        /// <summary>
        /// Text reads the cell itself at offset 0 with its script formatting, and Value uses the
        /// raw value's text. The other options read the neighbouring column whose offset is stored
        /// in ExtraColumnInfo.
        /// </summary>
        internal static RunSequence BuildValueRuns(DocValueCell valueCell, ValueCellOptions option)
        {
            if (option == ValueCellOptions.Text)
            {
                return ReadCellRuns(valueCell, 0);
            }
            if (option == ValueCellOptions.Value)
            {
                return CreateTextSequence(valueCell.UnderlyingCell.Value);
            }
            if (option == ValueCellOptions.Description)
            {
                return ReadCellRuns(valueCell, valueCell.ExtraColumnInfo.Description);
            }
            if (option == ValueCellOptions.Unit)
            {
                return ReadCellRuns(valueCell, valueCell.ExtraColumnInfo.Unit);
            }
            if (option == ValueCellOptions.VariableName)
            {
                return ReadCellRuns(valueCell, valueCell.ExtraColumnInfo.VariableName);
            }
            if (option == ValueCellOptions.Comment)
            {
                return ReadCellRuns(valueCell, valueCell.ExtraColumnInfo.Comment);
            }
            throw new ArgumentOutOfRangeException(nameof(option));
        }

        /// <summary>
        /// Equation output uses the caller's range style and formula text and stores both in the
        /// tag for refresh; plain output always uses the Address range style. Returns false on any
        /// failure, including the NotSupportedException that Plot raises.
        /// </summary>
        public bool InsertFormulaCell(UnicodeMathEquationProcessor.Modes mode, DocFormulaCell formulaCell, FormulaCellOptions option, bool asEquation, SettingsEnums.MathViewRangeStyles rangeStyle, string formulaText, DecimalPlaceRules decimalPlaceRules, bool addContentControl)
        {
            try
            {
                isInserting = true;
                // An Equation option always takes the equation path, whatever asEquation was.
                if (option == FormulaCellOptions.Equation)
                {
                    asEquation = true;
                }
                if (!asEquation)
                {
                    Word.Range range = wordApplication.Selection.Range;
                    if (addContentControl)
                    {
                        ContentControl contentControl = wordApplication.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlRichText);
                        contentControl.Tag = $"{formulaCell.Id}:{option}";
                        contentControl.Title = $"FormulaCell_{option}";
                        contentControl.LockContents = false;
                        range = contentControl.Range;
                        WriteRuns(range, BuildFormulaRuns(mode, formulaCell, option, SettingsEnums.MathViewRangeStyles.Address, formulaText, decimalPlaceRules));
                        wordApplication.Selection.Start = contentControl.Range.End + 1;
                    }
                    else
                    {
                        // Without a content control nothing carries a tag, so refresh cannot find
                        // this text later.
                        WriteRuns(range, BuildFormulaRuns(mode, formulaCell, option, SettingsEnums.MathViewRangeStyles.Address, formulaText, decimalPlaceRules));
                        wordApplication.Selection.Start = range.End + 1;
                    }
                }
                else
                {
                    Word.Range equationRange = wordApplication.Selection.Range;
                    RunSequence runs = BuildFormulaRuns(mode, formulaCell, option, rangeStyle, formulaText, decimalPlaceRules);
                    WriteRuns(equationRange, runs);
                    equationRange = wordApplication.Selection.OMaths.Add(equationRange);
                    equationRange.Select();
                    // BuildUp turns the written linear-format text into a built-up equation.
                    equationRange.OMaths.BuildUp();
                    int end = equationRange.End;
                    if (addContentControl)
                    {
                        ContentControl contentControl = wordApplication.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlGroup);
                        // Colons in the formula text are escaped as <colon> so they add no fields
                        // when ParseTag splits the tag on ':'; ParseTag turns them back into
                        // colons.
                        contentControl.Tag = $"{formulaCell.Id}:{option}:EQ:{rangeStyle}:{formulaText.Replace(":", "<colon>")}";
                        contentControl.Title = $"FormulaCell_{option}";
                        contentControl.LockContentControl = false;
                        // The control's range can end beyond the equation, so the later of the two
                        // ends is used.
                        end = System.Math.Max(end, contentControl.Range.End);
                    }
                    wordApplication.Selection.Start = end + 1;
                    string text = $"{formulaCell.Id}_{option}_EQ_{rangeStyle}_{formulaText.Replace(":", "_colon_")}";
                    text = formulaCell.Id.Replace(":", "_");
                    object bookmarkRange = equationRange;
                    // Bookmarks the equation range under a name taken from the cell Id, with its
                    // colons turned into underscores.
                    wordApplication.ActiveDocument.Bookmarks.Add(text, ref bookmarkRange);
                    // The final selection start is one past the equation range, and the paragraph
                    // there is left-aligned.
                    wordApplication.Selection.Start = equationRange.End + 1;
                    wordApplication.Selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                isInserting = false;
            }
        }

        /// <summary>
        /// Adds an unlocked picture control tagged with the chart Id (an empty tag when the Id is
        /// null), renders the chart to a temp file, and embeds the picture. The temp file is
        /// deleted on every path and a failed delete is ignored; any other failure returns false.
        /// </summary>
        public bool InsertChart(DocChart docChart)
        {
            try
            {
                isInserting = true;
                ContentControl contentControl = wordApplication.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlPicture);
                contentControl.Tag = docChart.Id ?? "";
                contentControl.Title = "Chart";
                contentControl.LockContents = false;
                string tempFileName = Path.GetTempFileName();
                try
                {
                    docChart.ToImage().Save(tempFileName);
                    // The picture is embedded rather than linked, so it survives the temp file's
                    // deletion.
                    object linkToFile = false;
                    object saveWithDocument = true;
                    object missing = Type.Missing;
                    contentControl.Range.InlineShapes.AddPicture(tempFileName, ref linkToFile, ref saveWithDocument, ref missing);
                    return true;
                }
                finally
                {
                    try
                    {
                        File.Delete(tempFileName);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                isInserting = false;
            }
        }

        /// <summary>
        /// Same flow as InsertChart, using the picture's rendered image and the title Picture.
        /// </summary>
        public bool InsertPicture(DocPicture docPicture)
        {
            try
            {
                isInserting = true;
                ContentControl contentControl = wordApplication.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlPicture);
                contentControl.Tag = docPicture.Id ?? "";
                contentControl.Title = "Picture";
                contentControl.LockContents = false;
                string tempFileName = Path.GetTempFileName();
                try
                {
                    docPicture.ToImage().Save(tempFileName);
                    object linkToFile = false;
                    object saveWithDocument = true;
                    object missing = Type.Missing;
                    contentControl.Range.InlineShapes.AddPicture(tempFileName, ref linkToFile, ref saveWithDocument, ref missing);
                    return true;
                }
                finally
                {
                    try
                    {
                        File.Delete(tempFileName);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                isInserting = false;
            }
        }

        /// <summary>
        /// Same flow as InsertPicture, saving the image already held by the object instead of
        /// rendering one.
        /// </summary>
        public bool InsertImportedImage(DocImageImported docImageImported)
        {
            try
            {
                isInserting = true;
                ContentControl contentControl = wordApplication.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlPicture);
                contentControl.Tag = docImageImported.Id ?? "";
                contentControl.Title = "Picture";
                contentControl.LockContents = false;
                string tempFileName = Path.GetTempFileName();
                try
                {
                    docImageImported.Image.Save(tempFileName);
                    object linkToFile = false;
                    object saveWithDocument = true;
                    object missing = Type.Missing;
                    contentControl.Range.InlineShapes.AddPicture(tempFileName, ref linkToFile, ref saveWithDocument, ref missing);
                    return true;
                }
                finally
                {
                    try
                    {
                        File.Delete(tempFileName);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                isInserting = false;
            }
        }

        /// <summary>
        /// Maps each option to runs. Text and the extra-column options keep per-character script
        /// styles from the sheet, while Value, Formula and Equation produce one normal run.
        /// </summary>
        internal static RunSequence BuildFormulaRuns(UnicodeMathEquationProcessor.Modes mode, DocFormulaCell formulaCell, FormulaCellOptions option, SettingsEnums.MathViewRangeStyles rangeStyle, string formulaText, DecimalPlaceRules decimalPlaceRules)
        {
            if (option == FormulaCellOptions.Text)
            {
                return ReadCellRuns(formulaCell, 0);
            }
            if (option == FormulaCellOptions.Value)
            {
                // The value is formatted by the decimal place rules before it becomes text.
                return CreateTextSequence(Utility.FormatWithDecimalPlaces(formulaCell.UnderlyingCell.Value, decimalPlaceRules));
            }
            if (option == FormulaCellOptions.Formula)
            {
                // Uses the cell's formula string as written, not its result.
                return CreateTextSequence(formulaCell.UnderlyingCell.Formula);
            }
            if (option == FormulaCellOptions.Equation)
            {
                // The equation text is linear format, built from the chosen range style, the
                // multiplication symbol from settings, and the given formula text.
                return new RunSequence(formulaCell.GetFormulaAsLinearFormat(mode, rangeStyle, MathViewerSettings.GetMultiplicationChar(Services.Settings.Instance.Math_MultiplicationSymbol), formulaText, decimalPlaceRules), TextRun.ScriptStyle.Normal);
            }
            if (option == FormulaCellOptions.Plot)
            {
                throw new NotSupportedException();
            }
            if (option == FormulaCellOptions.Description)
            {
                return ReadCellRuns(formulaCell, formulaCell.ExtraColumnInfo.Description);
            }
            if (option == FormulaCellOptions.Unit)
            {
                return ReadCellRuns(formulaCell, formulaCell.ExtraColumnInfo.Unit);
            }
            if (option == FormulaCellOptions.VariableName)
            {
                return ReadCellRuns(formulaCell, formulaCell.ExtraColumnInfo.VariableName);
            }
            if (option == FormulaCellOptions.Comment)
            {
                return ReadCellRuns(formulaCell, formulaCell.ExtraColumnInfo.Comment);
            }
            throw new ArgumentOutOfRangeException(nameof(option));
        }

        /// <summary>
        /// Converts every equation in the range to built-up form.
        /// </summary>
        private void BuildUpEquations(Word.Range range)
        {
            foreach (OMath oMath in range.OMaths)
            {
                oMath.BuildUp();
            }
        }

        /// <summary>
        /// Inserts the table's Word Open XML at the selection, moves to the next table, and treats
        /// its first table as the one just inserted. Equations inside its content controls are
        /// collected before BuildUp and passed to AddContentControlsForMath afterwards. Errors are
        /// logged and not rethrown, and this method does not set isInserting.
        /// </summary>
        public void InsertTable(UnicodeMathEquationProcessor.Modes mode, DocCustomTable docCustomTable, string formulaText)
        {
            try
            {
                string wordOpenXml = docCustomTable.ToWordOpenXml(mode, tempWorksheet, formulaText);
                wordApplication.Selection.Range.InsertXML(wordOpenXml);
                wordApplication.Selection.GoToNext(WdGoToItem.wdGoToTable);
                Word.Table table = wordApplication.Selection.Range.Tables[1];
                Dictionary<string, OMath> omaths = OfficeHelper.CollectMathInContentControls(table.Range);
                BuildUpEquations(table.Range);
                OfficeHelper.AddContentControlsForMath(wordApplication.ActiveDocument, omaths);
                return;
            }
            catch (Exception ex)
            {
                ServiceLocator.GetLogger()?.LogError(ex);
            }
        }

        public void RefreshValueCells(DocValueCell valueCell)
        {
            // Uses the tag cache, so controls added since the cache was built are not refreshed
            // until it is reset.
            List<ContentControl> list = GetContentControls(valueCell);
            foreach (ContentControl item in list)
            {
                WordTagInfo tagInfo = ParseTag(item);
                // Enum.Parse throws when the tag's Type field does not name a ValueCellOptions
                // member, and nothing here catches it.
                ValueCellOptions valueCellOptions = (ValueCellOptions)Enum.Parse(typeof(ValueCellOptions), tagInfo.Type);
                // Contents are unlocked only for the write, and the control's earlier lock state
                // is put back afterwards.
                bool lockContents = item.LockContents;
                item.LockContents = false;
                WriteRuns(item.Range, BuildValueRuns(valueCell, valueCellOptions));
                item.LockContents = lockContents;
            }
        }

        /// <summary>
        /// Splits on ':' and assigns fields by position: owner id, Id, Type, detail, range style,
        /// then formula text; missing positions become null. Type, the third field, is what the
        /// refresh methods parse as the option name.
        /// </summary>
        private static WordTagInfo ParseTag(ContentControl contentControl)
        {
            string[] parts = contentControl.Tag.Split(':');
            WordTagInfo tagInfo = new WordTagInfo();
            tagInfo.SetOwnerId(parts[0]);
            tagInfo.Id = ((parts.Length >= 2) ? parts[1] : null);
            tagInfo.Type = ((parts.Length >= 3) ? parts[2] : null);
            tagInfo.SetDetail((parts.Length >= 4) ? parts[3] : null);
            tagInfo.SetRangeStyle((parts.Length >= 5) ? parts[4] : null);
            // Restores the colons that InsertFormulaCell escaped as <colon>.
            tagInfo.SetFormulaText((parts.Length >= 6) ? parts[5].Replace("<colon>", ":") : null);
            return tagInfo;
        }

        /// <summary>
        /// Same loop as RefreshValueCells, but it also takes the range style and formula text from
        /// the tag, so equations are rebuilt the way they were inserted.
        /// </summary>
        public void RefreshFormulaCells(UnicodeMathEquationProcessor.Modes mode, DocFormulaCell formulaCell, DecimalPlaceRules decimalPlaceRules)
        {
            List<ContentControl> list = GetContentControls(formulaCell);
            foreach (ContentControl item in list)
            {
                WordTagInfo tagInfo = ParseTag(item);
                FormulaCellOptions formulaCellOptions = (FormulaCellOptions)Enum.Parse(typeof(FormulaCellOptions), tagInfo.Type);
                // Tags without a range style field fall back to Address, which is what plain
                // inserts use.
                SettingsEnums.MathViewRangeStyles rangeStyle = (string.IsNullOrWhiteSpace(tagInfo.GetRangeStyle()) ? SettingsEnums.MathViewRangeStyles.Address : ((SettingsEnums.MathViewRangeStyles)Enum.Parse(typeof(SettingsEnums.MathViewRangeStyles), tagInfo.GetRangeStyle())));
                bool lockContents = item.LockContents;
                item.LockContents = false;
                WriteRuns(item.Range, BuildFormulaRuns(mode, formulaCell, formulaCellOptions, rangeStyle, tagInfo.GetFormulaText(), decimalPlaceRules));
                item.LockContents = lockContents;
            }
        }

        /// <summary>
        /// Built once by scanning every content control in every open document; controls sharing a
        /// tag end up in one list.
        /// </summary>
        private Dictionary<string, List<ContentControl>> GetContentControlsByTagName()
        {
            if (contentControlsByTag == null)
            {
                contentControlsByTag = new Dictionary<string, List<ContentControl>>();
                foreach (Word.Document item in wordApplication.Documents)
                {
                    foreach (ContentControl contentControl in item.ContentControls)
                    {
                        string key = contentControl.Tag.ToString();
                        if (!contentControlsByTag.ContainsKey(key))
                        {
                            contentControlsByTag.Add(key, new List<ContentControl>());
                        }
                        contentControlsByTag[key].Add(contentControl);
                    }
                }
            }
            return contentControlsByTag;
        }

        public void ResetContentControlsByTagName()
        {
            contentControlsByTag = null;
        }

        /// <summary>
        /// Collects the controls under every cached tag that starts with the object's Id, so all
        /// options and the equation variant of one cell come back together.
        /// </summary>
        private List<ContentControl> GetContentControls(BaseDocObject docObject)
        {
            List<ContentControl> list = new List<ContentControl>();
            foreach (string key in GetContentControlsByTagName().Keys)
            {
                if (!key.StartsWith(docObject.Id))
                {
                    continue;
                }
                foreach (ContentControl item in GetContentControlsByTagName()[key])
                {
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
