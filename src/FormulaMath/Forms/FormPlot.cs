/*
 * Lets the user define series, each a function cell plotted against a variable cell, and draws
 * them for an x range. Plot parses the range and cut-offs, and ComputeSeries handles each series.
 * It loads the x values into EquationFunctions.PlotXValues, rewrites the function's formula with
 * ReplaceVariable so the variable reference becomes GetPlotXvalues(), and has Worksheet.Evaluate
 * return every y in one call. The results replace the plotted field, which DrawChart reads on each
 * paint, sizing both axes with Scale. PlotXValues is shared static state, filled again before each
 * evaluation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FormulaEvaluation;
using FormulaMath.Models.Plotting;
using FormulaMath.UDF;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Forms
{
    /// <summary>
    /// Plot viewer: plots function cells against their variable cell over an x range. Excel computes the y values by
    /// evaluating the function's formula with the variable replaced by GetPlotXvalues(). The chart is drawn here with GDI+.
    /// </summary>
    internal sealed class FormPlot : Form
    {
        private static readonly Color[] palette = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple };

        private readonly PictureBox chart = new PictureBox { Name = "chartPlot", Dock = DockStyle.Fill, BackColor = Color.White };

        /// <summary>
        /// The series as last plotted, each with its colour and points; a null Y is a gap. Only a
        /// successful Plot replaces it.
        /// </summary>
        private readonly List<(Color Color, List<(double X, double? Y)> Points)> plotted = new List<(Color, List<(double, double?)>)>();

        private string plotTitle;

        private readonly ListBox listSeries = new ListBox { Name = "listSeries", Dock = DockStyle.Fill, IntegralHeight = false, FormattingEnabled = true };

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
            // Defaults are written with the current culture, the same culture double.Parse uses in
            // Plot.
            textXStart.Text = defaults.XaxisStart.ToString();
            textXEnd.Text = defaults.XaxisEnd.ToString();
            textXIncrement.Text = defaults.XaxisIncrement.ToString();
            chart.Paint += DrawChart;
            chart.Resize += (sender, e) => chart.Invalidate();
            // The Format event only changes the displayed text; the list items stay
            // SeriesPlotSettings objects.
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
            // The next suggested colour cycles through the palette by the new count; for example,
            // after the second series, 2 % 5 picks Green.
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
                // This rejects a zero or negative step and a reversed range before any Excel
                // evaluation.
                if (settings.XaxisIncrement <= 0 || settings.XaxisEnd < settings.XaxisStart)
                    throw new ArgumentException("The x range needs a step above 0 and an end not below its start.");
                // All series are computed before plotted is touched, so an error in any series
                // leaves the previous chart as it was.
                List<(Color, List<(double, double?)>)> series = listSeries.Items.Cast<SeriesPlotSettings>().Select(s => (s.Color, ComputeSeries(settings, s))).ToList();
                plotted.Clear();
                plotted.AddRange(series);
                plotTitle = settings.Title;
                chart.Invalidate();
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Axes with grid lines and labels, the title, and each series as lines between its points with a marker on each
        /// point; a missing point breaks the line.
        /// </summary>
        private void DrawChart(object sender, PaintEventArgs e)
        {
            // Only points with a Y value set the axis ranges. If there are none, nothing is drawn,
            // not even axes.
            List<(double X, double Y)> all = plotted.SelectMany(s => s.Points).Where(p => p.Y != null).Select(p => (p.X, p.Y.Value)).ToList();
            if (all.Count == 0)
                return;
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            (double min, double max, double step) xAxis = Scale(all.Min(p => p.X), all.Max(p => p.X)), yAxis = Scale(all.Min(p => p.Y), all.Max(p => p.Y));
            // The margins are 70 left, 45 top, 30 right and 45 bottom, and the plot area never
            // shrinks below 10 pixels.
            Rectangle area = new Rectangle(70, 45, System.Math.Max(chart.Width - 100, 10), System.Math.Max(chart.Height - 90, 10));
            // A linear map from data to pixels, with y inverted because screen y grows downward;
            // for example, xAxis.min maps to area.Left and yAxis.min to area.Bottom.
            PointF At(double x, double y) => new PointF((float)(area.Left + (x - xAxis.min) / (xAxis.max - xAxis.min) * area.Width), (float)(area.Bottom - (y - yAxis.min) / (yAxis.max - yAxis.min) * area.Height));
            using (Font font = new Font(Font.FontFamily, 8f))
            using (Pen grid = new Pen(Color.Gainsboro))
            {
                // The half-step slack keeps the last grid line at max, even when repeated addition
                // lands slightly past it.
                for (double x = xAxis.min; x <= xAxis.max + xAxis.step / 2; x += xAxis.step)
                {
                    PointF p = At(x, yAxis.min);
                    g.DrawLine(grid, p.X, area.Top, p.X, area.Bottom);
                    // Rounding to 10 places hides accumulated error, so 0.30000000000000004 is
                    // labelled 0.3.
                    string label = System.Math.Round(x, 10).ToString("G6");
                    g.DrawString(label, font, Brushes.Black, p.X - g.MeasureString(label, font).Width / 2, area.Bottom + 4);
                }
                for (double y = yAxis.min; y <= yAxis.max + yAxis.step / 2; y += yAxis.step)
                {
                    PointF p = At(xAxis.min, y);
                    g.DrawLine(grid, area.Left, p.Y, area.Right, p.Y);
                    string label = System.Math.Round(y, 10).ToString("G6");
                    SizeF size = g.MeasureString(label, font);
                    g.DrawString(label, font, Brushes.Black, area.Left - size.Width - 4, p.Y - size.Height / 2);
                }
            }
            g.DrawRectangle(Pens.Black, area);
            if (!string.IsNullOrEmpty(plotTitle))
                using (Font font = new Font(Font.FontFamily, 12f, FontStyle.Bold))
                    g.DrawString(plotTitle, font, Brushes.Black, (chart.Width - g.MeasureString(plotTitle, font).Width) / 2, 12);
            foreach ((Color color, List<(double X, double? Y)> points) in plotted)
            {
                using (Pen pen = new Pen(color, 2f))
                using (Brush brush = new SolidBrush(color))
                {
                    for (int i = 0; i < points.Count; i++)
                    {
                        if (points[i].Y == null)
                            continue;
                        PointF p = At(points[i].X, points[i].Y.Value);
                        g.FillEllipse(brush, p.X - 3, p.Y - 3, 6, 6);
                        // A point is joined to the previous one only when both have a Y value.
                        if (i > 0 && points[i - 1].Y != null)
                            g.DrawLine(pen, At(points[i - 1].X, points[i - 1].Y.Value), p);
                    }
                }
            }
        }

        /// <summary>
        /// An axis from min to max in round steps of 1, 2 or 5 times a power of ten.
        /// </summary>
        private static (double, double, double) Scale(double min, double max)
        {
            // A zero span, as with a single point or a flat series, is widened by 1 on each side
            // so the divisions below never divide by zero.
            if (max - min < 1e-12)
            {
                min -= 1;
                max += 1;
            }
            // The base step is the power of ten at or below a fifth of the span; for example, span
            // 37 gives 10^floor(log10 7.4) = 1.
            double step = System.Math.Pow(10, System.Math.Floor(System.Math.Log10((max - min) / 5)));
            // The step is then enlarged so there are at most about 12 steps; for example, 37/1 >
            // 25 gives step 5.
            step *= (max - min) / step > 25 ? 5 : (max - min) / step > 10 ? 2 : 1;
            // Both ends are snapped outward to multiples of step, and the 1e-9 keeps an end
            // already on a multiple from moving a whole step. For example, min 3 and max 40 with
            // step 5 give 0 to 40.
            return (System.Math.Floor(min / step + 1e-9) * step, System.Math.Ceiling(max / step - 1e-9) * step, step);
        }

        internal static List<double> GetXValues(CellPlotSettings settings)
        {
            // The 1e-9 keeps an end that is reached exactly despite rounding. For example, 0 to
            // 0.3 by 0.1 gives 2.9999999999999996 steps, floored to 3, which yields 4 values.
            int steps = (int)System.Math.Floor((settings.XaxisEnd - settings.XaxisStart) / settings.XaxisIncrement + 1e-9);
            // Each x is computed from the start rather than by repeated addition, then rounded to
            // strip floating-point noise.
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
            // The shared list is filled just before the evaluation that reads it.
            EquationFunctions.PlotXValues.Clear();
            EquationFunctions.PlotXValues.AddRange(xs);
            // Evaluating on the function's own worksheet makes its unqualified references resolve
            // there.
            object result = function.Worksheet.Evaluate(ReplaceVariable(function, app.Range[series.YaxisVariable]));
            // An array result gives one y per x, in order. A single value is repeated for every x,
            // as when the formula does not use the variable.
            List<object> ys = result is Array array ? array.Cast<object>().ToList() : xs.Select(x => result).ToList();
            // Only doubles are kept; error values and text become null. Comparing against a null
            // cut-off is false, so a missing bound rejects nothing, while y 12 with max 10 gives
            // null.
            return xs.Select((x, i) => (x, i < ys.Count && ys[i] is double y && !(y < settings.YcutoffMin) && !(y > settings.YcutoffMax) ? y : (double?)null)).ToList();
        }

        /// <summary>
        /// The function cell's formula with every reference to the variable cell (outside quoted text) replaced by
        /// GetPlotXvalues(). A reference from another sheet must name the variable's sheet.
        /// </summary>
        internal static string ReplaceVariable(Excel.Range function, Excel.Range variable)
        {
            // Splits the variable's relative A1 address, for example B3, into column B and row 3.
            Match address = Regex.Match(variable.get_Address(false, false, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing), "([A-Z]+)([0-9]+)");
            // The sheet prefix may be quoted. It is optional only when both cells share a sheet,
            // so from another sheet only a qualified reference matches.
            string sheet = "(?:'?" + Regex.Escape(variable.Worksheet.Name) + "'?!)" + (function.Worksheet.Name == variable.Worksheet.Name ? "?" : "");
            // The lookbehind rejects matches inside longer names or after $, !, :, a dot or a
            // quote. The lookahead rejects matches followed by name characters, a bracket, ! or a
            // colon. So AB3, B3:B9 and function names are left alone, while $B$3 and B3 both
            // match.
            string pattern = @"(?<![\w.$!:'])" + sheet + @"\$?" + address.Groups[1].Value + @"\$?" + address.Groups[2].Value + @"(?![\w(!:])";
            // After splitting on quotes, the even-indexed pieces lie outside string literals, so
            // text such as "B3" in quotes is untouched. A doubled quote inside text leaves an
            // empty piece and keeps the parity.
            string[] parts = function.Formula.ToString().Split('"');
            for (int i = 0; i < parts.Length; i += 2)
                parts[i] = Regex.Replace(parts[i], pattern, "GetPlotXvalues()", RegexOptions.IgnoreCase);
            return string.Join("\"", parts);
        }
    }
}
