/*
 * Holds the data gathered for one spreadsheet cell. Text values such as the equation, value text,
 * link, value type, display format and default value sit behind get/set method pairs, while name,
 * description, unit, formula and address are plain properties. It also keeps the interop Range the
 * cell came from. Setters store what they are given without checks.
 */
using Microsoft.Office.Interop.Excel;

namespace ExportModels
{
    internal sealed class ExcelCellInfo
    {
        /// <summary>
        /// Backing fields for the method pairs below; each starts as null (isLocked as false) and
        /// changes only through its setter.
        /// </summary>
        private string equation;
        private string valueEquation;
        private string valueText;
        private string link;
        private bool isLocked;
        private string valueType;
        private string displayFormat;
        private string defaultValue;

        public string Description { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }

        public string GetEquation()
        {
            return equation;
        }

        public void SetEquation(string value)
        {
            equation = value;
        }

        public string GetValueEquation()
        {
            return valueEquation;
        }

        public void SetValueEquation(string value)
        {
            valueEquation = value;
        }

        public string GetValueText()
        {
            return valueText;
        }

        public void SetValueText(string value)
        {
            valueText = value;
        }

        public string Ref { get; set; }
        public string Address { get; set; }

        public string GetLink()
        {
            return link;
        }

        public void SetLink(string value)
        {
            link = value;
        }

        public string Unit { get; set; }
        public string Formula { get; set; }

        public void SetIsLocked(bool value)
        {
            isLocked = value;
        }

        /// <summary>
        /// A live Excel interop Range reference, not a snapshot of the cell's values, so reads
        /// through it go back to the open workbook.
        /// </summary>
        public Range Cell { get; set; }

        public string GetValueType()
        {
            return valueType;
        }

        public void SetValueType(string value)
        {
            valueType = value;
        }

        public string GetDisplayFormat()
        {
            return displayFormat;
        }

        public void SetDisplayFormat(string value)
        {
            displayFormat = value;
        }

        public string GetDefaultValue()
        {
            return defaultValue;
        }

        public void SetDefaultValue(string value)
        {
            defaultValue = value;
        }

        /// <summary>
        /// Starts false until a caller sets it.
        /// </summary>
        public bool IsUserSelected { get; set; }

    }
}
