using System;
using System.Collections.Generic;
using System.Linq;
using ExcelDna.Integration;
using JalbeVex.Common;
using JalbeVex.Common.Services.Enums;
using Microsoft.Office.Interop.Excel;

namespace FormulaMath
{
	/// <summary>
	/// Excel's Application object as Excel-DNA hands it to the add-in, and the state read from it.
	/// </summary>
	internal sealed class ExcelDnaHelper
	{
		private static readonly ExcelDnaHelper instance = new ExcelDnaHelper();

		private readonly Dictionary<string, string> localFunctionNames = new Dictionary<string, string>();

		private IntPtr appHwndCached;

		private Workbook translationWorkbook;

		public static ExcelDnaHelper Instance => instance;

		public ExcelSelectionInfo SelectionInfo { get; } = new ExcelSelectionInfo();

		public Application App => (Application)ExcelDnaUtil.Application;

		public Workbook ActiveWorkbook => App.ActiveWorkbook;

		public bool ActiveCellIsFormula => App.ActiveCell != null && (bool)App.ActiveCell.HasFormula;

		public int AppHwnd => App.Hwnd;

		public IntPtr AppHwndCached
		{
			get
			{
				if (appHwndCached == IntPtr.Zero)
					appHwndCached = new IntPtr(AppHwnd);
				return appHwndCached;
			}
		}

		public bool ScreenUpdating
		{
			get { return App.ScreenUpdating; }
			set { App.ScreenUpdating = value; }
		}

		/// <summary>
		/// Sets screen updating and leaves the mouse cursor as it is.
		/// </summary>
		public bool ScreenUpdating_And_NoSetCursor
		{
			set
			{
				XlMousePointer cursor = App.Cursor;
				App.ScreenUpdating = value;
				App.Cursor = cursor;
			}
		}

		public bool EnableEvents
		{
			get { return App.EnableEvents; }
			set { App.EnableEvents = value; }
		}

		/// <summary>
		/// Excel takes no input, e.g. while one of its own dialogs is open.
		/// </summary>
		public bool IsAppDisabled => !App.Interactive;

		/// <summary>
		/// A cell is being edited: Excel then disables its commands, such as creating a new workbook.
		/// </summary>
		public bool IsExcelInEditMode => !App.CommandBars.GetEnabledMso("FileNewDefault");

		public bool ExcelIsShuttingDown => Global.ExcelIsShuttingDown;

		public ExcelVersions ExcelVersion => (ExcelVersions)(int)double.Parse(App.Version.Split('.', ',')[0]);

		public List<string> WorkbookNames => App.Workbooks.Cast<Workbook>().Select(workbook => workbook.Name).ToList();

		public char ListSeparator => ListSeparatorString[0];

		public string ListSeparatorString => (string)App.International[XlApplicationInternational.xlListSeparator];

		public bool IsFunctionAvailable_Let => Evaluates("=LET(x,1,x)");

		public bool IsFunctionAvailable_Lambda => Evaluates("=LAMBDA(x,x)(1)");

		private bool Evaluates(string formula)
		{
			try
			{
				return App.Evaluate(formula) is double value && value == 1.0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public List<string> GetSheetNames()
		{
			if (ActiveWorkbook == null)
				return new List<string>();
			return ActiveWorkbook.Worksheets.Cast<Worksheet>().Select(sheet => sheet.Name).ToList();
		}

		/// <summary>
		/// The name of a worksheet function in Excel's language, in lower case. A non-English Excel
		/// translates the function of a formula written in English into its local name, here in a hidden workbook.
		/// </summary>
		public string GetLocalFunctionNameLower(string localFormulaNameInternal)
		{
			if (!localFunctionNames.TryGetValue(localFormulaNameInternal, out string localName))
			{
				localName = localFormulaNameInternal.ToLowerInvariant();
				if (App.LanguageSettings.LanguageID[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI] != 1033)
				{
					if (translationWorkbook == null)
						translationWorkbook = CreateTempWorkbook("en-us");
					Range cell = (Range)((Worksheet)translationWorkbook.Worksheets[1]).Cells[1, 1];
					try
					{
						cell.Formula = "=" + localFormulaNameInternal + "()";
						string formulaLocal = cell.FormulaLocal.ToString();
						localName = formulaLocal.Substring(1, formulaLocal.IndexOf('(') - 1).ToLower();
					}
					catch (Exception)
					{
					}
					cell.Formula = "";
				}
				localFunctionNames[localFormulaNameInternal] = localName;
			}
			return localName;
		}

		public void ExecuteMso(MsoNames msoNames)
		{
			App.CommandBars.ExecuteMso(msoNames.ToString());
		}

		/// <summary>
		/// A new workbook with no visible window; the workbook that was active stays active.
		/// </summary>
		public Workbook CreateTempWorkbook(string language)
		{
			Workbook active = ActiveWorkbook;
			Workbook workbook = App.Workbooks.Add();
			workbook.Windows[1].Visible = false;
			if (active != null)
				((_Workbook)active).Activate();
			return workbook;
		}

		public bool TryCheckForUpdates(out UpdateHelper.UpdateInfo updateInfo)
		{
			return UpdateHelper.CheckForUpdates(out updateInfo);
		}
	}
}
