/*
 * Hosts a WebBrowser that loads a logging page and forwards queued tracking events to that page's
 * LogEvent script on a 10-second timer. Nothing is sent until the page has finished loading.
 * Events leave the queue only after the script reports success, so they stay queued in their
 * original order while the page or script fails.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ExcelSupport
{
    internal sealed class FormEventLogger : Form
    {
        private Queue<TrackingEvent> pendingEvents = new Queue<TrackingEvent>();
        /// <summary>
        /// Set by DocumentCompleted and not cleared anywhere in this class.
        /// </summary>
        private bool documentLoaded;
        private System.Windows.Forms.Timer retryTimer = new System.Windows.Forms.Timer();
        private System.ComponentModel.IContainer components;
        private WebBrowser webBrowser1;

        public FormEventLogger()
        {
            InitializeComponent();
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
            webBrowser1.Navigate("https://www.product-site.example/logevent.html");
            // The timer fires every 10,000 ms, so a failing event is retried every 10 seconds.
            retryTimer.Interval = 10000;
            retryTimer.Tick += new EventHandler(retryTimer_Tick);
            retryTimer.Start();
        }

        private void retryTimer_Tick(object sender, EventArgs e)
        {
            // Before the page has loaded, a tick does nothing and every event stays queued.
            if (!documentLoaded)
                return;
            // Drains the queue in order. A failing event stays at the head and is retried on the
            // next tick, so later events never overtake it.
            while (pendingEvents.Count > 0)
            {
                TrackingEvent logEvent = pendingEvents.Peek();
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
        /// An event counts as logged only when the script's result converts to the exact string
        /// "SUCCESS". A null document or a null result throws, the exception is caught, and the
        /// result is false, so the event is retried on a later tick.
        /// </summary>
        private bool TryLogEvent(TrackingEvent logEvent)
        {
            try
            {
                return webBrowser1.Document.InvokeScript("LogEvent", new object[4]
                {
                    logEvent.GetCategory(),
                    logEvent.GetAction(),
                    logEvent.GetLabel(),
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
