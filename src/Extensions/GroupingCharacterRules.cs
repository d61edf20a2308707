using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Extensions
{
	/// <summary>
	/// String rules for labels, addresses, sheet names and template text.
	/// </summary>
	public static class GroupingCharacterRules
	{
		/// <summary>
		/// The template a blank template text stands for: Formula is the formula alone ("{Formula}").
		/// </summary>
		public enum DefaultTemplate
		{
			Formula
		}

		/// <summary>
		/// The template text with its line breaks as CR LF; a blank text gives the default template.
		/// </summary>
		public static string NormalizeTemplateText(string text, DefaultTemplate defaultTemplate)
		{
			return string.IsNullOrWhiteSpace(text) ? "{Formula}" : Regex.Replace(text, "\r\n|\r|\n", "\r\n");
		}

		/// <summary>
		/// True when the (already apostrophe-doubled) sheet name can stand in a reference without
		/// quotes: letters, digits, '_' and '.', not starting with a digit, and not readable as an
		/// A1 or R1C1 reference.
		/// </summary>
		public static bool CanBeUnquoted(string sheetName)
		{
			return Regex.IsMatch(sheetName, @"^[\p{L}_][\p{L}\p{N}_.]*$") && !Regex.IsMatch(sheetName, @"^(?:[A-Za-z]{1,3}\d+|[Rr]\d*(?:[Cc]\d*)?|[Cc]\d*)$");
		}

		/// <summary>
		/// Removes one leading <paramref name="c"/>; RemoveTrailing is its counterpart at the end,
		/// so RemoveTrailing(RemoveLeading(s, '('), ')') strips one outer bracket pair and
		/// RemoveLeading(s, '\\') a leading backslash ("\alpha").
		/// </summary>
		public static string RemoveLeading(string text, char c)
		{
			return text.Length > 0 && text[0] == c ? text.Substring(1) : text;
		}

		/// <summary>
		/// Removes one trailing <paramref name="c"/>.
		/// </summary>
		public static string RemoveTrailing(string text, char c)
		{
			return text.Length > 0 && text[text.Length - 1] == c ? text.Substring(0, text.Length - 1) : text;
		}

		public static bool IsNumeric(string text)
		{
			return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out _);
		}

		/// <summary>
		/// "$B$4:C9" gives columns [B, C] and rows [4, 9]; a whole column or row leaves the other
		/// part empty.
		/// </summary>
		public static void SplitAddress(string address, out List<string> columns, out List<string> rows)
		{
			columns = new List<string>();
			rows = new List<string>();
			foreach (string part in address.Replace("$", "").Split(':'))
			{
				string column = new string(part.TakeWhile(char.IsLetter).ToArray());
				columns.Add(column);
				rows.Add(part.Substring(column.Length));
			}
		}

		/// <summary>
		/// Doubles every single occurrence of <paramref name="backslash"/>; runs that are already
		/// doubled stay as they are.
		/// </summary>
		public static string ConvertToDoubleBackslashIfNeeded(string text, string backslash)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			string b = Regex.Escape(backslash);
			return Regex.Replace(text, "(?<!" + b + ")" + b + "(?!" + b + ")", backslash + backslash);
		}

		public static bool IsOneOf(string value, string[] values)
		{
			return Array.IndexOf(values, value) >= 0;
		}
	}
}
