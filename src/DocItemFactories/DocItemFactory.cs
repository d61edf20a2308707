/*
 * Turns one saved XML element into a document item: the element name picks the class, a blank
 * instance is built, and that class's own UpdateFromXml reads the attributes. DocModel.FromXml
 * calls it once for each child of the Items element.
 */
using System;
using System.Xml;
using FormulaMath.Models.Documentation;

namespace DocItemFactories
{
    internal sealed class DocItemFactory
    {
        /// <summary>
        /// The given parent is attached to whichever item is built; top-level items loaded by
        /// DocModel.FromXml get null.
        /// </summary>
        public static BaseDocItem CreateItem(XmlNode node, BaseDocObject parent)
        {
            var nodeName = node.Name;

            if (nodeName == "doc-value-cell")
            {
                // Every branch builds with the same placeholders, change monitor id 0 and no
                // project, and relies on UpdateFromXml to fill in the saved state.
                var valueCell = new DocValueCell(null, 0L, parent, null);
                valueCell.UpdateFromXml(node);
                return valueCell;
            }

            if (nodeName == "doc-formula-cell")
            {
                var formulaCell = new DocFormulaCell(null, 0L, parent, null);
                formulaCell.UpdateFromXml(node);
                return formulaCell;
            }

            if (nodeName == "doc-custom-table")
            {
                var customTable = new DocCustomTable("xxx", 0L, parent, null, null);
                customTable.UpdateFromXml(node);
                return customTable;
            }

            if (nodeName == "doc-group")
            {
                var group = new DocGroup(0L, parent, null);
                group.UpdateFromXml(node);
                return group;
            }

            // An imported image is the "doc-picture" that carries a SourceType.
            if (nodeName == "doc-picture" && node.Attributes["SourceType"] != null)
            {
                var imageImported = new DocImageImported(0L, parent, DocImageImported.SourceTypes.File, null, null);
                imageImported.UpdateFromXml(node);
                return imageImported;
            }

            // Any other element name, including the "doc-picture" of an Excel picture, ends the
            // whole load with this exception.
            throw new NotSupportedException(nodeName);
        }
    }
}
