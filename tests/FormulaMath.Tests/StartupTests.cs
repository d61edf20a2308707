/*
 * Tests how the add-in starts: the ribbon's callbacks, reading saved settings at the next start,
 * and a full run of the ExcelHost process. The settings test rebuilds the Settings static state
 * through reflection to imitate a restart, then puts the running instance back. That matters
 * because every test in the collection uses Settings.Instance. The host test starts a separate
 * process, feeds it commands on standard input and checks its whole output.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FormulaMath.Services;
using JalbeVex.Common;
using Xunit;

namespace FormulaMath.Tests
{
    [Collection("AddIn")]
    public class StartupTests
    {
        private readonly AddInFixture addIn;

        public StartupTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        [Fact]
        public void RibbonNamesOnlyCallbacksTheAddInHas()
        {
            ExcelHost.Ribbon ribbon = addIn.Host.Ribbons.Single();
            // Every callback the ribbon names, except LoadImage, must resolve to a method on the
            // add-in.
            Assert.All(ribbon.CallbackNames.Where(name => name != "LoadImage"), name => Assert.NotNull(ribbon.Method(name)));
        }

        [Fact]
        public void SettingsSavedAreReadAtTheNextStart()
        {
            Settings running = Settings.Instance;
            // Kept so the running instance can be given back its own rules in finally.
            Utility.DecimalPlaceRules rules = running.WordWriter_DecimalPlaceRules;
            using (Form form = new Form { Name = "StartupTestsForm", Size = new Size(300, 200) })
            {
                try
                {
                    running.WordWriter_DecimalPlaceRules = new Utility.DecimalPlaceRules(5, 3, 1);
                    // Saves this form's settings, with "a,b" as its other settings, to be read
                    // back after the simulated restart.
                    running.UpsertFormSettings(form, "a,b");
                    // The next start: the settings' static state anew, read from the registry.
                    typeof(Settings.DefaultValues).TypeInitializer.Invoke(null, null);
                    typeof(Settings).TypeInitializer.Invoke(null, null);
                    Settings next = Settings.Instance;
                    // 5 was the first argument of the rules saved above.
                    Assert.Equal(5.0, next.WordWriter_DecimalPlaceRules.Cutover);
                    next.ApplyFormSettings(form, out string otherSettings);
                    Assert.Equal("a,b", otherSettings);
                }
                finally
                {
                    // Rerunning the initializer replaced the singleton, so the original is put
                    // back for the other tests.
                    typeof(Settings).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, running);
                    running.WordWriter_DecimalPlaceRules = rules;
                }
            }
        }

        [Fact]
        public void HostStartsListsTheRibbonAndCloses()
        {
            string folder = System.AppDomain.CurrentDomain.BaseDirectory;
            // Runs ExcelHost.exe under mono with the add-in assembly as its argument, with
            // standard input and output redirected so the test can script it.
            ProcessStartInfo start = new ProcessStartInfo("mono", $"\"{Path.Combine(folder, "ExcelHost.exe")}\" \"{Path.Combine(folder, "FormulaMath.dll")}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = folder,
            };

            using (Process host = Process.Start(start))
            {
                host.StandardInput.WriteLine("new");
                host.StandardInput.WriteLine("ribbon");
                // The commands open a new workbook, print the ribbon and quit; ReadToEnd returns
                // once the process closes its output.
                host.StandardInput.WriteLine("quit");
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit(60000);
                Assert.StartsWith("loaded FormulaMath", output);
                // The Math Viewer toggle is listed as disabled while the equation list button is
                // enabled.
                Assert.Contains("toggleButton ButtonShowMathViewer 'Math Viewer' enabled=False", output);
                Assert.Contains("button ButtonShowEquationlist 'Manage Live Equations...' enabled=True", output);
                Assert.DoesNotContain("error", output);
                Assert.EndsWith("closed", output.Trim());
            }
        }
    }
}
