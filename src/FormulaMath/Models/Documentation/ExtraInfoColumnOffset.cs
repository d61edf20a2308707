/*
 * A plain settable pair of a name and an integer column offset, with no checks on either value.
 */
namespace FormulaMath.Models.Documentation
{
	public class ExtraInfoColumnOffset
	{
		private string name;

		private int columnOffset;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public int ColumnOffset
		{
			get
			{
				return columnOffset;
			}
			set
			{
				columnOffset = value;
			}
		}
	}
}
