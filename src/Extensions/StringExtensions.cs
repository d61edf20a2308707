using System;
using System.Runtime.InteropServices;

namespace Extensions
{
	internal static class StringExtensions
	{
		/// <summary>
		/// The text after the first separator, or the whole text without one.
		/// </summary>
		public static string SubstringAfter(this string text, char separator)
		{
			int index = text.IndexOf(separator);
			return index < 0 ? text : text.Substring(index + 1);
		}
	}

	internal static class ExceptionFilters
	{
		/// <summary>
		/// Errors Excel raises when it refuses a call, e.g. while a cell is being edited.
		/// </summary>
		public static bool IsHandled(Exception ex) => ex is COMException;
	}
}
