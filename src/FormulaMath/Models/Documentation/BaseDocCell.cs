/*
 * Wraps one Excel cell as a node in the documentation tree, adding address, value and text reads
 * to the id, display name and change-monitor id kept by the base classes. UpdateXml writes the
 * base attributes, then the full address from GetExternalAddress and the column-offset template
 * id. UpdateFromXml reads the same attributes back and finds the cell again by looking up that
 * address through the host application. ExtraColumnInfo picks a shared template by id, or the
 * project default when no id is set.
 */
using System;
using System.Linq;
using ExcelAddinHelpers;
using Extensions;
using FormulaEvaluation;
using Microsoft.Office.Interop.Excel;

namespace FormulaMath.Models.Documentation
{
    public class BaseDocCell : BaseDocItem
    {
        public BaseDocCell(Range cell, long changeMonitorId, BaseDocObject parent, DocumentationProject docProject) : base(changeMonitorId, parent, docProject)
        {
            UnderlyingCell = cell;
        }

        public override void DisposeManagedResources()
        {
            UnderlyingCell = null;
            base.DisposeManagedResources();
        }

        public override void DisposeNativeResources()
        {
            base.DisposeNativeResources();
        }

        public Range UnderlyingCell { get; private set; }

        public string Address
        {
            // Dropping the "$" markers makes an absolute address such as "$B$3" read as "B3".
            get { return UnderlyingCell.get_Address(ReferenceStyle: XlReferenceStyle.xlA1).Replace("$", ""); }
        }

        public string AddressFull
        {
            get { return RangeExtensions.GetExternalAddress(UnderlyingCell, false, false); }
        }

        public string Value
        {
            // Gives the cell's value as a string, or null when the value is null; Text below gives
            // the cell's displayed text instead.
            get { return UnderlyingCell.Value?.ToString(); }
        }

        public string Text
        {
            get { return UnderlyingCell.Text?.ToString(); }
        }

        public string ExtraColumnInfoId { get; set; }

        public ColumnOffsets ExtraColumnInfo
        {
            get
            {
                // Single throws when no template, or more than one template, has this id.
                if (ExtraColumnInfoId != null)
                    return DocumentationManager.ColumnOffsetTemplates.Single(x => x.Id == ExtraColumnInfoId);
                else
                    return DocProject.DefaultColumnOffset;
            }
        }

        protected int? GetExtraColumnValue(ColumnOffsets obj, string propName)
        {
            // GetProperty returns null for an unknown name, so GetValue then throws; the cast
            // throws unless the property holds an int or a null.
            return (int?)obj.GetType().GetProperty(propName).GetValue(obj, null);
        }

        protected object GetPropValue(object obj, string propName)
        {
            return obj.GetType().GetProperty(propName).GetValue(obj, null);
        }

        public void UpdateXml(System.Xml.XmlElement ele)
        {
            base.UpdateXml(ele);

            ele.SetAttributeEx("AddressFull", AddressFull);
            ele.SetAttributeEx("ExtraColumnInfoId", ExtraColumnInfoId);
        }

        public void UpdateFromXml(System.Xml.XmlNode ele)
        {
            base.UpdateFromXml(ele);

            // The attribute indexer returns null for a missing attribute, so reading Value throws
            // when either attribute is absent.
            ExtraColumnInfoId = ele.Attributes["ExtraColumnInfoId"].Value;
            var addressFull = ele.Attributes["AddressFull"].Value;
            // Resolves the stored address through the running host application, and the cell is
            // only replaced after that lookup.
            var rng = ServiceLocator.GetHost().App.get_Range(addressFull);
            if (rng == null)
                throw new NotImplementedException();
            UnderlyingCell = rng;
        }
    }
}
