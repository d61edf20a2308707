namespace Models2
{
	public interface IExcelStatus
	{
		bool IsExcelInEditMode { get; }
	}
}
