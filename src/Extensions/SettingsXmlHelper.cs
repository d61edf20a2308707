/*
 * Stores settings as XML elements whose text is written in the invariant culture. The readers look
 * the element up by XPath under a parent node and return the caller's default when it is missing
 * or its text does not parse. CreateSettingNode only builds the element and does not append it to
 * any node.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace Extensions
{
	/// <summary>
	/// Writes a setting as an element holding its value as text, and reads it back with a default.
	/// </summary>
	internal static class SettingsXmlHelper
	{
		public static XmlNode CreateSettingNode(XmlDocument doc, string name, object value)
		{
			XmlNode node = doc.CreateElement(name);
			// Cases are tried in order, so DateTime must come before IFormattable, which it also
			// matches. A null value becomes empty text.
			switch (value)
			{
				case DateTime date:
					node.InnerText = date.ToString("o", CultureInfo.InvariantCulture);
					break;
				case Color color:
					// The colour is stored as an ARGB int, e.g. opaque red is -65536, which
					// GetColorSetting turns back with Color.FromArgb.
					node.InnerText = color.ToArgb().ToString(CultureInfo.InvariantCulture);
					break;
				case IFormattable formattable:
					node.InnerText = formattable.ToString(null, CultureInfo.InvariantCulture);
					break;
				default:
					node.InnerText = value?.ToString() ?? "";
					break;
			}
			return node;
		}

		/// <summary>
		/// The name is an XPath expression relative to the node. No match gives null, which every
		/// reader below treats as absent.
		/// </summary>
		private static string GetText(XmlNode node, string name) => node.SelectSingleNode(name)?.InnerText;

		public static bool GetBoolSetting(this XmlNode node, string name, bool defaultValue)
		{
			return bool.TryParse(GetText(node, name), out bool value) ? value : defaultValue;
		}

		public static DateTime GetDateTimeSetting(this XmlNode node, string name, DateTime defaultValue)
		{
			return DateTime.TryParse(GetText(node, name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime value) ? value : defaultValue;
		}

		public static string GetStringSetting(this XmlNode node, string name, string defaultValue)
		{
			// An element that exists but is empty returns empty text, not the default.
			return GetText(node, name) ?? defaultValue;
		}

		public static double GetDecimalSetting(this XmlNode node, string name, double defaultValue)
		{
			return double.TryParse(GetText(node, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
		}

		public static T GetNumberSetting<T>(this XmlNode node, string name, T defaultValue) where T : struct
		{
			try
			{
				string text = GetText(node, name);
				return text == null ? defaultValue : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
		}

		public static Color GetColorSetting(this XmlNode node, string name, Color defaultValue)
		{
			return int.TryParse(GetText(node, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb) ? Color.FromArgb(argb) : defaultValue;
		}

		public static T GetEnumSetting<T>(this XmlNode node, string name, T defaultValue) where T : struct
		{
			return Enum.TryParse(GetText(node, name), out T value) ? value : defaultValue;
		}
	}
}
