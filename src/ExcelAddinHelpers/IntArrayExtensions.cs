/*
 * Extension that reverses LINQ's Contains so an int can test membership in an array.
 */
using System.Linq;

namespace ExcelAddinHelpers;

internal static class IntArrayExtensions
{
	public static bool Contains(this int value, int[] values)
	{
		return values.Contains(value);
	}
}
