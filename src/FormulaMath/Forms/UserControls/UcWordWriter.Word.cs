using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FormulaEvaluation;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace FormulaMath.Forms.UserControls
{
    /// <summary>
    /// The Word side of the Word Writer: starting or attaching to Word, its events, and releasing it.
    /// </summary>
    public partial class UcWordWriter
    {
        private void Word_Start()
        {
            try
            {
                wordApplication = (Word.Application)Marshal.GetActiveObject("Word.Application");
            }
            catch
            {
                wordApplication = new Word.Application { Visible = true };
            }
            wordApplication.WindowSelectionChange += WordSelection_Changed;
            wordApplication.WindowActivate += PollingWordActivated_Activated;
            wordApplication.WindowActivate += Poll_Activated;
            wordApplication.DocumentBeforeClose += WordApp_DocumentBeforeClose;
            wordApplication.DocumentOpen += WordDocument_Changed;
            wordApplication.NewDocument += WordDocument_Changed;
            CurrentWordOpenedDocumentsCount = wordApplication.Documents.Count;
            Word_Started();
        }

        /// <summary>
        /// Lets go of Word (which stays open for the user), the target document and the Word actions with their
        /// temporary workbook.
        /// </summary>
        private void KillWordObjects()
        {
            var application = wordApplication;
            var actions = wordActions;
            wordApplication = null;
            wordDocument = null;
            wordActions = null;
            try
            {
                actions?.Dispose();
                if (application == null)
                    return;
                application.WindowSelectionChange -= WordSelection_Changed;
                application.WindowActivate -= PollingWordActivated_Activated;
                application.WindowActivate -= Poll_Activated;
                application.DocumentBeforeClose -= WordApp_DocumentBeforeClose;
                application.DocumentOpen -= WordDocument_Changed;
                application.NewDocument -= WordDocument_Changed;
                if (Marshal.IsComObject(application))
                    Marshal.ReleaseComObject(application);
            }
            catch (Exception ex) { ServiceLocator.GetLogger()?.LogErrorSilent(ex); }
        }

        /// <summary>
        /// Puts a table of one row and the given number of columns at the Word selection and places the cursor in its
        /// first cell, ready for "Insert row per cell".
        /// </summary>
        private void SplitButton_ChooseColumnCount(int columns)
        {
            try
            {
                var table = WordApp.ActiveDocument.Tables.Add(WordApp.Selection.Range, 1, columns);
                table.Rows[1].Cells[1].Select();
                WordSelection_Changed(WordApp.Selection);
            }
            catch (Exception ex) { ServiceLocator.GetLogger()?.LogError(ex); }
        }

        /// <summary>
        /// "Add to model": adds what is selected in Excel: the used cells of a range, the chart of a chart area, a
        /// chart or a picture.
        /// </summary>
        internal void AddExcelSelection()
        {
            try
            {
                var selection = ExcelDnaHelper.Instance.App.Selection;
                switch (ExcelDnaHelper.Instance.SelectionInfo.ReferenceTypeName(selection))
                {
                    case nameof(Excel.Range):
                        var range = (Excel.Range)selection;
                        var usedCells = ExcelDnaHelper.Instance.App.Intersect((range.Worksheet as Excel._Worksheet).UsedRange, range);
                        if (usedCells != null)
                            Add(usedCells.Cells.Cast<object>().ToList());
                        break;
                    case nameof(Excel.ChartArea):
                        Add(new List<object> { ((Excel.ChartArea)selection).Parent });
                        break;
                    case nameof(Excel.Chart):
                    case nameof(Excel.Picture):
                        Add(new List<object> { selection });
                        break;
                }
            }
            catch (Exception ex) { ServiceLocator.GetLogger()?.LogError(ex); }
        }
    }
}
