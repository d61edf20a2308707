/*
 * A single read-only flag, IsExcelInEditMode, that IExcelHost inherits.
 */
namespace JalbeVex.Common.Services
{
	public interface IExcelStatus
	{
		bool IsExcelInEditMode { get; }
	}
}
