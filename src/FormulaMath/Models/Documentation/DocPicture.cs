/*
 * Wraps a picture on an Excel sheet, uses its name as the display label, and saves only the base
 * attributes plus Name under a "doc-picture" element with no SourceType attribute.
 */
using Excel = Microsoft.Office.Interop.Excel;
using ExcelDna.Integration;
using Extensions;
using JalbeVex.CommonForExcelAddins.Utilities;
using FormulaMath.Models.Documentation.Templates;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

namespace FormulaMath.Models.Documentation
{
    public class DocPicture : BaseDocItem
    {
        private Excel.Picture underlyingPicture;

        public DocPicture(long changeMonitorId, BaseDocObject parent, string name, Excel.Picture underlyingPicture, DocumentationProject docProject) : base(changeMonitorId, parent, docProject)
        {
            Name = name;
            UnderlyingPicture = underlyingPicture;
        }

        public Excel.Picture UnderlyingPicture
        {
            get => underlyingPicture;
            private set => underlyingPicture = value;
        }

        public override string DisplayName
        {
            get { return Name; }
        }

        public string Name { get; set; }

        /// <summary>
        /// Gets the bitmap by copying the picture to the Windows clipboard and reading it back,
        /// which replaces whatever the clipboard held; Windows Forms clipboard calls need an STA
        /// thread. Returns null when the clipboard is empty or holds no bitmap.
        /// </summary>
        public Image ToImage()
        {
            UnderlyingPicture.Copy();
            if (System.Windows.Forms.Clipboard.GetDataObject() != null)
            {
                var data = System.Windows.Forms.Clipboard.GetDataObject();

                if (data != null && data.GetDataPresent(DataFormats.Bitmap))
                    return (Image)data.GetData(DataFormats.Bitmap, true);
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public override XmlElement ToXml(XmlDocument doc)
        {
            var ele = doc.CreateElement("doc-picture");
            UpdateXml(ele);
            return ele;
        }

        public void UpdateXml(XmlElement ele)
        {
            base.UpdateXml(ele);
            ele.AddAttribute("Name", Name);
        }

        public void UpdateFromXml(XmlNode ele)
        {
            base.UpdateFromXml(ele);

            // Throws NullReferenceException if the Name attribute is missing.
            Name = ele.Attributes["Name"].Value;
        }
    }
}
