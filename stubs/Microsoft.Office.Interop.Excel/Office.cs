// Stand-in for Office's LanguageSettings and CommandBars (Microsoft.Office.Core) and the VBA editor object (Microsoft.Vbe.Interop).
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

namespace Microsoft.Office.Core
{
    // The stand-in plays an English (United States, 1033) Excel.
    public class LanguageSettings
    {
        public Indexer<int> LanguageID => new Indexer<int>(a => 1033);
    }

    // Office's ribbon commands: the equation commands mark the selected text box as an equation (its text stays linear),
    // AlignLeft records left alignment on the selected text box or cells.
    public class CommandBars
    {
        static readonly string[] Known = { "EquationInsertNew", "EquationProfessional", "AlignLeft" };
        readonly _Application app;
        internal CommandBars(_Application app) { this.app = app; }
        public int Count => Known.Length;

        public void ExecuteMso(string idMso)
        {
            if (!GetEnabledMso(idMso)) throw new COMException("The command " + idMso + " is not available.");
            var sel = app?.Selection;
            var shape = (sel as Microsoft.Office.Interop.Excel.TextBox)?.ShapeRange[1] ?? (sel as ShapeRange)?[1];
            if (idMso == "AlignLeft")
            {
                if (shape != null) shape.Alignment = "Left";
                else foreach (var a in ((Range)sel).A) ((Range)sel).Ws.X.Range(a.R1, a.C1, a.R2, a.C2).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Left;
            }
            else shape.IsEquation = true;
        }

        // The stand-in has no cell edit mode, so commands such as FileNewDefault are always available.
        public bool GetEnabledMso(string idMso) => !Known.Contains(idMso) ? true :
            idMso == "AlignLeft" ? app?.Selection != null : Known.Contains(idMso) && (app?.Selection is Microsoft.Office.Interop.Excel.TextBox || app?.Selection is ShapeRange);
    }
}

namespace Microsoft.Office.Core
{
    // The custom XML parts of a workbook, kept with the workbook while it is open (not written to the file).
    public class CustomXMLParts : System.Collections.IEnumerable
    {
        readonly System.Collections.Generic.List<CustomXMLPart> parts;
        internal CustomXMLParts(System.Collections.Generic.List<CustomXMLPart> parts) { this.parts = parts; }
        public int Count => parts.Count;

        public CustomXMLPart Add(string XML = "")
        {
            var part = new CustomXMLPart(parts, XML);
            parts.Add(part);
            return part;
        }

        public CustomXMLPart SelectByID(string Id) => parts.FirstOrDefault(p => p.Id == Id);
        public System.Collections.IEnumerator GetEnumerator() => parts.ToList().GetEnumerator();
    }

    public class CustomXMLPart
    {
        readonly System.Collections.Generic.List<CustomXMLPart> owner;
        internal CustomXMLPart(System.Collections.Generic.List<CustomXMLPart> owner, string xml) { this.owner = owner; XML = xml; }
        public string Id { get; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public string XML { get; }
        public void Delete() => owner.Remove(this);
    }
}

namespace Microsoft.Vbe.Interop
{
    public class VBE
    {
        public Microsoft.Office.Core.CommandBars CommandBars { get; } = new Microsoft.Office.Core.CommandBars(null);
    }
}
