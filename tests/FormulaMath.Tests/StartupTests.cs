using System.Diagnostics;
using System.IO;
using System.Linq;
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
            Assert.All(ribbon.CallbackNames.Where(name => name != "LoadImage"), name => Assert.NotNull(ribbon.Method(name)));
        }

        [Fact]
        public void HostStartsListsTheRibbonAndCloses()
        {
            string folder = System.AppDomain.CurrentDomain.BaseDirectory;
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
                host.StandardInput.WriteLine("quit");
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit(60000);
                Assert.StartsWith("loaded FormulaMath", output);
                Assert.Contains("toggleButton ButtonShowMathViewer 'Math Viewer' enabled=False", output);
                Assert.Contains("button ButtonShowEquationlist 'Manage Live Equations...' enabled=True", output);
                Assert.DoesNotContain("error", output);
                Assert.EndsWith("closed", output.Trim());
            }
        }
    }
}
