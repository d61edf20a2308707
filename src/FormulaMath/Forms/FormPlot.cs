using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using FormulaEvaluation;
using FormulaMath.Models.Plotting;
using FormulaMath.UDF;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Forms
{
    /// <summary>
    /// Plot viewer: plots function cells against their variable cell over an x range. Excel computes the y values by
    /// evaluating the function's formula with the variable replaced by GetPlotXvalues().
    /// </summary>
    internal sealed class FormPlot : Form
    {
        private static readonly Color[] palette = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple };

        private readonly Chart chart = new Chart { Name = "chartPlot", Dock = DockStyle.Fill };

        private readonly ListBox listSeries = new ListBox { Name = "listSeries", Dock = DockStyle.Fill, IntegralHeight = false };

        private readonly TextBox textXStart = TextBox("textXStart");

        private readonly TextBox textXEnd = TextBox("textXEnd");

        private readonly TextBox textXIncrement = TextBox("textXIncrement");

        private readonly TextBox textYMin = TextBox("textYMin");

        private readonly TextBox textYMax = TextBox("textYMax");

        private readonly TextBox textTitle = TextBox("textTitle");

        private readonly TextBox textVariable = TextBox("textVariable");

        private readonly TextBox textFunction = TextBox("textFunction");

        private readonly Button buttonColour = new Button { Name = "buttonColour", Text = "Colour...", BackColor = palette[0], AutoSize = true };

        public FormPlot()
        {
            Name = "FormPlot";
            Text = "Plot";
            Width = 800;
            Height = 600;
            CellPlotSettings defaults = new CellPlotSettings();
            textXStart.Text = defaults.XaxisStart.ToString();
            textXEnd.Text = defaults.XaxisEnd.ToString();
            textXIncrement.Text = defaults.XaxisIncrement.ToString();
            listSeries.Format += (sender, e) => e.Value = ((SeriesPlotSettings)e.ListItem).PlotFunction + " against " + ((SeriesPlotSettings)e.ListItem).YaxisVariable;
            buttonColour.Click += (sender, e) =>
            {
                using (ColorDialog dialog = new ColorDialog { Color = buttonColour.BackColor })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        buttonColour.BackColor = dialog.Color;
                }
            };

            TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
            AddField(fields, "X from", textXStart);
            AddField(fields, "X to", textXEnd);
            AddField(fields, "X step", textXIncrement);
            AddField(fields, "Y cut-off min", textYMin);
            AddField(fields, "Y cut-off max", textYMax);
            AddField(fields, "Title", textTitle);
            AddField(fields, "Variable cell", textVariable);
            AddField(fields, "Function cell", textFunction);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { buttonColour, Button("buttonAdd", "Add series", AddSeries), Button("buttonRemove", "Remove series", RemoveSeries), Button("buttonPlot", "Plot", Plot) });
            Panel left = new Panel { Dock = DockStyle.Left, Width = 260, Padding = new Padding(6) };
            left.Controls.Add(listSeries);
            left.Controls.Add(buttons);
            left.Controls.Add(fields);
            Controls.Add(chart);
            Controls.Add(left);
            FormPlacement.CenterOnScreen(this);
            FormPlacement.SetOwner(this, ServiceLocator.GetHost().AppHwnd);
        }

        private static TextBox TextBox(string name) => new TextBox { Name = name, Width = 130 };

        private static Button Button(string name, string text, Action action)
        {
            Button button = new Button { Name = name, Text = text, AutoSize = true };
            button.Click += (sender, e) => action();
            return button;
        }

        private static void AddField(TableLayoutPanel fields, string label, Control control)
        {
            fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            fields.Controls.Add(control);
        }

        private void AddSeries()
        {
            listSeries.Items.Add(new SeriesPlotSettings { Color = buttonColour.BackColor, YaxisVariable = textVariable.Text.Trim(), PlotFunction = textFunction.Text.Trim() });
            buttonColour.BackColor = palette[listSeries.Items.Count % palette.Length];
        }

        private void RemoveSeries()
        {
            if (listSeries.SelectedIndex >= 0)
                listSeries.Items.RemoveAt(listSeries.SelectedIndex);
        }

        private void Plot()
        {
            try
            {
                CellPlotSettings settings = new CellPlotSettings
                {
                    XaxisStart = double.Parse(textXStart.Text),
                    XaxisEnd = double.Parse(textXEnd.Text),
                    XaxisIncrement = double.Parse(textXIncrement.Text),
                    YcutoffMin = textYMin.Text.Trim().Length == 0 ? (double?)null : double.Parse(textYMin.Text),
                    YcutoffMax = textYMax.Text.Trim().Length == 0 ? (double?)null : double.Parse(textYMax.Text),
                    Title = textTitle.Text
                };
                if (settings.XaxisIncrement <= 0 || settings.XaxisEnd < settings.XaxisStart)
                    throw new ArgumentException("The x range needs a step above 0 and an end not below its start.");
                chart.ChartAreas.Clear();
                chart.Series.Clear();
                chart.Titles.Clear();
                chart.ChartAreas.Add(new ChartArea());
                if (settings.Title.Length > 0)
                    chart.Titles.Add(new Title(settings.Title));
                foreach (SeriesPlotSettings seriesSettings in listSeries.Items)
                {
                    Series series = new Series(seriesSettings.PlotFunction) { ChartType = SeriesChartType.Line, Color = seriesSettings.Color };
                    series.EmptyPointStyle.Color = Color.Transparent;
                    foreach ((double x, double? y) in ComputeSeries(settings, seriesSettings))
                        series.Points.Add(new DataPoint(x, y ?? 0) { IsEmpty = y == null });
                    chart.Series.Add(series);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        internal static List<double> GetXValues(CellPlotSettings settings)
        {
            int steps = (int)System.Math.Floor((settings.XaxisEnd - settings.XaxisStart) / settings.XaxisIncrement + 1e-9);
            return Enumerable.Range(0, steps + 1).Select(i => System.Math.Round(settings.XaxisStart + i * settings.XaxisIncrement, 10)).ToList();
        }

        /// <summary>
        /// The points of one series. Y is null where the result is not a number or lies outside the y cut-offs.
        /// </summary>
        internal static List<(double X, double? Y)> ComputeSeries(CellPlotSettings settings, SeriesPlotSettings series)
        {
            Excel.Application app = ServiceLocator.GetHost().App;
            Excel.Range function = app.Range[series.PlotFunction];
            List<double> xs = GetXValues(settings);
            EquationFunctions.PlotXValues.Clear();
            EquationFunctions.PlotXValues.AddRange(xs);
            object result = function.Worksheet.Evaluate(ReplaceVariable(function, app.Range[series.YaxisVariable]));
            List<object> ys = result is Array array ? array.Cast<object>().ToList() : xs.Select(x => result).ToList();
            return xs.Select((x, i) => (x, i < ys.Count && ys[i] is double y && !(y < settings.YcutoffMin) && !(y > settings.YcutoffMax) ? y : (double?)null)).ToList();
        }

        /// <summary>
        /// The function cell's formula with every reference to the variable cell (outside quoted text) replaced by
        /// GetPlotXvalues(). A reference from another sheet must name the variable's sheet.
        /// </summary>
        internal static string ReplaceVariable(Excel.Range function, Excel.Range variable)
        {
            Match address = Regex.Match(variable.get_Address(false, false, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing), "([A-Z]+)([0-9]+)");
            string sheet = "(?:'?" + Regex.Escape(variable.Worksheet.Name) + "'?!)" + (function.Worksheet.Name == variable.Worksheet.Name ? "?" : "");
            string pattern = @"(?<![\w.$!:'])" + sheet + @"\$?" + address.Groups[1].Value + @"\$?" + address.Groups[2].Value + @"(?![\w(!:])";
            string[] parts = function.Formula.ToString().Split('"');
            for (int i = 0; i < parts.Length; i += 2)
                parts[i] = Regex.Replace(parts[i], pattern, "GetPlotXvalues()", RegexOptions.IgnoreCase);
            return string.Join("\"", parts);
        }
    }
}
