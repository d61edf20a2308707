using System;
using System.Globalization;
using System.IO;
using System.Threading;
using JalbeVex.Common.Services;

namespace JalbeVex.Common
{
	/// <summary>
	/// Paths of the add-in's files and the formatting of numbers for equations.
	/// </summary>
	public static partial class Utility
	{
		private static IExcelHost host;

		private static long lastKey;

		/// <summary>
		/// How many decimal places numbers get: numbers smaller than the cutover get the first count,
		/// the others the second.
		/// </summary>
		public sealed class DecimalPlaceRules
		{
			public DecimalPlaceRules(double cutover, int decimalPlacesForSmallNumbers, int decimalPlacesForLargeNumbers)
			{
				Cutover = cutover;
				DecimalPlacesForSmallNumbers = decimalPlacesForSmallNumbers;
				DecimalPlacesForLargeNumbers = decimalPlacesForLargeNumbers;
			}

			public double Cutover { get; }

			public int DecimalPlacesForSmallNumbers { get; }

			public int DecimalPlacesForLargeNumbers { get; }

			public double Round(double value)
			{
				return System.Math.Round(value, System.Math.Abs(value) < Cutover ? DecimalPlacesForSmallNumbers : DecimalPlacesForLargeNumbers);
			}
		}

		public static void Init(IExcelHost excelHost)
		{
			host = excelHost;
		}

		/// <summary>
		/// The folder of the add-in's own files under the user's local application data.
		/// </summary>
		public static string GetAppDataFolder()
		{
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalbeVex", "FormulaBoostSettings");
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// The settings file of earlier versions, read when the registry holds no settings.
		/// </summary>
		public static string SettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalbeVex", "FormulaBoostSettings", "Settings.xml");

		public static string GetSettingsFilePath() => SettingsPath;

		/// <summary>
		/// A number written with the decimal places the rules give (invariant culture); other text is returned as it is.
		/// </summary>
		public static string FormatValue(string text, DecimalPlaceRules rules)
		{
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
				return text;
			return rules.Round(value).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Like FormatValue, but the number is written in the user's locale.
		/// </summary>
		public static string GetLocalRepresentationOfDecimalPlaces(string text, DecimalPlaceRules rules)
		{
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
				return text;
			return rules.Round(value).ToString(CultureInfo.CurrentCulture);
		}

		public static object FormatWithDecimalPlaces(object value, DecimalPlaceRules rules)
		{
			return value is double number ? rules.Round(number) : value;
		}

		/// <summary>
		/// A new key, different from every key handed out before in this session.
		/// </summary>
		public static long NewKey()
		{
			return Interlocked.Increment(ref lastKey);
		}
	}
}
