/*
 * Keeps the application-wide table templates and column-offset templates in two static lists. Each
 * list is built on first read from an embedded resource and then from an optional user file in the
 * app data folder. Built-in entries are flagged IsBuiltIn, and Save writes only the others back,
 * so the user files do not repeat the embedded ones. Once a list exists it is not reloaded.
 */
using Extensions;
using FormulaMath.Models.Documentation.Templates;
using FormulaMath.Resources;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Models.Documentation
{
    public static class DocumentationManager
    {
        private static string TableTemplatesFilePath() => Path.Combine(JalbeVex.Common.Utility.GetAppDataFolder(), "Templates-Tables.xml");

        private static string ColumnOffsetTemplatesFilePath() => Path.Combine(JalbeVex.Common.Utility.GetAppDataFolder(), "Templates-ColumnOffsets.xml");

        private static List<XmlTable> xmlTableTemplates;
        public static List<XmlTable> XmlTableTemplates
        {
            get
            {
                // The first read builds the list; later reads return the same list object, so
                // callers add or remove templates in place before calling Save.
                if (xmlTableTemplates == null) LoadXmlTableTemplates();
                return xmlTableTemplates;
            }
        }

        private static void LoadXmlTableTemplates()
        {
            // The field is assigned before anything is read, so a load that throws leaves a partly
            // filled list that later reads keep returning.
            xmlTableTemplates = new List<XmlTable>();

            // Built-ins are added first, so they come before user templates in the list.
            LoadBuiltInXmlTableTemplates();

            // With no user file only the built-ins remain.
            if (!File.Exists(TableTemplatesFilePath())) return;

            var doc = new XmlDocument();
            doc.Load(TableTemplatesFilePath());
            foreach (XmlElement ele in doc.SelectNodes("templates/table-templates/table-template"))
            {
                var newItem = new XmlTable("");
                newItem.UpdateFromXml(ele);
                xmlTableTemplates.Add(newItem);
            }
        }

        private static void LoadBuiltInXmlTableTemplates()
        {
            var doc = new XmlDocument();
            doc.LoadXml(EmbeddedResourceUtility.DefaultTemplates_Templates_Tables_xml);
            foreach (XmlElement ele in doc.SelectNodes("templates/table-templates/table-template"))
            {
                var newItem = new XmlTable("");
                newItem.UpdateFromXml(ele);
                // Set after UpdateFromXml, so embedded templates are flagged built-in whatever
                // their XML says.
                newItem.IsBuiltIn = true;
                xmlTableTemplates.Add(newItem);
            }
        }

        private static void SaveXmlTableTemplates()
        {
            var doc = new XmlDocument();
            XmlNode root = doc.CreateElement("templates");
            doc.AppendChild(root);

            var list = doc.CreateElement("table-templates");
            root.AppendChild(list);
            // Reading through the property loads the list first if needed, so saving before any
            // read still keeps the user file's templates.
            foreach (var item in (from c in XmlTableTemplates where !c.IsBuiltIn select c))
            {
                var ele = list.AddChild("table-template");
                item.UpdateXml(ele);
            }

            doc.Save(TableTemplatesFilePath());
        }

        private static List<ColumnOffsets> columnOffsetTemplates;

        public static List<ColumnOffsets> ColumnOffsetTemplates
        {
            get
            {
                if (columnOffsetTemplates == null) LoadColumnOffsetTemplates();
                return columnOffsetTemplates;
            }
        }

        private static void LoadColumnOffsetTemplates()
        {
            columnOffsetTemplates = new List<ColumnOffsets>();

            LoadBuiltInColumnOffsetTemplates();

            if (!File.Exists(ColumnOffsetTemplatesFilePath())) return;

            var doc = new XmlDocument();
            doc.Load(ColumnOffsetTemplatesFilePath());
            foreach (XmlElement ele in doc.SelectNodes("templates/column-offset-templates/cell-layout"))
            {
                // User entries keep the is-built-in value from the file; entries written by
                // SaveColumnOffsetTemplates carry false.
                columnOffsetTemplates.Add(ColumnOffsets.FromXml(ele));
            }
        }

        private static void LoadBuiltInColumnOffsetTemplates()
        {
            var doc = new XmlDocument();
            doc.LoadXml(EmbeddedResourceUtility.DefaultTemplates_Templates_ColumnOffsets_xml);
            foreach (XmlElement ele in doc.SelectNodes("templates/column-offset-templates/cell-layout"))
            {
                var colset = ColumnOffsets.FromXml(ele);
                colset.IsBuiltIn = true;
                columnOffsetTemplates.Add(colset);
            }
        }

        private static void SaveColumnOffsetTemplates()
        {
            var doc = new XmlDocument();
            XmlNode root = doc.CreateElement("templates");
            doc.AppendChild(root);

            var list = doc.CreateElement("column-offset-templates");
            root.AppendChild(list);

            foreach (var item in (from c in ColumnOffsetTemplates where !c.IsBuiltIn select c))
            {
                list.AppendChild(item.ToXml(doc, "cell-layout"));
            }

            // doc.Save overwrites the whole file.
            doc.Save(ColumnOffsetTemplatesFilePath());
        }

        public static void Save()
        {
            SaveXmlTableTemplates();
            // Tables are saved first; if that throws, the column-offset file is not written.
            SaveColumnOffsetTemplates();
        }
    }
}
