using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Clipboard;
using FormulaEvaluation;
using FormulaMath.Forms;
using FormulaMath.Math;
using FormulaMath.Models.MathView;
using FormulaMath.Ribbon;
using FormulaMath.Services;
using FormulaMath.Shortcuts;
using JalbeVex.Common.Licensing;
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Globalization;
using JalbeVex.CommonForExcelAddins.Globalization.Enums;
using Licensing;
using Microsoft.Office.Interop.Excel;
using Translations;

namespace FormulaMath
{
	/// <summary>
	/// The add-in's root: starts and stops its services, and holds the state of the session.
	/// </summary>
	internal sealed class Global
	{
		private static readonly Global instance = new Global();

		private static ExcelInfoService host;

		private static readonly Dictionary<WorkbookWindowIdentifier, MathManager> mathManagers = new Dictionary<WorkbookWindowIdentifier, MathManager>();

		private static Form modellerForm;

		/// <summary>
		/// Excel is shutting down.
		/// </summary>
		internal bool excelIsShuttingDown;

		private Global()
		{
		}

		public static ILoggerService LoggerService { get; private set; }

		public static LicenseResult License { get; set; }

		/// <summary>
		/// The RSA public keys (XML) that licences are verified against. They are not part of this code,
		/// so here no licence verifies and the licence-gated controls stay disabled.
		/// </summary>
		public static string LicenseProductName { get; private set; }

		public static string LicenseProductId { get; private set; }

		public static bool ExcelIsShuttingDown => instance.excelIsShuttingDown;

		public static Global GetInstance() => instance;

		public static LicenseManager GetLicenseStorage() => LicenseManager.Instance;

		public static void Init()
		{
			Settings settings = Settings.Instance;
			MathViewerSettings.MultiplicationSymbol = settings.Math_MultiplicationSymbol;
			ErrorLogger logger = new ErrorLogger();
			LoggerService = logger;
			host = new ExcelInfoService();
			host.AddShutdownStarted((sender, e) => host.SetGlobalShutdownFlag(true));
			ServiceLocator.Init(host, logger, settings);
			host.SubscribeApplicationEvents();
			Translator translator = new Translator(Assembly.GetExecutingAssembly(), "FormulaMath.Resources.Translations.xml", new LanguageSetting(Languages.en));
			FormulaMathRibbon.Init(new BaseRibbon.ConfigData((int)host.ExcelVersion), new ClipboardTextService(), logger, translator);
			LicenseManager.Init(logger);
			LicenseManager.Instance.LicenseStatusChanged = OnLicenseStatusChanged;
			LicenseManager.Instance.CheckLicenseAsync(LicenseProductName, LicenseProductId, new IntPtr(host.AppHwnd), DateTime.MinValue);
			ShortcutManager.Init();
		}

		private static void OnLicenseStatusChanged(LicenseResult license, LicenseRenewalOutcome outcome, Exception error)
		{
			License = license;
			if (error != null)
				LoggerService?.LogError(error);
			ExcelDna.Integration.ExcelAsyncUtil.QueueAsMacro(FormulaMathRibbon.InvalidateRibbon);
		}

		public static void Shutdown()
		{
			instance.excelIsShuttingDown = true;
			ShortcutManager.KillResources();
			foreach (MathManager manager in mathManagers.Values)
				manager.Dispose();
			mathManagers.Clear();
			if (modellerForm != null && !modellerForm.IsDisposed)
				modellerForm.Dispose();
			modellerForm = null;
			FormulaMathRibbon.DisposeEx();
			host.Dispose();
			Settings.Instance.Save();
			Settings.KillResources();
			ServiceLocator.Kill();
		}

		/// <summary>
		/// The manager of the live equations of one workbook window, made when first asked for.
		/// </summary>
		public static MathManager GetMathManager(WorkbookWindowIdentifier identifier)
		{
			if (!mathManagers.TryGetValue(identifier, out MathManager manager) || manager.IsDisposed)
			{
				manager = new MathManager(identifier);
				mathManagers[identifier] = manager;
			}
			return manager;
		}

		/// <summary>
		/// The manager of the workbook with this id, in its window.
		/// </summary>
		public static MathManager GetWorkbookController(string workbookName)
		{
			Workbook workbook = ServiceLocator.GetHost().App.Workbooks.Cast<Workbook>().First(book => book.GetWorkbookId() == workbookName);
			return GetMathManager(new WorkbookWindowIdentifier(workbookName, workbook.GetConservedWindowId()));
		}

		public static void ForceLiveEquationsRefresh()
		{
			GetWorkbookController(ServiceLocator.GetHost().GetActiveWorkbookName()).RecalculateLiveSheet();
		}

		public static void ForceGarbageCollection()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		/// <summary>
		/// The Word Writer, which collects cells into the documentation model.
		/// </summary>
		public static Form GetModellerForm()
		{
			if (modellerForm == null || modellerForm.IsDisposed)
				modellerForm = new FormWordWriter();
			return modellerForm;
		}

		/// <summary>
		/// The Word Writer is open, so cells, charts and pictures can be added to its model.
		/// </summary>
		public static bool IsInSelectionMode()
		{
			return modellerForm != null && !modellerForm.IsDisposed && modellerForm.Visible;
		}

		/// <summary>
		/// Puts the focus on the grid before Excel renames a sheet.
		/// </summary>
		public void SelectCellOnBeforeRenameSheets()
		{
			ServiceLocator.GetHost().App.ActiveCell?.Select();
		}
	}
}
