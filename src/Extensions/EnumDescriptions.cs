using System;
using System.Reflection;

namespace Extensions
{
	/// <summary>
	/// Texts attached to enum members. The member's own name is the primary value (a command's
	/// key); the attribute holds the secondary value (its display text) and the additional value
	/// (its description).
	/// </summary>
	public static class EnumDescriptions
	{
		[AttributeUsage(AttributeTargets.Field)]
		public sealed class CommandDescriptionAttribute : Attribute
		{
			public CommandDescriptionAttribute(string secondaryValue, string additionalValue, string otherValue)
			{
				SecondaryValue = secondaryValue;
				AdditionalValue = additionalValue;
				OtherValue = otherValue;
			}

			public string SecondaryValue { get; }

			public string AdditionalValue { get; }

			public string OtherValue { get; }
		}

		public static string GetSecondaryValue(Enum value)
		{
			return GetAttribute(value)?.SecondaryValue ?? "";
		}

		public static string GetAdditionalValue(Enum value)
		{
			return GetAttribute(value)?.AdditionalValue ?? "";
		}

		private static CommandDescriptionAttribute GetAttribute(Enum value)
		{
			return value.GetType().GetField(value.ToString())?.GetCustomAttribute<CommandDescriptionAttribute>();
		}
	}
}
