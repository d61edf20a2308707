/*
 * Tests for the add-in's keyboard shortcut, update check, commands for other add-ins and error
 * logging, run against the one add-in instance that the "AddIn" collection fixture shares. Tests
 * that change process-wide state (a shortcut binding, Settings.Instance.UpdateCheckUrl,
 * Settings.Instance.EnableLogging) put it back in a finally block, because later tests in the
 * collection see the same state. The update check is pointed at a local temporary file through a
 * file URI, so it reads a version without any network.
 */
using System;
using System.IO;
using Clipboard;
using FormulaEvaluation;
using FormulaMath.IPC;
using FormulaMath.Services;
using FormulaMath.Shortcuts;
using JalbeVex.Common;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Tests
{
    [Collection("AddIn")]
    public class AboutGroupTests
    {
        private readonly AddInFixture addIn;

        public AboutGroupTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        [Fact]
        public void ChangedShortcutConvertsTheCellAndIsSaved()
        {
            // NewWorkbook leaves the new workbook active, so the application-level get_Range("A1")
            // below resolves on its active sheet.
            addIn.NewWorkbook();
            Excel.Range cell = addIn.Excel.get_Range("A1");
            cell.Value2 = "alpha_1";
            cell.Select();
            try
            {
                // The command's current binding is cleared before the new key is set. The
                // assertions then expect the old key ^+2 (Ctrl+Shift+2) to be rejected and ^+3 to
                // run the conversion.
                ShortcutManager.ClearShortcut(ShortcutManager.Command.ConvertCellText);
                ShortcutManager.UpdateShortcut(ShortcutManager.Command.ConvertCellText, "^+3");
                Assert.False(addIn.Excel.PressKey("^+2"));
                Assert.True(addIn.Excel.PressKey("^+3"));
                // The conversion turns the cell text "alpha_1" into "α1".
                Assert.Equal("α1", cell.Value2);
                // The new binding must also be persisted: the settings are read back as one string
                // from the "Settings" value under HKCU\Software\JalbeVex\<product name>.
                string saved = (string)Registry.CurrentUser.OpenSubKey(@"Software\JalbeVex\" + UpdateHelper.GetRegistryProductName()).GetValue("Settings");
                Assert.Contains("<ShortcutKeys_ConvertCellText>^+3</ShortcutKeys_ConvertCellText>", saved);
            }
            finally
            {
                // Puts ^+2 back, because the other tests expect that binding to be in place.
                ShortcutManager.ClearShortcut(ShortcutManager.Command.ConvertCellText);
                ShortcutManager.UpdateShortcut(ShortcutManager.Command.ConvertCellText, "^+2");
            }
        }

        /// <summary>
        /// The cases expect these results: a readable version succeeds, and only "1.0.1" counts as
        /// newer. Unparseable text fails, and so does a missing file (the null case).
        /// </summary>
        [Theory]
        [InlineData("1.0.0.0", true, false)]
        [InlineData("1.0.1", true, true)]
        [InlineData("not a version", false, false)]
        [InlineData(null, false, false)]
        public void UpdateCheckReadsTheLatestVersionAtTheUpdateAddress(string latest, bool succeeds, bool newer)
        {
            // GetTempFileName creates an empty file. The null case deletes it, so the URL points
            // at nothing.
            string file = Path.GetTempFileName();
            string url = Settings.Instance.UpdateCheckUrl;
            try
            {
                if (latest == null)
                    File.Delete(file);
                else
                    File.WriteAllText(file, latest + Environment.NewLine);
                Settings.Instance.UpdateCheckUrl = new Uri(file).AbsoluteUri;
                Assert.Equal(succeeds, ExcelDnaHelper.Instance.TryCheckForUpdates(out UpdateHelper.UpdateInfo info));
                // On failure info can be null; "?? false" counts that as no update.
                Assert.Equal(newer, info?.IsUpdateAvailable() ?? false);
            }
            finally
            {
                Settings.Instance.UpdateCheckUrl = url;
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("1.0.0.0", "1.0", false)]
        [InlineData("1.0.0.0", "1.0.0.1", true)]
        [InlineData("1.2.0.0", "1.10", true)]
        [InlineData("2.0", "1.9.9.9", false)]
        public void UpdateIsAvailableOnlyForAHigherVersion(string current, string latest, bool available)
        {
            Assert.Equal(available, new UpdateHelper.UpdateInfo(new Version(current), new Version(latest)).IsUpdateAvailable());
        }

        [Fact]
        public void CommandsForOtherAddInsGiveNameAndBuildDate()
        {
            // Excel.Run calls the macros the add-in registers under these names.
            Assert.Equal("JalbeVex Math", addIn.Excel.Run("GetName"));
            DateTime written = File.GetLastWriteTimeUtc(typeof(InterAddinCommunicator).Assembly.Location);
            // The reported build date must lie within the day before the add-in assembly's last
            // write time (UTC), at most equal to it.
            Assert.InRange((DateTime)addIn.Excel.Run("GetBuildDate"), written.AddDays(-1), written);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LoggedErrorLandsInTheDebugLogOnlyWithLogging(bool enableLogging)
        {
            bool logging = Settings.Instance.EnableLogging;
            // The GUID makes the marker unique, so log text left by earlier runs cannot satisfy
            // the assertions.
            string marker = "logged error " + Guid.NewGuid();
            try
            {
                Settings.Instance.EnableLogging = enableLogging;
                ServiceLocator.GetLogger().LogError(new InvalidOperationException(marker));
                // RunMacros pumps the queued Excel-DNA macros for at least five rounds, so any
                // queued logging work has run before the files are read.
                addIn.RunMacros();
                // The local debug log must contain the marker exactly when logging is on.
                // Errors.log in the app data folder must contain it in both cases.
                Assert.Equal(enableLogging, File.Exists(ErrorLogger.LocalDebugLogPath) && File.ReadAllText(ErrorLogger.LocalDebugLogPath).Contains(marker));
                Assert.Contains(marker, File.ReadAllText(Path.Combine(Utility.GetAppDataFolder(), "Errors.log")));
            }
            finally
            {
                Settings.Instance.EnableLogging = logging;
            }
        }
    }
}
