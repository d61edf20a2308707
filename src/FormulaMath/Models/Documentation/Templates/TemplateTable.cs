/*
 * Models documentation table templates and the Word table XML behind them. TemplateTable describes
 * a layout as columns plus template rows, and Default builds a fixed starter layout. XmlTable
 * splits WordprocessingML into the text before the table, the table's opening markup, its rows
 * grouped by row type, the closing tag and the text after it. FromWordObject fills these parts and
 * ToWordOpenXml joins them again. UpdateXml and UpdateFromXml save them to, and load them from, an
 * XML node together with base64 preview images. Row types round-trip only through a fixed set of
 * seven names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml;
using Extensions;
using FormulaEvaluation;
using OfficeDocuments;

namespace FormulaMath.Models.Documentation.Templates {
    public class TemplateTable {
        public string Id { get { return id; } }

        private readonly string id;

        private string name;

        public string Name { get { return name; } set { name = value; } }

        private readonly List<TemplateColumn> columns = new List<TemplateColumn>();

        public List<TemplateColumn> Columns { get { return columns; } }

        private List<TemplateRow> templateRows = new List<TemplateRow>();

        public List<TemplateRow> TemplateRows { get { return templateRows; } set { templateRows = value; } }

        /// <summary>
        /// Builds a template with seven columns, each at the 100-pixel default, and one template
        /// row each for value cells, formula cells and charts, in that order.
        /// </summary>
        public static TemplateTable Default(string name = null) {

            if (string.IsNullOrWhiteSpace(name)) {
                name = "Default table template";
            }

            // Columns has no setter, so this collection initializer calls Add on the existing list
            // rather than replacing it.
            var table = new TemplateTable() {
                Name = name,
                Columns = { new TemplateColumn(), new TemplateColumn(), new TemplateColumn(), new TemplateColumn(), new TemplateColumn(), new TemplateColumn(), new TemplateColumn() },
            };

            // This is 7 here and is passed on so that each default row is built for that many
            // columns.
            var columnCount = table.Columns.Count;


            table.TemplateRows.Add(TemplateRow.Default(typeof(DocValueCell), columnCount));
            table.TemplateRows.Add(TemplateRow.Default(typeof(DocFormulaCell), columnCount));
            table.TemplateRows.Add(TemplateRow.Default(typeof(DocChart), columnCount));

            return table;
        }

        /// <summary>
        /// Width is read as pixels or percent according to WidthType, and neither value is
        /// range-checked.
        /// </summary>
        public class TemplateColumn {

            private int width = 100;

            public int Width {
                get {
                    return width;
                }
                set {
                    width = value;
                }
            }

            private WidthTypes widthType = WidthTypes.Pixels;

            public WidthTypes WidthType {
                get {
                    return widthType;
                }
                set {
                    widthType = value;
                }
            }
        }

        public enum WidthTypes {
            Percent,

            Pixels,
        }
    }

    /// <summary>
    /// Holds the raw XML of one table row, and Placeholders starts empty for callers to fill.
    /// </summary>
    public class XmlRow {

        private string xml;

        public XmlRow(string xml) {
            Xml = xml;
        }

        public string Xml {
            get {
                return xml;
            }
            set {
                xml = value;
            }
        }

        private readonly List<string> placeholders = new List<string>();

        public List<string> Placeholders { get { return placeholders; } }
    }

    public class XmlTable {
        /// <summary>
        /// A new GUID string has 36 characters with four dashes, so the id is "FMATH:" followed by
        /// 32 hex characters; UpdateFromXml overwrites it with the stored value.
        /// </summary>
        private string id = "FMATH:" + Guid.NewGuid().ToString().Replace("-", "");

        public string Id {
            get {
                return id;
            }
            set {
                id = value;
            }
        }

        private string name;

        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        private string preXml;

        public string PreXml {
            get {
                return preXml;
            }
            set {
                preXml = value;
            }
        }

        private string postXml;

        public string PostXml {
            get {
                return postXml;
            }
            set {
                postXml = value;
            }
        }

        private string tableOpenXml;

        public string TableOpenXml {
            get {
                return tableOpenXml;
            }
            set {
                tableOpenXml = value;
            }
        }

        private string tableCloseXml;

        public string TableCloseXml {
            get {
                return tableCloseXml;
            }
            set {
                tableCloseXml = value;
            }
        }

        /// <summary>  Dictionary of row types to sets of XmlRows </summary>

        private readonly Dictionary<Type, List<XmlRow>> rowsByType = new Dictionary<Type, List<XmlRow>>();

        /// <summary>
        /// ToWordOpenXml and UpdateXml both walk this dictionary, so its enumeration order decides
        /// the row order they write.
        /// </summary>
        public Dictionary<Type, List<XmlRow>> RowsByType { get { return rowsByType; } }

        /// <summary> Special Pseudo-rows </summary>
        /// <remarks> Special rows are:
        /// 
        /// * Table Start and End row. 
        /// 
        /// * Group headings for inputs and formulas.
        /// 
        /// </remarks>

        public ReadOnlyCollection<XmlRow> HeaderRows { get { return RowsByType.Where(x => x.Key == typeof(TableStart))
                                                                                .SelectMany(x => x.Value)
                                                                                .ToList()
                                                                                .AsReadOnly(); } }

        /// <summary>
        /// Like the other row views here, this builds a new read-only list on every get, so a list
        /// already taken does not follow later changes to RowsByType, and it is empty when no row
        /// of that type exists.
        /// </summary>
        public ReadOnlyCollection<XmlRow> FooterRows { get { return RowsByType.Where(x => x.Key == typeof(TableEnd))
                                                                                .SelectMany(x => x.Value)
                                                                                .ToList()
                                                                                .AsReadOnly(); } }


        public ReadOnlyCollection<XmlRow> FormulaHeaderRows {
            get {
                return RowsByType.Where(x => x.Key == typeof(DocFormulasHeading))
                                 .SelectMany(x => x.Value)
                                 .ToList()
                                 .AsReadOnly();
            } 
        }

        public ReadOnlyCollection<XmlRow> InputHeaderRows {
            get {
                return RowsByType.Where(x => x.Key == typeof(DocInputsHeading))
                                 .SelectMany(x => x.Value)
                                 .ToList()
                                 .AsReadOnly();
            }
        }

        /// <summary>
        /// Marker types used only as RowsByType keys for the table's start and end rows.
        /// </summary>
        public class TableStart { }

        public class TableEnd { }

        private List<string> previewImagesBase64 = new List<string>();

        public List<string> PreviewImagesBase64 { get { return previewImagesBase64; } set { previewImagesBase64 = value; } }

        /// <summary>
        /// Decodes every stored string again on each read.
        /// </summary>
        public ReadOnlyCollection<Image> PreviewImages { get { return pGetPreviewImages(); } }

        private bool isBuiltIn;

        public bool IsBuiltIn { get { return isBuiltIn; } set { isBuiltIn = value; } }

        public XmlTable(string name) {
            Name = name;
        }

        /// <summary>   Decodes the preview images. </summary>
        ///
        /// <returns>   A ReadOnlyCollection&lt;Image&gt; </returns>

        private ReadOnlyCollection<Image> pGetPreviewImages() {
            var images = new List<Image>();

            // A string that fails to decode is logged and skipped, so the result can hold fewer
            // images than there are strings; with no logger, the ?. skips the logging.
            foreach (var imageString in PreviewImagesBase64) {
                try {
                    images.Add(OfficeHelper.Base64ToImage(imageString));
                } catch (Exception ex) {
                    ServiceLocator.GetLogger()?.LogError(ex);
                }
            }

            return images.AsReadOnly();
        }

        /// <summary>
        /// Splits wordXml around its first table and files each row under the type that
        /// rowIndexesByType gives its index; rowStartIndex is the index given to the first row.
        /// </summary>
        public void FromWordObject(string wordXml, Dictionary<Type, List<int>> rowIndexesByType, int rowStartIndex) {

            // Rows are cleared before the empty check, but an early return leaves PreXml, PostXml
            // and the table tags as they were.
            RowsByType.Clear();
            if (string.IsNullOrWhiteSpace(wordXml)) return;

            // Everything before the first exact "<w:tbl>" becomes PreXml and everything after the
            // matching "</w:tbl>" becomes PostXml.
            var tblStart = wordXml.IndexOf("<w:tbl>");
            // This index is just past the closing tag: a "</w:tbl>" found at 500 gives 508, since
            // the tag has 8 characters.
            var tblEnd = wordXml.IndexOf("</w:tbl>", tblStart) + "</w:tbl>".Length;

            var pre = wordXml.Substring(0, tblStart);
            var post = wordXml.Substring(tblEnd);

            PreXml = pre;
            PostXml = post;
            TableCloseXml = "</w:tbl>";

            int tblPos = tblStart;

            var rowStart = wordXml.IndexOf("<w:tr", tblPos);
            // The opening tag plus whatever precedes the first row, such as table properties and
            // grid.
            TableOpenXml = wordXml.Substring(tblStart, rowStart - tblStart);

            var typesByIndexes = new Dictionary<int, Type>();

            // Inverts the map to index→type. An index listed under two different types throws
            // "Type clash.", and a repeat under the same type is skipped.
            foreach (var type in rowIndexesByType.Keys) {
                foreach (var rowIndex in rowIndexesByType[type]) {
                    if (typesByIndexes.ContainsKey(rowIndex)) {
                        if (typesByIndexes[rowIndex] != type) {
                            throw new Exception("Type clash.");
                        } else {
                            continue;
                        }
                    }
                    typesByIndexes.Add(rowIndex, type);
                }
            }

            // Row indexes are matched from this offset: with rowStartIndex 1, the first row is
            // looked up as index 1.
            int rowCounter = rowStartIndex;
            // Each row runs from "<w:tr" to the next "</w:tr>", up to the table's end. The counter
            // goes up for every row, typed or not. Rows with no type are dropped, so they are
            // missing from the rebuilt table.
            while (rowStart > 0 && rowStart < tblEnd) {
                // Index just past "</w:tr>", which has 7 characters.
                var rowEnd = wordXml.IndexOf("</w:tr>", rowStart) + "</w:tr>".Length;
                try {
                    var rowXml = wordXml.Substring(rowStart, (rowEnd - rowStart));

                    Type rowType = null;
                    if (typesByIndexes.ContainsKey(rowCounter)) {
                        rowType = typesByIndexes[rowCounter];

                        if (!RowsByType.ContainsKey(rowType)) RowsByType.Add(rowType, new List<XmlRow>());

                        RowsByType[rowType].Add(new XmlRow(rowXml));
                    }
                } finally {
                    // The next search starts after this row's closing tag. The loop ends when no
                    // "<w:tr" remains (IndexOf gives -1) or the next row starts past the table, so
                    // rows in PostXml are not taken.
                    rowStart = wordXml.IndexOf("<w:tr", rowEnd);
                    rowCounter++;
                }
            }

        }

        /// <summary>
        /// Rows are written grouped by type, so interleaved input rows typed A, B, A come out as A,
        /// A, B. rowTypes numbers the output rows from 0, whatever rowStartIndex was used when
        /// reading. AppendLine puts a newline after each row.
        /// </summary>
        public string ToWordOpenXml(out Dictionary<int, Type> rowTypes) {
            rowTypes = new Dictionary<int, Type>();

            var sb = new StringBuilder(1000);
            int counter = 0;
            foreach (var type in RowsByType.Keys) {
                foreach (var row in RowsByType[type]) {
                    sb.AppendLine(row.Xml);
                    rowTypes.Add(counter, type);
                    counter++;
                }
            }

            // A null part, for example after an early return in FromWordObject, is joined as an
            // empty string.
            return PreXml + TableOpenXml + sb.ToString() + TableCloseXml + PostXml;
        }

        /// <summary>
        /// The XML fragments are stored as CDATA, so their markup is kept as text, and
        /// UpdateFromXml reads them back through InnerText. Rows sit under one "row-type" element
        /// per type, named by GetRowTypeString, which throws NotSupportedException for any type
        /// outside its list.
        /// </summary>
        public void UpdateXml(XmlNode ele) {
            ele.UpdateAttr("Id", Id);
            ele.UpdateAttr("Name", Name);

            ele.UpdateChild("PreXml").InnerXml = ele.OwnerDocument.CreateCDataSection(PreXml).OuterXml;
            ele.UpdateChild("PostXml").InnerXml = ele.OwnerDocument.CreateCDataSection(PostXml).OuterXml;
            ele.UpdateChild("TableOpenXml").InnerXml = ele.OwnerDocument.CreateCDataSection(TableOpenXml).OuterXml;
            ele.UpdateChild("TableCloseXml").InnerXml = ele.OwnerDocument.CreateCDataSection(TableCloseXml).OuterXml;

            var eleRows = ele.UpdateChild("rows");

            foreach (var rowType in RowsByType.Keys) {
                var eleRowType = eleRows.UpdateChild("row-type");
                eleRowType.UpdateAttr("type", GetRowTypeString(rowType));

                foreach (var row in RowsByType[rowType]) {
                    var eleRow = eleRowType.UpdateChild("row");
                    eleRow.InnerXml = ele.OwnerDocument.CreateCDataSection(row.Xml).OuterXml;
                }
            }

            var elePreviewImages = ele.UpdateChild("preview-images");

            // Each image string is written as plain text; base64 needs no CDATA.
            if (PreviewImagesBase64 != null) {
                foreach (var imageString in PreviewImagesBase64) {
                    var elePreviewImage = elePreviewImages.UpdateChild("preview-image");
                    elePreviewImage.InnerText = imageString;
                }
            }
        }

        /// <summary>
        /// Needs Id and Name attributes and the four fragment children; if one is missing, .Value
        /// or .InnerText on null throws NullReferenceException.
        /// </summary>
        public void UpdateFromXml(XmlNode ele) {
            Id = ele.Attributes["Id"].Value;
            Name = ele.Attributes["Name"].Value;

            PreXml = ele.SelectSingleNode("PreXml").InnerText;
            PostXml = ele.SelectSingleNode("PostXml").InnerText;
            TableOpenXml = ele.SelectSingleNode("TableOpenXml").InnerText;
            TableCloseXml = ele.SelectSingleNode("TableCloseXml").InnerText;

            RowsByType.Clear();

            foreach (XmlElement eleRowByType in ele.SelectNodes("rows/row-type")) {
                var type = GetRowTypeFrom_String(eleRowByType.Attributes["type"].Value);
                // Two row-type elements with the same type name make Add throw ArgumentException.
                RowsByType.Add(type, new List<XmlRow>());

                foreach (XmlElement eleRow in eleRowByType.SelectNodes("row")) {
                    RowsByType[type].Add(new XmlRow(eleRow.InnerText));
                }
            }

            // Replaces the list, so images from before the load are dropped.
            PreviewImagesBase64 = new List<string>();

            foreach (XmlElement ele_preview in ele.SelectNodes("preview-images/preview-image")) {
                PreviewImagesBase64.Add(ele_preview.InnerText);
            }
        }

        /// <summary>
        /// Must stay in step with GetRowTypeFrom_String. The stored names come from nameof, so
        /// renaming one of these classes changes the saved name, and files saved under the old name
        /// fail to load.
        /// </summary>
        private static string GetRowTypeString(Type type) {
            if (type == typeof(DocValueCell))
                return nameof(DocValueCell);
            if (type == typeof(DocFormulaCell))
                return nameof(DocFormulaCell);
            if (type == typeof(DocInputsHeading))
                return nameof(DocInputsHeading);
            if (type == typeof(DocFormulasHeading))
                return nameof(DocFormulasHeading);
            if (type == typeof(DocGroup))
                return nameof(DocGroup);
            if (type == typeof(TableStart))
                return nameof(TableStart);
            if (type == typeof(TableEnd))
                return nameof(TableEnd);
            throw new NotSupportedException();
        }

        private static Type GetRowTypeFrom_String(string type) {
            switch (type) {
                case nameof(DocValueCell):
                    return typeof(DocValueCell);
                case nameof(DocFormulaCell):
                    return typeof(DocFormulaCell);
                case nameof(DocInputsHeading):
                    return typeof(DocInputsHeading);
                case nameof(DocFormulasHeading):
                    return typeof(DocFormulasHeading);
                case nameof(DocGroup):
                    return typeof(DocGroup);
                case nameof(TableStart):
                    return typeof(TableStart);
                case nameof(TableEnd):
                    return typeof(TableEnd);
                default:
                    throw new NotSupportedException();
            }
        }
    }

}
