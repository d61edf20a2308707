/*
 * Renders an Excel formula as a picture of a typeset equation. The formula is first turned into
 * linear-format equation text by MathViewInterop.EquationConverter.BuildEquationText, and the
 * EquationPart objects that call returns are disposed. A temporary textbox on the context cell's
 * worksheet then receives the text, and Excel equation commands convert it. The box is copied to
 * the clipboard as a picture, read back as a metafile, and deleted, and a clone of that metafile
 * is returned. Screen updating and events stay off for the whole sequence and are turned back on
 * in the finally block, even if a step throws.
 */
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.Parsers;
using JalbeVex.Common.Services;
using JalbeVex.Common.Services.Enums;
using static JalbeVex.Common.Utility;
using FormulaMath.Services;
using Microsoft.Office.Core;
using System;
using Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace FormulaMath.Math
{
    public static class EquationHelper
    {
        public static Image GetFormulaAsEquationImage(string FormulaText, Microsoft.Office.Interop.Excel.Range ContextCell,
            SettingsEnums.MathViewRangeStyles RangeStyle, string multiplicationChar,
            DecimalPlaceRules decimalPlaceRules)
        {
            Image img = null;
            List<EquationPart> RangesToDispose;
            List<string> Warnings = null;

            try
            {
                // With both off, adding and selecting the temporary shape is not redrawn on screen
                // and raises no workbook events.
                ExcelDnaHelper.Instance.ScreenUpdating_And_NoSetCursor = false;
                ExcelDnaHelper.Instance.EnableEvents = false;

                string ConvertedText = MathViewInterop.EquationConverter.BuildEquationText(JalbeVex.CommonForExcelAddins.Parsers.UnicodeMathEquationProcessor.Modes.LinearFormat,
                    FormulaEvaluation.ServiceLocator.GetHost(), FormulaText, ContextCell, RangeStyle, null, out RangesToDispose,
                    true, decimalPlaceRules, multiplicationChar, out Warnings);

                // The parts are only needed to build the text, so each is disposed and the list
                // cleared before drawing begins.
                foreach (EquationPart part in RangesToDispose)
                    part.Dispose();

                RangesToDispose.Clear();

                // The 1×1 box at (1,1) is only a starting size; AutoSize grows it to fit the
                // equation.
                float left = 1;
                float top = 1;
                // Select is required because the textbox is then taken from App.Selection, not
                // from the AddTextbox result.
                ContextCell.Worksheet.Shapes.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, left, top, 1, 1).Select();
                Microsoft.Office.Interop.Excel.TextBox textBox = (Microsoft.Office.Interop.Excel.TextBox)ExcelDnaHelper.Instance.App.Selection;

                textBox.AutoSize = true;
                ShapeRange shapeRange = textBox.ShapeRange;
                // The fill is visible but set to transparency 1, so the red colour does not show.
                shapeRange.Fill.Visible = MsoTriState.msoTrue;
                shapeRange.Fill.ForeColor.RGB = ColorTranslator.ToOle(Color.Red);
                shapeRange.Fill.Transparency = 1;
                shapeRange.Fill.Solid();
                // Selecting the text range places the caret in this box so that EquationInsertNew
                // acts on it.
                textBox.ShapeRange.TextFrame2.TextRange.Select();

                // Order matters: the equation is inserted, filled with the linear text, and then
                // switched to its professional layout.
                ExcelDnaHelper.Instance.ExecuteMso(JalbeVex.Common.Services.Enums.MsoNames.EquationInsertNew);
                textBox.ShapeRange.TextFrame2.TextRange.Text = ConvertedText;
                ExcelDnaHelper.Instance.ExecuteMso(MsoNames.EquationProfessional);

                // Sizing to the text after the conversion fits the box to the rendered equation; a
                // font size setting of zero or less keeps the existing size.
                textBox.ShapeRange.TextFrame2.AutoSize = MsoAutoSize.msoAutoSizeShapeToFitText;
                textBox.Border.LineStyle = 0;
                if (Settings.Instance.MathViewerFontSize > 0)
                    textBox.Font.Size = Settings.Instance.MathViewerFontSize;

                // Up to 10 attempts, pausing 20 ms after each failure (at most about 200 ms). If
                // every attempt throws, img stays null and the method returns null.
                bool retry = true;
                int retryLimit = 10;
                int i = 0;
                while (retry && i < retryLimit)
                {
                    retry = false;
                    i++;
                    try
                    {
                        textBox.CopyPicture(Microsoft.Office.Interop.Excel.XlPictureAppearance.xlPrinter,
                            Microsoft.Office.Interop.Excel.XlCopyPictureFormat.xlPicture);
                        // After a successful read the clipboard is emptied and closed.
                        Metafile metafile = ExcelSupport.ClipboardHelper.GetClipboardMetafile(new IntPtr(ExcelDnaHelper.Instance.App.Hwnd));
                        ExcelSupport.ClipboardHelper.EmptyClipboard();
                        ExcelSupport.ClipboardHelper.CloseClipboard();
                        img = metafile;
                    }
                    catch
                    {
                        retry = true;
                        System.Threading.Thread.Sleep(20);
                    }
                }

                // Deleting the box leaves only the clone below alive once the method returns.
                textBox.Delete();
                // The clipboard's metafile is released once the copy is made.
                using (img)
                    return (Image)img?.Clone();
            }
            finally
            {
                ExcelDnaHelper.Instance.EnableEvents = true;
                ExcelDnaHelper.Instance.ScreenUpdating_And_NoSetCursor = true;
            }
        }
    }
}
