namespace FormulaMath.Models.Documentation
{
	/// <summary>
	/// A named column offset, relative to a cell, for an extra information column.
	/// </summary>
	public class ExtraInfoColumnOffset
	{
		private string string_0;

		private int int_0;

		public string Name
		{
			get
			{
				return string_0;
			}
			set
			{
				string_0 = value;
			}
		}

		public int ColumnOffset
		{
			get
			{
				return int_0;
			}
			set
			{
				int_0 = value;
			}
		}
	}
}
