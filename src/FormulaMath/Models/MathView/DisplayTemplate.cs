/*
 * Holds a named display template and the math viewer settings. The settings are static, so all
 * readers share one current template and one multiplication symbol. GetMultiplicationChar and
 * GetMultiplicationSymbol map between the symbol enum and its character in both directions, so
 * converting a value one way and then back returns it. CurrentMultiplcationChar applies the first
 * mapping to the stored symbol.
 */
using System;
using System.Xml.Serialization;

namespace FormulaMath.Models.MathView
{
    public class DisplayTemplate
    {
        public DisplayTemplate(string name, string templateText)
        {
            Name = name;
            TemplateText = templateText;
        }

        public string Name { get; set; }
        public string TemplateText { get; set; }
        public bool IsDefault { get; set; }
    }

    public static class MathViewerSettings
    {
        public static string DisplayTemplate { get; set; }
        public static string CurrentMultiplcationChar
        {
            get { return GetMultiplicationChar(MultiplicationSymbol); }
        }

        /// <summary>
        /// Each of the four named symbols maps to its own string, with none mapping to the empty
        /// string; any other enum value throws.
        /// </summary>
        public static string GetMultiplicationChar(FormulaMath.Models.MathView.Enums.MultiplicationSymbols symbol)
        {
            switch (symbol)
            {
                case Enums.MultiplicationSymbols.x:
                    return "×";
                case Enums.MultiplicationSymbols.dot:
                    return "·";
                case Enums.MultiplicationSymbols.asterisk:
                    return "*";
                case Enums.MultiplicationSymbols.none:
                    return "";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The character must match exactly; any other string, null included, falls to the default
        /// case and throws.
        /// </summary>
        public static FormulaMath.Models.MathView.Enums.MultiplicationSymbols GetMultiplicationSymbol(string multiplicationChar)
        {
            switch (multiplicationChar)
            {
                case "×":
                    return Enums.MultiplicationSymbols.x;
                case "·":
                    return Enums.MultiplicationSymbols.dot;
                case "*":
                    return Enums.MultiplicationSymbols.asterisk;
                case "":
                    return Enums.MultiplicationSymbols.none;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Until it is assigned, this holds the enum's zero value.
        /// </summary>
        public static FormulaMath.Models.MathView.Enums.MultiplicationSymbols MultiplicationSymbol { get; set; }
    }
}
