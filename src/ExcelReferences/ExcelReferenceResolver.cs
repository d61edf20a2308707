/*
 * Resolves Excel reference text into lists of addresses or values, indexes the tokens of a parsed
 * formula, and looks up translated text. ExcelReferenceResolver.ResolveReference tries, in order,
 * a bracketed external reference, a file path before '!', a workbook-level name, a defined name in
 * the names map and finally the cells of a worksheet range. It returns at the first branch that
 * applies. TokenUtility parses once in its constructor, flattens the token tree into a keyed index
 * and filters that index lazily into cached lists. Translator loads its XML entries on first
 * lookup and picks the text for whatever language its shared LanguageSetting holds at call time.
 */
using ExcelAddinHelpers;
using JalbeVex.Common;
using JalbeVex.Common.Services.Enums;
using JalbeVex.CommonForExcelAddins.Globalization.Enums;
using JalbeVex.CommonForExcelAddins.Models.Math.Enums;
using FormulaEvaluation;
using FormulaResults;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Translations;

namespace ExcelReferences
{
	internal sealed class ExcelReferenceResolver
	{
		/// <summary>
		/// The out parameters are reset first: isName to false, cellCount to 0 and result to null.
		/// Only the bracketed, file-path and matched workbook-name branches build a result, so the
		/// other paths return with result null. sheetName is used when the reference has no '!'
		/// part, and the worksheets and names maps are looked up with lowercase keys.
		/// </summary>
		public static List<string> ResolveReference(string sheetName, string reference, IDictionary<string, Worksheet> worksheets, IDictionary<string, Microsoft.Office.Interop.Excel.Name> names, out bool isName, out long cellCount, out CellOutcomes.CellResult result)
		{
			List<string> list = new List<string>();
			result = null;
			// Kept because reference is later cut down to the part after '!', while the workbook
			// branches evaluate and return the full text.
			string originalReference = reference;
			isName = false;
			cellCount = 0L;
			if (reference.Contains("["))
			{
				string value = "";
				try
				{
					int separatorIndex = reference.IndexOf("!");
					if (separatorIndex > 0)
					{
						string cellPart = reference.Substring(separatorIndex + 1);
						string sheetPart = reference.Substring(0, separatorIndex);
						// ExecuteExcel4Macro reads references in R1C1 style, so the A1 part is
						// converted first. For "[Book.xlsx]Sheet1!$B$2", cellPart is "$B$2",
						// r1c1Address is "R2C2" and the macro text is "[Book.xlsx]Sheet1!R2C2".
						string r1c1Address = ServiceLocator.GetHost().App.Range[cellPart].get_Address(null, null, XlReferenceStyle.xlR1C1);
						string macroReference = $"{sheetPart}!{r1c1Address}";
						value = ServiceLocator.GetHost().App.ExecuteExcel4Macro(macroReference).ToString();
						cellCount = 1L;
						result = new CellOutcomes.CellResult(value, default(TimeSpan), isErrorOrReference: true, cellCount == 1, reference.Replace("$", ""), "", byTrigger: false);
					}
				}
				catch
				{
				}
				// Any failure in the lookup above is swallowed, leaving result null and cellCount
				// 0. Either way the reference is returned with '$' removed, for example
				// "[Book.xlsx]Sheet1!B2".
				list.Add(reference.Replace("$", ""));
				return list;
			}
			if (reference.Contains("!"))
			{
				// This is the text before '!' with single quotes trimmed. A colon plus an existing
				// file marks it as a full workbook path, whose cell is read by the macro call; an
				// exception from that call is not caught here.
				string filePath = reference.Substring(0, reference.IndexOf("!")).Trim('\'');
				if (filePath.Contains(":") && File.Exists(filePath))
				{
					cellCount = 1L;
					result = new CellOutcomes.CellResult(ServiceLocator.GetHost().App.ExecuteExcel4Macro(reference).ToString(), default(TimeSpan), isErrorOrReference: true, cellCount == 1, reference, "", byTrigger: false);
					list.Add(reference);
					return list;
				}
			}
			// Without '!' the reference is taken to be on sheetName. With it, parts[0] names the
			// sheet or a workbook, and parts[1] names the cell or name.
			string targetSheetName = sheetName;
			if (reference.Contains("!"))
			{
				string[] parts = reference.Split('!');
				targetSheetName = parts[0];
				reference = parts[1];
			}
			// Lowercased because the worksheets map is looked up by lowercase sheet names.
			string key = targetSheetName.ToLowerInvariant();
			Worksheet worksheet = (worksheets.ContainsKey(key) ? worksheets[key] : null);
			if (worksheet == null)
			{
				Workbook workbook = null;
				try
				{
					// When no worksheet matches, the sheet part is tried as an open workbook's
					// name. The indexer throws for unknown names; that exception is swallowed and
					// workbook stays null.
					workbook = ServiceLocator.GetHost().App.Workbooks[targetSheetName];
				}
				catch
				{
				}
				if (workbook != null)
				{
					foreach (Microsoft.Office.Interop.Excel.Name name in workbook.Names)
					{
						// Workbook-level names are compared case-insensitively with the part after
						// '!'.
						if (name.Name.Equals(reference, StringComparison.InvariantCultureIgnoreCase))
						{
							isName = true;
							try
							{
								// A name holding a constant or formula has no range; cellCount then
								// stays 0, as for a sheet's name below.
								cellCount = name.RefersToRange.Cells.Count;
							}
							catch
							{
							}
							// The full original text is both evaluated and returned, not just the
							// name.
							string resolvedReference = originalReference;
							result = new CellOutcomes.CellResult(ServiceLocator.GetHost().App.ExecuteExcel4Macro(originalReference).ToString(), default(TimeSpan), isErrorOrReference: true, cellCount == 1, resolvedReference, "", byTrigger: false);
							list.Add(resolvedReference);
							return list;
						}
					}
					// No name matched, so the original text is evaluated and its value, not an
					// address, is returned. A failed evaluation returns a single empty string.
					try
					{
						list.Add(ServiceLocator.GetHost().App.ExecuteExcel4Macro(originalReference).ToString());
						return list;
					}
					catch
					{
						list.Add("");
						return list;
					}
				}
			}
			try
			{
				// Sheet-scoped names are keyed "sheet!name" in lowercase and are tried before the
				// workbook-level "name". For sheet "Data" and reference "Rate", the keys are
				// "data!rate", then "rate".
				string lowerReference = reference.ToLower();
				string sheetKey = $"{worksheet.Name.ToLower()}!{lowerReference}";
				Microsoft.Office.Interop.Excel.Name definedName = (names.ContainsKey(sheetKey) ? names[sheetKey] : (names.ContainsKey(lowerReference) ? names[lowerReference] : null));
				if (definedName != null)
				{
					try
					{
						cellCount = RangeExtensions.GetLongCount(definedName.RefersToRange.Cells);
					}
					catch
					{
					}
					isName = true;
					// Name.Value is the text the name refers to, such as "=Sheet1!$A$1", which is
					// returned as "Sheet1!A1".
					string value = definedName.Value;
					list.Add(value.Replace("$", "").TrimStart('='));
					return list;
				}
				// Not a name, so each cell in the range becomes one address; "A1:B2" yields four
				// entries. cellCount stays 0 on this path.
				foreach (Microsoft.Office.Interop.Excel.Range item in worksheet.Range[reference].Cells)
				{
					list.Add(RangeExtensions.GetExternalAddress(item, true, false));
				}
				return list;
			}
			catch
			{
				throw;
			}
		}
	}
}
namespace JalbeVex.CommonForExcelAddins.Parsers
{
	public sealed class TokenUtility : DisposableEx
	{
		private readonly JalbeVex.Common.Parsers.FormulaParser.Token rootToken;

		/// <summary>
		/// Holds every token of the tree keyed by tokenKey, filled by BuildIndex. The cached lists
		/// are filtered from it.
		/// </summary>
		private Dictionary<string, JalbeVex.Common.Parsers.FormulaParser.Token> tokens = new Dictionary<string, JalbeVex.Common.Parsers.FormulaParser.Token>();

		private List<KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token>> skipTokens;

		private List<KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token>> functionTokens;

		private List<KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token>> operandTokens;

		private List<KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token>> referenceTokens;

		private List<KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token>> constantTokens;

		private List<KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token>> nameTokens;

		private JalbeVex.Common.Parsers.FormulaParser.Token RootToken
		{
			get
			{
				return rootToken;
			}
		}

		public List<KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token>> FunctionTokens
		{
			get
			{
				// Filtered once on first read and cached. The index is built only in the
				// constructor, so the cached list matches it for the object's lifetime.
				if (functionTokens == null)
				{
					functionTokens = tokens.Where(IsFunctionToken).ToList();
				}
				return functionTokens;
			}
		}

		public List<KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token>> OperandTokens
		{
			get
			{
				if (operandTokens == null)
				{
					operandTokens = tokens.Where(IsNamedOperand).ToList();
				}
				return operandTokens;
			}
		}

		public TokenUtility(GraphProcessor graphProcessor)
		{
			tokens.Clear();
			// Parse is called once here. BuildIndex clears tokens again before indexing from this
			// root.
			rootToken = graphProcessor.Parse(false, true);
			BuildIndex();
		}

		public override void DisposeManagedResources()
		{
			// The root is also stored in tokens, and the cached lists hold the same Token objects,
			// so a token can receive Dispose more than once here.
			RootToken?.Dispose();
			if (tokens != null)
			{
				foreach (JalbeVex.Common.Parsers.FormulaParser.Token value in tokens.Values)
				{
					value.Dispose();
				}
			}
			tokens?.Clear();
			tokens = null;
			DisposeTokens(skipTokens);
			skipTokens = null;
			DisposeTokens(functionTokens);
			functionTokens = null;
			DisposeTokens(operandTokens);
			operandTokens = null;
			DisposeTokens(referenceTokens);
			referenceTokens = null;
			DisposeTokens(constantTokens);
			constantTokens = null;
			DisposeTokens(nameTokens);
			nameTokens = null;
		}

		private void DisposeTokens(List<KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token>> tokenList)
		{
			if (tokenList != null)
			{
				foreach (KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token> item in tokenList)
				{
					item.Value.Dispose();
				}
			}
			tokenList?.Clear();
		}

		public override void DisposeNativeResources()
		{
		}

		private void BuildIndex()
		{
			tokens.Clear();
			AddToken(RootToken);
		}

		private void AddToken(JalbeVex.Common.Parsers.FormulaParser.Token token)
		{
			// Adds depth-first, parent before children. Dictionary.Add throws ArgumentException if
			// two tokens share a tokenKey.
			tokens.Add(token.tokenKey, token);
			for (int i = 0; i < token.ListOfToken.Count; i++)
			{
				AddToken(token.ListOfToken[i]);
			}
		}

		private static bool IsFunctionToken(KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token> pair)
		{
			// Tokens without a tokenPiece never count as functions.
			if (pair.Value.tokenPiece != null)
			{
				return pair.Value.tokenPiece.GetKind() == FormulaTokenKind.KnownFunction;
			}
			return false;
		}

		private static bool IsNamedOperand(KeyValuePair<string, JalbeVex.Common.Parsers.FormulaParser.Token> pair)
		{
			// Only operand tokens whose kind is Range count, so functions and other operands are
			// excluded.
			if (pair.Value.tokenPiece != null && pair.Value.tokenPiece.Type == JalbeVex.Common.Parsers.FormulaParser.ExcelFormulaTokenType.Operand)
			{
				return pair.Value.tokenPiece.GetKind() == FormulaTokenKind.Range;
			}
			return false;
		}
	}
}
namespace MathStyles
{
	/// <summary>
	/// Immutable pairing of a PartType with a MathViewRangeStyles value, both fixed at
	/// construction.
	/// </summary>
	internal sealed class MathPartStyle
	{
		private readonly PartType partType;

		private readonly SettingsEnums.MathViewRangeStyles rangeStyle;

		public PartType Type
		{
			get
			{
				return partType;
			}
		}

		public SettingsEnums.MathViewRangeStyles RangeStyle
		{
			get
			{
				return rangeStyle;
			}
		}

		public MathPartStyle(PartType partType, SettingsEnums.MathViewRangeStyles rangeStyle)
		{
			this.partType = partType;
			this.rangeStyle = rangeStyle;
		}
	}
}
namespace JalbeVex.CommonForExcelAddins.Globalization
{
	public sealed class Translator
	{
		/// <summary>
		/// Null until the first read of Entries, which calls LoadEntries.
		/// </summary>
		private Dictionary<string, TranslationEntry> entries;

		private readonly System.Reflection.Assembly resourceAssembly;

		private readonly string resourceName;

		private readonly LanguageSetting languageSetting;

		private LanguageSetting Setting
		{
			get
			{
				return languageSetting;
			}
		}

		private Dictionary<string, TranslationEntry> Entries
		{
			get
			{
				if (entries == null)
				{
					LoadEntries();
				}
				return entries;
			}
		}

		public Translator(System.Reflection.Assembly resourceAssembly, string translationsFileEmbeddedResourceName, LanguageSetting languageSetting)
		{
			this.resourceAssembly = resourceAssembly;
			resourceName = translationsFileEmbeddedResourceName;
			this.languageSetting = languageSetting;
		}

		public string GetTextByName(string name)
		{
			// The language is read on every call, so changing the shared LanguageSetting switches
			// the text without reloading. An unknown name throws KeyNotFoundException from the
			// indexer, and a language with no case throws NotSupportedException.
			Languages language = Setting.GetLanguage();
			switch (language)
			{
				case Languages.de:
					return Entries[name].GetGerman();
				case Languages.en:
					return Entries[name].GetEnglish();
				case Languages.es:
					return Entries[name].GetSpanish();
				case Languages.fr:
					return Entries[name].GetFrench();
				case Languages.it:
					return Entries[name].GetItalian();
				case Languages.ja:
					return Entries[name].GetJapanese();
				case Languages.pt:
					return Entries[name].GetPortuguese();
				case Languages.ru:
					return Entries[name].GetRussian();
				case Languages.zh_Hans:
					return Entries[name].GetChineseSimplified();
				case Languages.fi:
					return Entries[name].GetFinnish();
				case Languages.nb:
					return Entries[name].GetNorwegian();
				case Languages.sv:
					return Entries[name].GetSwedish();
				case Languages.nl:
					return Entries[name].GetDutch();
				default:
					throw new NotSupportedException("Language not handled yet: " + language.ToString());
			}
		}

		private void LoadEntries()
		{
			entries = new Dictionary<string, TranslationEntry>();
			string xml = MathViewInterop.EquationConverter.ReadManifestResource(resourceAssembly, resourceName);
			XmlDocument document = new XmlDocument();
			// A null resolver stops LoadXml from fetching external DTDs or entities.
			document.XmlResolver = null;
			document.LoadXml(xml);
			// Each child of the root element is one entry: its "n" attribute is the key, and one
			// child element per language code holds the text. A missing language element throws
			// NullReferenceException, and a repeated key makes Add throw.
			foreach (XmlNode node in document.SelectSingleNode("root").ChildNodes)
			{
				string key = node.Attributes["n"].Value;
				TranslationEntry entry = new TranslationEntry();
				entry.SetGerman(node.SelectSingleNode("de").InnerText);
				entry.SetEnglish(node.SelectSingleNode("en").InnerText);
				entry.SetSpanish(node.SelectSingleNode("es").InnerText);
				entry.SetFrench(node.SelectSingleNode("fr").InnerText);
				entry.SetItalian(node.SelectSingleNode("it").InnerText);
				entry.SetJapanese(node.SelectSingleNode("ja").InnerText);
				entry.SetPortuguese(node.SelectSingleNode("pt").InnerText);
				entry.SetRussian(node.SelectSingleNode("ru").InnerText);
				entry.SetChineseSimplified(node.SelectSingleNode("zh-Hans").InnerText);
				entry.SetFinnish(node.SelectSingleNode("fi").InnerText);
				entry.SetNorwegian(node.SelectSingleNode("nb").InnerText);
				entry.SetSwedish(node.SelectSingleNode("sv").InnerText);
				entry.SetDutch(node.SelectSingleNode("nl").InnerText);
				entries.Add(key, entry);
			}
		}
	}
}
namespace Translations
{
	/// <summary>
	/// A mutable language holder that can be shared, so one SetLanguage call changes what every
	/// Translator holding it returns.
	/// </summary>
	public sealed class LanguageSetting
	{
		private Languages language;

		public LanguageSetting(Languages language)
		{
			SetLanguage(language);
		}

		public Languages GetLanguage()
		{
			return language;
		}

		public void SetLanguage(Languages value)
		{
			language = value;
		}
	}
	/// <summary>
	/// A plain holder for one key's text in each of the thirteen languages, filled by
	/// Translator.LoadEntries.
	/// </summary>
	internal sealed class TranslationEntry
	{
		private string german;

		private string english;

		private string spanish;

		private string french;

		private string italian;

		private string japanese;

		private string portuguese;

		private string russian;

		private string chineseSimplified;

		private string finnish;

		private string norwegian;

		private string swedish;

		private string dutch;

		public string GetGerman()
		{
			return german;
		}

		public void SetGerman(string value)
		{
			german = value;
		}

		public string GetEnglish()
		{
			return english;
		}

		public void SetEnglish(string value)
		{
			english = value;
		}

		public string GetSpanish()
		{
			return spanish;
		}

		public void SetSpanish(string value)
		{
			spanish = value;
		}

		public string GetFrench()
		{
			return french;
		}

		public void SetFrench(string value)
		{
			french = value;
		}

		public string GetItalian()
		{
			return italian;
		}

		public void SetItalian(string value)
		{
			italian = value;
		}

		public string GetJapanese()
		{
			return japanese;
		}

		public void SetJapanese(string value)
		{
			japanese = value;
		}

		public string GetPortuguese()
		{
			return portuguese;
		}

		public void SetPortuguese(string value)
		{
			portuguese = value;
		}

		public string GetRussian()
		{
			return russian;
		}

		public void SetRussian(string value)
		{
			russian = value;
		}

		public string GetChineseSimplified()
		{
			return chineseSimplified;
		}

		public void SetChineseSimplified(string value)
		{
			chineseSimplified = value;
		}

		public string GetFinnish()
		{
			return finnish;
		}

		public void SetFinnish(string value)
		{
			finnish = value;
		}

		public string GetNorwegian()
		{
			return norwegian;
		}

		public void SetNorwegian(string value)
		{
			norwegian = value;
		}

		public string GetSwedish()
		{
			return swedish;
		}

		public void SetSwedish(string value)
		{
			swedish = value;
		}

		public string GetDutch()
		{
			return dutch;
		}

		public void SetDutch(string value)
		{
			dutch = value;
		}
	}
}
