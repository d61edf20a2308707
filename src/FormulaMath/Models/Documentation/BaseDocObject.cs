/*
 * Base node of the documentation tree: each object carries a generated id, a display name, a
 * change-monitor id and a parent link. UpdateXml and UpdateFromXml write and read the first three
 * as attributes, and derived classes call them first from their own versions. ToXml has to be
 * overridden, as the base version throws. Disposal only clears the parent link.
 */
using System;
using Extensions;
using JalbeVex.Common;

namespace FormulaMath.Models.Documentation
{
    public class BaseDocObject : DisposableEx
    {
        public BaseDocObject(long changeMonitorId, BaseDocObject parent)
        {
            ChangeMonitorId = changeMonitorId;
            Parent = parent;
        }

        public override void DisposeManagedResources()
        {
            // A disposed child lets go of its parent; the parent and the rest of the tree stay.
            Parent = null;
        }

        public override void DisposeNativeResources()
        {
        }

        public virtual string DisplayName { get; set; } = "TODO: DisplayName";
        public long ChangeMonitorId { get; private set; }
        /// <summary>
        /// A new object gets "FMATH:" followed by the GUID's 32 hex digits with the hyphens
        /// removed; UpdateFromXml replaces it with the stored id.
        /// </summary>
        public string Id { get; set; } = "FMATH:" + Guid.NewGuid().ToString().Replace("-","");
        public BaseDocObject Parent { get; set; }

        public virtual System.Xml.XmlElement ToXml(System.Xml.XmlDocument doc)
        {
            throw new Exception("This should be overridden in child class.");
        }

        public void UpdateXml(System.Xml.XmlElement ele)
        {
            ele.SetAttributeEx("Id", Id);
            ele.SetAttributeEx("DisplayName", DisplayName);
            ele.SetAttributeEx("ChangeMonitorId", ChangeMonitorId);
        }

        public void UpdateFromXml(System.Xml.XmlNode ele)
        {
            Id = ele.Attributes["Id"].Value;
            DisplayName = ele.Attributes["DisplayName"].Value;
            // long.Parse throws when the attribute holds something other than a whole number in
            // the long range.
            ChangeMonitorId = long.Parse(ele.Attributes["ChangeMonitorId"].Value);
        }
    }
}
