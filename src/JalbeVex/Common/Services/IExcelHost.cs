/*
 * Declares what the add-in's code needs from Excel. IExcelHost covers the running application, its
 * windows, workbooks, names and ribbon commands, plus host notifications. Small logging and
 * clipboard contracts sit beside it. Notifications use paired Add and Remove methods instead of C#
 * events, so a subscriber unhooks by passing its handler to the matching Remove method.
 * WorkbookWindowIdentifier pairs a workbook id with a window handle as a value-equal key.
 */
using System;
using System.Collections.Generic;
using ExcelAddinHelpers;
using FormulaResults;
using JalbeVex.Common.Services.Enums;
using JalbeVex.Common.Services.Events;
using JalbeVex.CommonForExcelAddins.Services.Events;
using Microsoft.Office.Interop.Excel;
using Native;

namespace JalbeVex.Common.Services
{
	/// <summary>
	/// The Excel instance the add-in runs in, as the add-in's code sees it.
	/// </summary>
	public interface IExcelHost : IExcelStatus
	{
		Application App { get; }
		Workbook ActiveWorkbook { get; }
		/// <summary>
		/// The main window handle comes as an int here, while the Get...Handle methods return
		/// IntPtr.
		/// </summary>
		int AppHwnd { get; }
		bool ScreenUpdating { get; set; }
		bool ScreenUpdating_And_NoSetCursor { set; }
		bool EnableEvents { get; set; }
		char ListSeparator { get; }
		string ListSeparatorString { get; }
		ExcelVersions ExcelVersion { get; }
		string GetActiveWorkbookName();
		Worksheet GetActiveWorksheet();
		string GetAppCaption();
		IntPtr GetMainWindowHandle();
		IntPtr GetActiveWindowHandle();
		IntPtr GetHwndSafe();
		IntPtr GetDesktopHwnd();
		string GetLocalFunctionNameLower(string localFormulaNameInternal);
		List<string> GetSheetNames();
		HashSet<string> GetNameSet();
		HashSet<string> GetWorkbookNameSet();
		bool IsNewExcelVersion();
		void ExecuteMso(MsoNames msoNames);
		/// <summary>
		/// ExecuteMso returns nothing, and TryExecuteMso reports its outcome as a bool.
		/// </summary>
		bool TryExecuteMso(MsoNames msoNames);
		Workbook CreateTempWorkbook(string language);
		Range IntersectRanges(Range range1, Range range2);
		CellOutcomes.CellResult ResolveRange(Range rangeReference, string activeSheetName, bool rangeAddressIsRow, string formerValue, out bool changeValueChanged);
		bool TryGetErrorText(object value, out string errorText);
		void RaiseValueChanged(string value, object valueKey);
		void ActivateMainWindow();
		IntPtr FindVisibleVerticalScrollbar(out NativeWindowMethods.WindowRect windowRect);
		IntPtr FindVisibleHorizontalScrollbar(out NativeWindowMethods.WindowRect windowRect);
		bool IsTrackingEnabled();
		void SetTrackingEnabled(bool value);
		bool IsSuspended();
		void SetSuspended(bool value);
		void AddExcelInfoChangedHandler(ExcelInfoServiceEvents.BoolEvent handler);
		void RemoveExcelInfoChangedHandler(ExcelInfoServiceEvents.BoolEvent handler);
		void AddVisibilityChanged(ExcelInfoServiceEvents.BoolEvent handler);
		void RemoveVisibilityChanged(ExcelInfoServiceEvents.BoolEvent handler);
		void AddShutdownStarted(EventHandler handler);
		void RemoveShutdownStarted(EventHandler handler);
		void AddWorkbookSubscriber(WorkbookEventSubscriber subscriber);
		void RemoveWorkbookSubscriber(WorkbookEventSubscriber subscriber);
	}

	public interface ILoggerService
	{
		void LogError(Exception ex);

		void LogErrorSilent(Exception ex);

		void WriteError(string message, Exception ex);
	}

	public interface IClipboardService
	{
		void SetTextWithRetries(string text);
	}

	/// <summary>
	/// A workbook together with the window it is shown in; equal when both parts are equal.
	/// </summary>
	public sealed class WorkbookWindowIdentifier : IEquatable<WorkbookWindowIdentifier>
	{
		public WorkbookWindowIdentifier(string workbookId, int activeWindowHwnd)
		{
			WorkbookId = workbookId;
			ActiveWindowHwnd = activeWindowHwnd;
		}

		public string WorkbookId { get; }

		public int ActiveWindowHwnd { get; }

		/// <summary>
		/// Compares both parts by value, and the string == makes two null ids match. The ==
		/// operator is not overloaded, so a == b between two instances still compares references.
		/// </summary>
		public bool Equals(WorkbookWindowIdentifier other) => other != null && other.WorkbookId == WorkbookId && other.ActiveWindowHwnd == ActiveWindowHwnd;

		/// <summary>
		/// Null or any other type becomes null through as and compares false; the class is sealed,
		/// so no subclass reaches here.
		/// </summary>
		public override bool Equals(object obj) => Equals(obj as WorkbookWindowIdentifier);

		/// <summary>
		/// Equal instances give equal hashes, as Equals requires. A null id hashes like the empty
		/// string instead of throwing, so id null with hwnd 5 gives "".GetHashCode() ^ 5.
		/// </summary>
		public override int GetHashCode() => (WorkbookId ?? "").GetHashCode() ^ ActiveWindowHwnd;
	}
}
