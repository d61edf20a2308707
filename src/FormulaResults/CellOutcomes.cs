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
			public string Text;

			public long? CacheKey;

			private readonly bool isErrorOrReference;

			private readonly bool isSingleCell;

			public CellResult(string text, TimeSpan elapsed, bool isErrorOrReference)
				: this(text, elapsed, isErrorOrReference, false, null, null, false)
			{
			}

			public CellResult(string text, TimeSpan elapsed, bool isErrorOrReference, bool isSingleCell, string address, string sheetPrefix, bool byTrigger)
			{
				Text = text;
				Elapsed = elapsed;
				this.isErrorOrReference = isErrorOrReference;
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

			public bool IsErrorOrReference() => isErrorOrReference;

			public bool IsSingleCell() => isSingleCell;

			public void SetColumns(long? columns) => Columns = columns;

			public void SetRows(long? rows) => Rows = rows;

			public override string ToString() => Text;
		}
	}
}
