using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using ExcelAddinHelpers;
using ExcelDna.Integration;
using Extensions;
using JalbeVex.Common;
using JalbeVex.Common.Services;
using JalbeVex.Common.Services.Enums;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Parsers;
using JalbeVex.CommonForExcelAddins.Services;
using JalbeVex.CommonForExcelAddins.Services.Events;
using FormulaEvaluation;
using FormulaMath.Forms;
using FormulaMath.Services;
using FormulaMath.UDF;
using Microsoft.Office.Interop.Excel;
using MathViewInterop;
using Timer = System.Timers.Timer;

namespace FormulaMath.Math
{
	internal sealed class MathManager : DisposableEx
	{
		public sealed class EquationEntry
		{
			private string templateText;

			private bool canRecalculate;

			private string label;

			private bool insertAsPicture;

			private string address;

			private string shapeName;

			private string resultFormula;

			private SettingsEnums.MathViewRangeStyles rangeStyle;

			private List<string> cellRefs = new List<string>();

			private SettingsEnums.MathViewInsertLocations insertLocation = SettingsEnums.MathViewInsertLocations.CellToRight;

			public string TemplateText
			{
				get
				{
					return templateText;
				}
				set
				{
					templateText = GroupingCharacterRules.NormalizeTemplateText(value, GroupingCharacterRules.DefaultTemplate.Formula);
				}
			}

			public string GetLabel()
			{
				return label;
			}

			public void SetLabel(string value)
			{
				label = value;
			}

			public bool GetInsertAsPicture()
			{
				return insertAsPicture;
			}

			public void SetInsertAsPicture(bool value)
			{
				insertAsPicture = value;
			}

			public string GetAddress()
			{
				return address;
			}

			public void SetAddress(string value)
			{
				address = value;
			}

			public List<string> GetCellRefs()
			{
				return cellRefs;
			}

			public void SetCellRefs(List<string> value)
			{
				cellRefs = value;
			}

			public string GetShapeName()
			{
				return shapeName;
			}

			public void SetShapeName(string value)
			{
				shapeName = value;
			}

			public void SetResultFormula(string value)
			{
				resultFormula = value;
			}

			public bool GetCanRecalculate()
			{
				return canRecalculate;
			}

			public void SetCanRecalculate(bool value)
			{
				canRecalculate = value;
			}

			public SettingsEnums.MathViewRangeStyles GetRangeStyle()
			{
				return rangeStyle;
			}

			public void SetRangeStyle(SettingsEnums.MathViewRangeStyles value)
			{
				rangeStyle = value;
			}

			public SettingsEnums.MathViewInsertLocations GetInsertLocation()
			{
				return insertLocation;
			}

			public void SetInsertLocation(SettingsEnums.MathViewInsertLocations value)
			{
				insertLocation = value;
			}
		}

		private bool isDisposing;

		private bool isSubscribed;

		private readonly HashSet<string> equationNames = new HashSet<string>();

		private readonly WorkbookWindowIdentifier workbookWindowIdentifier;

		private HashSet<EquationEntry> pendingEntries = new HashSet<EquationEntry>();

		private Timer updateTimer = new Timer(50.0);

		private FormMathViewer mathViewer;

		private FormEquationList equationList;

		private FormBulkEquationWriter bulkWriter;

		private WorkbookEventSubscriber workbookEventSubscriber = new WorkbookEventSubscriber();

		private Worksheet liveSheet;

		private bool isRecalculatingLiveSheet;

		private bool autoUpdateEnabled = true;

		public List<string> insertedNames = new List<string>();

		private bool cancelRequested;

		public WorkbookWindowIdentifier WorkbookWindowIdentifier => workbookWindowIdentifier;

		public HashSet<string> GetEquationNames()
		{
			return equationNames;
		}

		public HashSet<EquationEntry> GetPendingEntries()
		{
			return pendingEntries;
		}

		public MathManager(WorkbookWindowIdentifier identifier)
		{
			workbookWindowIdentifier = identifier;
			updateTimer.Elapsed += UpdateTimer_Elapsed;
			ServiceLocator.GetHost().AddVisibilityChanged(OnEditModeChanged);
			if (!ServiceLocator.GetHost().IsExcelInEditMode)
			{
				SubscribeWorkbookEvents();
			}
			ServiceLocator.GetHost().AddShutdownStarted(OnHostClosing);
			Load();
		}

		public override void DisposeNativeResources()
		{
		}

		public override void DisposeManagedResources()
		{
			try
			{
				isDisposing = true;
				liveSheet = null;
				ServiceLocator.GetHost().RemoveVisibilityChanged(OnEditModeChanged);
				ServiceLocator.GetHost().RemoveShutdownStarted(OnHostClosing);
				UnsubscribeWorkbookEvents();
				updateTimer.Elapsed -= UpdateTimer_Elapsed;
				if (mathViewer != null)
				{
					if (!mathViewer.IsDisposed)
					{
						mathViewer.Close();
					}
					mathViewer.Dispose();
					mathViewer = null;
				}
				if (equationList != null)
				{
					if (!equationList.IsDisposed)
					{
						equationList.Close();
					}
					equationList.Dispose();
					equationList = null;
				}
			}
			catch (Exception value)
			{
				try
				{
					if (!Global.ExcelIsShuttingDown)
					{
						ServiceLocator.GetLogger()?.LogError(value);
					}
				}
				catch
				{
				}
			}
		}

		private void SubscribeWorkbookEvents()
		{
			if (isSubscribed)
			{
				return;
			}
			isSubscribed = true;
			workbookEventSubscriber?.Dispose();
			workbookEventSubscriber = null;
			workbookEventSubscriber = new WorkbookEventSubscriber();
			ServiceLocator.GetHost().AddWorkbookSubscriber(workbookEventSubscriber);
			workbookEventSubscriber.AddSaving(OnWorkbookSaving);
			workbookEventSubscriber.AddSaved(OnWorkbookSaved);
		}

		private void UnsubscribeWorkbookEvents()
		{
			if (isSubscribed)
			{
				isSubscribed = false;
				workbookEventSubscriber.RemoveSaving(OnWorkbookSaving);
				workbookEventSubscriber.RemoveSaved(OnWorkbookSaved);
				ServiceLocator.GetHost().RemoveWorkbookSubscriber(workbookEventSubscriber);
				workbookEventSubscriber.Dispose();
			}
		}

		private void OnWorkbookSaving(string workbookId, int windowHwnd)
		{
			try
			{
				if (!(workbookId != WorkbookWindowIdentifier.WorkbookId) && windowHwnd == WorkbookWindowIdentifier.ActiveWindowHwnd)
				{
					Save();
				}
			}
			catch
			{
			}
		}

		private void OnWorkbookSaved(string workbookId, int windowHwnd)
		{
			try
			{
				ServiceLocator.GetHost().ScreenUpdating_And_NoSetCursor = true;
			}
			catch
			{
			}
		}

		private void OnHostClosing(object sender, EventArgs e)
		{
			try
			{
				Dispose();
			}
			catch (Exception value)
			{
				ServiceLocator.GetLogger()?.LogErrorSilent(value);
			}
		}

		private void OnEditModeChanged(bool inEditMode)
		{
			try
			{
				if (inEditMode)
				{
					UnsubscribeWorkbookEvents();
				}
				else
				{
					SubscribeWorkbookEvents();
				}
			}
			catch (Exception value)
			{
				ServiceLocator.GetLogger()?.LogErrorSilent(value);
			}
		}

		internal FormMathViewer GetMathViewer()
		{
			if (mathViewer == null || mathViewer.IsDisposed)
			{
				mathViewer = new FormMathViewer(WorkbookWindowIdentifier);
			}
			return mathViewer;
		}

		internal FormEquationList GetEquationList()
		{
			if (equationList == null || equationList.IsDisposed)
			{
				equationList = new FormEquationList(WorkbookWindowIdentifier);
			}
			return equationList;
		}

		internal FormBulkEquationWriter GetBulkWriter()
		{
			if (bulkWriter == null || bulkWriter.IsDisposed)
			{
				bulkWriter = new FormBulkEquationWriter(WorkbookWindowIdentifier);
			}
			return bulkWriter;
		}

		public void Dispose()
		{
		}

		public void ShowMathViewer()
		{
			GetMathViewer().Show();
		}

		public void HideMathViewer()
		{
			GetMathViewer().Hide();
		}

		public void ShowEquationList()
		{
			GetEquationList().Show();
		}

		public void ShowBulkWriter()
		{
			GetBulkWriter().Show();
		}

		public void HideBulkWriter()
		{
			GetBulkWriter().Hide();
		}

		public bool IsMathViewerVisible()
		{
			if (mathViewer != null)
			{
				return mathViewer.Visible;
			}
			return false;
		}

		public bool IsBulkWriterVisible()
		{
			if (bulkWriter != null)
			{
				return bulkWriter.Visible;
			}
			return false;
		}

		private void Load()
		{
			Workbook b;
			if (!WorkbookServices.TryFindWorkbook(((_Application)ServiceLocator.GetHost().App).Workbooks, WorkbookWindowIdentifier.WorkbookId, out b))
			{
				throw new Exception("Workbook not accessible");
			}
			string text = b.GetCustomXml("FDM_EquationNames");
			FromXml(this, text);
		}

		public void RecalculateLiveSheet()
		{
			Worksheet worksheet = GetLiveSheet();
			Range range = (worksheet != null) ? RangeAddressHelper.GetUsedRangeOrNull(worksheet) : null;
			if (range == null)
			{
				return;
			}
			XlCalculation calculation = ((_Application)ServiceLocator.GetHost().App).Calculation;
			((_Application)ServiceLocator.GetHost().App).Calculation = XlCalculation.xlCalculationManual;
			isRecalculatingLiveSheet = true;
			range.Calculate();
			((_Application)ServiceLocator.GetHost().App).Calculation = calculation;
			isRecalculatingLiveSheet = false;
		}

		public bool GetAutoUpdateEnabled()
		{
			return autoUpdateEnabled;
		}

		public void SetAutoUpdateEnabled(bool value)
		{
			autoUpdateEnabled = value;
		}

		private static void FromXml(MathManager manager, string xml)
		{
			if (string.IsNullOrWhiteSpace(xml))
			{
				return;
			}
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(xml);
			XmlNode xmlNode = xmlDocument.SelectSingleNode("Es");
			string text = xmlNode.Attributes["LastSaved"]?.Value;
			if (text != null)
			{
				DateTime result;
				bool flag = DateTime.TryParseExact(text.ToString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out result) || DateTime.TryParse(text.ToString(), out result);
				if (flag && System.Math.Abs(((DateTime)((Microsoft.Office.Core.DocumentProperties)((_Workbook)ServiceLocator.GetHost().ActiveWorkbook).BuiltinDocumentProperties)["Last Save Time"]
					.Value).Subtract(result).TotalSeconds) < 60.0)
				{
					manager.SetAutoUpdateEnabled(false);
				}
			}
			manager.GetEquationNames().Clear();
			foreach (XmlElement childNode in xmlNode.ChildNodes)
			{
				string text2 = childNode.Attributes["N"]?.Value;
				manager.GetEquationNames().Add(text2);
			}
		}

		public void Save()
		{
			Workbook b;
			if (!WorkbookServices.TryFindWorkbook(((_Application)ServiceLocator.GetHost().App).Workbooks, WorkbookWindowIdentifier.WorkbookId, out b))
			{
				throw new Exception("Workbook not accessible");
			}
			bool saved = ((_Workbook)b).Saved;
			b.DeleteCustomXmlParts(new List<string> { "<Es" });
			RemoveMissingNames(b);
			b.SetCustomXml("FDM_EquationNames", ToXml(GetEquationNames()).OuterXml);
			if (saved)
			{
				((_Workbook)b).Saved = true;
			}
		}

		private void RemoveMissingNames(Workbook workbook)
		{
			IEnumerable<string> enumerable = workbook.GetShapesStatesByWorksheet()
				.SelectMany((KeyValuePair<Worksheet, IList<Shape>> ws) => ws.Value)
				.Select((Shape shape) => shape.Name);
			for (int num = GetEquationNames().Count - 1; num >= 0; num--)
			{
				string item = GetEquationNames().ElementAt(num);
				if (!enumerable.Contains(item))
				{
					GetEquationNames().Remove(item);
				}
			}
		}

		private static XmlDocument ToXml(ICollection<string> names)
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlElement xmlElement = xmlDocument.CreateElement("Es");
			XmlElementHelper.SetAttribute(xmlElement, "LastSaved", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			xmlDocument.AppendChild(xmlElement);
			foreach (string item in names)
			{
				XmlElementHelper.SetAttribute(XmlElementHelper.AppendElement(xmlElement, "E"), "N", item);
			}
			return xmlDocument;
		}

		public void QueueEntry(EquationEntry entry, bool allowRecalculate = true)
		{
			entry.SetCanRecalculate(!isRecalculatingLiveSheet);
			EquationEntry existing = GetPendingEntries().SingleOrDefault((EquationEntry pending) => pending.GetAddress() == entry.GetAddress());
			if (existing != null)
			{
				GetPendingEntries().Remove(existing);
			}
			updateTimer.Stop();
			GetPendingEntries().Add(entry);
			updateTimer.Start();
		}

		private void UpdateEquation(EquationEntry entry)
		{
			try
			{
				Range range = ((_Application)ServiceLocator.GetHost().App).get_Range(entry.GetAddress(), Type.Missing);
				bool flag = ((object)range.Formula).ToString().Contains("ShowEquation_v2");
				bool flag2 = ((object)range.Formula).ToString().Contains("ShowEquation_v3");
				bool flag3 = ((object)range.Formula).ToString().Contains("ShowEquation_v4");
				if (flag || flag2 || flag3)
				{
					UpdateEquationWithReferences(entry);
				}
				else if (entry.GetCellRefs().Any((string cellRef) => !ReferenceValidator.IsValidReference(cellRef)))
				{
					DeleteEquation(range, null);
				}
				else
				{
					Range range2 = ((_Application)ServiceLocator.GetHost().App).get_Range(entry.GetCellRefs()[0], Type.Missing);
					string text = "";
					bool isNewName = string.IsNullOrWhiteSpace(entry.GetShapeName());
					if (isNewName)
					{
						text = "EQN_" + RangeExtensions.GetExternalAddress(range, false, false);
						text = new string((from char_0 in text
							where char.IsLetterOrDigit(char_0) || char.IsWhiteSpace(char_0) || char_0 == '-'
							select char_0).ToArray());
					}
					else
					{
						text = entry.GetShapeName();
					}
					Worksheet worksheet = ((range2 != null) ? range2.Worksheet : null);
					if (range2 != null && worksheet != null && !string.IsNullOrWhiteSpace(((object)range2.Formula).ToString()))
					{
						if (GetEquationNames().Contains(text) && RangeAddressHelper.GetParentWorkbook(worksheet).GetShapes(text).Count == 0)
						{
							DeleteEquation(range, text);
						}
						else if (!(isNewName && TryRenameExistingShape(entry, range, text, worksheet)))
						{
							List<EquationPart> list = new List<EquationPart>();
							string contentJD = string.Empty;
							contentJD = EquationConverter.BuildTextForRanges(UnicodeMathEquationProcessor.Modes.LinearFormat, entry.TemplateText, entry.GetRangeStyle(), ref list, new List<Range> { range2 }, entry.GetLabel(), Settings.Instance.Math_DecimalPlaceRules);
							if (RangeAddressHelper.GetParentWorkbook(worksheet).GetShapes(text).Count == 0)
							{
								if (!entry.GetCanRecalculate())
								{
									DeleteEquation(range, text);
									if (GetEquationNames().Contains(text))
									{
										GetEquationNames().Remove(text);
									}
									return;
								}
								EquationConverter.InsertEquationIntoRange("", range2, text, true, out List<string> _, null, false, SettingsEnums.MathViewInsertLocations.CellToRight);
							}
							EquationConverter.InsertEquationIntoRange(contentJD, range2, text, entry.GetInsertAsPicture(), out List<string> _, null, false, SettingsEnums.MathViewInsertLocations.CellToRight);
							GetEquationNames().Add(text);
						}
					}
					else
					{
						DeleteEquation(range, text);
					}
				}
			}
			catch (Exception value)
			{
				ServiceLocator.GetLogger()?.LogError(value);
			}
		}

		private void UpdateEquationWithReferences(EquationEntry entry)
		{
			try
			{
				Range range = ((_Application)ServiceLocator.GetHost().App).get_Range(entry.GetAddress(), Type.Missing);
				string text = entry.GetShapeName();
				if (entry.GetCellRefs().Any((string cellRef) => !ReferenceValidator.IsValidReference(cellRef) || string.IsNullOrWhiteSpace(((object)((_Application)ServiceLocator.GetHost().App).get_Range(cellRef, Type.Missing).Formula).ToString())))
				{
					DeleteEquation(range, text);
				}
				else
				{
					if (entry.GetCellRefs().Count == 0)
					{
						DeleteEquation(range, text);
						GetEquationNames().Remove(text);
					}
					else
					{
						Workbook workbook = RangeAddressHelper.GetParentWorkbook(((_Application)ServiceLocator.GetHost().App).get_Range(entry.GetCellRefs()[0], Type.Missing).Worksheet);
						bool flag = workbook.GetShapes(text).Count > 0;
						if (GetEquationNames().Contains(text) && !flag)
						{
							DeleteEquation(range, text);
							GetEquationNames().Remove(text);
						}
						else if (!flag && !entry.GetCanRecalculate())
						{
							DeleteEquation(range, text);
							GetEquationNames().Remove(text);
						}
						else
						{
							List<Range> list = (from cellRef in entry.GetCellRefs()
								select ((_Application)ServiceLocator.GetHost().App).get_Range(cellRef, Type.Missing)).ToList();
							Range range2 = list[0];
							List<EquationPart> list2 = new List<EquationPart>();
							string contentJD = string.Empty;
							contentJD = EquationConverter.BuildTextForRanges(UnicodeMathEquationProcessor.Modes.LinearFormat, entry.TemplateText, entry.GetRangeStyle(), ref list2, list, entry.GetLabel(), Settings.Instance.Math_DecimalPlaceRules);
							if (!string.IsNullOrWhiteSpace(contentJD))
							{
								EquationConverter.InsertEquationIntoRange(contentJD, range2, text, entry.GetInsertAsPicture(), out List<string> names, null, false, entry.GetInsertLocation());
								insertedNames = names;
								GetEquationNames().Add(text);
							}
						}
					}
				}
			}
			catch (Exception value)
			{
				ServiceLocator.GetLogger()?.LogError(value);
			}
		}

		private bool TryRenameExistingShape(EquationEntry entry, Range range, string shapeName, Worksheet worksheet)
		{
			IDictionary<Worksheet, IList<Shape>> wsToShapes = RangeAddressHelper.GetParentWorkbook(worksheet).GetShapes(shapeName);
			Worksheet firstWorksheet = wsToShapes.Keys.FirstOrDefault();
			if (firstWorksheet != null)
			{
				Shape shape = wsToShapes[firstWorksheet].FirstOrDefault();
				if (shape != null)
				{
					string text = GetNextShapeName(RangeAddressHelper.GetParentWorkbook(firstWorksheet), entry.GetInsertAsPicture());
					shape.Name = text;
					string text2 = (range.Formula as string).TrimEnd(')') + string.Format("{0} \"{1}\")",
						ServiceLocator.GetHost().ListSeparator, text);
					entry.SetResultFormula(text2);
					range.Formula = text2;
					return true;
				}
			}
			return false;
		}

		private string GetNextShapeName(Workbook workbook, bool asPicture)
		{
			string text = (asPicture ? "EqFDl_" : "EqFDs_");
			IDictionary<Worksheet, IList<Shape>> dictionary = workbook.GetShapesStatesByWorksheet();
			int num = 0;
			foreach (Worksheet key in dictionary.Keys)
			{
				foreach (Shape item in dictionary[key])
				{
					string name = item.Name;
					if (name.StartsWith(text) && int.TryParse(name.Replace(text, ""), out var result))
					{
						num = System.Math.Max(num, result);
					}
				}
			}
			return string.Format("{0}{1}", text, num + 1);
		}

		private void CancelUpdates()
		{
			cancelRequested = true;
		}

		private void UpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				updateTimer.Stop();
				cancelRequested = false;
				ExcelAsyncUtil.QueueAsMacro(ProcessPendingEntries);
			}
			catch (Exception value)
			{
				ServiceLocator.GetLogger()?.LogErrorSilent(value);
			}
		}

		public void DeleteEquation(Range range, string shapeName)
		{
			range.Formula = "";
			range.set_Value(Type.Missing, "");
			if (string.IsNullOrWhiteSpace(shapeName))
			{
				return;
			}
			foreach (Shape item in RangeAddressHelper.GetParentWorkbook(range.Worksheet).GetShapes(shapeName)
				.SelectMany((KeyValuePair<Worksheet, IList<Shape>> ws) => ws.Value)
				.ToList())
			{
				item.Delete();
			}
			if (GetEquationNames().Contains(shapeName))
			{
				GetEquationNames().Remove(shapeName);
			}
		}

		public void DeleteLiveSheet()
		{
			if (liveSheet == null)
			{
				return;
			}
			bool screenUpdating = ServiceLocator.GetHost().ScreenUpdating;
			bool enableEvents = ServiceLocator.GetHost().EnableEvents;
			ServiceLocator.GetHost().ScreenUpdating_And_NoSetCursor = false;
			ServiceLocator.GetHost().EnableEvents = false;
			try
			{
				((_Worksheet)liveSheet).Visible = XlSheetVisibility.xlSheetVisible;
				((_Workbook)RangeAddressHelper.GetParentWorkbook(liveSheet)).Activate();
				((_Worksheet)liveSheet).Activate();
				((_Worksheet)liveSheet).Delete();
				liveSheet = null;
			}
			finally
			{
				ServiceLocator.GetHost().ScreenUpdating_And_NoSetCursor = screenUpdating;
				ServiceLocator.GetHost().EnableEvents = enableEvents;
			}
		}

		public void FindOrCreateLiveSheet()
		{
			foreach (Worksheet worksheet in ((_Application)ExcelDnaHelper.Instance.App).Worksheets)
			{
				if (((_Worksheet)worksheet).Name == "JalbeVexLiveEquationWS")
				{
					this.liveSheet = worksheet;
					return;
				}
			}
			this.liveSheet = (Worksheet)((_Application)ExcelDnaHelper.Instance.App).Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
			((_Worksheet)this.liveSheet).Visible = XlSheetVisibility.xlSheetVeryHidden;
			((_Worksheet)this.liveSheet).Name = "JalbeVexLiveEquationWS";
		}

		public Worksheet GetLiveSheet()
		{
			if (liveSheet == null)
			{
				foreach (Worksheet item in ((_Application)ExcelDnaHelper.Instance.App).Worksheets)
				{
					if (((_Worksheet)item).Name == "JalbeVexLiveEquationWS")
					{
						liveSheet = item;
						break;
					}
				}
			}
			if (liveSheet != null && ((_Worksheet)liveSheet).Visible != XlSheetVisibility.xlSheetVeryHidden)
			{
				((_Worksheet)liveSheet).Visible = XlSheetVisibility.xlSheetVeryHidden;
			}
			return liveSheet;
		}

		public void AddLiveEquation(string formula)
		{
			Range range = null;
			if (GetLiveSheet() == null)
			{
				FindOrCreateLiveSheet();
			}
			Range curEnd = RangeExtensions.GetLastCell(((_Worksheet)GetLiveSheet()).UsedRange);
			range = ((curEnd.Row >= RangeAddressHelper.GetRowCount(GetLiveSheet()) - 1) ? RangeExtensions.GetRangeByAddress((Range)((_Worksheet)GetLiveSheet()).Cells[1, curEnd.Column + 1]) : RangeExtensions.GetRangeByAddress(curEnd.get_Offset(1, 0)));
			bool liveEquations_PauseAutoUpdates = Settings.Instance.LiveEquations_PauseAutoUpdates;
			Settings.Instance.LiveEquations_PauseAutoUpdates = false;
			EquationFunctions.IncrementCountOfCellsAllowToUpdateWhilePaused();
			try
			{
				range.FormulaLocal = "=" + formula;
			}
			finally
			{
				Settings.Instance.LiveEquations_PauseAutoUpdates = liveEquations_PauseAutoUpdates;
			}
		}

		private void ProcessPendingEntries()
		{
			ServiceLocator.GetHost().ScreenUpdating_And_NoSetCursor = false;
			ServiceLocator.GetHost().EnableEvents = false;
			int num = GetPendingEntries().Count;
			FormStatusPopup statusPopup = null;
			if (GetPendingEntries().Count > 1)
			{
				statusPopup = new FormStatusPopup(ServiceLocator.GetHost().AppHwnd);
				statusPopup.CancelClicked += CancelUpdates;
				statusPopup.Text = $"Updating JalbeVex equations...{0} of {num}";
				statusPopup.Show();
			}
			try
			{
				for (int num2 = GetPendingEntries().Count - 1; num2 >= 0; num2--)
				{
					Thread.Sleep(5);
					if (cancelRequested)
					{
						GetPendingEntries().Clear();
						EquationFunctions.ResetCountOfCellsAllowToUpdateWhilePaused();
						break;
					}
					if (statusPopup != null)
					{
						statusPopup.Text = $"Updating JalbeVex equations...{num - num2} of {num}";
					}
					EquationEntry item = GetPendingEntries().ElementAt(num2);
					GetPendingEntries().Remove(item);
					UpdateEquation(item);
					EquationFunctions.DecrementCountOfCellsAllowToUpdateWhilePaused();
				}
			}
			catch (Exception value)
			{
				GetPendingEntries().Clear();
				ServiceLocator.GetLogger()?.LogError(value);
			}
			finally
			{
				cancelRequested = false;
				if (statusPopup != null)
				{
					statusPopup.Close();
					statusPopup = null;
				}
				ServiceLocator.GetHost().ScreenUpdating = true;
				ServiceLocator.GetHost().EnableEvents = true;
			}
		}
	}
}
