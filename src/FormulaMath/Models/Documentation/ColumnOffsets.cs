/*
 * Describes which neighbouring columns hold a value cell's description, variable name, unit and
 * comment, counted left or right of that cell, and saves or restores that scheme as one XML
 * element. Offsets are nullable: null means the column is not used, and GetOffsetColumnText turns
 * such an offset, or one pointing left of column A, into an empty string. Default supplies the
 * built-in scheme, and ToXml and FromXml use the same attribute names.
 */
using System;
using System.Xml;
using ExcelDna.Integration;
using Extensions;
using JalbeVex.Common;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Models.Documentation
{
    public class ColumnOffsets
    {
        /// <summary>
        /// Each new instance gets a unique id made from a fresh GUID without hyphens; Default and
        /// FromXml overwrite it.
        /// </summary>
        private string id = "FMATH:" + Guid.NewGuid().ToString().Replace("-", "");

        public string Id
        {
            get => id;
            set => id = value;
        }

        private string name;
        private int? description;
        private int? variableName;
        private int? unit;
        private bool unitIsFormat;
        private int? comment;
        private bool isBuiltIn;

        public ColumnOffsets(string name)
        {
            Name = name;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public int? Description
        {
            get => description;
            set => description = value;
        }

        public int? VariableName
        {
            get => variableName;
            set => variableName = value;
        }

        public int? Unit
        {
            get => unit;
            set => unit = value;
        }

        public bool UnitIsFormat
        {
            get => unitIsFormat;
            set => unitIsFormat = value;
        }

        public int? Comment
        {
            get => comment;
            set => comment = value;
        }
        public bool IsBuiltIn
        {
            get => isBuiltIn;
            set => isBuiltIn = value;
        }


        public static string GetOffsetColumnText(Excel.Range cell, int? columnOffset)
        {
            // Excel columns start at 1, so a sum of 0 or less lies left of column A. For a cell in
            // column B with offset -2, 2 + -2 = 0 gives an empty string; with offset 1 the text
            // shown in column C is returned.
            return columnOffset == null || cell.Column + columnOffset <= 0 ? "" : cell.Offset[0, columnOffset].Text.ToString();
        }

        public static ColumnOffsets Default(string name = null)
        {
            if (String.IsNullOrWhiteSpace(name)) name = "Standard Column Scheme";
            // The built-in scheme puts the description two columns left, the variable name one
            // left, the unit one right and the comment two right of the value; every call returns
            // a new object with the same fixed Id.
            return new ColumnOffsets(name)
            {
                Id = "DEFAULT_COLUMN_SCHEME",
                Description = -2,
                VariableName = -1,
                Unit = 1,
                Comment = 2,
                IsBuiltIn = true
            };
        }

        /// <summary>
        /// A null offset is written as an empty value.
        /// </summary>
        public XmlElement ToXml(XmlDocument doc, string nodeName = "cell-layout")
        {
            var node = doc.CreateElement(nodeName);

            node.AddAttribute("id", Id);
            node.AddAttribute("name", Name);
            node.AddAttribute("comment-offset", Comment);
            node.AddAttribute("description-offset", Description);
            node.AddAttribute("unit-offset", Unit);
            node.AddAttribute("variablename-offset", VariableName);
            node.AddAttribute("unit-is-format", UnitIsFormat);
            node.AddAttribute("is-built-in", IsBuiltIn);

            return node;
        }

        public static ColumnOffsets FromXml(XmlNode ele)
        {
            // A missing id, name or offset attribute makes the indexer return null, so .Value
            // throws NullReferenceException; a non-numeric offset makes Int32.Parse throw
            // FormatException.
            var id = ele.Attributes["id"].Value;
            var name = ele.Attributes["name"].Value;
            var c_offset = ele.Attributes["comment-offset"].Value;
            var d_offset = ele.Attributes["description-offset"].Value;
            var u_offset = ele.Attributes["unit-offset"].Value;
            // The flags are compared with bool.TrueString exactly, so only the text "True" reads
            // as true; "true" or "1" read as false.
            var v_offset = ele.Attributes["variablename-offset"].Value;

            // Every offset attribute must be present; an empty value stands for null. The flags
            // are false when absent, as in files written before they were saved.
            return new ColumnOffsets(name)
                {
                    Id = id,
                    Comment = c_offset == "" ? (int?)null : Int32.Parse(c_offset),
                    Description = d_offset == "" ? (int?)null : Int32.Parse(d_offset),
                    Unit = u_offset == "" ? (int?)null : Int32.Parse(u_offset),
                    VariableName = v_offset == "" ? (int?)null : Int32.Parse(v_offset),
                    UnitIsFormat = ele.Attributes["unit-is-format"]?.Value == bool.TrueString,
                    IsBuiltIn = ele.Attributes["is-built-in"]?.Value == bool.TrueString
                };
        }
    }
}
