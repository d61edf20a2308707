/*
 * Gives the add-in one object for reading and steering the running Excel instance. Most state,
 * such as window handles, screen updating, the events switch, names, list separators and the
 * active workbook, is read from ExcelDnaHelper.Instance; the Excel version and the UI language are
 * read once and cached in fields. Excel's activation, selection and save events reach this class
 * only after SubscribeApplicationEvents: activation and selection raise ExcelInfoChanged, and
 * saves are passed to every WorkbookEventSubscriber in the shared list. The constructor starts a
 * thread that, after one second, queues the setup onto Excel's macro context. That setup loads a
 * close detector as a COM add-in, and the detector's shutdown event raises ShutdownStarted.
 * Several lookups go back through ServiceLocator.GetHost() instead of this instance, and the
 * native window searches return IntPtr.Zero once Global reports that Excel is shutting down.
 */
#nullable enable
using ExcelAddinHelpers;
using ExcelDna.Integration;
using JalbeVex.Common;
using JalbeVex.Common.Services;
using JalbeVex.Common.Services.Enums;
using JalbeVex.Common.Services.Events;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Services.Events;
using JalbeVex.CommonForExcelAddins.Utilities;
using FormulaEvaluation;
using FormulaResults;
using Microsoft.Office.Interop.Excel;
using Native;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Application = Microsoft.Office.Interop.Excel.Application;
using Enum = System.Enum;
using File = System.IO.File;

namespace FormulaMath.Services
{
    /// <summary>
    /// Serves as both IExcelHost and IExcelStatus. IsExcelInEditMode is implemented explicitly, so
    /// it can be reached only through an IExcelStatus reference. Disposal runs through the
    /// DisposableEx overrides below.
    /// </summary>
    internal sealed class ExcelInfoService : DisposableEx, IExcelHost, IExcelStatus
    {
        #region Fields

        /// <summary>
        /// Stored and returned exactly as given by SetRefreshInterval and GetRefreshInterval; there
        /// is no range check, so zero or negative values are kept.
        /// </summary>
        private int _refreshInterval;
        /// <summary>
        /// Unknown acts as "not read yet": the ExcelVersion getter parses App.Version the first
        /// time and caches the result here for later reads.
        /// </summary>
        private ExcelVersions _excelVersions = ExcelVersions.Unknown;
        /// <summary>
        /// Null until the queued setup runs, about a second after construction, and null again
        /// after DisposeManagedResources, so code that reads it must allow for null.
        /// </summary>
        private ExcelCloseDetector? _excelCloseDetector;
        /// <summary>
        /// Kept in the order added. Duplicates are allowed because AddWorkbookSubscriber does not
        /// check for them. The save handlers iterate a copy of this list.
        /// </summary>
        private List<WorkbookEventSubscriber> _workbookEventSubscribers = [];
        private FormulaResolver _formulaResolver = new();
        /// <summary>
        /// Set to true through SetShuttingDown when the close detector reports that Excel begins to
        /// shut down; nothing in this class sets it back to false.
        /// </summary>
        private bool _isShuttingDown;
        private bool _isTrackingEnabled;
        private bool _isSuspended;
        /// <summary>
        /// Held for callers through GetCachedText and SetCachedText; it is null until the first
        /// set.
        /// </summary>
        private string? _cachedText;
        /// <summary>
        /// Null means the UI language has not been queried yet; IsEnglishLanguage fills it on its
        /// first call and reuses it afterwards.
        /// </summary>
        private bool? _excelUsesEnglishLang;

        #endregion

        /// <summary>
        /// Returns at once. The real setup runs later on Excel's main thread through
        /// InitializeAsync, so members that depend on the close detector are not ready straight
        /// after construction.
        /// </summary>
        public ExcelInfoService()
        {
            InitializeAsync();
        }

        /// <summary>
        /// Unhooks the shutdown handler so the detector no longer calls into a disposed service,
        /// then drops the reference. Handlers hooked by SubscribeApplicationEvents are not removed
        /// here; UnsubscribeApplicationEvents has to be called separately.
        /// </summary>
        public override void DisposeManagedResources()
        {
            if (_excelCloseDetector != null)
            {
                _excelCloseDetector.ExcelBeginShutdown -= OnExcelBeginShutdown;
                _excelCloseDetector = null;
            }
        }

        public override void DisposeNativeResources()
        {

        }

        #region Events

        /// <summary>
        /// The events are private: outside code subscribes through the Add/Remove method pairs
        /// below, and only this class invokes them.
        /// </summary>
        private event WorkbookEventSubscriber.SubscriberEventHandler? WorkbookAdded;
        private event WorkbookEventSubscriber.SubscriberEventHandler? WorkbookRemoved;
        private event EventHandler? ShutdownStarted;
        private event JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.BoolEvent? VisibilityChanged;
        private event JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.EmptyEvent? Refreshed;
        private event JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.ValueChangedEvent? ValueChanged;
        private event JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.ScreenUpdateEvent? ScreenUpdateChanged;
        private event JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.EmptyEvent? Calculated;
        private event JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.EmptyEvent? Idle;

        public void AddWorkbookAdded(WorkbookEventSubscriber.SubscriberEventHandler handler) => WorkbookAdded += handler;

        public void RemoveWorkbookAdded(WorkbookEventSubscriber.SubscriberEventHandler handler) => WorkbookAdded -= handler;

        public void AddWorkbookRemoved(WorkbookEventSubscriber.SubscriberEventHandler handler) => WorkbookRemoved += handler;

        public void RemoveWorkbookRemoved(WorkbookEventSubscriber.SubscriberEventHandler handler) => WorkbookRemoved -= handler;

        public void AddShutdownStarted(EventHandler handler) => ShutdownStarted += handler;

        public void RemoveShutdownStarted(EventHandler handler) => ShutdownStarted -= handler;

        public void AddVisibilityChanged(JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.BoolEvent handler) => VisibilityChanged += handler;

        public void RemoveVisibilityChanged(JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.BoolEvent handler) => VisibilityChanged -= handler;

        public void AddRefreshed(JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.EmptyEvent handler) => Refreshed += handler;

        public void RemoveRefreshed(JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.EmptyEvent handler) => Refreshed -= handler;

        public void AddValueChanged(JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.ValueChangedEvent handler) => ValueChanged += handler;

        public void RemoveValueChanged(JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.ValueChangedEvent handler) => ValueChanged -= handler;

        /// <summary>
        /// Raised with true whenever the active workbook, active sheet or selection changes, but
        /// only once SubscribeApplicationEvents has hooked Excel's events.
        /// </summary>
        private event JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.BoolEvent? ExcelInfoChanged;

        public void AddExcelInfoChangedHandler(JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.BoolEvent handler) => ExcelInfoChanged += handler;

        public void RemoveExcelInfoChangedHandler(JalbeVex.Common.Services.Events.ExcelInfoServiceEvents.BoolEvent handler) => ExcelInfoChanged -= handler;

        /// <summary>
        /// Passes on Excel's events that change what the ribbon offers, and the saving of workbooks.
        /// </summary>
        public void SubscribeApplicationEvents()
        {
            // Each handler hooked here has a matching removal in UnsubscribeApplicationEvents;
            // keep the two methods in step when adding or dropping an event.
            App.WorkbookActivate += OnWorkbookActivate;
            App.SheetActivate += OnSheetActivate;
            App.SheetSelectionChange += OnSheetSelectionChange;
            App.WorkbookBeforeSave += OnWorkbookBeforeSave;
            App.WorkbookAfterSave += OnWorkbookAfterSave;
        }

        public void UnsubscribeApplicationEvents()
        {
            App.WorkbookActivate -= OnWorkbookActivate;
            App.SheetActivate -= OnSheetActivate;
            App.SheetSelectionChange -= OnSheetSelectionChange;
            App.WorkbookBeforeSave -= OnWorkbookBeforeSave;
            App.WorkbookAfterSave -= OnWorkbookAfterSave;
        }

        /// <summary>
        /// The argument is always true, so handlers learn only that something changed, not what
        /// changed.
        /// </summary>
        private void OnWorkbookActivate(Workbook workbook) => ExcelInfoChanged?.Invoke(true);

        private void OnSheetActivate(object sheet) => ExcelInfoChanged?.Invoke(true);

        private void OnSheetSelectionChange(object sheet, Range target) => ExcelInfoChanged?.Invoke(true);

        /// <summary>
        /// Forwards the save to every workbook subscriber with the workbook's id and conserved
        /// window id. saveAsUI and cancel are not passed on, so subscribers cannot cancel the save
        /// through this handler.
        /// </summary>
        private void OnWorkbookBeforeSave(Workbook workbook, bool saveAsUI, ref bool cancel)
        {
            // ToList takes a copy, so a subscriber that adds or removes subscribers while handling
            // the event does not modify the list being enumerated, which would otherwise throw
            // InvalidOperationException.
            foreach (WorkbookEventSubscriber subscriber in _workbookEventSubscribers.ToList())
                subscriber.RaiseSaving(WorkbookExtensions.GetWorkbookId(workbook), WorkbookExtensions.GetConservedWindowId(workbook));
        }

        private void OnWorkbookAfterSave(Workbook workbook, bool success)
        {
            // Same copy as before the save. success is not passed on, so subscribers are told of
            // the save whether or not it succeeded.
            foreach (WorkbookEventSubscriber subscriber in _workbookEventSubscribers.ToList())
                subscriber.RaiseSaved(WorkbookExtensions.GetWorkbookId(workbook), WorkbookExtensions.GetConservedWindowId(workbook));
        }

        /// <summary>
        /// The Raise methods let other parts of the add-in fire these events; with no subscriber,
        /// the null-conditional call does nothing.
        /// </summary>
        public void RaiseVisibilityChanged(bool value)
        {
            VisibilityChanged?.Invoke(value);
        }

        public void RaiseScreenUpdateChanged(bool value)
        {
            ScreenUpdateChanged?.Invoke(value);
        }

        #endregion

        #region Workbook and -Sheet('s) Related

        public int GetRefreshInterval() => _refreshInterval;

        public void SetRefreshInterval(int value) => _refreshInterval = value;

        /// <summary>
        /// Not cached here: each read asks ExcelDnaHelper again.
        /// </summary>
        public List<string> WorkbookNames => ExcelDnaHelper.Instance.WorkbookNames;

        /// <summary>
        /// Parent window to excel windows (e.g. the windows containing the toolbar, formula bar, cell references, workbooks etc...).
        /// So if you for example want to take a screenshot of neccesary windows, you can use this.
        /// </summary>
        public int AppHwnd => ExcelDnaHelper.Instance.AppHwnd;

        /// <summary>
        /// Parent window to excel windows (e.g. the windows containing the toolbar, formula bar, cell references, workbooks etc...).
        /// So if you for example want to take a screenshot of neccesary windows, you can use this.
        /// </summary>
        public IntPtr GetAppHwndCached() => ExcelDnaHelper.Instance.AppHwndCached;

        /// <summary>
        /// Parent window to excel windows (e.g. the windows containing the toolbar, formula bar, cell references, workbooks etc...).
        /// So if you for example want to take a screenshot of neccesary windows, you can use this.
        /// </summary>
        public IntPtr GetAppHwndPointer() => new IntPtr(AppHwnd);

        /// <summary>
        /// Indicates weather Excel is shutting down.
        /// </summary>
        public bool ExcelIsShuttingDown => Global.ExcelIsShuttingDown;

        /// <summary>
        /// Gets/sets the screen updating state of Excel.
        /// </summary>
        public bool ScreenUpdating
        {
            get { return ExcelDnaHelper.Instance.ScreenUpdating; }
            set { ExcelDnaHelper.Instance.ScreenUpdating = value; }
        }

        /// <summary>
        /// Sets the screen updating state of Excel.
        /// </summary>
        public bool ScreenUpdating_And_NoSetCursor
        {
            set { ExcelDnaHelper.Instance.ScreenUpdating_And_NoSetCursor = value; }
        }

        /// <summary>
        /// Gets/sets the enable events state of Excel.
        /// </summary>
        public bool EnableEvents
        {
            get { return ExcelDnaHelper.Instance.EnableEvents; }
            set { ExcelDnaHelper.Instance.EnableEvents = value; }
        }

        /// <summary>
        /// Returns the current instance of the 'Microsoft.Office.Interop.Excel.Application' com object.
        /// </summary>
        public Application App => ExcelDnaHelper.Instance.App;

        /// <summary>
        /// Returns the excel version.
        /// </summary>
        public ExcelVersions ExcelVersion
        {
            get
            {
                // Example: App.Version "16.0" gives indexOfDecimal 2 and version "16", and the
                // cast yields the enum value 16. A comma separator is handled the same way. If
                // there is no separator, or it sits at index 0, the whole string is parsed.
                if (this._excelVersions == ExcelVersions.Unknown)
                {
                    string version = App.Version;
                    int indexOfDecimal = version.IndexOfAny(['.', ',']);
                    if (indexOfDecimal > 0)
                        version = version.Substring(0, indexOfDecimal);
                    // double.Parse uses the current culture and throws on text it cannot read. In
                    // that case the cache stays Unknown, so the next read tries again.
                    this._excelVersions = (ExcelVersions)double.Parse(version);
                }
                return this._excelVersions;
            }
        }

        /// <summary>
        /// indicates whether the user is editing a cell in excel or not...
        /// </summary>
        bool IExcelStatus.IsExcelInEditMode => ExcelDnaHelper.Instance.IsExcelInEditMode;

        /// <summary>
        /// A list of subscibers of the 'JalbeVex.CommonForExcelAddins.Services.Events.WorkbookEventSubscriber' class.
        /// </summary>
        public ReadOnlyCollection<WorkbookEventSubscriber> GetWorkbookSubscribers() => _workbookEventSubscribers.AsReadOnly();

        /// <summary>
        /// Builds a SheetContext from the sheet name, an id and the kind. A null ActiveWorkbook
        /// throws here, because ActiveSheet is read from it without a check.
        /// </summary>
        public SheetContext? GetActiveSheetInfo()
        {
            var activeWorkbook = ActiveWorkbook;
            // The active sheet is a worksheet or a chart sheet; any other sheet (a macro or
            // dialog sheet) gives null.
            var activeSheet = activeWorkbook.ActiveSheet as Worksheet;
            if (activeSheet != null)
                return new(activeSheet.Name, RangeAddressHelper.GetSheetId(activeSheet), SheetKind.Worksheet);
            var activeChart = activeWorkbook.ActiveSheet as Chart;
            if (activeChart == null)
                return null;

            // RegisterChart is called on every call made while a chart sheet is active, and its
            // return value serves as the chart's id.
            return new(activeChart.Name, ChartNameCache.RegisterChart(activeChart), SheetKind.Chart);
        }

        /// <summary>
        /// Gives null when the active sheet is not a Worksheet, for example a chart sheet.
        /// </summary>
        public Worksheet? GetActiveWorksheet() => App.ActiveSheet as Worksheet;

        public string GetAppCaption() => App.Caption;

        /// <summary>
        /// Gives the same value as GetAppHwndPointer; both wrap AppHwnd in an IntPtr.
        /// </summary>
        public IntPtr GetMainWindowHandle() => new IntPtr(AppHwnd);

        /// <summary>
        /// Brings Excel's main window to the front, so that an input box Excel shows next can be used.
        /// </summary>
        public void ActivateMainWindow() => NativeWindowMethods.BringWindowToTop(GetMainWindowHandle(), false);

        /// <summary>
        /// Excel 2013 and later show each workbook in a window of its own.
        /// </summary>
        public bool IsNewExcelVersion() => ExcelVersion >= ExcelVersions.Excel_2013;

        /// <summary>
        /// Returns the id that WorkbookExtensions.GetWorkbookId gives for the active workbook. The
        /// same id is sent to subscribers on save and used by GetActiveWindowIdentifier.
        /// </summary>
        public string GetActiveWorkbookName() => WorkbookExtensions.GetWorkbookId(ActiveWorkbook);

        /// <summary>
        /// Same lookup as GetActiveSheetInfo, returning only the name: the worksheet name, else the
        /// chart name, else an empty string for any other kind of sheet.
        /// </summary>
        public string ActiveSheetName
        {
            get
            {
                var activeWorkbook = ActiveWorkbook;
                var activeSheet = activeWorkbook.ActiveSheet as Worksheet;
                if (activeSheet != null)
                    return activeSheet.Name;
                var activeChart = activeWorkbook.ActiveSheet as Chart;
                if (activeChart != null)
                    return activeChart.Name;
                return "";
            }
        }

        #endregion

        #region Workbook Events

        /// <summary>
        /// Only OnExcelBeginShutdown calls this, and always with true.
        /// </summary>
        private void SetShuttingDown(bool value) => _isShuttingDown = value;

        /// <summary>
        /// The subscriber is stored before WorkbookAdded fires, so handlers already see it in
        /// GetWorkbookSubscribers. Adding the same subscriber twice stores it twice, and it then
        /// gets each save notification twice.
        /// </summary>
        public void AddWorkbookSubscriber(WorkbookEventSubscriber subscriber)
        {
            _workbookEventSubscribers.Add(subscriber);

            if (WorkbookAdded != null)
                WorkbookAdded(subscriber);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, and WorkbookRemoved is raised even when
        /// the subscriber was not in the list.
        /// </summary>
        public void RemoveWorkbookSubscriber(WorkbookEventSubscriber subscriber)
        {
            _workbookEventSubscribers.Remove(subscriber);

            if (WorkbookRemoved != null)
                WorkbookRemoved(subscriber);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Every call shares the single FormulaResolver created with the service;
        /// changeValueChanged is whatever its Evaluate reports.
        /// </summary>
        public CellOutcomes.CellResult ResolveRange(Range rangeReference, string? activeSheetName, bool rangeAddressIsRow, string? formerValue, out bool changeValueChanged)
            => _formulaResolver.Evaluate(rangeReference, activeSheetName, rangeAddressIsRow, formerValue, out changeValueChanged);

        /// <summary>
        /// Executes an excel 2007+ ribbon (mso) command. Example: 'FileSave' or 'FileExit' etc...
        /// </summary>
        /// <param name="msoNames"></param>
        public void ExecuteMso(MsoNames msoNames) => ExcelDnaHelper.Instance.ExecuteMso(msoNames);

        /// <summary>
        /// Executes an excel 2007+ ribbon (mso) command. Example: 'FileSave' or 'FileExit' etc...
        /// </summary>
        /// <param name="msoNames"></param>
        [DebuggerStepThrough]
        public bool TryExecuteMso(JalbeVex.Common.Services.Enums.MsoNames msoNames)
        {
            try
            {
                ExecuteMso(msoNames);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Does not use async/await. It starts a new thread that waits one second and then queues
        /// the setup with ExcelAsyncUtil.QueueAsMacro. That call runs the setup on Excel's main
        /// thread once Excel can run macros, so the COM work happens in Excel's own context.
        /// </summary>
        private void InitializeAsync()
        {
            new Thread(() =>
            {
                try
                {
                    Thread.Sleep(1000);
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    ServiceLocator.GetLogger()?.LogError(ex);
                    return;
                }

                try
                {
                    // Checked here before queueing and again inside the queued action, because
                    // shutdown may begin in the gap between queueing and running.
                    if (Global.ExcelIsShuttingDown)
                        return;

                    ExcelAsyncUtil.QueueAsMacro(() =>
                    {
                        try
                        {
                            if (Global.ExcelIsShuttingDown)
                                return;

                            // Any exception from the setup, including a failed second load of the
                            // detector, is logged here and never reaches Excel.
                            InitialzeMembers_InAddInThread();
                        }
                        catch (Exception ex)
                        {
                            ServiceLocator.GetLogger()?.LogError(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    ServiceLocator.GetLogger()?.LogError(ex);
                }
            }).Start();
        }

        /// <summary>
        /// Safely load com addins with a back-up incase it fails.
        /// </summary>
        private void InitialzeMembers_InAddInThread()
        {
            // The detector is created and given the current DnaLibrary before it is loaded. That
            // property is non-public, so it is set by reflection using BindingFlags.SetProperty on
            // the instance.
            _excelCloseDetector = new ExcelCloseDetector();
            _excelCloseDetector.GetType().InvokeMember("DnaLibrary", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.SetProperty, null, _excelCloseDetector, new object[] { DnaLibrary.CurrentLibrary });


            // The shutdown handler is attached only after LoadComAddIn returns, so a failed load
            // leaves the detector unsubscribed.
            try
            {
                ExcelComAddInHelper.LoadComAddIn(_excelCloseDetector);
                _excelCloseDetector.ExcelBeginShutdown += OnExcelBeginShutdown;
            }
            catch
            {
                // Recovery path: tell the user, call AddInEnabler.EnableAddIn with the Excel
                // version, then load again. If enabling throws, a second message gives the manual
                // steps and no retry is made, so the detector never raises ShutdownStarted in that
                // session.
                bool reEnabled = false;
                try
                {
                    System.Windows.Forms.MessageBox.Show("It seems like the JalbeVex COM add-in is currently disabled. It will now be re-enabled automatically...", "JalbeVex is disabled", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    AddInEnabler.EnableAddIn("JalbeVex", ExcelDnaHelper.Instance.ExcelVersion);
                    reEnabled = true;
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("It seems like the JalbeVex COM add-in is currently disabled. You need to enable it for JalbeVex to work correctly.\n\nClick 'File > Options > Add-Ins  > Manage (dropdown at the bottom left of the screen)  > Disabled items'\n\nCheck the box the OK to re-enable.", "JalbeVex is disabled", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }

                // reEnabled is true only when both the first message box and EnableAddIn returned
                // without an exception.
                if (reEnabled)
                {
                    ExcelComAddInHelper.LoadComAddIn(_excelCloseDetector);
                    _excelCloseDetector.ExcelBeginShutdown += OnExcelBeginShutdown;
                }
            }
        }

        /// <summary>
        /// Called whenever excel closes.
        /// </summary>
        private void OnExcelBeginShutdown()
        {
            try
            {
                SetShuttingDown(true);
                ShutdownStarted?.Invoke(null, null);
            }
            catch (Exception ex) { ServiceLocator.GetLogger()?.LogErrorSilent(ex); }
        }

        public void RaiseRefreshed()
        {
            Refreshed?.Invoke();
        }

        /// <summary>
        /// There is no catch here: exceptions from Calculated handlers reach the caller, unlike in
        /// RaiseIdle.
        /// </summary>
        public void RaiseCalculated()
        {
            Calculated?.Invoke();
        }

        /// <summary>
        /// Unlike the other Raise methods, exceptions from Idle handlers are caught and logged
        /// silently. A handler that throws still stops any handlers registered after it.
        /// </summary>
        public void RaiseIdle()
        {
            try
            {
                Idle?.Invoke();
            }
            catch (Exception ex) { ServiceLocator.GetLogger()?.LogErrorSilent(ex); }
        }

        public void RaiseValueChanged(string value, object valueKey)
        {
            ValueChanged?.Invoke(value, valueKey);
        }

        /// <summary>
        /// Searches the child windows of the active workbook window for class "NUIScrollbar" with
        /// title "Vertical", in sibling order, and returns the first one with height. Returns
        /// IntPtr.Zero when none is found or none of the found windows has height.
        /// </summary>
        public IntPtr FindVisibleVerticalScrollbar(out NativeWindowMethods.WindowRect windowRect)
        {
            windowRect = default;

            var scrollBar = FindFirstVerticalScrollbar();

            NativeWindowMethods.GetWindowRect(scrollBar, ref windowRect);

            // A handle whose rectangle has Top equal to Bottom is treated as not visible, and the
            // search moves on to the next sibling.
            while (scrollBar != IntPtr.Zero && windowRect.Top == windowRect.Bottom)
            {
                // Moves on to the sibling after the current handle; a Zero result means no further
                // match exists.
                scrollBar = FindNextVerticalScrollbar(scrollBar);

                if (scrollBar == IntPtr.Zero)
                    break;

                NativeWindowMethods.GetWindowRect(scrollBar, ref windowRect);
            }

            if (scrollBar == IntPtr.Zero)
                return IntPtr.Zero;

            return scrollBar;
        }

        private IntPtr FindFirstVerticalScrollbar() => FindNextVerticalScrollbar(IntPtr.Zero);
        /// <summary>
        /// With lastHandle IntPtr.Zero, FindWindowEx starts at the first child; with a handle, it
        /// continues after that sibling, which is how the loop above walks the scrollbars. Gives
        /// Zero once shutdown has begun or when there is no active window handle.
        /// </summary>
        private IntPtr FindNextVerticalScrollbar(IntPtr lastHandle)
        {
            if (ExcelIsShuttingDown)
                return IntPtr.Zero;

            // Goes through ServiceLocator.GetHost() rather than this instance, so the handle comes
            // from whichever host the locator returns.
            var windowHandle = ServiceLocator.GetHost().GetActiveWindowHandle();

            if (windowHandle == IntPtr.Zero)
                return IntPtr.Zero;

            return NativeWindowMethods.FindWindowEx(windowHandle, lastHandle, "NUIScrollbar", "Vertical");
        }

        /// <summary>
        /// Same walk as the vertical search, for the title "Horizontal": it starts at the first
        /// match and skips any window whose rectangle has equal Top and Bottom.
        /// </summary>
        public IntPtr FindVisibleHorizontalScrollbar(out NativeWindowMethods.WindowRect windowRect)
        {
            windowRect = default;

            var scrollBar = FindFirstHorizontalScrollbar();

            NativeWindowMethods.GetWindowRect(scrollBar, ref windowRect);

            while (scrollBar != IntPtr.Zero && windowRect.Top == windowRect.Bottom)
            {
                scrollBar = FindNextHorizontalScrollbar(scrollBar);

                NativeWindowMethods.GetWindowRect(scrollBar, ref windowRect);
            }

            return scrollBar;
        }
        private IntPtr FindFirstHorizontalScrollbar() => FindNextHorizontalScrollbar(IntPtr.Zero);
        private IntPtr FindNextHorizontalScrollbar(IntPtr lastHandle)
        {
            if (ExcelIsShuttingDown)
                return IntPtr.Zero;

            return NativeWindowMethods.FindWindowEx(ServiceLocator.GetHost().GetActiveWindowHandle(), lastHandle, "NUIScrollbar", "Horizontal");
        }
        /// <summary>
        /// Displays/hides worksheet tabs in excel.
        /// </summary>
        /// <param name="workbookName"></param>
        /// <param name="value"></param>
        public void SetWorkbookTabsDisplay(string workbookName, int value, bool isDisplayed, out bool succeeded)
        {
            succeeded = true;

            // App and ExcelVersion come from ServiceLocator.GetHost(), not from this instance's
            // members.
            if (ServiceLocator.GetHost().App == null)
                return;

            var targetWorkbook = ExcelApplicationExtensions.FindWorkbookByName(ServiceLocator.GetHost().App, workbookName);
            if (targetWorkbook == null)
                return;

            foreach (Window window in WorkbookExtensions.GetWindows(targetWorkbook))
            {
                // Example: on Excel 2016 with value 1234, the window whose Hwnd is 1234 is used;
                // on Excel 2010 with value 2, the window whose WindowNumber is 2 is used.
                if (ServiceLocator.GetHost().ExcelVersion != ExcelVersions.Excel_2010 && window.Hwnd == value)
                {
                    if (window.DisplayWorkbookTabs != isDisplayed)
                    {
                        try
                        {
                            window.DisplayWorkbookTabs = isDisplayed;
                        }
                        catch (Exception)
                        {
                            succeeded = false;
                        }
                    }

                    // Stops after the first matching window, whether or not the write succeeded.
                    break;
                }

                if (ServiceLocator.GetHost().ExcelVersion == ExcelVersions.Excel_2010 && window.WindowNumber == value)
                {
                    if (window.DisplayWorkbookTabs != isDisplayed)
                    {
                        try
                        {
                            window.DisplayWorkbookTabs = isDisplayed;
                        }
                        catch (Exception)
                        {
                            succeeded = false;
                        }
                    }

                    break;
                }
            }
        }

        #endregion

        #region State

        /// <summary>
        /// Writes the flag on Global's shared instance; this class's _isShuttingDown field is left
        /// untouched.
        /// </summary>
        public void SetGlobalShutdownFlag(bool value)
        {
            Global.GetInstance().excelIsShuttingDown = value;
        }

        /// <summary>
        /// Contains information about the currently active workbook and its window.
        /// </summary>
        public JalbeVex.Common.Services.WorkbookWindowIdentifier? GetActiveWindowIdentifier()
        {
            // Returns null when the host has no active workbook. Otherwise it pairs the workbook
            // id with the conserved window id, the same two values sent to subscribers on save.
            var workbook = ServiceLocator.GetHost().ActiveWorkbook;
            if (workbook == null) return null!;
            return new(WorkbookExtensions.GetWorkbookId(workbook), WorkbookExtensions.GetConservedWindowId(workbook));
        }

        public bool IsTrackingEnabled() => _isTrackingEnabled;

        public void SetTrackingEnabled(bool value) => _isTrackingEnabled = value;

        public bool IsSuspended() => _isSuspended;

        public void SetSuspended(bool value) => _isSuspended = value;

        #endregion

        public bool IsFunctionAvailable_Lambda => ExcelDnaHelper.Instance.IsFunctionAvailable_Lambda;

        public bool IsFunctionAvailable_Let => ExcelDnaHelper.Instance.IsFunctionAvailable_Let;

        public char ListSeparator => ExcelDnaHelper.Instance.ListSeparator;

        public string ListSeparatorString => ExcelDnaHelper.Instance.ListSeparatorString;

        public string GetLocalFunctionNameLower(string localFormulaNameInternal)
        {
            return ExcelDnaHelper.Instance.GetLocalFunctionNameLower(localFormulaNameInternal);
        }

        /// <summary>
        /// Lists the names of the sheets in the currently active workbook.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<string> GetSheetNames()
        {
            return ExcelDnaHelper.Instance.GetSheetNames();
        }


        /// <summary>
        /// Gives Zero once shutdown has begun or when reading AppHwnd throws, so callers test for
        /// IntPtr.Zero instead of catching exceptions.
        /// </summary>
        public IntPtr GetHwndSafe()
        {
            if (ExcelIsShuttingDown)
                return IntPtr.Zero;

            try
            {
                return new IntPtr(AppHwnd);
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Gives Zero during shutdown. Otherwise it returns the first child of the application
        /// window (taken from GetHwndSafe on the located host) whose class is "XLDESK".
        /// </summary>
        public IntPtr GetDesktopHwnd()
        {
            if (ExcelIsShuttingDown)
                return IntPtr.Zero;

            var appHwnd = ServiceLocator.GetHost().GetHwndSafe();

            return FindXlDeskWindow(appHwnd);
        }

        public IntPtr FindXlDeskWindow(IntPtr appHwnd) => NativeWindowMethods.FindWindowEx(appHwnd, IntPtr.Zero, "XLDESK", "");

        /// <summary>
        /// Excel's Application.Intersect returns null when the two ranges do not overlap, so
        /// callers need a null check.
        /// </summary>
        public Range IntersectRanges(Range range1, Range range2) => ExcelDnaHelper.Instance.App.Intersect(range1, range2);

        /// <summary>
        /// Whether the value is one of Excel's error values, and its text.
        /// </summary>
        public bool TryGetErrorText(object value, out string? errorText)
        {
            // Only a boxed int is matched; any other type, a double included, gives null. Each
            // listed code maps to its error text, and any other int also gives null, so the method
            // returns false.
            errorText = value is int code ? code switch
            {
                -2146826288 => "#NULL!",
                -2146826281 => "#DIV/0!",
                -2146826273 => "#VALUE!",
                -2146826265 => "#REF!",
                -2146826259 => "#NAME?",
                -2146826252 => "#NUM!",
                -2146826246 => "#N/A",
                _ => null,
            } : null;
            return errorText != null;
        }

        public bool HasNameInSet(string name, HashSet<string> nameSet)
        {
            return ReferenceValidator.IsContainedIn(name, nameSet);
        }

        public bool IsValidName(string name)
        {
            return ReferenceValidator.IsValidReference(name);
        }

        #region Names

        /// <summary>
        /// Lower-cases each defined name's NameLocal with the current culture, so names differing
        /// only in case collapse into one entry. GetWorkbookNameSet uses the invariant culture
        /// instead, so the two sets may lower-case culture-sensitive letters differently.
        /// </summary>
        public HashSet<string> GetNameSet() => new(
            App.Names.Cast<Name>().Select(x => x.NameLocal.ToLower()).ToList()
            );

        public System.Collections.Generic.HashSet<string> GetWorkbookNameSet()
            => new(WorkbookNames.Select(x => x.ToLowerInvariant()));

        #endregion


        /// <summary>
        /// Gives Zero when there is no application or active workbook, or when the lookup throws.
        /// Otherwise it returns the conserved window handle of the active workbook, which the
        /// scrollbar searches ask for through the host as their parent window.
        /// </summary>
        public IntPtr GetActiveWindowHandle()
        {
            try
            {
                if (App != null && ActiveWorkbook != null)
                    return WorkbookExtensions.GetConservedWindowHandle(ActiveWorkbook);
                else return IntPtr.Zero;
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        public string? GetCachedText() => _cachedText;

        public void SetCachedText(string value) => _cachedText = value;

        public bool IsEnglishLanguage()
        {
            // On the first call, reads Excel's UI language ID through the located host and stores
            // whether it equals 1033. Later calls return the stored answer, so a language change
            // during the session is not noticed.
            if (_excelUsesEnglishLang.HasValue)
                return _excelUsesEnglishLang.Value;
            var lang = ServiceLocator.GetHost().App.LanguageSettings.LanguageID[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI];
            _excelUsesEnglishLang = lang == 1033;

            return _excelUsesEnglishLang.Value;
        }

        /// <summary>
        /// Generates a new workbook and returns it. You need to specify if the workbook should receive
        /// an english us format (whenever the excel instance is not using the english us format). Otherwise set it to null. 
        /// </summary>
        /// <param name="language">For instance 'en-us'.</param>
        /// <returns></returns>
        public Workbook CreateTempWorkbook(string language)
        {
            // Passes language straight to ExcelDnaHelper.Instance.CreateTempWorkbook and returns
            // the workbook it gives.
            return ExcelDnaHelper.Instance.CreateTempWorkbook(language);
        }

        /// <summary>
        /// Returns the Excel Workbook object for the currently active workbook.
        /// </summary>
        public Workbook ActiveWorkbook
        {
            // Not cached: each read asks ExcelDnaHelper again, so two reads in one method may give
            // different workbooks if the user switches between them.
            get { return ExcelDnaHelper.Instance.ActiveWorkbook; }
        }
    }
}
