using System;
using System.IO;
using System.Text;
using JalbeVex.Common;

namespace ErrorReporting
{
	/// <summary>
	/// Keeps an error report on this machine: one text file per error in ErrorReports under the
	/// add-in's app-data folder, for the user to send to support. Nothing is sent anywhere.
	/// </summary>
	internal static class ErrorReporter
	{
		public static void Report(Exception exception)
		{
			StringBuilder report = new StringBuilder();
			report.AppendLine(UpdateHelper.GetAddinName() + " " + UpdateHelper.CurrentVersion + ", built " + UpdateHelper.dateTime_0.ToString("u"));
			report.AppendLine("Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			report.AppendLine("OS: " + Environment.OSVersion + ", CLR " + Environment.Version + (Environment.Is64BitProcess ? ", 64-bit" : ", 32-bit"));
			report.AppendLine();
			report.AppendLine(exception.ToString());
			string folder = Path.Combine(Utility.GetAppDataFolder(), "ErrorReports");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt"), report.ToString());
		}
	}
}
