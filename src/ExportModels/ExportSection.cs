/*
 * Collects one export section's sheet name, category, label, code and creation time through
 * setters, together with a list of ParameterSection items that callers fill through GetItems.
 */
using System;
using System.Collections.Generic;

namespace ExportModels
{
    internal sealed class ExportSection
    {
        private string sheetName;
        private string category;
        private string label;
        private string code;
        private DateTime createdAt;
        /// <summary>
        /// The field is readonly and GetItems hands out this same list object, so callers add items
        /// to it directly.
        /// </summary>
        private readonly List<ParameterSection> items = new List<ParameterSection>();

        public void SetSheetName(string value)
        {
            sheetName = value;
        }

        public void SetCategory(string value)
        {
            category = value;
        }

        public void SetLabel(string value)
        {
            label = value;
        }

        public void SetCode(string value)
        {
            code = value;
        }

        public void SetCreatedAt(DateTime value)
        {
            createdAt = value;
        }

        public List<ParameterSection> GetItems()
        {
            return items;
        }
    }
}
