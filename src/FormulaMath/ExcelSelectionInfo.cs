using Microsoft.Office.Interop.Excel;

namespace FormulaMath
{
	/// <summary>
	/// Names the kind of object Excel gives as its selection, the way VBA's TypeName does: "Range", "ChartArea",
	/// "Chart", "Picture", or else the object's type name.
	/// </summary>
	internal sealed class ExcelSelectionInfo
	{
		public string ReferenceTypeName(object reference)
		{
			switch (reference)
			{
				case Range _:
					return nameof(Range);
				case ChartArea _:
					return nameof(ChartArea);
				case Chart _:
					return nameof(Chart);
				case Picture _:
					return nameof(Picture);
				default:
					return reference?.GetType().Name;
			}
		}
	}
}
