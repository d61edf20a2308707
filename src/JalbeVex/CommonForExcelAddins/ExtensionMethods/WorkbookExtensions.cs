using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.ExtensionMethods
{
	/// <summary>
	/// Identity of a workbook and its windows, its shapes, and XML stored in it.
	/// </summary>
	public static class WorkbookExtensions
	{
		/// <summary>
		/// The workbook's name, which Excel keeps unique among the open workbooks.
		/// </summary>
		public static string GetWorkbookId(this Workbook workbook)
		{
			return workbook.Name;
		}

		/// <summary>
		/// The handle of the workbook's first window, which stays the same while the workbook is open.
		/// </summary>
		public static int GetConservedWindowId(this Workbook workbook)
		{
			return workbook.Windows[1].Hwnd;
		}

		public static IntPtr GetConservedWindowHandle(this Workbook workbook)
		{
			return new IntPtr(workbook.GetConservedWindowId());
		}

		public static IEnumerable<Window> GetWindows(this Workbook workbook)
		{
			return workbook.Windows.Cast<Window>();
		}

		/// <summary>
		/// The shapes of each worksheet.
		/// </summary>
		public static IDictionary<Worksheet, IList<Shape>> GetShapesStatesByWorksheet(this Workbook workbook)
		{
			return workbook.Worksheets.Cast<Worksheet>().ToDictionary(sheet => sheet, sheet => (IList<Shape>)sheet.Shapes.Cast<Shape>().ToList());
		}

		/// <summary>
		/// The shapes with the name, by worksheet; worksheets without one are left out.
		/// </summary>
		public static IDictionary<Worksheet, IList<Shape>> GetShapes(this Workbook workbook, string name)
		{
			return workbook.GetShapesStatesByWorksheet()
				.Select(pair => new KeyValuePair<Worksheet, IList<Shape>>(pair.Key, pair.Value.Where(shape => shape.Name == name).ToList()))
				.Where(pair => pair.Value.Count > 0)
				.ToDictionary(pair => pair.Key, pair => pair.Value);
		}

		/// <summary>
		/// Stores XML in the workbook as a custom XML part, found again by the name through a hidden defined name.
		/// </summary>
		public static void SetCustomXml(this Workbook workbook, string name, string xml)
		{
			Microsoft.Office.Core.CustomXMLPart part = workbook.CustomXMLParts.Add(xml);
			workbook.Names.Add(name, "=\"" + part.Id + "\"", false);
		}

		/// <summary>
		/// Deletes the custom XML parts whose XML starts with one of the prefixes.
		/// </summary>
		public static void DeleteCustomXmlParts(this Workbook workbook, List<string> prefixes)
		{
			foreach (Microsoft.Office.Core.CustomXMLPart part in workbook.CustomXMLParts.Cast<Microsoft.Office.Core.CustomXMLPart>().ToList())
			{
				if (prefixes.Any(prefix => part.XML.StartsWith(prefix)))
					part.Delete();
			}
		}

		/// <summary>
		/// The XML stored under the name, or null.
		/// </summary>
		public static string GetCustomXml(this Workbook workbook, string name)
		{
			Name definedName = workbook.Names.Cast<Name>().FirstOrDefault(n => n.Name == name);
			string id = definedName?.RefersTo?.ToString().Trim('=', '"');
			return id == null ? null : workbook.CustomXMLParts.SelectByID(id)?.XML;
		}
	}
}
