/*
 * Builds a Word table in Word Open XML from a table template and a list of documented items, and
 * saves and loads that table as XML. ToWordOpenXml wraps header rows, per-item rows and footer
 * rows in the template's table markup; each item row has its placeholders filled by
 * FillPlaceholders, which takes text from the Word actions and the equation formatter under the
 * user's decimal place rules. UpdateFromXml finds the template again by its Id among the known
 * table templates and rebuilds each child item through the item factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using DocItemFactories;
using Extensions;
using FormattedText;
using FormulaMath.Models.Documentation.Templates;
using FormulaMath.Services;
using JalbeVex.Common.Services.Enums;
using JalbeVex.CommonForExcelAddins.Parsers;
using Excel = Microsoft.Office.Interop.Excel;
using Actions = FormulaMath.Models.Documentation.WordActions.WordActions;

namespace FormulaMath.Models.Documentation
{
    /// <summary>
    /// A Word table built from a table template: one template row per item, with the row's placeholders
    /// ("{Id}", "{Name}" and the option names, such as "{Description}" or "{Equation}") filled from the item.
    /// </summary>
    public class DocCustomTable : BaseDocItem
    {
        public DocCustomTable(string name, long changeMonitorId, BaseDocObject parent, XmlTable template, DocumentationProject docProject) : base(changeMonitorId, parent, docProject)
        {
            Name = name;
            Template = template;
        }

        public string Name { get; set; }

        public XmlTable Template { get; private set; }

        /// <summary>
        /// Order matters: ToWordOpenXml writes rows in this order and puts neighbouring cells of
        /// one type under one heading.
        /// </summary>
        public List<BaseDocObject> Items { get; } = new List<BaseDocObject>();

        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Header rows, then each item's rows (a block of value or formula cells opens with the template's
        /// heading rows), then footer rows.
        /// </summary>
        public string ToWordOpenXml(UnicodeMathEquationProcessor.Modes mode, Excel.Worksheet tempWorksheet, string multiplicationChar)
        {
            var rows = new StringBuilder(1000);
            rows.Append(string.Concat(Template.HeaderRows.Select(x => x.Xml)));
            // Type of the item before, so a heading is written only where a run of cells of a new
            // type begins. For value, value, formula, value it writes the input heading, nothing,
            // the formula heading, then the input heading again.
            Type previousType = null;
            foreach (var item in Items)
            {
                if (item.GetType() != previousType && item is BaseDocCell)
                    rows.Append(string.Concat((item is DocValueCell ? Template.InputHeaderRows : Template.FormulaHeaderRows).Select(x => x.Xml)));
                previousType = item.GetType();
                // Item types with no rows in the template add nothing, but still count as the
                // previous type.
                if (Template.RowsByType.TryGetValue(item.GetType(), out var xmlRows))
                    foreach (var row in xmlRows)
                        rows.Append(FillPlaceholders(row.Xml, item, mode, multiplicationChar));
            }
            rows.Append(string.Concat(Template.FooterRows.Select(x => x.Xml)));
            // The rows go between the table's opening and closing markup, with the template's
            // surrounding markup before and after.
            return Template.PreXml + Template.TableOpenXml + rows + Template.TableCloseXml + Template.PostXml;
        }

        private static string FillPlaceholders(string xml, BaseDocObject item, UnicodeMathEquationProcessor.Modes mode, string multiplicationChar)
        {
            var rules = Settings.Instance.WordWriter_DecimalPlaceRules;
            // Values are functions so each is only computed when its placeholder appears in the
            // row.
            var values = new Dictionary<string, Func<string>> { ["Id"] = () => item.Id, ["Name"] = () => item.DisplayName };
            if (item is DocValueCell valueCell)
                foreach (Actions.ValueCellOptions option in Enum.GetValues(typeof(Actions.ValueCellOptions)))
                    values[option.ToString()] = () => Text(Actions.BuildValueRuns(valueCell, option));
            if (item is DocFormulaCell formulaCell)
                foreach (Actions.FormulaCellOptions option in Enum.GetValues(typeof(Actions.FormulaCellOptions)))
                    values[option.ToString()] = option == Actions.FormulaCellOptions.Equation
                        ? () => formulaCell.GetFormulaAsLinearFormat(mode, SettingsEnums.MathViewRangeStyles.Address, multiplicationChar, DefaultEquationTemplate(), rules)
                        : () => Text(Actions.BuildFormulaRuns(mode, formulaCell, option, SettingsEnums.MathViewRangeStyles.Address, null, rules));
            foreach (var pair in values)
                if (xml.Contains("{" + pair.Key + "}"))
                    xml = xml.Replace("{" + pair.Key + "}", SecurityElement.Escape(pair.Value()));
            return xml;
        }

        private static string Text(RunSequence runs) => string.Concat(runs.Runs().Select(x => x.Text));

        private static string DefaultEquationTemplate()
        {
            var templates = Settings.Instance.EquationDisplayTemplates;
            return (templates.FirstOrDefault(x => x.IsDefault) ?? templates.First()).TemplateText;
        }

        public override XmlElement ToXml(XmlDocument doc)
        {
            var ele = doc.CreateElement("doc-custom-table");
            UpdateXml(ele);
            ele.SetAttributeEx("Name", Name);
            ele.SetAttributeEx("TemplateId", Template?.Id);
            foreach (var item in Items)
                ele.AppendChild(item.ToXml(doc));
            return ele;
        }

        public void UpdateFromXml(XmlNode ele)
        {
            base.UpdateFromXml(ele);
            // Name and TemplateId must both be present; a TemplateId that matches no known
            // template leaves Template null.
            Name = ele.Attributes["Name"].Value;
            var templateId = ele.Attributes["TemplateId"].Value;
            Template = DocumentationManager.XmlTableTemplates.FirstOrDefault(x => x.Id == templateId);
            foreach (XmlNode itemNode in ele.ChildNodes)
                Items.Add(DocItemFactory.CreateItem(itemNode, this));
        }
    }
}
