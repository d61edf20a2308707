/*
 * Finds an open workbook by comparing each one's GetWorkbookId with a given id, and appends child
 * elements or sets attributes on XML elements.
 */
using System.Xml;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using Microsoft.Office.Interop.Excel;

namespace JalbeVex.CommonForExcelAddins.Services
{
	internal static class WorkbookServices
	{
		/// <summary>
		/// Finds the open workbook with the id.
		/// </summary>
		public static bool TryFindWorkbook(Workbooks workbooks, string workbookId, out Workbook workbook)
		{
			// The first workbook whose id is equal by string == wins, so with duplicate ids the
			// earlier one in the collection is returned.
			foreach (Workbook candidate in workbooks)
			{
				if (candidate.GetWorkbookId() == workbookId)
				{
					workbook = candidate;
					return true;
				}
			}
			workbook = null;
			return false;
		}
	}

	internal static class XmlElementHelper
	{
		/// <summary>
		/// Appends a new child element.
		/// </summary>
		public static XmlElement AppendElement(XmlElement parent, string name)
		{
			// The element is created by the parent's own document, because XmlNode.AppendChild
			// throws for a node from another document.
			return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
		}

		public static void SetAttribute(XmlElement element, string attribute, string value)
		{
			element.SetAttribute(attribute, value);
		}
	}
}
