/*
 * Keeps one current documentation project as a lazily created static instance, with its model,
 * cell layouts, table templates and file path. Layout changes go through CellLayouts_Add and
 * CellLayouts_Remove, which raise OnCellLayoutsChanged. Save writes the project as XML to FilePath
 * or asks for a path first; Load and CreateNewProject dispose the current instance and replace it.
 * Only the cell layouts and the model are saved, so DefaultColumnOffset and TemplateTables come
 * back as their defaults after loading.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using ExcelDna.Integration;
using JalbeVex.Common;
using FormulaMath.Models.Documentation.Templates;
using FormulaMath.Resources;
using System.Windows.Forms;

namespace FormulaMath.Models.Documentation
{
    public class DocumentationProject : DisposableEx
    {
        public delegate void ColumnOffsetsEvent(ColumnOffsets offsets);

        /// <summary>
        /// Subscribers belong to one instance; after CreateNewProject or Load the new instance
        /// starts with none.
        /// </summary>
        public ColumnOffsetsEvent OnCellLayoutsChanged;
        private static DocumentationProject instance;
        private string filePath;
        /// <summary>
        /// Set true only by Save after a successful write; calling SaveAs on its own leaves it
        /// unchanged.
        /// </summary>
        internal bool isSaved;

        public DocModel Model
        {
            get => model;
            set => model = value;
        }

        private ColumnOffsets defaultColumnOffset = ColumnOffsets.Default();
        private DocModel model = new DocModel();
        private readonly List<ColumnOffsets> cellLayouts = new List<ColumnOffsets>();

        private List<ColumnOffsets> CellLayoutsList() => cellLayouts;
        public ReadOnlyCollection<ColumnOffsets> CellLayouts
        {
            // A read-only view of the live list: it reflects later changes, but edits must go
            // through CellLayouts_Add or CellLayouts_Remove.
            get => CellLayoutsList().AsReadOnly();
        }

        private List<TemplateTable> templateTables = new List<TemplateTable>();

        public List<TemplateTable> TemplateTables
        {
            get => templateTables;
            set => templateTables = value;
        }

        public string FilePath
        {
            get => filePath;
            set => filePath = value;
        }

        public static void KillInstance()
        {
            instance?.Dispose();
            instance = null;
        }

        public static DocumentationProject Instance
        {
            get
            {
                // Creates a blank project on first access, including after KillInstance.
                if (instance == null)
                {
                    instance = NewProject();
                }

                return instance;
            }
        }

        public static void CreateNewProject()
        {
            // Disposes the old instance and its model before replacing it.
            instance?.Dispose();
            instance = NewProject();
        }

        public override void DisposeManagedResources()
        {
            Model.Dispose();
        }

        public override void DisposeNativeResources()
        {
        }

        private DocumentationProject()
        {
            TemplateTables.Add(TemplateTable.Default());
            DefaultColumnOffset = ColumnOffsets.Default();
            // Raises OnCellLayoutsChanged, but no handler can be attached during construction.
            CellLayouts_Add(ColumnOffsets.Default());
        }

        public void RaiseOnCellLayoutsChanged(ColumnOffsets offsets)
        {
            OnCellLayoutsChanged?.Invoke(offsets);
        }

        public ColumnOffsets DefaultColumnOffset
        {
            get => defaultColumnOffset;
            set => defaultColumnOffset = value;
        }

        public void CellLayouts_Add(ColumnOffsets offsets)
        {
            CellLayoutsList().Add(offsets);

            RaiseOnCellLayoutsChanged(offsets);
        }

        public void CellLayouts_Remove(ColumnOffsets offsets)
        {
            // List.Remove compares by reference because ColumnOffsets does not override Equals;
            // the event fires even when nothing was removed.
            CellLayoutsList().Remove(offsets);

            RaiseOnCellLayoutsChanged(offsets);
        }

        public DialogResult Save()
        {
            // A stored path is used directly only when its folder exists; otherwise the user picks
            // a file. Success returns Yes; a cancelled dialog returns its own result, such as
            // Cancel.
            if (!String.IsNullOrWhiteSpace(FilePath) && Directory.Exists(Path.GetDirectoryName(FilePath)))
            {
                WriteToFile();
                isSaved = true;
                return DialogResult.Yes;
            }
            else
            {
                var result = SaveAs();
                if (result == DialogResult.Yes) isSaved = true;
                return result;
            }
        }

        /// <summary>
        /// WriteAllText overwrites an existing file.
        /// </summary>
        private void WriteToFile() => File.WriteAllText(FilePath, ToXml().OuterXml);

        public DialogResult SaveAs()
        {            
            var d = new SaveFileDialog();
            d.Filter = "FormulaMath Documentation Project|*.fdp";
            var result = d.ShowDialog();
            // The chosen path is stored before writing, so FilePath changes even if the write then
            // throws.
            if (result != DialogResult.OK) return result;

            FilePath = d.FileName;
            WriteToFile();
            return DialogResult.Yes;
        }

        /// <summary>
        /// Disposes the old instance and replaces it; a read or parse error leaves the current
        /// project in place.
        /// </summary>
        public static void Load(string file)
        {
            var result = DocumentationProject.FromXml(File.ReadAllText(file));
            // FilePath is taken from the file that was read, not from the XML.
            result.FilePath = file;
            instance?.Dispose();
            instance = result;
        }

        public static DocumentationProject NewProject()
        {
            return new DocumentationProject()
            {
                isSaved = false
            };
        }

        public XmlElement ToXml()
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement("doc-project");
            doc.AppendChild(root);

            var offsetsNode = doc.CreateElement("cell-layouts");
            root.AppendChild(offsetsNode);

            foreach (var offsets in CellLayouts)
            {
                offsetsNode.AppendChild(offsets.ToXml(doc, "cell-layout"));
            }


            // The model writes its own layouts and items under the "model" element, separate from
            // the project's cell-layouts.
            var modelNode = Model.ToXml(doc, "model");
            root.AppendChild(modelNode);

            return root;
        }

        public static DocumentationProject FromXml(string xml)
        {
            // The saved layouts, the default among them, replace the one the constructor put in.
            var project = new DocumentationProject();
            project.cellLayouts.Clear();

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // Throws if the root element is not "doc-project", since root is then null.
            System.Xml.XmlNode root = doc.SelectSingleNode("doc-project");

            // Each layout goes through CellLayouts_Add, raising the event once per layout on a
            // project that no handler can see yet.
            foreach (XmlElement cell_layoutNode in root.SelectNodes("cell-layouts/cell-layout"))
            {
                project.CellLayouts_Add(ColumnOffsets.FromXml(cell_layoutNode));
            }

            var modelNode = root.SelectSingleNode("model");
            project.Model = DocModel.FromXml(modelNode);

            return project;
        }
    }
}
