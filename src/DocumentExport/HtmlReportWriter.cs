/*
 * Renders an export section as a standalone HTML page whose single bordered table lists inputs and
 * formulas, with MathJax typesetting the AsciiMath text between backticks. BuildHtml creates the
 * StringBuilder, writes the head and the table's top border, then walks sections, groups, items
 * and linked cells, calling the private Append helpers that each add whole table rows. Every row
 * fills GetColumnCount() columns, so the helpers share that count and the cell-address setting to
 * keep their colspans aligned. The builder exists only during BuildHtml, so the helpers work only
 * while it runs.
 */
using ExportModels;
using Extensions;
using ExcelAddinHelpers;
using FormulaMath.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace DocumentExport
{
    internal sealed class HtmlReportWriter : IDisposable
    {
        /// <summary>
        /// Set by Dispose; nothing shown reads it.
        /// </summary>
        private bool disposed;

        private bool showInputs;

        private bool showOutputs;

        /// <summary>
        /// Holds the page from the most recent BuildHtml call, and is also its return value.
        /// </summary>
        public string Html = string.Empty;

        /// <summary>
        /// Created at the start of BuildHtml and set to null at its end, so the Append helpers can
        /// only run inside that call.
        /// </summary>
        private StringBuilder builder;

        /// <summary>
        /// Pixel height placed into the .blank-row CSS rule, which AppendFormula's spacer row uses.
        /// </summary>
        private int blankRowHeight = 50;

        public HtmlReportWriter(bool showInputs, bool showOutputs)
        {
            this.SetShowInputs(showInputs);
            this.SetShowOutputs(showOutputs);
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization; it only
        /// writes a debug message.
        /// </summary>
        ~HtmlReportWriter()
        {
            System.Diagnostics.Debug.WriteLine("Dispose wasn't called!");
        }

        public void SetShowInputs(bool value)
        {
            this.showInputs = value;
        }

        public void SetShowOutputs(bool value)
        {
            this.showOutputs = value;
        }

        /// <summary>
        /// Releases nothing: it marks the writer disposed and stops the finalizer's debug message.
        /// </summary>
        public void Dispose()
        {
            this.disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Counts name, value, unit, description, the optional cell-address column and the bordered
        /// last column, so the result is 6 with cell addresses shown and 5 without.
        /// </summary>
        private int GetColumnCount()
        {
            int count = 6;
            if (!Settings.Instance.WordWriter_ShowCellAddresses)
            {
                count--;
            }
            return count;
        }

        /// <summary>
        /// A null section still yields a valid page with only the top and bottom border rows. With
        /// showTitles, section titles are numbered i+1 and group titles i+1.j+1, so the third group
        /// of the first section reads "1.3 Title".
        /// </summary>
        public string BuildHtml(ExportSection section, bool showTitles)
        {
            string lineColour = "gray";
            builder = new StringBuilder(10000);
            // String.Format fills {0}–{3} with the line colour and {4} with the blank row height,
            // so literal CSS and script braces are doubled. The second script polls every 20 ms
            // until MathJax.Hub exists, then queues a call to
            // window.external.OnMathJaxRenderComplete once pending typesetting finishes.
            builder.Append(string.Format("<!doctype html>\r\n\t\t\t\t\t\t<html lang=\"en\">\r\n\t\t\t\t\t\t\t<head>\r\n\t\t\t\t\t\t\t\t<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\" />\r\n\t\t\t\t\t\t\t\t<title>Document</title>\r\n\t\t\t\t\t\t\t\t<style>\r\n\t\t\t\t\t\t\t\t\t* {{ font-family: Times New Roman;}}\r\n\t\t\t\t\t\t\t\t\ttable {{ border: 0;}}\r\n                                    .topic {{ font-weight: bold; background-color: lightgray; }}\r\n                                    .columnheading {{ font-weight: bold; }}\r\n\t\t\t\t\t\t\t\t\t.line {{ border-bottom: 1px solid {0}; }}\r\n\t\t\t\t\t\t\t\t\t.line-top {{ border-top: 1px solid {1}; }}\r\n\t\t\t\t\t\t\t\t\t.line-left {{ border-left: 1px solid {2}; }}\r\n\t\t\t\t\t\t\t\t\t.line-right {{ border-right: 1px solid {3}; }}\r\n\t\t\t\t\t\t\t\t\t.right {{ text-align: right; }}\r\n\t\t\t\t\t\t\t\t\t.faded {{ color: gray; }}\r\n\t\t\t\t\t\t\t\t\t.smaller {{ font-size: 12px; }}\r\n\t\t\t\t\t\t\t\t\t/*.equation {{ font-family: Cambria Math; }}*/\r\n\t\t\t\t\t\t\t\t\ttd {{ padding: 0 5px 0 5px; }}\r\n\t\t\t\t\t\t\t\t\t.value-function {{ padding-top: 15px; }}\r\n\t\t\t\t\t\t\t\t\t.blank-row {{ height: {4}px; }}\r\n\t\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t</style>\r\n\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<!-- MathJax -->\r\n\t\t\t\t\t\t\t\t<script>\r\n\r\n\t\t\t\t\t\t\t\t\twindow.MathJax = {{\r\n\t\t\t\t\t\t\t\t\t  loader: {{\r\n\t\t\t\t\t\t\t\t\t\tload: ['input/asciimath']\r\n\t\t\t\t\t\t\t\t\t  }},\r\n\t\t\t\t\t\t\t\t\t  asciimath: {{\r\n\t\t\t\t\t\t\t\t\t\tdelimiters: [['$','$'], ['`','`']]\r\n\t\t\t\t\t\t\t\t\t  }}\r\n\t\t\t\t\t\t\t\t\t}};\r\n\r\n\t\t\t\t\t\t\t\t</script>\r\n\r\n\t\t\t\t\t\t\t\t<script src=\"https://cdnjs.cloudflare.com/ajax/libs/mathjax/2.7.9/latest.js?config=AM_CHTML\"></script>\r\n\r\n\t\t\t\t\t\t\t\t<!-- MathJax -->\r\n<script>\r\n\r\n    function XXX()\r\n    {{\r\n        if (MathJax.Hub == null)\r\n        {{\r\n            setTimeout(XXX, 20);\r\n            return;\r\n        }}\r\n        MathJax.Hub.Queue(function () {{\r\n            window.external.OnMathJaxRenderComplete();\r\n        }});\r\n    }}\r\n\r\n</script>\r\n\t\t\t\t\t\t\t</head>\r\n\t\t\t\t\t\t <body>", lineColour, lineColour, lineColour, lineColour, blankRowHeight));
            builder.Append("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;\">");
            builder.Append(string.Format("<tr><td colspan=\"{0}\" class=\"line-left line-top\">&nbsp;</td><td class=\"line-left line-right line-top\"></td></tr>", GetColumnCount() - 1));
            // Names the last column, so AppendSeparatorRow leaves out the bottom line under the
            // reference column.
            int[] unlinedColumns = new int[] { GetColumnCount() - 1 };
            if (section != null)
            {
                for (int i = 0; i < section.GetItems().Count; i++)
                {
                    ParameterSection parameterSection = section.GetItems()[i];
                    if (showTitles && !string.IsNullOrWhiteSpace(parameterSection.GetTitle()))
                    {
                        // Titles are HTML-encoded here because AppendTopic and AppendSubTopic
                        // insert their text unescaped.
                        this.AppendTopic(string.Format("{0}   {1}", i + 1, WebUtility.HtmlEncode(parameterSection.GetTitle())));
                        this.AppendBlankRows(2, default(double?));
                    }
                    for (int j = 0; j < parameterSection.GetGroups().Count; j++)
                    {
                        ParameterGroup group = parameterSection.GetGroups()[j];
                        if (showTitles && !string.IsNullOrWhiteSpace(group.GetTitle()))
                        {
                            this.AppendSubTopic(string.Format("{0}.{1} {2}", i + 1, j + 1, WebUtility.HtmlEncode(group.GetTitle())));
                            this.AppendBlankRows(2, default(double?));
                        }
                        // A group with no items gets no header, rows or separator, but its linked
                        // cells are still written.
                        if (group.GetItems().Count > 0)
                        {
                            this.AppendInputHeader();
                            foreach (ParameterItem item in group.GetItems())
                            {
                                this.AppendInputRow(item);
                            }
                            this.AppendSeparatorRow(unlinedColumns);
                            AppendBlankRows(1, default(double?));
                        }
                        foreach (ExcelCellInfo cell in group.GetLinks())
                        {
                            this.AppendFormula(cell);
                        }
                    }
                }
            }
            // Closes the table with a bottom border that matches the top border row.
            builder.Append(string.Format("<tr><td colspan=\"{0}\" class=\"line-left line\">&nbsp;</td><td class=\"line-left line-right line\"></td></tr>", GetColumnCount() - 1));
            builder.Append("\r\n\t\t\t\t\t\t</table>\r\n\t\t\t\t\t </body>\r\n\t\t\t\t\t</html>");
            Html = builder.ToString();
            builder.Clear();
            builder = null;
            return Html;
        }

        private void AppendInputHeader()
        {
            // The "Value" heading is right-aligned to match the value cells written by
            // AppendInputRow.
            this.builder.Append("<tr class=\"columnheading\">\r\n\t\t\t\t\t\t\t\t<td class=\"line line-left\">Single input</td>\r\n\t\t\t\t\t\t\t\t<td class=\"line\" style=\"text-align:right;\">Value</td>\r\n\t\t\t\t\t\t\t\t<td class=\"line\">Unit</td>\r\n\t\t\t\t\t\t\t\t<td class=\"line\">Description</td>");
            if (Settings.Instance.WordWriter_ShowCellAddresses)
            {
                this.builder.Append("\r\n\t\t\t\t\t\t\t\t<td class=\"line\" style=\"text-align:right;color:gray;\">Cell Ref.</td>");
            }
            this.builder.Append("\r\n\t\t\t\t\t\t\t\t<td class=\"line-left line-right\"></td>\r\n\t\t\t\t\t\t\t</tr>");
        }

        private void AppendInputRow(ParameterItem item)
        {
            builder.Append("<tr>");
            // The backticks around the encoded text are the AsciiMath delimiters from the MathJax
            // config, so name, value and unit are typeset while the description stays plain text.
            builder.Append("<td class=\"equation line-left\">`" + WebUtility.HtmlEncode(GroupingCharacterRules.ConvertToDoubleBackslashIfNeeded(item.Name, "\\")) + "`</td>");
            builder.Append("<td class=\"right\">`" + WebUtility.HtmlEncode(GroupingCharacterRules.ConvertToDoubleBackslashIfNeeded(item.Value, "\\")) + "`</td>");
            // A blank or whitespace-only unit shows as a plain dash instead of an empty formula.
            if (string.IsNullOrWhiteSpace(item.Unit))
            {
                builder.Append("<td>-</td>");
            }
            else
            {
                builder.Append("<td>`" + WebUtility.HtmlEncode(GroupingCharacterRules.ConvertToDoubleBackslashIfNeeded(item.Unit, "\\")) + "`</td>");
            }
            builder.Append("<td>" + WebUtility.HtmlEncode(item.Comment) + "</td>");
            if (Settings.Instance.WordWriter_ShowCellAddresses)
            {
                // The href uses a "cell:" scheme built from item.GetLink(), and the shown text is
                // the encoded address.
                builder.Append("<td class=\"right faded\"><a href=\"cell:" + WebUtility.HtmlEncode(item.GetLink()) + "\"><span class=\"smaller faded\" style=\"text-align:right; width:100%;\">" + WebUtility.HtmlEncode(item.Address) + "</span></a></td>");
            }
            builder.Append("<td class=\"right faded line-left line-right\">" + WebUtility.HtmlEncode(item.Ref) + "</td>");
            builder.Append("</tr>");
        }

        private void AppendFormula(ExcelCellInfo cell)
        {
            // Appends the comment after the description with a space only when the comment is
            // non-empty.
            string description = WebUtility.HtmlEncode(!string.IsNullOrEmpty(cell.Comment) ? cell.Description + " " + cell.Comment : cell.Description);
            builder.Append("<tr>");
            // The description row spans every column but the last, so with cell addresses it spans
            // 5 and the reference cell closes the row.
            builder.Append(string.Format("<td colspan=\"{0}\" class=\"line-left\">{1}</td>", GetColumnCount() - 1, description));
            builder.Append("<td class=\"line-left line-right\">&nbsp;</td>");
            builder.Append("</tr>");
            builder.Append("<tr>");
            builder.Append("<td class=\"line-left\">`" + WebUtility.HtmlEncode(GroupingCharacterRules.ConvertToDoubleBackslashIfNeeded(cell.Name, "\\")) + "`</td>");
            if (Settings.Instance.WordWriter_ShowCellAddresses)
            {
                // The colspan keeps the row width: with addresses the name, 3 equation columns and
                // the address make 5, plus the reference cell; without them the name and 3
                // equation columns make 4, plus the reference cell.
                builder.Append(string.Format("<td colspan=\"{0}\">`{1}`</td>", GetColumnCount() - 3, WebUtility.HtmlEncode(cell.GetEquation())));
                builder.Append("<td style=\"text-align:right;\"><a href=\"cell:" + WebUtility.HtmlEncode(cell.GetLink()) + "\"><span class=\"smaller faded\" style=\"text-align:right; width:100%;\">" + WebUtility.HtmlEncode(cell.Address) + "</span></a></td>");
            }
            else
            {
                builder.Append(string.Format("<td colspan=\"{0}\">`{1}`</td>", GetColumnCount() - 2, WebUtility.HtmlEncode(cell.GetEquation())));
            }
            builder.Append("<td class=\"faded line-left line-right\">&nbsp;" + WebUtility.HtmlEncode(cell.Ref) + "</td>");
            builder.Append("</tr>");
            // The optional value row leaves the name column empty, spans GetColumnCount() - 2
            // columns with the substituted equation, and puts "= value unit" as one formula in the
            // last column.
            if (Settings.Instance.WordWriter_ShowFormulaWithValues)
            {
                builder.Append("<tr>");
                builder.Append("<td class=\"line-left\"></td>");
                builder.Append(string.Format("<td colspan=\"{0}\" class=\"faded value-function\">`{1}`</td>", GetColumnCount() - 2, WebUtility.HtmlEncode(cell.GetValueEquation())));
                builder.Append("<td class=\"line-left line-right\">= `" + WebUtility.HtmlEncode(GroupingCharacterRules.ConvertToDoubleBackslashIfNeeded(cell.GetValueText(), "\\")) + "&nbsp;" + WebUtility.HtmlEncode(GroupingCharacterRules.ConvertToDoubleBackslashIfNeeded(cell.Unit, "\\")) + "`</td>");
                builder.Append("</tr>");
            }
            // The blank-row class gives this spacer the configured height, and AppendBlankRows
            // then adds one more unsized row.
            builder.Append("<tr class=\"blank-row\">");
            builder.Append(string.Format("<td colspan=\"{0}\" class=\"line-left\">&nbsp;</td>", GetColumnCount() - 1));
            builder.Append("<td class=\"line-left line-right\">&nbsp;</td>");
            builder.Append("</tr>");
            AppendBlankRows(1);
        }

        private void AppendTopic(string title)
        {
            builder.Append(string.Format("   <tr>\r\n\t\t\t\t\t\t\t\t<td colspan=\"{0}\" class=\"line-left topic\">{1}</td>\r\n\t\t\t\t\t\t\t\t<td class=\"line-left line-right\"></td>\r\n\t\t\t\t\t\t\t</tr>", GetColumnCount() - 1, title));
        }

        /// <summary>
        /// When height is null the row gets no style attribute and keeps its default height; each
        /// row writes 4 or 5 cells plus the bordered last cell, so it matches GetColumnCount().
        /// </summary>
        private void AppendBlankRows(int count, double? height = null)
        {
            string text = (height.HasValue) ? string.Format("style=\"height:{0}px;\"", height) : string.Empty;
            for (int i = 0; i < count; i++)
            {
                builder.Append("<tr " + text + ">\r\n\t\t\t\t\t\t\t\t<td class=\"line-left\">&nbsp;</td>\r\n\t\t\t\t\t\t\t\t<td></td>\r\n\t\t\t\t\t\t\t\t<td></td>\r\n\t\t\t\t\t\t\t\t<td></td>");
                if (Settings.Instance.WordWriter_ShowCellAddresses)
                {
                    builder.Append("<td></td>");
                }
                builder.Append("\r\n\t\t\t\t\t\t\t\t<td class=\"line-left line-right\"></td>\r\n\t\t\t\t\t\t\t</tr>");
            }
        }

        /// <summary>
        /// Unlike AppendTopic it has no topic class, so it gets no bold or grey background.
        /// </summary>
        private void AppendSubTopic(string title)
        {
            builder.Append(string.Format("<tr>\r\n\t\t\t\t\t\t\t\t<td colspan=\"{0}\" class=\"line-left\">{1}</td>\r\n\t\t\t\t\t\t\t\t<td class=\"line-left line-right\"></td>\r\n\t\t\t\t\t\t\t</tr>", GetColumnCount() - 1, title));
        }

        /// <summary>
        /// Builds each cell's class list: the first and last cells get line-left, the last also
        /// gets line-right, and any column not in unlinedColumns gets the bottom line. With 6
        /// columns and {5}, cell 0 is "line-left line", cells 1–4 are "line", and cell 5 is
        /// "line-left line-right".
        /// </summary>
        private void AppendSeparatorRow(int[] unlinedColumns)
        {
            builder.Append("<tr>");
            int columnCount = this.GetColumnCount();
            for (int i = 0; i < columnCount; i++)
            {
                string text = string.Empty;
                int lastColumn = this.GetColumnCount() - 1;
                if (i == 0 || i == lastColumn)
                {
                    text += " line-left";
                }
                if (i == lastColumn)
                {
                    text += " line-right";
                }
                if (!IntArrayExtensions.Contains(i, unlinedColumns))
                {
                    text += " line";
                }
                // A cell with no classes is written without a class attribute.
                if (!string.IsNullOrEmpty(text))
                {
                    text = " class=\"" + text + "\"";
                }
                builder.Append("<td" + text + ">&nbsp;</td>");
            }
            builder.Append("</tr>");
        }
    }
}
