namespace FormulaMath.Models.Enums
{
	/// <summary>
	/// Features that can be switched on in the About dialog; none is defined in this version.
	/// </summary>
	public enum FeatureFlagNames
	{
	}

	public enum FieldRules
	{
		None,
	}
}
