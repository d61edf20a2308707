/*
 * Plain settings objects for plotting: an x range with its step, optional y cut-offs and a title,
 * an older form that also holds one series' variable, title and function, and per-series colour,
 * variable and function.
 */
using System.Drawing;

namespace FormulaMath.Models.Plotting
{
    public class CellPlotSettings
    {
        /// <summary>
        /// Defaults run x from 0 to 10 in steps of 0.1.
        /// </summary>
        public CellPlotSettings()
        {
            XaxisStart = 0;
            XaxisEnd = 10;
            XaxisIncrement = 0.1;
        }

        public double XaxisStart { get; set; }
        public double XaxisEnd { get; set; }
        public double XaxisIncrement { get; set; }
        /// <summary>
        /// The cut-offs are nullable and get no default, so they stay null unless assigned.
        /// </summary>
        public double? YcutoffMin { get; set; }
        public double? YcutoffMax { get; set; }

        public string Title { get; set; }
    }

    public class CellPlotSettingsOld
    {
        public CellPlotSettingsOld()
        {
            XaxisStart = 0;
            XaxisEnd = 10;
            XaxisIncrement = 0.1;
        }

        public string YaxisVariable { get; set; }
        public double XaxisStart { get; set; }
        public double XaxisEnd { get; set; }
        public double XaxisIncrement { get; set; }

        public string Title { get; set; }
        public string SeriesTitle { get; set; }
        public string PlotFunction { get; set; }
    }

    public class SeriesPlotSettings
    {
        public Color Color { get; set; }
        public string YaxisVariable { get; set; }
        public string PlotFunction { get; set; }
    }
}
