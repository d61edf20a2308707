/*
 * Keeps, for one workbook window, the set of equation shape names and a debounced queue of
 * equation updates, and redraws equation shapes next to worksheet cells. The constructor loads the
 * saved names from the workbook's custom XML and hooks host events. The workbook saving event
 * prunes names whose shapes no longer exist and writes the set back. QueueEntry gathers entries
 * keyed by cell address and restarts a short timer. When the timer fires, ProcessPendingEntries
 * runs in Excel's macro context and sends each entry to UpdateEquation, which rebuilds or deletes
 * it. A very hidden helper worksheet holds live equation formulas and can be recalculated on
 * demand.
 */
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
	/// <summary>
	/// Owns the forms, timer and event subscriptions for one workbook window;
	/// DisposeManagedResources detaches the handlers and closes the viewer and list forms.
	/// </summary>
	internal sealed class MathManager : DisposableEx
	{
		/// <summary>
		/// One requested equation update: the address of the cell holding the equation formula, the
		/// source cell references, template, label, formatting choices and target shape name. The
		/// HashSet compares entries by reference, so QueueEntry removes duplicates by address
		/// itself.
		/// </summary>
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

			/// <summary>
			/// Only UpdateEquationWithReferences reads this; the single-reference path in
			/// UpdateEquation passes CellToRight whatever is stored here.
			/// </summary>
			private SettingsEnums.MathViewInsertLocations insertLocation = SettingsEnums.MathViewInsertLocations.CellToRight;

			public string TemplateText
			{
				get
				{
					return templateText;
				}
				set
				{
					// The stored text is the normalized form, so the getter can return something
					// different from what was assigned.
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

		/// <summary>
		/// Shape names of equations this manager has drawn; saved to custom XML and pruned against
		/// the shapes actually in the workbook.
		/// </summary>
		private readonly HashSet<string> equationNames = new HashSet<string>();

		private readonly WorkbookWindowIdentifier workbookWindowIdentifier;

		/// <summary>
		/// Entries waiting for the timer; QueueEntry keeps at most one per cell address.
		/// </summary>
		private HashSet<EquationEntry> pendingEntries = new HashSet<EquationEntry>();

		/// <summary>
		/// 50 ms debounce: each QueueEntry restarts it, so a burst of calls is processed once, 50
		/// ms after the last call.
		/// </summary>
		private Timer updateTimer = new Timer(50.0);

		private FormMathViewer mathViewer;

		private FormEquationList equationList;

		private FormBulkEquationWriter bulkWriter;

		private WorkbookEventSubscriber workbookEventSubscriber = new WorkbookEventSubscriber();

		private Worksheet liveSheet;

		/// <summary>
		/// True only while RecalculateLiveSheet calculates; entries queued during that window are
		/// marked as not allowed to create new shapes.
		/// </summary>
		private bool isRecalculatingLiveSheet;

		/// <summary>
		/// Cleared by FromXml when the stored LastSaved stamp lies within 60 seconds of the
		/// workbook's last save time.
		/// </summary>
		private bool autoUpdateEnabled = true;

		/// <summary>
		/// Receives the names reported by the most recent insert in UpdateEquationWithReferences.
		/// </summary>
		public List<string> insertedNames = new List<string>();

		/// <summary>
		/// Set by the status popup's cancel button, checked before each entry in
		/// ProcessPendingEntries, and reset when the timer fires and when processing ends.
		/// </summary>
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

		/// <summary>
		/// Workbook events are attached only when Excel is not in cell edit mode; OnEditModeChanged
		/// attaches them later otherwise. Load runs last and throws when the workbook cannot be
		/// found.
		/// </summary>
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

		/// <summary>
		/// Sets isDisposing, detaches host, workbook and timer handlers, then closes and disposes
		/// the viewer and list forms. Any exception is logged unless Excel is shutting down, and a
		/// failure while logging is swallowed.
		/// </summary>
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
			catch (Exception ex)
			{
				try
				{
					if (!Global.ExcelIsShuttingDown)
					{
						ServiceLocator.GetLogger()?.LogError(ex);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// The isSubscribed guard stops repeated edit-mode toggles from registering twice. A new
		/// subscriber is created each time because UnsubscribeWorkbookEvents disposes the old one.
		/// </summary>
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

		/// <summary>
		/// The disposed subscriber stays in the field until the next SubscribeWorkbookEvents
		/// replaces it.
		/// </summary>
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
				// Saves only when both the workbook ID and the window handle match this manager's
				// identifier. Exceptions are swallowed so they do not propagate into Excel's
				// saving event.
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
				// Turns screen updating back on after a save; errors are ignored.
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
			catch (Exception ex)
			{
				ServiceLocator.GetLogger()?.LogErrorSilent(ex);
			}
		}

		/// <summary>
		/// Workbook save handlers are dropped while Excel is in cell edit mode and attached again
		/// when it leaves.
		/// </summary>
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
			catch (Exception ex)
			{
				ServiceLocator.GetLogger()?.LogErrorSilent(ex);
			}
		}

		/// <summary>
		/// Created lazily and re-created after the form has been disposed, for example when it was
		/// closed. The two getters below follow the same pattern.
		/// </summary>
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

		/// <summary>
		/// Unlike Show and Hide, this does not create the form; it returns false when none exists
		/// yet.
		/// </summary>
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

		/// <summary>
		/// Reads the equation names stored under the "FDM_EquationNames" custom XML key and throws
		/// when the workbook is not open.
		/// </summary>
		private void Load()
		{
			Workbook workbook;
			if (!WorkbookServices.TryFindWorkbook(ServiceLocator.GetHost().App.Workbooks, WorkbookWindowIdentifier.WorkbookId, out workbook))
			{
				throw new Exception("Workbook not accessible");
			}
			FromXml(this, workbook.GetCustomXml("FDM_EquationNames"));
		}

		/// <summary>
		/// Returns without doing anything when there is no live sheet or it has no used range.
		/// Calculation is switched to manual so only the used range is calculated. The flag marks
		/// entries queued by that calculation, and the previous calculation mode is restored
		/// afterwards.
		/// </summary>
		public void RecalculateLiveSheet()
		{
			Worksheet worksheet = GetLiveSheet();
			Range range = (worksheet != null) ? RangeAddressHelper.GetUsedRangeOrNull(worksheet) : null;
			if (range == null)
			{
				return;
			}
			XlCalculation calculation = ServiceLocator.GetHost().App.Calculation;
			ServiceLocator.GetHost().App.Calculation = XlCalculation.xlCalculationManual;
			isRecalculatingLiveSheet = true;
			range.Calculate();
			ServiceLocator.GetHost().App.Calculation = calculation;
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

		/// <summary>
		/// Expects a root "Es" element with an optional LastSaved attribute and child elements that
		/// carry an N attribute holding a shape name. Blank input leaves the current names
		/// untouched.
		/// </summary>
		private static void FromXml(MathManager manager, string xml)
		{
			if (string.IsNullOrWhiteSpace(xml))
			{
				return;
			}
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, LoadXml does not fetch external resources that the document refers
			// to.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(xml);
			XmlNode xmlNode = xmlDocument.SelectSingleNode("Es");
			string lastSaved = xmlNode.Attributes["LastSaved"]?.Value;
			if (lastSaved != null)
			{
				DateTime result;
				// Tries the exact format that ToXml writes first, then falls back to a
				// culture-dependent parse.
				bool parsed = DateTime.TryParseExact(lastSaved, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out result) || DateTime.TryParse(lastSaved, out result);
				// Compares against the built-in "Last Save Time" of the active workbook. For
				// example, a stored 12:00:05 against a save time of 12:00:30 is 25 seconds apart,
				// which is under 60, so auto update is turned off.
				if (parsed && System.Math.Abs(((DateTime)((Microsoft.Office.Core.DocumentProperties)ServiceLocator.GetHost().ActiveWorkbook.BuiltinDocumentProperties)["Last Save Time"]
					.Value).Subtract(result).TotalSeconds) < 60.0)
				{
					manager.SetAutoUpdateEnabled(false);
				}
			}
			// Replaces the whole set. A child without an N attribute adds null.
			manager.GetEquationNames().Clear();
			foreach (XmlElement childNode in xmlNode.ChildNodes)
			{
				string name = childNode.Attributes["N"]?.Value;
				manager.GetEquationNames().Add(name);
			}
		}

		/// <summary>
		/// Saved is captured first because writing custom XML marks the workbook dirty. A workbook
		/// that was clean is flagged clean again, so the save itself leaves no unsaved-changes
		/// state.
		/// </summary>
		public void Save()
		{
			Workbook workbook;
			if (!WorkbookServices.TryFindWorkbook(ServiceLocator.GetHost().App.Workbooks, WorkbookWindowIdentifier.WorkbookId, out workbook))
			{
				throw new Exception("Workbook not accessible");
			}
			bool saved = workbook.Saved;
			// Removes earlier parts matched by "<Es" before writing, so repeated saves do not pile
			// up parts.
			workbook.DeleteCustomXmlParts(new List<string> { "<Es" });
			RemoveMissingNames(workbook);
			workbook.SetCustomXml("FDM_EquationNames", ToXml(GetEquationNames()).OuterXml);
			if (saved)
			{
				workbook.Saved = true;
			}
		}

		/// <summary>
		/// Collects every shape name across the worksheets and drops tracked names that no shape
		/// carries. The loop walks indexes downward because items are removed while walking.
		/// </summary>
		private void RemoveMissingNames(Workbook workbook)
		{
			IEnumerable<string> shapeNames = workbook.GetShapesStatesByWorksheet()
				.SelectMany((KeyValuePair<Worksheet, IList<Shape>> ws) => ws.Value)
				.Select((Shape shape) => shape.Name);
			for (int index = GetEquationNames().Count - 1; index >= 0; index--)
			{
				string item = GetEquationNames().ElementAt(index);
				if (!shapeNames.Contains(item))
				{
					GetEquationNames().Remove(item);
				}
			}
		}

		/// <summary>
		/// LastSaved uses local time in the same format FromXml parses first, and each name becomes
		/// one E element with an N attribute.
		/// </summary>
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

		/// <summary>
		/// The entry may create shapes only when it was not queued by RecalculateLiveSheet. An
		/// older pending entry for the same address is replaced, so the latest wins and
		/// SingleOrDefault never sees two matches. Stopping and restarting the timer resets the
		/// countdown: three calls 20 ms apart give one fire, 50 ms after the third.
		/// </summary>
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

		/// <summary>
		/// Chooses a path from the cell's formula text. Formulas calling ShowEquation_v2, _v3 or
		/// _v4 use the multi-reference path. Otherwise an invalid reference clears the cell, and
		/// anything else draws from the first cell reference alone. Exceptions are logged rather
		/// than rethrown, so one bad entry does not stop the queue.
		/// </summary>
		private void UpdateEquation(EquationEntry entry)
		{
			try
			{
				Range range = ServiceLocator.GetHost().App.get_Range(entry.GetAddress(), Type.Missing);
				bool isV2 = range.Formula.ToString().Contains("ShowEquation_v2");
				bool isV3 = range.Formula.ToString().Contains("ShowEquation_v3");
				bool isV4 = range.Formula.ToString().Contains("ShowEquation_v4");
				if (isV2 || isV3 || isV4)
				{
					UpdateEquationWithReferences(entry);
				}
				else if (entry.GetCellRefs().Any((string cellRef) => !ReferenceValidator.IsValidReference(cellRef)))
				{
					DeleteEquation(range, null);
				}
				else
				{
					Range referencedCell = ServiceLocator.GetHost().App.get_Range(entry.GetCellRefs()[0], Type.Missing);
					string shapeName = "";
					// Without a stored name, the name is "EQN_" plus the cell's external address,
					// keeping only letters, digits, whitespace and hyphens. The text
					// "EQN_[Book1.xlsx]Sheet1!$B$2" reduces to "EQN_Book1xlsxSheet1B2".
					bool isNewName = string.IsNullOrWhiteSpace(entry.GetShapeName());
					if (isNewName)
					{
						shapeName = "EQN_" + RangeExtensions.GetExternalAddress(range, false, false);
						shapeName = new string((from c in shapeName
							where char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '-'
							select c).ToArray());
					}
					else
					{
						shapeName = entry.GetShapeName();
					}
					Worksheet worksheet = ((referencedCell != null) ? referencedCell.Worksheet : null);
					// Draws only when the referenced cell holds a non-blank formula; otherwise the
					// equation cell is cleared and its shape deleted.
					if (referencedCell != null && worksheet != null && !string.IsNullOrWhiteSpace(referencedCell.Formula.ToString()))
					{
						// A tracked name whose shape no longer exists anywhere in the workbook
						// counts as removed, so the equation cell is cleared as well.
						if (GetEquationNames().Contains(shapeName) && RangeAddressHelper.GetParentWorkbook(worksheet).GetShapes(shapeName).Count == 0)
						{
							DeleteEquation(range, shapeName);
						}
						else if (!(isNewName && TryRenameExistingShape(entry, range, shapeName, worksheet)))
						{
							List<EquationPart> parts = new List<EquationPart>();
							string equationText = EquationConverter.BuildTextForRanges(UnicodeMathEquationProcessor.Modes.LinearFormat, entry.TemplateText, entry.GetRangeStyle(), ref parts, new List<Range> { referencedCell }, entry.GetLabel(), Settings.Instance.Math_DecimalPlaceRules);
							if (RangeAddressHelper.GetParentWorkbook(worksheet).GetShapes(shapeName).Count == 0)
							{
								// An entry queued during a live-sheet recalculation may not create
								// a missing shape; the cell is cleared and the name untracked
								// instead.
								if (!entry.GetCanRecalculate())
								{
									DeleteEquation(range, shapeName);
									if (GetEquationNames().Contains(shapeName))
									{
										GetEquationNames().Remove(shapeName);
									}
									return;
								}
								// A new shape is first created from empty text as a picture; the
								// call below then fills it with the real text and the chosen
								// picture setting.
								EquationConverter.InsertEquationIntoRange("", referencedCell, shapeName, true, out List<string> _, null, false, SettingsEnums.MathViewInsertLocations.CellToRight);
							}
							EquationConverter.InsertEquationIntoRange(equationText, referencedCell, shapeName, entry.GetInsertAsPicture(), out List<string> _, null, false, SettingsEnums.MathViewInsertLocations.CellToRight);
							GetEquationNames().Add(shapeName);
						}
					}
					else
					{
						DeleteEquation(range, shapeName);
					}
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.GetLogger()?.LogError(ex);
			}
		}

		/// <summary>
		/// Deletes the equation when any reference is invalid or points at a cell with a blank
		/// formula. Any() is false on an empty list, so the Count check below handles the case with
		/// no references.
		/// </summary>
		private void UpdateEquationWithReferences(EquationEntry entry)
		{
			try
			{
				Range range = ServiceLocator.GetHost().App.get_Range(entry.GetAddress(), Type.Missing);
				string shapeName = entry.GetShapeName();
				if (entry.GetCellRefs().Any((string cellRef) => !ReferenceValidator.IsValidReference(cellRef) || string.IsNullOrWhiteSpace(ServiceLocator.GetHost().App.get_Range(cellRef, Type.Missing).Formula.ToString())))
				{
					DeleteEquation(range, shapeName);
				}
				else
				{
					if (entry.GetCellRefs().Count == 0)
					{
						DeleteEquation(range, shapeName);
						GetEquationNames().Remove(shapeName);
					}
					else
					{
						// The workbook is taken from the first reference's worksheet, and the
						// shape lookup spans all of its sheets.
						Workbook workbook = RangeAddressHelper.GetParentWorkbook(ServiceLocator.GetHost().App.get_Range(entry.GetCellRefs()[0], Type.Missing).Worksheet);
						bool shapeExists = workbook.GetShapes(shapeName).Count > 0;
						// As in UpdateEquation, a tracked name without a shape, or a missing shape
						// during a live recalculation, clears the cell and untracks the name.
						if (GetEquationNames().Contains(shapeName) && !shapeExists)
						{
							DeleteEquation(range, shapeName);
							GetEquationNames().Remove(shapeName);
						}
						else if (!shapeExists && !entry.GetCanRecalculate())
						{
							DeleteEquation(range, shapeName);
							GetEquationNames().Remove(shapeName);
						}
						else
						{
							List<Range> ranges = (from cellRef in entry.GetCellRefs()
								select ServiceLocator.GetHost().App.get_Range(cellRef, Type.Missing)).ToList();
							Range firstRange = ranges[0];
							List<EquationPart> parts = new List<EquationPart>();
							string equationText = EquationConverter.BuildTextForRanges(UnicodeMathEquationProcessor.Modes.LinearFormat, entry.TemplateText, entry.GetRangeStyle(), ref parts, ranges, entry.GetLabel(), Settings.Instance.Math_DecimalPlaceRules);
							// Blank equation text leaves any existing shape as it is.
							if (!string.IsNullOrWhiteSpace(equationText))
							{
								EquationConverter.InsertEquationIntoRange(equationText, firstRange, shapeName, entry.GetInsertAsPicture(), out List<string> names, null, false, entry.GetInsertLocation());
								insertedNames = names;
								GetEquationNames().Add(shapeName);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.GetLogger()?.LogError(ex);
			}
		}

		/// <summary>
		/// Renames the first shape found with the given name to the next EqFDl_ or EqFDs_ name.
		/// That name is appended as an extra quoted argument to the cell formula, so the cell keeps
		/// pointing at the shape. With the list separator ",", "=F(A1)" becomes "=F(A1,
		/// "EqFDs_4")". Returns false when no such shape exists.
		/// </summary>
		private bool TryRenameExistingShape(EquationEntry entry, Range range, string shapeName, Worksheet worksheet)
		{
			IDictionary<Worksheet, IList<Shape>> wsToShapes = RangeAddressHelper.GetParentWorkbook(worksheet).GetShapes(shapeName);
			Worksheet firstWorksheet = wsToShapes.Keys.FirstOrDefault();
			if (firstWorksheet != null)
			{
				Shape shape = wsToShapes[firstWorksheet].FirstOrDefault();
				if (shape != null)
				{
					string newName = GetNextShapeName(RangeAddressHelper.GetParentWorkbook(firstWorksheet), entry.GetInsertAsPicture());
					shape.Name = newName;
					string formula = (range.Formula as string).TrimEnd(')') + string.Format("{0} \"{1}\")",
						ServiceLocator.GetHost().ListSeparator, newName);
					entry.SetResultFormula(formula);
					range.Formula = formula;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Picture shapes use the EqFDl_ prefix, other shapes use EqFDs_. The method scans every
		/// sheet for prefix-plus-integer names and returns the highest number plus one. Existing
		/// EqFDs_2 and EqFDs_7 give EqFDs_8; with none it gives EqFDs_1.
		/// </summary>
		private string GetNextShapeName(Workbook workbook, bool asPicture)
		{
			string prefix = (asPicture ? "EqFDl_" : "EqFDs_");
			IDictionary<Worksheet, IList<Shape>> dictionary = workbook.GetShapesStatesByWorksheet();
			int highest = 0;
			foreach (Worksheet key in dictionary.Keys)
			{
				foreach (Shape item in dictionary[key])
				{
					string name = item.Name;
					if (name.StartsWith(prefix) && int.TryParse(name.Replace(prefix, ""), out var number))
					{
						highest = System.Math.Max(highest, number);
					}
				}
			}
			return string.Format("{0}{1}", prefix, highest + 1);
		}

		private void CancelUpdates()
		{
			cancelRequested = true;
		}

		/// <summary>
		/// Runs on a timer thread. Stopping the timer makes each burst fire once. QueueAsMacro runs
		/// the processing on Excel's main thread in macro context, where the COM calls are made.
		/// </summary>
		private void UpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				updateTimer.Stop();
				cancelRequested = false;
				ExcelAsyncUtil.QueueAsMacro(ProcessPendingEntries);
			}
			catch (Exception ex)
			{
				ServiceLocator.GetLogger()?.LogErrorSilent(ex);
			}
		}

		/// <summary>
		/// Clears both the formula and the value of the equation cell. With a blank name nothing
		/// else happens; otherwise every shape with that name in the workbook is deleted and the
		/// name untracked.
		/// </summary>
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

		/// <summary>
		/// Screen updating and events are suppressed while the sheet is made visible, its workbook
		/// and the sheet are activated, and it is deleted. The finally block restores the previous
		/// values even when deletion fails.
		/// </summary>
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
				liveSheet.Visible = XlSheetVisibility.xlSheetVisible;
				((_Workbook)RangeAddressHelper.GetParentWorkbook(liveSheet)).Activate();
				((_Worksheet)liveSheet).Activate();
				liveSheet.Delete();
				liveSheet = null;
			}
			finally
			{
				ServiceLocator.GetHost().ScreenUpdating_And_NoSetCursor = screenUpdating;
				ServiceLocator.GetHost().EnableEvents = enableEvents;
			}
		}

		/// <summary>
		/// Looks for the sheet by its fixed name in the application's Worksheets collection.
		/// Failing that, it adds one, sets it very hidden and names it.
		/// </summary>
		public void FindOrCreateLiveSheet()
		{
			foreach (Worksheet worksheet in ExcelDnaHelper.Instance.App.Worksheets)
			{
				if (worksheet.Name == "JalbeVexLiveEquationWS")
				{
					this.liveSheet = worksheet;
					return;
				}
			}
			this.liveSheet = (Worksheet)ExcelDnaHelper.Instance.App.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
			this.liveSheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
			this.liveSheet.Name = "JalbeVexLiveEquationWS";
		}

		/// <summary>
		/// Caches the sheet after the first name lookup. Each call sets it back to very hidden if
		/// it has become visible, so callers always see it hidden.
		/// </summary>
		public Worksheet GetLiveSheet()
		{
			if (liveSheet == null)
			{
				foreach (Worksheet item in ExcelDnaHelper.Instance.App.Worksheets)
				{
					if (item.Name == "JalbeVexLiveEquationWS")
					{
						liveSheet = item;
						break;
					}
				}
			}
			if (liveSheet != null && liveSheet.Visible != XlSheetVisibility.xlSheetVeryHidden)
			{
				liveSheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
			}
			return liveSheet;
		}

		/// <summary>
		/// The target is the cell below the last used cell. Once the last used row reaches one
		/// short of the sheet's row count, the target becomes row 1 of the next column. A last cell
		/// of C10 gives C11.
		/// </summary>
		public void AddLiveEquation(string formula)
		{
			Range range = null;
			if (GetLiveSheet() == null)
			{
				FindOrCreateLiveSheet();
			}
			Range curEnd = RangeExtensions.GetLastCell(GetLiveSheet().UsedRange);
			range = ((curEnd.Row >= RangeAddressHelper.GetRowCount(GetLiveSheet()) - 1) ? RangeExtensions.GetRangeByAddress((Range)GetLiveSheet().Cells[1, curEnd.Column + 1]) : RangeExtensions.GetRangeByAddress(curEnd.get_Offset(1, 0)));
			// The pause setting is switched off and the allowance counter raised so that this one
			// formula may calculate. The setting is restored in finally.
			bool liveEquations_PauseAutoUpdates = Settings.Instance.LiveEquations_PauseAutoUpdates;
			Settings.Instance.LiveEquations_PauseAutoUpdates = false;
			EquationFunctions.IncrementCountOfCellsAllowToUpdateWhilePaused();
			try
			{
				// FormulaLocal with a leading "=" means the formula text must use the user's
				// locale syntax.
				range.FormulaLocal = "=" + formula;
			}
			finally
			{
				Settings.Instance.LiveEquations_PauseAutoUpdates = liveEquations_PauseAutoUpdates;
			}
		}

		/// <summary>
		/// Screen updating and events stay off while entries are processed. A status popup with a
		/// cancel button appears only for more than one entry. Entries are taken from the end and
		/// removed one by one, and each lowers the allowance counter.
		/// </summary>
		private void ProcessPendingEntries()
		{
			ServiceLocator.GetHost().ScreenUpdating_And_NoSetCursor = false;
			ServiceLocator.GetHost().EnableEvents = false;
			int total = GetPendingEntries().Count;
			FormStatusPopup statusPopup = null;
			if (GetPendingEntries().Count > 1)
			{
				statusPopup = new FormStatusPopup(ServiceLocator.GetHost().AppHwnd);
				statusPopup.CancelClicked += CancelUpdates;
				// The literal {0} always prints 0, so for three entries the popup starts at "0 of
				// 3".
				statusPopup.Text = $"Updating JalbeVex equations...{0} of {total}";
				statusPopup.Show();
			}
			try
			{
				for (int index = GetPendingEntries().Count - 1; index >= 0; index--)
				{
					Thread.Sleep(5);
					// Cancelling drops all remaining entries and resets the allowance counter,
					// since those entries will never decrement it.
					if (cancelRequested)
					{
						GetPendingEntries().Clear();
						EquationFunctions.ResetCountOfCellsAllowToUpdateWhilePaused();
						break;
					}
					if (statusPopup != null)
					{
						// total - index runs 1, 2, 3 for three entries as index goes 2, 1, 0.
						statusPopup.Text = $"Updating JalbeVex equations...{total - index} of {total}";
					}
					EquationEntry item = GetPendingEntries().ElementAt(index);
					GetPendingEntries().Remove(item);
					UpdateEquation(item);
					EquationFunctions.DecrementCountOfCellsAllowToUpdateWhilePaused();
				}
			}
			catch (Exception ex)
			{
				// UpdateEquation logs its own errors, so only failures outside it land here; they
				// discard whatever is still queued.
				GetPendingEntries().Clear();
				ServiceLocator.GetLogger()?.LogError(ex);
			}
			finally
			{
				cancelRequested = false;
				if (statusPopup != null)
				{
					statusPopup.Close();
					statusPopup = null;
				}
				// Screen updating and events are turned on unconditionally, not restored to the
				// values they had before processing.
				ServiceLocator.GetHost().ScreenUpdating = true;
				ServiceLocator.GetHost().EnableEvents = true;
			}
		}
	}
}
