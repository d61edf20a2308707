using System;
using ExcelDna.Integration;

namespace JalbeVex.CommonForExcelAddins
{
	/// <summary>
	/// A COM add-in that Excel tells when it begins to shut down, before the add-ins are unloaded.
	/// </summary>
	public class ExcelCloseDetector : ExcelComAddIn
	{
		public event Action ExcelBeginShutdown;

		public override void OnBeginShutdown(ref Array custom)
		{
			ExcelBeginShutdown?.Invoke();
		}
	}

	public enum SheetKind
	{
		Worksheet,
		Chart,
	}

	/// <summary>
	/// Name and id of a sheet.
	/// </summary>
	public sealed class SheetContext
	{
		public SheetContext(string name, long id, SheetKind kind)
		{
			Name = name;
			Id = id;
			Kind = kind;
		}

		public string Name { get; }

		public long Id { get; }

		public SheetKind Kind { get; }
	}
}
