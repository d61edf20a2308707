/*
 * Keeps two private events, Saving and Saved, which outside code can reach only through the add,
 * remove and raise wrappers; raising with no handler does nothing. Dispose drops every handler, so
 * later raises are no-ops and handlers can be added again.
 */
using System;

namespace JalbeVex.CommonForExcelAddins.Services.Events
{
	/// <summary>
	/// Receives the save events of the workbooks; the host raises them for every registered subscriber.
	/// </summary>
	public sealed class WorkbookEventSubscriber : IDisposable
	{
		public delegate void SubscriberEventHandler(WorkbookEventSubscriber subscriber);

		public delegate void WorkbookEventHandler(string workbookId, int windowHwnd);

		private event WorkbookEventHandler Saving;

		private event WorkbookEventHandler Saved;

		public void AddSaving(WorkbookEventHandler handler) => Saving += handler;

		public void RemoveSaving(WorkbookEventHandler handler) => Saving -= handler;

		public void AddSaved(WorkbookEventHandler handler) => Saved += handler;

		public void RemoveSaved(WorkbookEventHandler handler) => Saved -= handler;

		/// <summary>
		/// A handler that throws stops the handlers after it, and the exception reaches the caller
		/// of RaiseSaving.
		/// </summary>
		public void RaiseSaving(string workbookId, int windowHwnd) => Saving?.Invoke(workbookId, windowHwnd);

		public void RaiseSaved(string workbookId, int windowHwnd) => Saved?.Invoke(workbookId, windowHwnd);

		public void Dispose()
		{
			Saving = null;
			Saved = null;
		}
	}
}
