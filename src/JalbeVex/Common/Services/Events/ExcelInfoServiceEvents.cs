/*
 * Delegate signatures for host events: no-argument, boolean, screen-update and value-changed
 * callbacks.
 */
namespace JalbeVex.Common.Services.Events
{
	public static class ExcelInfoServiceEvents
	{
		public delegate void EmptyEvent();

		public delegate void BoolEvent(bool value);

		public delegate void ScreenUpdateEvent(bool value);

		public delegate void ValueChangedEvent(string value, object key);
	}
}
