using System;

namespace JalbeVex.CommonForExcelAddins.Services.Events
{
	/// <summary>
	/// Receives the save events of the workbooks; the host raises them for every registered subscriber.
	/// </summary>
	public sealed class WorkbookEventSubscriber : IDisposable
	{
		public delegate void GDelegate6(WorkbookEventSubscriber subscriber);

		public delegate void WorkbookEventHandler(string workbookId, int windowHwnd);

		private event WorkbookEventHandler Saving;

		private event WorkbookEventHandler Saved;

		public void method_21(WorkbookEventHandler handler) => Saving += handler;

		public void method_22(WorkbookEventHandler handler) => Saving -= handler;

		public void method_23(WorkbookEventHandler handler) => Saved += handler;

		public void method_24(WorkbookEventHandler handler) => Saved -= handler;

		public void RaiseSaving(string workbookId, int windowHwnd) => Saving?.Invoke(workbookId, windowHwnd);

		public void RaiseSaved(string workbookId, int windowHwnd) => Saved?.Invoke(workbookId, windowHwnd);

		public void Dispose()
		{
			Saving = null;
			Saved = null;
		}
	}
}
