/*
 * Holds the Excel host, the logger and the settings provider in static fields. Init stores them
 * and passes the host to Utility and ScreenUtility, after which each accessor returns its service.
 * Before Init, an accessor throws with the current stack trace. After Kill, the fields are cleared
 * and the accessors return null instead of throwing.
 */
using System;
using System.Diagnostics;
using JalbeVex.Common;
using JalbeVex.Common.Services;
using JalbeVex.Common.Utilities;

namespace FormulaEvaluation
{
	internal static class ServiceLocator
	{
		private static IExcelHost host;

		private static ILoggerService logger;

		private static ISettingsProvider settings;

		/// <summary>
		/// Set by Kill and never reset. It matters only while a field is null, so a later Init
		/// makes the accessors return services again.
		/// </summary>
		private static bool killed;

		public static void Kill()
		{
			ServiceLocator.killed = true;
			ServiceLocator.host = null;
			ServiceLocator.logger = null;
			ServiceLocator.settings = null;
		}

		public static IExcelHost GetHost()
		{
			if (ServiceLocator.host != null)
			{
				return ServiceLocator.host;
			}
			if (ServiceLocator.killed)
			{
				return null;
			}
			throw new Exception("Init() has not been called. Stacktrace: " + new StackTrace().ToString());
		}

		public static ILoggerService GetLogger()
		{
			if (ServiceLocator.logger != null)
			{
				return ServiceLocator.logger;
			}
			if (ServiceLocator.killed)
			{
				return null;
			}
			throw new Exception("Init() has not been called. Stacktrace: " + new StackTrace().ToString());
		}

		public static ISettingsProvider Settings
		{
			get
			{
				if (ServiceLocator.settings != null)
				{
					return ServiceLocator.settings;
				}
				if (ServiceLocator.killed)
				{
					return null;
				}
				throw new Exception("Init() has not been called. Stacktrace: " + new StackTrace().ToString());
			}
		}

		public static void Init(IExcelHost excelHost, ILoggerService loggerService, ISettingsProvider settingsProvider)
		{
			ServiceLocator.logger = loggerService;
			ServiceLocator.host = excelHost;
			ServiceLocator.settings = settingsProvider;
			Utility.Init(ServiceLocator.host);
			ScreenUtility.Init(ServiceLocator.host);
		}
	}
}
