/*
 * Decides whether a reference string resolves in Excel, checking each list-separator-separated
 * part and remembering the failing parts in a static dictionary. Text that starts with a digit is
 * checked only by its characters. Other parts are split on ':' and resolved through the
 * application, first as a whole span and then as two corners.
 */
using System;
using System.Collections.Generic;
using FormulaEvaluation;

namespace ExcelAddinHelpers
{
	internal static class ReferenceValidator
	{
		/// <summary>
		/// Holds failing part texts as prefix plus part; entries are only ever added and never
		/// removed.
		/// </summary>
		private static Dictionary<string, bool> invalidReferences;

		public static bool IsContainedIn(this string text, HashSet<string> set)
		{
			return set.Contains(text);
		}

		public static bool IsValidReference(this string reference)
		{
			if (string.IsNullOrWhiteSpace(reference))
			{
				return false;
			}
			// The whole input is checked against the cache, so it matches only when it equals an
			// earlier failing part.
			if (invalidReferences.ContainsKey(reference))
			{
				return false;
			}
			// Digits and colons alone, such as 3:5, are accepted without resolving them.
			if (char.IsNumber(reference[0]))
			{
				int i = 0;
				while (i < reference.Length)
				{
					char c = reference[i];
					if (!char.IsNumber(c) && c != ':')
					{
						return false;
					}
					i++;
				}
				return true;
			}
			if (reference[reference.Length - 1] == ':')
			{
				return false;
			}
			char listSeparator = ServiceLocator.GetHost().ListSeparator;
			string[] parts = reference.Split(listSeparator);
			string prefix;
			string[] bounds;
			foreach (string part in parts)
			{
				reference = part;
				bounds = reference.Split(new char[1] { ':' }, StringSplitOptions.RemoveEmptyEntries);
				// More than two bounds is allowed only for a quoted drive path; for
				// 'C:\Dir\[B]S'!A1:B2 the bounds are 'C, \Dir\[B]S'!A1 and B2.
				if (bounds.Length > 2 && !(bounds.Length == 3 && bounds[0].Length == 2 && bounds[0][0] == '\'' && char.IsLetter(bounds[0][1]) && bounds[1][0] == '\\'))
				{
					return false;
				}
				prefix = "";
				if (reference.Contains("!"))
				{
					string[] sheetAndAddress = reference.Split('!');
					prefix = sheetAndAddress[0] + "!";
					reference = sheetAndAddress[1];
					bounds = reference.Split(new char[1] { ':' }, StringSplitOptions.RemoveEmptyEntries);
					// A part with a [workbook] prefix is accepted without resolving it.
					if (prefix.Contains("["))
					{
						continue;
					}
				}
				if (bounds.Length == 0)
				{
					return false;
				}
				if (bounds.Length == 1)
				{
					// A single bound that cannot be resolved is cached and rejected.
					if (ExcelApplicationExtensions.GetRange(ServiceLocator.GetHost().App, prefix + bounds[0]) == null)
					{
						if (!invalidReferences.ContainsKey(prefix + reference))
						{
							invalidReferences.Add(prefix + reference, value: false);
						}
						return false;
					}
					continue;
				}
				// The sheet prefix is added back so the span resolves on the named sheet; if that
				// fails, the two bounds are tried as separate corners on that sheet.
				string address = prefix + bounds[0] + ":" + bounds[1];
				if (ExcelApplicationExtensions.GetRange(ServiceLocator.GetHost().App, address) == null)
				{
					Microsoft.Office.Interop.Excel.Range range = null;
					try
					{
						range = ServiceLocator.GetHost().App.get_Range(prefix + bounds[0], prefix + bounds[1]);
					}
					catch (Exception)
					{
					}
					if (range == null)
					{
						if (!invalidReferences.ContainsKey(prefix + reference))
						{
							invalidReferences.Add(prefix + reference, value: false);
						}
						return false;
					}
				}
				// The span is valid; the later list-separated parts are checked in turn.
				continue;
			}
			return true;
		}

		static ReferenceValidator()
		{
			invalidReferences = new Dictionary<string, bool>();
		}
	}
}
