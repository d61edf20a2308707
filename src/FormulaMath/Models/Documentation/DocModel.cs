/*
 * Holds a documentation model's top-level items and its cell layouts, writes both to XML under
 * AvailableExtraColumnInfos and Items, and rebuilds them from that XML. Loading hands each item
 * element to DocItemFactory, so an unknown element stops the whole load. Disposing disposes every
 * top-level item and empties the list.
 */
using DocItemFactories;
using Extensions;
using JalbeVex.Common;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Models.Documentation
{
    public class DocModel: DisposableEx
    {
        private List<ColumnOffsets> availableExtraColumnInfos = new List<ColumnOffsets>();
        private readonly List<BaseDocObject> items = new List<BaseDocObject>();

        public List<ColumnOffsets> AvailableExtraColumnInfos
        {
            get => availableExtraColumnInfos;
            set => availableExtraColumnInfos = value;
        }

        public List<BaseDocObject> Items
        {
            get { return items; }
        }

        public override void DisposeManagedResources()
        {
            foreach (var item in Items) item.Dispose();
            Items.Clear();
        }

        public override void DisposeNativeResources()
        {
        }

        /// <summary>
        /// Keeps the order of Items and returns a new list, so later changes to Items do not affect
        /// it.
        /// </summary>
        public List<T> ItemsByType<T>() => (from c in Items where c is T select c).Cast<T>().ToList();

        /// <summary>
        /// Flattens one level only: each top-level item is followed by the direct children of a
        /// DocCustomTable or DocGroup. For [group(a, b), c] the result is [group, a, b, c]; a group
        /// nested inside a group adds itself but not its own children.
        /// </summary>
        public List<BaseDocObject> GetFlattenedItems()
        {
            var list = new List<BaseDocObject>();
            foreach (var baseDocObject in Items)
            {
                list.Add(baseDocObject);
                list.AddRange(GetChildItems(baseDocObject));
            }
            return list;
        }

        private List<BaseDocObject> GetChildItems(BaseDocObject item)
        {
            var list = new List<BaseDocObject>();
            if (item is DocCustomTable)
            {
                var tableValue = item as DocCustomTable;
                list.AddRange(tableValue.Items);
            }
            else if (item is DocGroup)
            {
                var groupItem = item as DocGroup;
                list.AddRange(groupItem.Items);
            }
            return list;
        }

        public XmlElement ToXml(XmlDocument doc, string name = "doc-model")
        {
            var ele = doc.CreateElement(name);

            // Layouts are written before items; FromXml looks each section up by name, so their
            // order does not matter on reading.
            var offsetsNode = ele.AddChild("AvailableExtraColumnInfos");
            foreach (var c in AvailableExtraColumnInfos)
            {
                offsetsNode.AppendChild(c.ToXml(doc, "cell-layout"));
            }

            var itemsNode = ele.AddChild("Items");
            foreach (var c in Items)
            {
                itemsNode.AppendChild(c.ToXml(doc));
            }

            return ele;
        }

        public static DocModel FromXml(XmlNode ele)
        {
            var modelResult = new DocModel();

            // SelectSingleNode returns null when the element is missing, so both sections must
            // exist or the load throws.
            foreach (XmlNode offsetNode in ele.SelectSingleNode("AvailableExtraColumnInfos").ChildNodes)
            {
                modelResult.AvailableExtraColumnInfos.Add(ColumnOffsets.FromXml(offsetNode));
            }

            foreach (var itemNode in ele.SelectSingleNode("Items").ChildNodes)
            {
                var item = DocItemFactory.CreateItem(itemNode as XmlNode, null);
                modelResult.Items.Add(item);
            }

            return modelResult;
        }
    }
}
