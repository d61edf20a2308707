/*
 * A plot entry that carries only what BaseDocObject holds; it adds no state, display name or XML
 * handling of its own.
 */
using Excel = Microsoft.Office.Interop.Excel;
using ExcelDna.Integration;
using JalbeVex.Common;
using JalbeVex.CommonForExcelAddins.Utilities;
using FormulaMath.Models.Documentation.Templates;

namespace FormulaMath.Models.Documentation
{
    public class DocPlot : BaseDocObject
    {
        public DocPlot(long changeMonitorId, BaseDocObject parent) : base(changeMonitorId, parent)
        {
        }
    }
}
