/*
 * Excel-DNA add-in entry point: the constructor hooks process-wide and Windows Forms exception
 * handlers, sets the update product code, starts auto-update and fixes the allowed TLS versions.
 * Excel then calls AutoOpen and AutoClose to start and stop the shared Global state. Both handlers
 * log through the service locator unless Excel is shutting down.
 */
using System;
using System.Net;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using ExcelDna.Integration;
using JalbeVex.Common;
using FormulaEvaluation;

namespace FormulaMath
{
    public class DnaStartup : IExcelAddIn
    {
        public DnaStartup()
        {
            Application.EnableVisualStyles();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;
            UpdateHelper.ProductCode = "FD_MATH";
            UpdateHelper.AutoUpdate("JalbeVex Math");
            // This replaces the default protocol set for ServicePointManager, so later HTTPS
            // requests in the process may negotiate only TLS 1.0, 1.1 or 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
        public void AutoOpen()
        {
            Global.Init();
        }

        public void AutoClose()
        {
            Global.Shutdown();
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Errors raised while Excel is closing are dropped instead of logged.
            if (ExcelDnaHelper.Instance.ExcelIsShuttingDown)
            {
                return;
            }
            Exception exception = e.Exception;
            // The null-conditional call skips logging when no logger is registered.
            ServiceLocator.GetLogger()?.LogError(exception);
        }

        [SecurityCritical]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (ExcelDnaHelper.Instance.ExcelIsShuttingDown)
            {
                return;
            }
            // Native SEH exceptions are logged on their own path before returning.
            if (e.ExceptionObject is SEHException)
            {
                SEHException sEHException = (SEHException)e.ExceptionObject;
                sEHException.GetBaseException();
                ServiceLocator.GetLogger()?.LogError(sEHException);
                return;
            }
            Exception exception = (Exception)e.ExceptionObject;
            ServiceLocator.GetLogger()?.LogError(exception);
        }
    }
}
