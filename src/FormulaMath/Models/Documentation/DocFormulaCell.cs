using System.Collections.Generic;
using System.Xml;
using JalbeVex.Common.Services.Enums;
using JalbeVex.CommonForExcelAddins.Parsers;
using MathViewInterop;
using static JalbeVex.Common.Utility;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Models.Documentation
{
    /// <summary>
    /// A documented formula cell, written to Word as text, value, formula or equation.
    /// </summary>
    public class DocFormulaCell : BaseDocCell
    {
        public DocFormulaCell(Excel.Range cell, long changeMonitorId, BaseDocObject parent, DocumentationProject docProject) : base(cell, changeMonitorId, parent, docProject)
        {
        }

        public override string DisplayName
        {
            get
            {
                return Address;
            }
        }

        /// <summary>
        /// The cell's formula as Office linear-format math, laid out by the display template (for example
        /// "{Result} = {Formula}"), with references shown in the given style.
        /// </summary>
        public string GetFormulaAsLinearFormat(UnicodeMathEquationProcessor.Modes mode, SettingsEnums.MathViewRangeStyles rangeStyle, string multiplicationChar, string templateText, DecimalPlaceRules rules)
        {
            var equationParts = new List<EquationPart>();
            return EquationConverter.BuildTextForRanges(mode, templateText, rangeStyle, ref equationParts, new[] { UnderlyingCell }, multiplicationChar, rules);
        }

        public override XmlElement ToXml(XmlDocument doc)
        {
            var ele = doc.CreateElement("doc-formula-cell");
            UpdateXml(ele);
            return ele;
        }
    }
}
