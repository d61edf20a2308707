/*
 * Pairs a name and a TemplateTable with the document objects bound to it; the bound list is
 * created once and changed in place through BoundObjects. It has no XML methods.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using ExcelDna.Integration;
using JalbeVex.Common;
using JalbeVex.CommonForExcelAddins.Utilities;
using FormulaMath.Models.Documentation.Templates;

namespace FormulaMath.Models.Documentation
{
    public class DocTable
    {
        private readonly List<BaseDocObject> boundObjects = new List<BaseDocObject>();

        public string Name { get; set; }

        public TemplateTable TemplateTable { get; set; }

        public List<BaseDocObject> BoundObjects
        {
            get { return boundObjects; }
        }
    }
}
