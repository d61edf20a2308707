/*
 * A single sheet cell in the documentation, shown by its address and saved as a "doc-value-cell"
 * element with base attributes only. GetPropertyValue reads either a neighbouring column chosen
 * through the cell's column scheme or a property of the cell itself.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Xml;
using ExcelDna.Integration;
using JalbeVex.Common;
using JalbeVex.CommonForExcelAddins.Utilities;
using FormulaMath.Models.Documentation.Templates;

namespace FormulaMath.Models.Documentation
{
    public class DocValueCell : BaseDocCell
    {
        public DocValueCell(Excel.Range cell, long changeMonitorId, BaseDocObject parent, DocumentationProject docProject) : base(cell, changeMonitorId, parent, docProject)
        {
        }

        public override string DisplayName
        {
            get
            {
                return Address;
            }
        }

        public string GetPropertyValue(string propertyName, TextTransformer.TextConversionTypes conversionType = TextTransformer.TextConversionTypes.None)
        {
            // A name that is a ColumnOffsets property, such as "Unit", selects a neighbouring
            // column through ExtraColumnInfo; any other name is read from this object.
            if (typeof(ColumnOffsets).GetProperty(propertyName) != null)
            {
                var col_offset = GetExtraColumnValue(ExtraColumnInfo, propertyName);
                if (!col_offset.HasValue) return "";
                // An unused offset, or one left of column A, yields an empty string; for column B
                // and offset -2 the sum is 0.
                if (UnderlyingCell.Column + col_offset.Value <= 0) return "";

                var offsetCell = UnderlyingCell.Offset[0, col_offset.Value];

                // The conversion type picks the output: the ToWordXml form, a markup string, or by
                // default the cell's displayed text.
                if (conversionType == TextTransformer.TextConversionTypes.WordXmlWithSubscripts) return TextTransformer.ToWordXml(TextTransformer.ReadCellSegments(offsetCell));

                if (conversionType == TextTransformer.TextConversionTypes.LinearFormat) return TextTransformer.ToMarkupString(TextTransformer.ReadCellSegments(offsetCell));

                return offsetCell.Text.ToString();
            }
            else
            {
                var prop = GetPropValue(this, propertyName);
                // Unlike the column branch, a missing value here gives null rather than an empty
                // string.
                return prop == null ? null : prop.ToString();
            }
        }

        public override XmlElement ToXml(XmlDocument doc)
        {
            var ele = doc.CreateElement("doc-value-cell");
            UpdateXml(ele);
            return ele;
        }

        public void UpdateXml(XmlElement ele)
        {
            base.UpdateXml(ele);
        }

        public void UpdateFromXml(XmlNode ele)
        {
            base.UpdateFromXml(ele);
        }
    }
}
