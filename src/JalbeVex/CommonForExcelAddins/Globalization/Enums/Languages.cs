namespace JalbeVex.CommonForExcelAddins.Globalization.Enums
{
	/// <summary>
	/// Values follow declaration order, so inserting a member renumbers those after it.
	/// </summary>
	public enum Languages
	{
		de,
		en,
		es,
		fr,
		it,
		ja,
		pt,
		ru,
		zh_Hans,
		fi,
		nb,
		sv,
		nl,
	}
}
