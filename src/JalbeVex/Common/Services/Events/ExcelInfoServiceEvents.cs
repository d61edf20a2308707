namespace JalbeVex.Common.Services.Events
{
	public static class ExcelInfoServiceEvents
	{
		public delegate void EmptyEvent();

		public delegate void GDelegate1(bool value);

		public delegate void GDelegate2(bool value);

		public delegate void GDelegate3(string value, object key);
	}
}
