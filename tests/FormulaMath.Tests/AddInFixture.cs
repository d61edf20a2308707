using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ExcelDna.Integration;
using ExcelHost;
using FormulaMath.Ribbon;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Tests
{
    [CollectionDefinition("AddIn")]
    public class AddInCollection : ICollectionFixture<AddInFixture>
    {
    }

    /// <summary>
    /// The add-in loaded once into the host, as Excel-DNA loads it; queued macros run when a test calls RunMacros.
    /// </summary>
    public sealed class AddInFixture : IDisposable
    {
        public AddInFixture()
        {
            Host = new Host(Output);
            ExcelAsyncUtil.MacroContext = null;
            Host.Load(typeof(DnaStartup).Assembly);
            // The licence check opens its dialog on a thread of its own soon after the start (no licence exists);
            // it is closed first, since Mono's X11 layer fails when modal dialogs run on two threads at once.
            for (int i = 0; i < 200 && !Application.OpenForms.OfType<Licensing.FormLicense>().Any(f => f.Visible); i++)
                System.Threading.Thread.Sleep(50);
            foreach (Form licence in Application.OpenForms.OfType<Licensing.FormLicense>().ToList())
                licence.Invoke((Action)licence.Close);
        }

        public StringWriter Output { get; } = new StringWriter();

        public Host Host { get; }

        public Excel.Application Excel => Host.Excel;

        /// <summary>
        /// The add-in's ribbon, as the host loaded it.
        /// </summary>
        public FormulaMathRibbon Ribbon => (FormulaMathRibbon)typeof(ExcelHost.Ribbon).GetField("addIn", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.Ribbons.Single());

        /// <summary>
        /// A new workbook, active.
        /// </summary>
        public Excel.Workbook NewWorkbook() => Excel.Workbooks.Add();

        public void RunMacros()
        {
            for (int i = 0; i < 50 && (ExcelAsyncUtil.RunQueuedMacros() > 0 || i < 5); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != Host.MainWindow).ToList())
                form.Invoke((Action)form.Close);
            Host.Close();
        }
    }
}
