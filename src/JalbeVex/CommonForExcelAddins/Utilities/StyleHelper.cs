/*
 * Reads the XML Spreadsheet form of a worksheet range and builds a catalogue of the cell styles it
 * uses and of where each one is applied. ApplyStyles drives the work for each area of the range:
 * LoadStyleXml parses the XML, RegisterStyles turns each ss:Style element into a GfhStyle keyed by
 * its ID, RegisterStyleAddresses walks the ss:Row and ss:Cell elements and files each cell address
 * under its style, and CollectAppliedRanges folds those addresses into area addresses. All four
 * share the caller's styles dictionary, which keeps growing across areas and calls. Styles must be
 * registered before addresses, because address registration looks each style up by ID.
 */
using ExcelAddinHelpers;
using JalbeVex.CommonForExcelAddins;
using FormulaEvaluation;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace JalbeVex.CommonForExcelAddins.Utilities
{
    public static class StyleHelper
    {
        /// <summary>
        /// One style found in the XML, or a virtual copy of one. Its getters hand out the live
        /// collections, so RegisterStyles and the address methods fill them in place rather than
        /// through setters.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Name}")]
        public sealed class GfhStyle
        {
            /// <summary>
            /// Style ID
            /// </summary>
            private string id = null;

            /// <summary>
            /// Style Name
            /// </summary>
            private string name = null;

            /// <summary>
            /// Style Parent
            /// </summary>
            private string parent = null;

            /// <summary>
            /// Is this style a named style
            /// </summary>
            private bool hasName = false;

            /// <summary>
            /// Children styles
            /// </summary>
            private readonly List<string> variants = new List<string>();

            /// <summary>
            /// Applied sheets and address
            /// </summary>
            private readonly Dictionary<string, HashSet<string>> cellAddresses = new Dictionary<string, HashSet<string>>();

            /// <summary>
            /// Applied Rows
            /// </summary>
            private readonly List<long> rows = new List<long>();

            /// <summary>
            /// Applied ranges
            /// </summary>
            private readonly Dictionary<string, HashSet<string>> appliedRanges = new Dictionary<string, HashSet<string>>();

            /// <summary>
            /// 样式细节 / Style details
            /// </summary>
            private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

            /// <summary>
            /// 变体独有细节 / Detail unique to variant
            /// </summary>
            private readonly Dictionary<string, string> addedProperties = new Dictionary<string, string>();

            /// <summary>
            /// 父级独有细节 / Detail unique to parent
            /// </summary>
            private readonly Dictionary<string, string> parentOnlyProperties = new Dictionary<string, string>();

            /// <summary>
            /// 与父级相比有差异的细节 / Detail difference between variant and parent
            /// </summary>
            private readonly Dictionary<string, string> changedProperties = new Dictionary<string, string>();

            /// <summary>
            /// 类的构造器
            /// </summary>
            /// <param name="styleId">样式编码 / Style ID</param>
            /// <param name="styleName">样式名称 / Style name</param>
            /// <param name="parentId">父级编码 / Parent ID</param>
            /// <param name="withName">是否具有名称 / With name</param>
            public GfhStyle(string styleId, string styleName, string parentId, bool withName)
            {
                Id = styleId;
                Name = styleName;
                // A null parent means the style stands alone, and RegisterStyles then records no
                // variant relationship for it.
                SetParent(parentId);
                SetHasName(withName);
            }

            /// <summary>
            /// Style ID
            /// </summary>
            public string Id { get => id; set => id = value; }

            /// <summary>
            /// Style Name
            /// </summary>
            public string Name { get => name; set => name = value; }

            /// <summary>
            /// Style Parent
            /// </summary>
            /// <returns>string</returns>
            public string GetParent()
            {
                return parent;
            }

            /// <summary>
            /// Style Parent
            /// </summary>
            /// <param name="value">Style parent</param>
            public void SetParent(string value)
            {
                parent = value;
            }

            /// <summary>
            /// Children styles
            /// </summary>
            /// <returns>List</returns>
            public List<string> GetVariants()
            {
                // RegisterStyles appends child style IDs here in the order it meets them, and an
                // unnamed child takes its "Variant N" number from the list's count at that moment.
                return variants;
            }

            /// <summary>
            /// Is this style a named style
            /// </summary>
            /// <param name="value">true / false</param>
            public void SetHasName(bool value)
            {
                hasName = value;
            }

            /// <summary>
            /// Applied sheets and address
            /// </summary>
            /// <returns>Dictionary</returns>
            public Dictionary<string, HashSet<string>> GetCellAddresses()
            {
                // Maps each worksheet name to the set of relative cell addresses, such as "C5",
                // that use this style; the HashSet drops an address that is registered twice.
                return cellAddresses;
            }

            /// <summary>
            /// Applied Rows
            /// </summary>
            public List<long> Rows { get => rows; }

            /// <summary>
            /// Applied ranges
            /// </summary>
            /// <returns>Dictionary</returns>
            public Dictionary<string, HashSet<string>> GetAppliedRanges()
            {
                return appliedRanges;
            }

            /// <summary>
            /// 样式细节 / Style details
            /// </summary>
            /// <returns>Dictionary</returns>
            public Dictionary<string, string> GetProperties()
            {
                return properties;
            }

            /// <summary>
            /// 变体独有细节 / Detail unique to variant
            /// </summary>
            /// <returns>Dictionary</returns>
            public Dictionary<string, string> GetAddedProperties()
            {
                return addedProperties;
            }

            /// <summary>
            /// 与父级相比有差异的细节 / Detail difference between variant and parent
            /// </summary>
            /// <returns>Dictionary</returns>
            public Dictionary<string, string> GetChangedProperties()
            {
                return changedProperties;
            }

            /// <summary>
            /// 应用样式至工作表及地址 / Apply styles to worksheets and address
            /// </summary>
            /// <param name="sheetName">工作表名称 / Name of worksheet</param>
            /// <param name="address">地址 / Address</param>
            public void AddCellAddress(string sheetName, string address)
            {
                // The set for a sheet is created on first use, so callers never need to prepare
                // the dictionary.
                if (!GetCellAddresses().ContainsKey(sheetName))
                {
                    GetCellAddresses().Add(sheetName, new HashSet<string>());
                }

                GetCellAddresses()[sheetName].Add(address);
            }

            /// <summary>
            /// 应用样式至独立区域 / Apply style to independent area
            /// </summary>
            /// <param name="sheetName">工作表名 / Name of worksheet</param>
            /// <param name="address">地址 / Address</param>
            public void AddAppliedRange(string sheetName, string address)
            {
                // Holds merged area addresses such as "B2:D4", produced by CollectAppliedRanges
                // from the cell addresses above.
                if (!GetAppliedRanges().ContainsKey(sheetName))
                {
                    GetAppliedRanges().Add(sheetName, new HashSet<string>());
                }

                GetAppliedRanges()[sheetName].Add(address);
            }
        }

        /// <summary>
        /// ApplyStyles and RegisterStyleAddresses compare these names with the scope argument by
        /// plain string equality.
        /// </summary>
        public static class ScopeNames
        {
            /// <summary>
            /// 当前工作表样式名称 / Current worksheet style name
            /// </summary>
            /// <returns>string</returns>
            public static string GetCurrentSheetName()
            {
                return "current sheet";
            }

            /// <summary>
            /// 选区样式名称 / Selection style name
            /// </summary>
            public static string Selection { get => "selection"; }
        }

        /// <summary>
        /// 检索XML样式
        /// </summary>
        public static void ApplyStyles(bool skipDataCells, bool onlyDataCells, Microsoft.Office.Interop.Excel.Range range, Dictionary<string, StyleHelper.GfhStyle> styles, List<KeyValuePair<string, string>> customStyles, bool registerAllCells, string scope)
        {
            // Each area of a multi-area selection has its own XML export, so each one is parsed
            // and registered separately against the same styles dictionary.
            foreach (Microsoft.Office.Interop.Excel.Range area in range.Areas)
            {
                Microsoft.Office.Interop.Excel.Worksheet worksheet = area.Worksheet;
                int startRow = area.Row;
                int startColumn = area.Column;
                RangeExtensions.GetLastRow(area);
                int lastColumn = RangeExtensions.GetLastColumn(area);
                // An area whose XML value is null, empty or whitespace adds nothing and is
                // skipped.
                string xml = (string)area.get_Value(XlRangeValueDataType.xlRangeValueXMLSpreadsheet);
                if (string.IsNullOrWhiteSpace(xml))
                {
                    continue;
                }

                LoadStyleXml(xml, out var namespaceManager, out var rootElement);
                // Styles must be in the dictionary before addresses are filed, because
                // RegisterStyleAddresses indexes styles by ID and would throw KeyNotFoundException
                // on a missing one.
                RegisterStyles(namespaceManager, rootElement, styles, customStyles);
                RegisterStyleAddresses(worksheet.Name, ref startRow, ref startColumn, lastColumn, skipDataCells, onlyDataCells, namespaceManager, rootElement, styles, registerAllCells, scope);
                CollectAppliedRanges(worksheet, styles);
            }
        }

        /// <summary>
        /// 分析样式XML
        /// </summary>
        /// <param name="xml">样式XML</param>
        /// <param name="namespaceManager">命名空间管理器</param>
        /// <param name="rootElement">XML元素对象</param>
        private static void LoadStyleXml(string xml, out XmlNamespaceManager namespaceManager, out XmlElement rootElement)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // LoadXml throws XmlException if the exported text is not well-formed XML, which ends
            // the whole ApplyStyles call.
            xmlDocument.LoadXml(xml);
            namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            // Binds the "ss" prefix so the XPath queries in the other methods, such as
            // "ss:Styles/ss:Style", resolve against the spreadsheet namespace.
            namespaceManager.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            rootElement = xmlDocument.DocumentElement;
        }

        /// <summary>
        /// 将样式XML记录为对象
        /// </summary>
        /// <param name="namespaceManager">命名空间管理器</param>
        /// <param name="rootElement">XML元素对象</param>
        /// <param name="styles">样式列表</param>
        /// <param name="customStyles">自定义样式</param>
        private static void RegisterStyles(XmlNamespaceManager namespaceManager, XmlElement rootElement, Dictionary<string, StyleHelper.GfhStyle> styles, List<KeyValuePair<string, string>> customStyles)
        {
            foreach (XmlNode styleNode in rootElement.SelectNodes("ss:Styles/ss:Style", namespaceManager))
            {
                string styleId = styleNode.Attributes["ss:ID"].Value;
                // An ID that is already registered, from an earlier area or call, is skipped, so
                // the first definition seen wins.
                if (!styles.ContainsKey(styleId))
                {
                    string parentId = styleNode.Attributes["ss:Parent"]?.Value;
                    string styleName = (styleNode.Attributes["ss:Name"]?.Value);
                    // customStyles may hold several names for one style ID; each one that matches
                    // is joined into the style's display name below.
                    var matches = from pair in customStyles
                                  where pair.Key == styleId
                                  select pair;
                    if (matches.Count() > 0)
                    {
                        if (parentId == null)
                        {
                            // A custom style with no parent gets a companion entry named "<id>
                            // (virtual)" as its parent. That entry carries the XML name and is
                            // marked unnamed, while the real entry takes the custom name.
                            string virtualId = styleId + " (virtual)";
                            if (!styles.ContainsKey(virtualId))
                            {
                                styles.Add(virtualId, new StyleHelper.GfhStyle(virtualId, styleName, parentId, withName: false));
                            }

                            parentId = virtualId;
                        }

                        // Two custom names "Header" and "Title" for the same ID give the name
                        // "Header, Title".
                        styleName = string.Join(", ", matches.Select((KeyValuePair<string, string> pair) => pair.Value));
                    }

                    // A style with neither a parent nor a name is treated as a child of "Default",
                    // so it is later reported as a variant of it.
                    if (parentId == null && styleName == null)
                    {
                        parentId = "Default";
                    }

                    bool hasName = styleName != null;
                    StyleHelper.GfhStyle style = new StyleHelper.GfhStyle(styleId, styleName, parentId, hasName);
                    foreach (XmlNode childNode in styleNode.ChildNodes)
                    {
                        foreach (XmlAttribute attribute in childNode.Attributes)
                        {
                            // Each attribute of a child element becomes one property with the
                            // "ss:" prefix dropped, so <Font ss:Bold="1"/> gives the key
                            // "Font.Bold" with value "1". A repeated key makes Dictionary.Add
                            // throw ArgumentException.
                            style.GetProperties().Add(childNode.Name + "." + attribute.Name.Replace("ss:", ""), attribute.Value);
                        }

                        if (childNode.ChildNodes.Count <= 0)
                        {
                            continue;
                        }

                        // A child element with nested items gets a header key ending in ":" with
                        // an empty value, then one indented key per item.
                        style.GetProperties().Add(childNode.Name + ":", "");
                        for (int index = 0; index < childNode.ChildNodes.Count; index++)
                        {
                            XmlNode itemNode = childNode.ChildNodes[index];
                            List<string> parts = new List<string>();
                            foreach (XmlAttribute itemAttribute in itemNode.Attributes)
                            {
                                parts.Add(itemAttribute.Name.Replace("ss:", "") + ": " + itemAttribute.Value);
                            }

                            // A Borders element with two Border items gives "    Border1:" and "
                            // Border2:", each valued like "Position: Left, LineStyle: Continuous".
                            style.GetProperties().Add(string.Format("    {0}{1}:", itemNode.Name, index + 1), string.Join(", ", parts));
                        }
                    }

                    // The style is added before its parent link is resolved; parentless styles
                    // stop here.
                    styles.Add(styleId, style);
                    if (parentId == null)
                    {
                        continue;
                    }

                    // If the parent has a virtual companion, the child is attached to that
                    // companion instead. For a custom style whose parent is already virtual, the
                    // doubled suffix matches no entry and the else branch attaches it to the
                    // virtual entry.
                    string virtualParentId = parentId + " (virtual)";
                    StyleHelper.GfhStyle parentStyle = null;
                    StyleHelper.GfhStyle baseStyle = null;
                    if (styles.ContainsKey(virtualParentId))
                    {
                        parentId = virtualParentId;
                        style.SetParent(virtualParentId);
                        parentStyle = styles[virtualParentId];
                        // Differences are measured against the real parent, found by removing the
                        // " (virtual)" suffix, even when the child hangs under the virtual entry.
                        baseStyle = styles[virtualParentId.Replace(" (virtual)", "").Trim()];
                    }
                    else
                    {
                        // The parent must already be registered, by an earlier element or an
                        // earlier call; otherwise the indexer throws KeyNotFoundException.
                        parentStyle = styles[parentId];
                        baseStyle = parentStyle;
                    }

                    parentStyle.GetVariants().Add(styleId);
                    // Named styles keep their own name and get no property comparison.
                    if (styleName != null)
                    {
                        continue;
                    }

                    // The number is the parent's variant count after this child was added, so the
                    // third unnamed child of one parent becomes "Variant 3".
                    style.Name = string.Format("Variant {0}", parentStyle.GetVariants().Count);
                    // Splits the variant's properties into those the base style lacks (added) and
                    // those whose value differs from the base (changed); equal values are left out
                    // of both.
                    foreach (string key in style.GetProperties().Keys)
                    {
                        string value = style.GetProperties()[key];
                        if (!baseStyle.GetProperties().ContainsKey(key))
                        {
                            style.GetAddedProperties().Add(key, style.GetProperties()[key]);
                        }
                        else if (baseStyle.GetProperties()[key] != value)
                        {
                            style.GetChangedProperties().Add(key, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 分析样式XML所涵盖的区域并应用样式
        /// </summary>
        /// <param name="sheetName">工作表名称</param>
        /// <param name="startRow">范围区域起始行号</param>
        /// <param name="startColumn">范围区域起始列号</param>
        /// <param name="lastColumn">范围区域最大列数</param>
        /// <param name="skipDataCells">是否忽略含数据的单元格</param>
        /// <param name="onlyDataCells">是否仅登记含数据的单元格</param>
        /// <param name="namespaceManager">命名空间管理器</param>
        /// <param name="rootElement">XML元素对象</param>
        /// <param name="styles">样式列表</param>
        /// <param name="registerAllCells">是否注册区域内全部单元格样式，为否时只注册拥有明确样式的单元格</param>
        /// <param name="scope">应用范围</param>
        private static void RegisterStyleAddresses(string sheetName, ref int startRow, ref int startColumn, int lastColumn, bool skipDataCells, bool onlyDataCells, XmlNamespaceManager namespaceManager, XmlElement rootElement, Dictionary<string, StyleHelper.GfhStyle> styles, bool registerAllCells, string scope)
        {
            XmlNodeList rowNodes = rootElement.SelectNodes("ss:Worksheet/ss:Table/ss:Row", namespaceManager);
            // The area's 1-based start row and column become offsets, so a relative ss:Index adds
            // straight onto them. For an area starting at B3 the offsets are 2 and 1, and a row
            // with ss:Index="2" lands on sheet row 4.
            startRow--;
            startColumn--;
            int rowIndex = startRow;
            // With no row elements in the XML, a selection scope that holds exactly one style
            // registers the live application selection cell by cell under that one style.
            if (rowNodes.Count == 0 && scope == StyleHelper.ScopeNames.Selection && styles.Count == 1)
            {
                Microsoft.Office.Interop.Excel.Range selection = ServiceLocator.GetHost().App.Selection as Microsoft.Office.Interop.Excel.Range;
                if (selection != null)
                {
                    if (skipDataCells)
                    {
                        // Only the blank cells are kept. If SpecialCellsOrNull finds none it
                        // yields null, and no cell is registered.
                        selection = RangeExtensions.SpecialCellsOrNull(selection, XlCellType.xlCellTypeBlanks);
                    }
                    else if (onlyDataCells)
                    {
                        Microsoft.Office.Interop.Excel.Range constants = RangeExtensions.SpecialCellsOrNull(selection, XlCellType.xlCellTypeConstants);
                        Microsoft.Office.Interop.Excel.Range formulas = RangeExtensions.SpecialCellsOrNull(selection, XlCellType.xlCellTypeFormulas);
                        // When neither constants nor formulas exist, no cell is registered.
                        if (constants != null && formulas != null)
                            selection = ExcelApplicationExtensions.UnionRanges(ServiceLocator.GetHost().App, constants, formulas, false);
                        else if (constants != null)
                            selection = constants;
                        else if (formulas != null)
                            selection = formulas;
                        else
                            selection = null;
                    }
                    if (selection != null)
                    {
                        foreach (Microsoft.Office.Interop.Excel.Range cell in selection.Cells)
                        {
                            // First() is the only style here, because the branch requires the
                            // dictionary to hold exactly one entry.
                            styles.Values.First().AddCellAddress(sheetName, cell.get_Address());
                        }
                    }
                }
            }
            foreach (XmlNode rowNode in rowNodes)
            {
                // A row without ss:Index directly follows the previous one, so with offset 2 the
                // first such row is sheet row 3.
                XmlAttribute rowIndexAttribute = rowNode.Attributes["ss:Index"];
                if (rowIndexAttribute == null)
                {
                    rowIndex++;
                }
                else
                {
                    int nextRow = rowIndex + 1;
                    // ss:Index is relative to the area: with offset 2, ss:Index="5" becomes sheet
                    // row 7.
                    rowIndex = int.Parse(rowIndexAttribute.Value) + startRow;
                    // Gap filling starts at nextRow, the first skipped row; when rowIndex jumps
                    // from 4 to 7, rows 5 and 6 get Default.
                    if (registerAllCells && rowIndex > nextRow)
                    {
                        // Gap cells use the area's columns, from its start column to lastColumn.
                        for (int gapRow = nextRow; gapRow < rowIndex; gapRow++)
                        {
                            for (int gapColumn = startColumn + 1; gapColumn <= lastColumn; gapColumn++)
                            {
                                string columnName = MathViewInterop.EquationConverter.ToColumnLetters(gapColumn);
                                string address = string.Format("{0}{1}", columnName, gapRow);
                                styles["Default"].AddCellAddress(sheetName, address);
                            }
                        }
                    }
                }
                // Each row restarts at the area's column offset, so the first cell without
                // ss:Index falls on the area's first column.
                int columnIndex = startColumn;
                XmlNodeList cellNodes = rowNode.SelectNodes("ss:Cell", namespaceManager);
                // A row-level style is what its cells without their own ss:StyleID inherit; rows
                // without one fall back to "Default".
                XmlAttribute rowStyleAttribute = rowNode.Attributes["ss:StyleID"];
                string rowStyleId = string.Empty;
                if (rowStyleAttribute == null)
                {
                    rowStyleId = "Default";
                }
                else
                {
                    rowStyleId = rowStyleAttribute.Value;
                    // Only rows with an explicit style are listed in that style's Rows.
                    styles[rowStyleId].Rows.Add(rowIndex);
                }
                int cellCount = cellNodes.Count;
                for (int cellPosition = 0; cellPosition < cellCount; cellPosition++)
                {
                    XmlElement cellElement;
                    XmlAttribute cellIndexAttribute;
                    string cellColumnName;
                    XmlAttribute cellStyleAttribute;
                    string cellStyleId;
                    cellElement = (cellNodes[cellPosition] as XmlElement);
                    cellIndexAttribute = cellElement.Attributes["ss:Index"];
                    if (cellIndexAttribute == null)
                    {
                        // A cell without ss:Index sits in the next column, even when the previous
                        // cell was left out by the data filter below.
                        columnIndex++;
                    }
                    else
                    {
                        int nextColumn = columnIndex + 1;
                        // Column ss:Index is 1-based within the area like the row index. Here the
                        // gap starts at nextColumn itself, so every skipped column gets Default,
                        // as in the row gap above.
                        columnIndex = int.Parse(cellIndexAttribute.Value) + startColumn;
                        if (registerAllCells)
                        {
                            for (int gapColumn = nextColumn; gapColumn < columnIndex; gapColumn++)
                            {
                                string columnName = MathViewInterop.EquationConverter.ToColumnLetters(gapColumn);
                                string address = string.Format("{0}{1}", columnName, rowIndex);
                                styles["Default"].AddCellAddress(sheetName, address);
                            }
                        }
                    }
                    // skipDataCells leaves out cells that carry an ss:Data child, and
                    // onlyDataCells keeps only such cells. The column counter above still advances
                    // for the cells left out.
                    if (!((cellElement.SelectSingleNode("ss:Data", namespaceManager) != null) & skipDataCells) && (!onlyDataCells || cellElement.SelectSingleNode("ss:Data", namespaceManager) != null))
                    {
                        cellColumnName = MathViewInterop.EquationConverter.ToColumnLetters(columnIndex);
                        cellStyleId = string.Empty;
                        cellStyleAttribute = cellElement.Attributes["ss:StyleID"];
                        if (cellStyleAttribute == null)
                        {
                            // A cell without its own style takes the row's style, or "Default"
                            // when the row has none.
                            cellStyleId = rowStyleId;
                        }
                        else
                        {
                            cellStyleId = cellStyleAttribute.Value;
                        }
                        // Without registerAllCells, only cells whose style differs from "Default"
                        // are recorded.
                        if (registerAllCells || !(cellStyleId == "Default"))
                        {
                            string address = string.Format("{0}{1}", cellColumnName, rowIndex);
                            styles[cellStyleId].AddCellAddress(sheetName, address);
                        }
                    }
                }
                // Columns after the last cell element, up to lastColumn, are filed under "Default"
                // even when the row has its own style. If the last cell sits at lastColumn or
                // beyond, nothing is added.
                if (registerAllCells && columnIndex < lastColumn)
                {
                    for (columnIndex++; columnIndex <= lastColumn; columnIndex++)
                    {
                        string columnName = MathViewInterop.EquationConverter.ToColumnLetters(columnIndex);
                        string address = string.Format("{0}{1}", columnName, rowIndex);
                        styles["Default"].AddCellAddress(sheetName, address);
                    }
                }
            }
        }

        /// <summary>
        /// 汇总样式在工作表中的应用区域
        /// </summary>
        /// <param name="worksheet">工作表</param>
        /// <param name="styles">样式列表</param>
        private static void CollectAppliedRanges(Microsoft.Office.Interop.Excel.Worksheet worksheet, Dictionary<string, StyleHelper.GfhStyle> styles)
        {
            string sheetName = worksheet.Name;
            foreach (StyleHelper.GfhStyle style in styles.Values)
            {
                // Styles with no addresses on this sheet are skipped, including those registered
                // only from other areas or sheets.
                if (style.GetCellAddresses().Count == 0 || !style.GetCellAddresses().ContainsKey(sheetName))
                {
                    continue;
                }

                HashSet<string> addresses = style.GetCellAddresses()[sheetName];
                if (addresses.Count == 0)
                {
                    continue;
                }

                // The host's list separator is used because the addresses are joined into one list
                // that is turned back into a range.
                string addressList = string.Join(ServiceLocator.GetHost().ListSeparatorString, addresses);
                Microsoft.Office.Interop.Excel.Range styledRange = RangeAddressHelper.GetRangeFromAddressList(worksheet, addressList, false);
                // Each Area of the resulting range becomes one applied range. Because every style
                // is gathered again for each area, repeated addresses are absorbed by the HashSet
                // in AddAppliedRange.
                Areas areas = ExcelApplicationExtensions.UnionRanges(ServiceLocator.GetHost().App, styledRange, styledRange, false).Areas;
                int count = areas.Count;
                for (int i = 1; i <= count; i++)
                {
                    // The absolute markers are removed, so "$B$2:$D$4" is stored as "B2:D4".
                    string areaAddress = areas[i].get_Address().Replace("$", "");
                    style.AddAppliedRange(sheetName, areaAddress);
                }
            }
        }
    }
}
