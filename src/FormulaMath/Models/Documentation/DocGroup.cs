/*
 * Keeps a named list of documentation objects and writes or reads it as a doc-group XML element.
 * The Name attribute holds Name, and the child elements hold Items in list order.
 */
using System.Collections.Generic;
using System.Xml;
using DocItemFactories;
using Extensions;

namespace FormulaMath.Models.Documentation
{
    /// <summary>
    /// A named group of documentation items, saved with its items as children.
    /// </summary>
    public class DocGroup : BaseDocItem
    {
        public DocGroup(long changeMonitorId, BaseDocObject parent, DocumentationProject docProject) : base(changeMonitorId, parent, docProject)
        {
        }

        public string Name { get; set; }

        public override string DisplayName
        {
            get { return Name; }
        }

        public List<BaseDocObject> Items { get; } = new List<BaseDocObject>();

        public override XmlElement ToXml(XmlDocument doc)
        {
            var ele = doc.CreateElement("doc-group");
            UpdateXml(ele);
            ele.SetAttributeEx("Name", Name);
            foreach (var item in Items)
                ele.AppendChild(item.ToXml(doc));
            return ele;
        }

        public void UpdateFromXml(XmlNode ele)
        {
            base.UpdateFromXml(ele);
            // The Name attribute must be present, because a missing one gives null here and
            // reading Value throws.
            Name = ele.Attributes["Name"].Value;
            // DocItemFactory builds each child node into an item whose parent is this group. Items
            // are appended, so any items already in the list stay.
            foreach (XmlNode itemNode in ele.ChildNodes)
                Items.Add(DocItemFactory.CreateItem(itemNode, this));
        }
    }
}
