/*
 * Builds a calculation report from the formula cells of the worksheet that was active when the
 * form was created. It shows the report as HTML in a browser control and rebuilds it when a check
 * box changes or Refresh is pressed. BuildSection walks the sheet's used range and gathers each
 * formula's symbolic and value equations, together with the constant cells those formulas refer
 * to. ShowReport renders that section in Ascii mode through HtmlReportWriter. Export rebuilds it
 * in LinearFormat mode for FormulaReportExporter and then calls the chosen save method. Preview
 * links with the cell scheme are caught and select the cell in Excel instead of navigating.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using DocumentExport;
using ExcelAddinHelpers;
using ExportModels;
using FormulaEvaluation;
using FormulaMath.Models.Documentation;
using FormulaMath.Models.MathView;
using FormulaMath.Services;
using JalbeVex.Common.Services.Enums;
using JalbeVex.CommonForExcelAddins.Parsers;
using MathViewInterop;
using Excel = Microsoft.Office.Interop.Excel;
using static JalbeVex.Common.Utility;

namespace FormulaMath.Forms
{
    /// <summary>
    /// Calculation Sheet: the active sheet's inputs and formulas as a report, previewed as HTML and exported through Word.
    /// </summary>
    internal sealed class FormDocumentor : Form
    {
        private readonly WebBrowser browser = new WebBrowser { Name = "browserReport", Dock = DockStyle.Fill };

        private readonly CheckBox checkTitles = new CheckBox { Name = "checkTitles", Text = "Titles", Checked = true, AutoSize = true };

        private readonly CheckBox checkAddresses = new CheckBox { Name = "checkAddresses", Text = "Cell addresses", Checked = Settings.Instance.WordWriter_ShowCellAddresses, AutoSize = true };

        private readonly CheckBox checkValues = new CheckBox { Name = "checkValues", Text = "Formulas with values", Checked = Settings.Instance.WordWriter_ShowFormulaWithValues, AutoSize = true };

        /// <summary>
        /// Captured once at construction, so changing the active sheet in Excel later does not
        /// change which sheet the report describes.
        /// </summary>
        private readonly Excel.Worksheet sheet = ServiceLocator.GetHost().GetActiveWorksheet();

        public FormDocumentor()
        {
            Name = "FormDocumentor";
            Text = "Calculation Sheet";
            Width = 900;
            Height = 700;
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.AddRange(new Control[] { checkTitles, checkAddresses, checkValues,
                Button("buttonRefresh", "Refresh", ShowReport),
                Button("buttonDocx", "Save as Word...", () => Export(exporter => exporter.SaveAsDocx())),
                Button("buttonPdf", "Save as PDF...", () => Export(exporter => exporter.SaveAsPdf())),
                Button("buttonHtml", "Save as HTML...", () => Export(exporter => exporter.SaveAsHtml())) });
            checkTitles.CheckedChanged += (sender, e) => ShowReport();
            // The address and value options are written to the settings as they change, so later
            // reports and exports use them too. Titles is not stored.
            checkAddresses.CheckedChanged += (sender, e) => { Settings.Instance.WordWriter_ShowCellAddresses = checkAddresses.Checked; ShowReport(); };
            checkValues.CheckedChanged += (sender, e) => { Settings.Instance.WordWriter_ShowFormulaWithValues = checkValues.Checked; ShowReport(); };
            browser.Navigating += Browser_Navigating;
            Controls.Add(browser);
            Controls.Add(bar);
            FormPlacement.CenterOnScreen(this);
            FormPlacement.SetOwner(this, ServiceLocator.GetHost().AppHwnd);
            ShowReport();
        }

        private static Button Button(string name, string text, Action action)
        {
            Button button = new Button { Name = name, Text = text, AutoSize = true };
            button.Click += (sender, e) => action();
            return button;
        }

        private void ShowReport()
        {
            try
            {
                using (HtmlReportWriter writer = new HtmlReportWriter(true, true))
                {
                    // Only the HTML preview receives the Titles choice; the exports take no such
                    // option.
                    browser.DocumentText = writer.BuildHtml(BuildSection(sheet, UnicodeMathEquationProcessor.Modes.Ascii), checkTitles.Checked);
                }
            }
            catch (Exception exception)
            {
                // Errors are only logged, and the preview keeps its previous content because
                // DocumentText is not assigned.
                ServiceLocator.GetLogger()?.LogError(exception);
            }
        }

        private void Export(Func<FormulaReportExporter, string> save)
        {
            try
            {
                // The exporter is disposed right after the save delegate returns, so the save must
                // finish inside this block. The string the save returns is not used.
                using (FormulaReportExporter exporter = new FormulaReportExporter(Settings.Instance.WordWriter_AutoConvertSubSuperScripts, false))
                {
                    exporter.WriteFormulaReport(BuildSection(sheet, UnicodeMathEquationProcessor.Modes.LinearFormat), 1);
                    save(exporter);
                }
            }
            catch (Exception exception)
            {
                ServiceLocator.GetLogger()?.LogError(exception);
            }
        }

        /// <summary>
        /// The preview's cell links select the cell.
        /// </summary>
        private void Browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (e.Url.Scheme != "cell")
            {
                return;
            }
            // Cancelling stops the browser from trying to load the link as a page.
            e.Cancel = true;
            // Substring(5) drops the five characters of "cell:", and the unescaped rest is passed
            // to Range; for example, cell:Sheet1%21B3 becomes Sheet1!B3. The sheet is activated
            // first because Select only works on the active sheet.
            Excel.Range cell = ServiceLocator.GetHost().App.Range[Uri.UnescapeDataString(e.Url.OriginalString.Substring(5))];
            cell.Worksheet.Activate();
            cell.Select();
        }

        /// <summary>
        /// One section for the sheet with one group: the constant cells the formulas refer to as inputs, and the formula
        /// cells as links, each with the description and comment of the standard column scheme. A sheet without formulas
        /// gives an empty section.
        /// </summary>
        internal static ExportSection BuildSection(Excel.Worksheet sheet, UnicodeMathEquationProcessor.Modes mode)
        {
            ExportSection section = new ExportSection();
            ParameterGroup group = new ParameterGroup();
            DecimalPlaceRules rules = Settings.Instance.WordWriter_DecimalPlaceRules;
            string multiplication = MathViewerSettings.CurrentMultiplcationChar;
            // Holds the external addresses of inputs already listed, so a constant used by several
            // formulas appears once.
            HashSet<string> inputs = new HashSet<string>();
            ColumnOffsets scheme = ColumnOffsets.Default();
            foreach (Excel.Range cell in sheet.UsedRange.Cells)
            {
                // Constants and empty cells are skipped here; they appear only as inputs of some
                // formula.
                if (cell.GetFormulaKind() != RangeExtensions.FormulaKind.Formula)
                {
                    continue;
                }
                string formula = cell.FormulaLocal.ToString();
                // The unit is read from the cell one column to the right. Description and comment
                // come from the offset columns of the default scheme.
                ExcelCellInfo info = new ExcelCellInfo { Name = EquationConverter.GetRangeText(cell, SettingsEnums.MathViewRangeStyles.CellToLeft, null, true, mode), Address = LocalAddress(cell, sheet), Unit = cell.Offset[0, 1].GetTextWithSubscripts(), Description = ColumnOffsets.GetOffsetColumnText(cell, scheme.Description), Comment = ColumnOffsets.GetOffsetColumnText(cell, scheme.Comment) };
                info.SetEquation(EquationConverter.BuildEquationText(mode, ServiceLocator.GetHost(), formula, cell, SettingsEnums.MathViewRangeStyles.CellToLeft, null, out _, false, rules, multiplication, out _));
                // The equation is built twice: first with names for the symbolic form, then in
                // Value style for the substituted form. Only this second call's reference list is
                // kept, and it drives the input search below.
                info.SetValueEquation(EquationConverter.BuildEquationText(mode, ServiceLocator.GetHost(), formula, cell, SettingsEnums.MathViewRangeStyles.Value, null, out _, false, rules, multiplication, out List<string> references));
                info.SetValueText(ValueText(cell, rules));
                info.SetLink(cell.GetExternalAddress(false));
                foreach (string reference in references)
                {
                    // A reference may span several cells, and each one is checked on its own.
                    foreach (Excel.Range input in ServiceLocator.GetHost().App.Range[reference].Cells)
                    {
                        // Only non-empty constants count. HashSet.Add returns false for an address
                        // already seen, which skips duplicates.
                        if (input.Value != null && input.GetFormulaKind() == RangeExtensions.FormulaKind.Constant && inputs.Add(input.GetExternalAddress(false)))
                        {
                            ParameterItem item = new ParameterItem { Name = EquationConverter.GetRangeText(input, SettingsEnums.MathViewRangeStyles.CellToLeft, null, true, mode), Value = ValueText(input, rules), Unit = input.Offset[0, 1].GetTextWithSubscripts(), Address = LocalAddress(input, sheet), Description = ColumnOffsets.GetOffsetColumnText(input, scheme.Description), Comment = ColumnOffsets.GetOffsetColumnText(input, scheme.Comment) };
                            item.SetLink(input.GetExternalAddress(false));
                            group.GetItems().Add(item);
                        }
                    }
                }
                group.GetLinks().Add(info);
            }
            if (group.GetLinks().Count > 0)
            {
                ParameterSection parameters = new ParameterSection();
                // The workbook name titles the section and the sheet name titles its single group.
                parameters.SetTitle(((Excel.Workbook)sheet.Parent).Name);
                group.SetTitle(sheet.Name);
                parameters.GetGroups().Add(group);
                section.GetItems().Add(parameters);
            }
            return section;
        }

        private static string ValueText(Excel.Range cell, DecimalPlaceRules rules)
        {
            // FormatWithDecimalPlaces applies the decimal-place rules. The invariant culture gives
            // a '.' decimal point whatever the Excel locale.
            return Convert.ToString(FormatWithDecimalPlaces(cell.Value, rules), CultureInfo.InvariantCulture);
        }

        private static string LocalAddress(Excel.Range cell, Excel.Worksheet sheet)
        {
            // Cells are matched by sheet name. Cells on the report's sheet get a short relative
            // address such as B3, and cells elsewhere keep their external address.
            return cell.Worksheet.Name == sheet.Name ? cell.get_Address(false, false, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing) : cell.GetExternalAddress(false);
        }
    }
}
