using JalbeVex.Common;
using JalbeVex.Common.Services.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Forms;
using static JalbeVex.Common.Utility;
using Microsoft.Win32;
using ns1;

namespace ExcelSupport
{
    /// <summary>
    /// Finds excel.exe for one Office version through the Path value under Excel\InstallRoot in
    /// HKLM.
    /// </summary>
    internal sealed class ExcelPathResolver
    {
        private ExcelVersions excelVersion = ExcelVersions.Unknown;

        public ExcelPathResolver(ExcelVersions version) => this.excelVersion = version;

        public string GetExcelPath()
        {
            // The enum's integer is the major version in the key name. For example, 16 gives
            // Software\Microsoft\Office\16.0\Excel\InstallRoot.
            int num = (int) this.excelVersion;
            object path;
            RegistryKey registryKey1;
            // The 32-bit registry view is checked first. If the key is found there but lacks Path,
            // or Path points to a missing file, it throws instead of trying the 64-bit view.
            if ((registryKey1 = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(string.Format("Software\\Microsoft\\Office\\{0}.0\\Excel\\InstallRoot", (object) num), RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey)) != null)
            {
                path = registryKey1.GetValue("Path");
                if (path != null)
                {
                    path = Path.Combine(path.ToString(), "excel.exe");
                    if (File.Exists(path.ToString()))
                        return path.ToString();
                    throw new Exception("Excel path specified in Registry not found on disk: " + path);
                }

                throw new Exception("InstallRoot key doesn't contain Path sub-key");
            }

            RegistryKey registryKey2;
            if ((registryKey2 = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(string.Format("Software\\Microsoft\\Office\\{0}.0\\Excel\\InstallRoot", (object) num), RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey)) != null)
            {
                path = registryKey2.GetValue("Path");
                if (path != null)
                {
                    path = Path.Combine(path.ToString(), "excel.exe");
                    if (File.Exists(path.ToString()))
                        return path.ToString();
                    throw new Exception("Excel path specified in Registry not found on disk: " + path);
                }
                throw new Exception("InstallRoot key doesn't contain Path sub-key");
            }

            // Reached only when neither registry view has the key.
            throw new Exception("Excel file path (InstallRoot key) not found");
        }

        /// <summary>
        /// Resolves the path again on every read and throws in the same cases as GetExcelPath.
        /// </summary>
        public bool ExcelIs32bit => Class82.smethod_1(GetExcelPath());
    }
}

namespace ExcelSupport
{
    /// <summary>
    /// Form kept out of the taskbar that loads a web page and passes queued events to the page's
    /// LogEvent script function.
    /// </summary>
    internal sealed class FormEventLogger : Form
    {
        /// <summary>
        /// Events wait here until the page has loaded and the script reports success.
        /// </summary>
        private Queue<GClass1> pendingEvents = new Queue<GClass1>();
        private bool documentLoaded;
        private System.Windows.Forms.Timer retryTimer = new System.Windows.Forms.Timer();
        private System.ComponentModel.IContainer components;
        private WebBrowser webBrowser1;

        public FormEventLogger()
        {
            InitializeComponent();
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
            // Navigation starts at construction, and the timer checks the queue every 10 seconds.
            webBrowser1.Navigate("https://www.product-site.example/logevent.html");
            retryTimer.Interval = 10000;
            retryTimer.Tick += new EventHandler(retryTimer_Tick);
            retryTimer.Start();
        }

        private void retryTimer_Tick(object sender, EventArgs e)
        {
            // No event is sent before DocumentCompleted has fired.
            if (!documentLoaded)
                return;
            // Drains the queue in order. A failing event stays at the head and is retried on the
            // next tick, so later events never overtake it.
            while (pendingEvents.Count > 0)
            {
                GClass1 logEvent = pendingEvents.Peek();
                if (TryLogEvent(logEvent))
                    pendingEvents.Dequeue();
                else
                    break;
            }
        }

        private void webBrowser1_DocumentCompleted(
          object sender,
          WebBrowserDocumentCompletedEventArgs e) => this.documentLoaded = true;

        /// <summary>
        /// Counts as success only when the script returns "SUCCESS". Any exception, including a
        /// null result or a missing document, counts as failure.
        /// </summary>
        private bool TryLogEvent(GClass1 logEvent)
        {
            try
            {
                return webBrowser1.Document.InvokeScript("LogEvent", new object[4]
                {
                    logEvent.method_0(),
                    logEvent.method_1(),
                    logEvent.method_2(),
                    logEvent.Value
                }).ToString() == "SUCCESS";
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            webBrowser1 = new WebBrowser();
            SuspendLayout();

            webBrowser1.Dock = DockStyle.Fill;
            webBrowser1.Location = new System.Drawing.Point(0, 0);
            webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            webBrowser1.Name = "webBrowser1";
            webBrowser1.Size = new System.Drawing.Size(284, 261);
            webBrowser1.TabIndex = 0;

            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(284, 261);
            Controls.Add(webBrowser1);
            Name = "FormEventLogger";
            ShowInTaskbar = false;
            Text = "FormEventLogger";
            ResumeLayout(false);
        }
    }
}
