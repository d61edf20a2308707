namespace JalbeVex.CommonForExcelAddins.Models.Math.Enums
{
	/// <summary>
	/// The placeholders of an equation template: {Formula[:Style]} and {Result[:Style]}.
	/// </summary>
	public enum PartType
	{
		Formula,
		Result
	}
}
