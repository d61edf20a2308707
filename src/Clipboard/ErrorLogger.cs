/*
 * Records exceptions for an Excel add-in. Each error is first appended to a local debug log file
 * when logging is enabled in settings, and is then passed to update and error-reporting services
 * on Excel's macro context. If that reporting itself throws, the combined error text is copied to
 * the clipboard and shown in a message box. The log paths are computed once, in the static
 * constructor.
 */
using ErrorReporting;
using ExcelDna.Integration;
using JalbeVex.Common;
using JalbeVex.Common.Services;
using FormulaEvaluation;
using FormulaMath;
using Native;
using ExcelSupport;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Clipboard;

internal sealed class ErrorLogger : ILoggerService
{
	public static readonly string PersonalDebugLogPath;

	public static readonly string LocalDebugLogPath;

	public void LogErrorSilent(Exception ex)
	{
	}

	public void LogError(Exception ex)
	{
		try
		{
			// Nothing is logged or reported while Excel is shutting down.
			if (Global.ExcelIsShuttingDown)
			{
				return;
			}
			LogExceptionToFile(ex);
			// Reporting runs later as a queued macro, so an exception inside it is caught by the
			// inner handler, not the outer one.
			ExcelAsyncUtil.QueueAsMacro(delegate
			{
				try
				{
					UpdateHelper.LogError(ex);
					ErrorReporter.Report(ex);
				}
				catch (Exception exception)
				{
					string message = $"This message has been copied to the clipboard. Please email to: support@mailbox.example.\n\nError in LogErrorEx: {exception.Message}\n\nInitial error: {ex.Message}\n\nStacktrace: {ex.StackTrace}";
					ClipboardAccess.SetTextWithRetries(message);
					MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			});
		}
		catch (Exception exception)
		{
			string message = $"This message has been copied to the clipboard. Please email to: support@mailbox.example.\n\nError in LogErrorEx: {exception.Message}\n\nInitial error: {ex.Message}\n\nStacktrace: {ex.StackTrace}";
			ClipboardAccess.SetTextWithRetries(message);
			MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
	}

	public void WriteError(string message, Exception ex)
	{
		// ex may be null; the null-conditionals then leave its message and stack trace parts
		// empty.
		WriteLogEntry("ERROR: " + message + " - " + ex?.Message + ". Stacktrace: " + ex?.StackTrace);
	}

	private static void LogExceptionToFile(Exception exception)
	{
		Version version = Assembly.GetExecutingAssembly().GetName().Version;
		// The entry carries the assembly version and a millisecond timestamp, then the message and
		// stack trace, padded with blank lines.
		string entry = $"{Environment.NewLine} [version {version}]{DateTime.Now:yyyy-MM-dd HH:mm:ss fff} - {exception.Message}. Stacktrace: {exception.StackTrace}{Environment.NewLine}{Environment.NewLine}";
		WriteLogEntry("ERROR: " + entry);
	}

	internal static void WriteLogEntry(string message)
	{
		// With logging disabled, no directory or file is touched.
		if (!ServiceLocator.Settings.EnableLogging)
		{
			return;
		}
		// Any IO failure is swallowed, so writing a log entry never throws back to the caller.
		try
		{
			string contents = $"{DateTime.Now}\t{message}{Environment.NewLine}";
			string directoryName = Path.GetDirectoryName(Utility.SettingsPath);
			if (!Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}
			// The first entry creates the file; later entries append to it.
			if (!File.Exists(LocalDebugLogPath))
			{
				File.WriteAllText(LocalDebugLogPath, contents);
			}
			else
			{
				File.AppendAllText(LocalDebugLogPath, contents);
			}
		}
		catch
		{
		}
	}

	static ErrorLogger()
	{
		PersonalDebugLogPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "JalbeVex" + Path.DirectorySeparatorChar + "FormulaBoostSettings"), "DebugLog.xml");
		LocalDebugLogPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalbeVex" + Path.DirectorySeparatorChar + "FormulaBoostSettings"), "DebugLog.xml");
	}
}
