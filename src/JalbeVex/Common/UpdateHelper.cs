using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using ExcelDna.Integration;
using FormulaMath.Extensions;
using FormulaEvaluation;
using FormulaMath.Services;
using ns1;

namespace JalbeVex.Common
{
	/// <summary>
	/// The product's identity, the update check and the local error list.
	/// </summary>
	public static class UpdateHelper
	{
		private static string addinName;

		/// <summary>The licence product code, e.g. FD_MATH.</summary>
		public static string ProductCode { get; set; }

		/// <summary>The add-in's build date (UTC).</summary>
		public static readonly DateTime dateTime_0 = typeof(UpdateHelper).Assembly.GetBuildDate();

		public static Version CurrentVersion => typeof(UpdateHelper).Assembly.GetName().Version;

		public static string GetAddinName()
		{
			return addinName;
		}

		/// <summary>The sub-key under HKCU\Software\JalbeVex that holds the settings and the licence.</summary>
		public static string GetRegistryProductName()
		{
			return addinName ?? ProductCode;
		}

		/// <summary>Automatic licence renewal goes online only while a network is up.</summary>
		public static bool smethod_9()
		{
			return NetworkInterface.GetIsNetworkAvailable();
		}

		/// <summary>
		/// Keeps the add-in's name, then, at most once a day (Settings.LastUpdateCheck), checks in
		/// the background for a newer version and shows FormUpdateToast when there is one. Never throws.
		/// </summary>
		public static void AutoUpdate(string addinDisplayName)
		{
			addinName = addinDisplayName;
			try
			{
				Settings settings = Settings.Instance;
				if (DateTime.Now - settings.LastUpdateCheck < TimeSpan.FromDays(1))
				{
					return;
				}
				settings.LastUpdateCheck = DateTime.Now;
				Thread thread = new Thread(NotifyIfNewer);
				thread.IsBackground = true;
				thread.Start();
			}
			catch
			{
			}
		}

		private static void NotifyIfNewer()
		{
			try
			{
				if (CheckForUpdates(out UpdateInfo info) && info.IsUpdateAvailable())
				{
					ExcelAsyncUtil.QueueAsMacro(delegate
					{
						try
						{
							new FormulaMath.Forms.FormUpdateToast(info, 10, ServiceLocator.GetHost().GetAppCaption()).Show();
						}
						catch
						{
						}
					});
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reads the latest version (plain text such as 1.2.3.4) from Settings.UpdateCheckUrl, an
		/// http(s) or file address. False when it cannot be read or is no version.
		/// </summary>
		public static bool CheckForUpdates(out UpdateInfo info)
		{
			info = null;
			try
			{
				string answer = new FileDownloader().method_0(Settings.Instance.UpdateCheckUrl);
				if (!Version.TryParse(answer.Trim(), out Version latestVersion))
				{
					return false;
				}
				info = new UpdateInfo(CurrentVersion, latestVersion);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Appends one line (time, add-in version, exception type and message) to Errors.log in the
		/// add-in's app-data folder. Nothing is sent anywhere.
		/// </summary>
		public static void LogError(Exception exception)
		{
			File.AppendAllText(Path.Combine(Utility.GetAppDataFolder(), "Errors.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{CurrentVersion}\t{exception.GetType().FullName}: {exception.Message}{Environment.NewLine}");
		}

		public sealed class UpdateInfo
		{
			public UpdateInfo(Version currentVersion, Version latestVersion)
			{
				CurrentVersion = currentVersion;
				LatestVersion = latestVersion;
			}

			public Version CurrentVersion { get; }

			public Version LatestVersion { get; }

			/// <summary>Missing version parts count as 0, so 1.2 equals 1.2.0.0.</summary>
			public bool IsUpdateAvailable()
			{
				return Pad(LatestVersion) > Pad(CurrentVersion);
			}

			private static Version Pad(Version version)
			{
				return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
			}
		}
	}
}
