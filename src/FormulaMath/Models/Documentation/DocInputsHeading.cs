/*
 * Keeps the XmlRow list it was built with; the list is stored, not copied, so changes made through
 * XmlRows or by the caller show in both.
 */
using System.Collections.Generic;
using FormulaMath.Models.Documentation.Templates;

namespace FormulaMath.Models.Documentation
{
    public class DocInputsHeading : BaseDocObject
    {
        private readonly List<XmlRow> xmlRows;

        public DocInputsHeading(long changeMonitorId, BaseDocObject parent, List<XmlRow> xmlRows) : base(changeMonitorId, parent)
        {
            this.xmlRows = xmlRows;
        }

        public List<XmlRow> XmlRows
        {
            get => xmlRows;
        }
    }
}
