/*
 * Holds a picture stored inside the project as base64 text, together with where it came from, a
 * file name or the clipboard. It is saved as a "doc-picture" element whose SourceType attribute
 * lets DocItemFactory tell it apart from other pictures when loading.
 */
using Excel=Microsoft.Office.Interop.Excel;
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using ExcelDna.Integration;
using Extensions;
using JalbeVex.Common;
using JalbeVex.CommonForExcelAddins.Utilities;
using FormulaMath.Models.Documentation.Templates;
using OfficeDocuments;

namespace FormulaMath.Models.Documentation
{
    public class DocImageImported : BaseDocItem
    {
        public DocImageImported(long changeMonitorId, BaseDocObject parent, SourceTypes sourceType, string sourceName, DocumentationProject docProject) : base(changeMonitorId, parent, docProject)
        {
            SourceType = sourceType;
            SourceName = sourceName;
        }

        public override string DisplayName
        {
            // For a clipboard image SourceName is not shown, so the label is the fixed word
            // "Clipboard".
            get { return SourceType == SourceTypes.File ? SourceName : "Clipboard"; }
        }

        public string ImageBase64 { get; set; }

        /// <summary>
        /// Calls OfficeHelper.Base64ToImage on every read; this class keeps no decoded image.
        /// </summary>
        public Image Image { get { return OfficeHelper.Base64ToImage(ImageBase64); } }

        public string SourceName { get; set; }

        public SourceTypes SourceType { get; set; }

        public enum SourceTypes
        {
            File,
            Clipboard
        }

        public override XmlElement ToXml(XmlDocument doc)
        {
            var ele = doc.CreateElement("doc-picture");
            UpdateXml(ele);
            return ele;
        }

        public void UpdateXml(XmlElement ele)
        {
            // Base attributes are written first, then the three own attributes; UpdateFromXml
            // reads them back in the same split.
            base.UpdateXml(ele);
            ele.AddAttribute("SourceName", SourceName);
            ele.AddAttribute("SourceType", SourceType);
            ele.AddAttribute("ImageBase64", ImageBase64);
        }

        /// <summary>
        /// Throws if any attribute is missing; SourceType must match an enum member name, for
        /// example "File".
        /// </summary>
        public void UpdateFromXml(XmlNode ele)
        {
            base.UpdateFromXml(ele);

            SourceName = ele.Attributes["SourceName"].Value;
            SourceType = (SourceTypes)Enum.Parse(typeof(SourceTypes), ele.Attributes["SourceType"].Value);
            ImageBase64 = ele.Attributes["ImageBase64"].Value;
        }
    }
}
