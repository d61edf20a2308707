using System;

namespace FormulaResults
{
	public static class CellOutcomes
	{
		/// <summary>
		/// The text a formula or reference evaluates to. The flag of the short constructor is set for
		/// errors and for results that are ranges, which are shown by their address.
		/// </summary>
		public sealed class CellResult
		{
			public string string_0;

			public long? nullable_0;

			private readonly bool flagged;

			private readonly bool isSingleCell;

			public CellResult(string text, TimeSpan elapsed, bool dataUpdated)
				: this(text, elapsed, dataUpdated, false, null, null, false)
			{
			}

			public CellResult(string text, TimeSpan elapsed, bool dataUpdated, bool isSingleCell, string address, string sheetPrefix, bool byTrigger)
			{
				string_0 = text;
				Elapsed = elapsed;
				flagged = dataUpdated;
				this.isSingleCell = isSingleCell;
				Address = address;
				SheetPrefix = sheetPrefix;
				ByTrigger = byTrigger;
			}

			public TimeSpan Elapsed { get; }

			public string Address { get; }

			public string SheetPrefix { get; }

			public bool ByTrigger { get; }

			public long? Columns { get; private set; }

			public long? Rows { get; private set; }

			public bool method_0() => flagged;

			public bool method_2() => isSingleCell;

			public bool method_6() => flagged;

			public void method_8(long? columns) => Columns = columns;

			public void method_9(long? rows) => Rows = rows;

			public override string ToString() => string_0;
		}
	}
}
