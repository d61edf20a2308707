/*
 * Wraps an Excel chart as a named documentation item whose display name is its name. ToImage
 * exports the chart to a temporary PNG file and loads it back as an image. ToXml builds a
 * "doc-chart" element filled by UpdateXml, which writes the base attributes and then Name.
 * UpdateFromXml sets the base attributes and the name only.
 */
using Extensions;
using Microsoft.Office.Interop.Excel;

namespace FormulaMath.Models.Documentation
{
    public class DocChart : BaseDocItem
    {
        public DocChart(long changeMonitorId, BaseDocObject parent, string name, Chart underlyingChart, DocumentationProject docProject) : base(changeMonitorId, parent, docProject)
        {
            Name = name;
            UnderlyingChart = underlyingChart;
        }

        public Chart UnderlyingChart { get; private set; }

        /// <summary>
        /// Only the getter is overridden, so assigning DisplayName, as the base UpdateFromXml does,
        /// stores a value that this getter does not return.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return Name;
            }
        }

        public string Name { get; set; }

        public System.Drawing.Image ToImage()
        {
            // GetTempFileName creates an empty file with a unique name, and Export writes the PNG
            // over it.
            var path = System.IO.Path.GetTempFileName();
            try
            {
                UnderlyingChart.Export(path, "PNG", false);
                // The image is read from the file's bytes, so the file is not held open and the
                // delete below can remove it.
                return System.Drawing.Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(path)));
            }
            finally
            {
                try
                {
                    // A failed delete is swallowed, so it cannot replace the returned image or an
                    // exception from the export.
                    System.IO.File.Delete(path);
                }
                catch
                {

                }
            }
        }


        public override System.Xml.XmlElement ToXml(System.Xml.XmlDocument doc)
        {
            var ele = doc.CreateElement("doc-chart");
            UpdateXml(ele);
            return ele;
        }

        public void UpdateXml(System.Xml.XmlElement ele)
        {
            base.UpdateXml(ele);

            ele.SetAttributeEx("Name", Name);
        }

        public void UpdateFromXml(System.Xml.XmlNode ele)
        {
            base.UpdateFromXml(ele);
            Name = ele.Attributes["Name"].Value;
        }
    }
}
