using System.Collections.Generic;
using FormulaMath.Models.Documentation.Templates;

namespace FormulaMath.Models.Documentation
{
    /// <summary>
    /// Heading for a block of formulas, holding the rows it was built from.
    /// </summary>
    public class DocFormulasHeading : BaseDocObject
    {
        public DocFormulasHeading(long changeMonitorId, BaseDocObject parent, List<XmlRow> xmlRows) : base(changeMonitorId, parent)
        {
            XmlRows = xmlRows;
        }

        public List<XmlRow> XmlRows { get; }
    }
}
