using System;
using System.Globalization;
using System.Xml;

namespace Extensions
{
	/// <summary>
	/// Writes attributes and child elements of the documentation XML. Values are written in the invariant culture;
	/// null is written as an empty value.
	/// </summary>
	public static class XmlExtensions
	{
		public static void SetAttributeEx(this XmlElement element, string name, object value)
		{
			element.SetAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		public static void AddAttribute(this XmlElement element, string name, object value)
		{
			element.SetAttributeEx(name, value);
		}

		public static void UpdateAttr(this XmlNode node, string name, string value)
		{
			XmlAttribute attribute = node.Attributes[name] ?? node.Attributes.Append(node.OwnerDocument.CreateAttribute(name));
			attribute.Value = value ?? "";
		}

		public static XmlElement AddChild(this XmlNode node, string name)
		{
			return (XmlElement)node.AppendChild((node.OwnerDocument ?? (XmlDocument)node).CreateElement(name));
		}

		/// <summary>
		/// A new child on each call, so repeated elements (rows, row types, preview images) each get their own.
		/// </summary>
		public static XmlNode UpdateChild(this XmlNode node, string name)
		{
			return node.AddChild(name);
		}
	}
}
