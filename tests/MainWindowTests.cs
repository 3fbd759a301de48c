/*
 * Drives the window-level loading, replay, filtering, import and setup code against small logs
 * written by TestLogs. LoadForm is shown modally, and the test reads its results once ShowDialog
 * returns. Analyzer-level steps are called through MainForm's static helpers. One test replaces
 * the global application settings file and restores it in a finally block.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using LogViewLib;
using Xunit;

namespace LogViewPro.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void OpenLogfileLoadsSessionsWithPagesAndHits()
        {
            // The loading thread must leave the dialog's controls to the thread that made them.
            Control.CheckForIllegalCrossThreadCalls = true;
            LoadForm form = new LoadForm();
            form.Filename = TestLogs.Write(TestLogs.IISLog);
            form.Settings = TestLogs.Settings();
            // ShowDialog returns only once the dialog closes, after loading has finished. The
            // asserts then see a complete session list, with host names left as the raw addresses.
            form.ShowDialog();

            Assert.Equal(2, form.LoadedSessions.Count);
            SessionInfo first = form.LoadedSessions[0];
            Assert.Equal("10.1.2.3", first.HostName);
            Assert.Equal(2, first.Pages);
            Assert.Equal(3, first.Hits);
            Assert.Equal(1, form.LoadedSessions[1].Hits);
            Assert.Single(form.FieldDefPositions);

            // Progress is shown every 1000 reads.
            form = new LoadForm();
            form.Filename = TestLogs.Write(TestLogs.IISLog.Concat(Enumerable.Repeat("2026-08-01 10:02:00 10.2.0.1 GET /index.aspx - 200 1000 15 Mozilla/5.0 -", 1000)).ToArray());
            form.Settings = TestLogs.Settings();
            form.ShowDialog();
            Assert.Equal(1000, form.LoadedSessions[2].Hits);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReplayGivesOnlyTheSessionsOwnRequestsInOrder(bool savePositions)
        {
            AnalyzerSettings settings = TestLogs.Settings();
            settings.SavePositions = savePositions;
            string filename = TestLogs.Write(TestLogs.IISLog);
            LogFileAnalyzer analyzer = TestLogs.Read(new LogFileAnalyzer(settings), filename);

            ArrayList items = MainForm.ReplaySession(settings, null, filename, analyzer.GetSessions()[0], analyzer.GetFieldDefPositions(), analyzer.GetDateDefPositions());

            Assert.Equal(new[] { TestLogs.IISLog[3], TestLogs.IISLog[4], TestLogs.IISLog[6] },
                items.ToArray().Select(item => ((SessionViewItem)item).Request.OriginalLine));
            if (savePositions)
            {
                // A one-request session gives its request on the first replay step.
                LogFileAnalyzer monitor = new LogFileAnalyzer(settings);
                monitor.OpenMonitor(filename, analyzer.GetSessions()[1], analyzer.GetFieldDefPositions(), analyzer.GetDateDefPositions());
                monitor.MonitorRead();
                Assert.Equal(TestLogs.IISLog[5], monitor.CurrentRequest.OriginalLine);
                monitor.Close();
            }
        }

        [Fact]
        public void IPRangeAndCountriesLeaveOnlyMatchingSessionsActiveAndCharted()
        {
            Sessions sessions = TestLogs.Analyze(TestLogs.Settings(), TestLogs.IISFields,
                "2026-08-01 10:00:00 10.1.2.3 GET /index.aspx - 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 10:00:10 10.1.2.4 GET /index.aspx - 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 10:00:20 10.1.3.4 GET /index.aspx - 200 1000 15 Mozilla/5.0 -");
            sessions[0].Country = "DE";
            sessions[1].Country = "US";
            sessions[2].Country = "DE";
            FilterDefinition filter = new FilterDefinition(0, 0, 0);
            filter.IPAddressFrom = AddrConv.StringToUInt("10.1.2.0");
            filter.IPAddressTo = AddrConv.StringToUInt("10.1.2.255");
            filter.Countries = new[] { "DE" };
            ApplicationSettings applicationSettings = new ApplicationSettings();
            applicationSettings.SetDefaultValues();

            // Session 0 is in the 10.1.2.x range and in DE. Session 1 is in range but in US.
            // Session 2 is in DE but out of range. So only session 0 stays active.
            MainForm.ActivateSessions(sessions, filter, applicationSettings);
            DailyStatsControl chart = new DailyStatsControl();
            chart.LoadStatistics(sessions);

            Assert.Equal(new[] { true, false, false }, sessions.Cast<SessionInfo>().Select(si => si.Active));
            double[] perMinute = (double[])typeof(DailyStatsControl).GetField("sessions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chart);
            // Index 600 is the minute 10:00, which is 10 × 60. Only the one active session is
            // counted there.
            Assert.Equal(1, perMinute[600]);
        }

        [Fact]
        public void ImportedIPDatabaseGivesSessionsTheirCountries()
        {
            // Reading Country back as "DE" shows that the lowercase "de" in the file is uppercased
            // on import.
            IPImporter importer = new IPImporter(TestLogs.Write("IPfrom,IPto,Country", "10.1.0.0,10.1.255.255,de", "192.168.0.0,192.168.255.255,ZZ", "11.0.0.0,11.3.255.255,US"));
            // Starts non-null so that a null afterwards proves Finished ran and reported no error.
            string error = "not finished";
            importer.Progress += (sender, e) => { };
            importer.Finished += (sender, e) => error = e.Error;
            importer.Run();
            Assert.Null(error);

            LogFileAnalyzer analyzer = new LogFileAnalyzer(TestLogs.Settings());
            analyzer.IPIndex = MainForm.BuildIPIndex(importer.IPRanges);
            TestLogs.Read(analyzer, TestLogs.Write(TestLogs.IISFields,
                "2026-08-01 10:00:00 10.1.2.3 GET /index.aspx - 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 10:00:10 11.2.0.99 GET /index.aspx - 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 10:00:20 192.168.7.9 GET /index.aspx - 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 10:00:30 12.0.0.1 GET /index.aspx - 200 1000 15 Mozilla/5.0 -"));

            Assert.Equal(new[] { "DE", "US", "ZZ", null }, analyzer.GetSessions().Cast<SessionInfo>().Select(si => si.Country));
        }

        [Fact]
        public void ImportedConfigurationKeepsFlagsAndCopiesApplicationSettings()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            AnalyzerSettings written = TestLogs.Settings();
            FlagDefinition shop = new FlagDefinition();
            shop.Name = "Shop";
            shop.Url = "/shop*|/cart*";
            written.FlagDefinitions.Add(shop);
            FlagDefinition order = new FlagDefinition();
            order.Name = "Order";
            order.Url = "regex:^/order/([0-9]+)$";
            written.FlagDefinitions.Add(order);
            string lvs = Path.Combine(folder, "Site.lvs");
            using (StreamWriter writer = new StreamWriter(lvs)) new XmlSerializer(typeof(AnalyzerSettings)).Serialize(writer, written);
            ApplicationSettings beside = new ApplicationSettings();
            beside.SetDefaultValues();
            beside.KnownBots = new[] { "ConfigBot*" };
            using (StreamWriter writer = new StreamWriter(Path.Combine(folder, "ApplicationSettings.xml"))) new XmlSerializer(typeof(ApplicationSettings)).Serialize(writer, beside);
            // The global settings file is backed up here because the import overwrites it. The
            // finally block restores it, or deletes it if none existed.
            byte[] global = File.Exists(MainForm.ApplicationSettingsFile) ? File.ReadAllBytes(MainForm.ApplicationSettingsFile) : null;
            try
            {
                AnalyzerSettings read = (AnalyzerSettings)MainForm.ReadXml(typeof(AnalyzerSettings), lvs);
                // The passed name replaces the stored one. With true, the ApplicationSettings.xml
                // found in the folder is copied over the global settings file, which is checked
                // through its KnownBots.
                new MainForm().ImportConfiguration(lvs, read, "Renamed", folder, true);

                // After the import, a "|" pattern is split into its segments, and a "regex:"
                // pattern is compiled into UrlRegex.
                Assert.Equal(new[] { "/shop*", "/cart*" }, read.FlagDefinitions[0].UrlSegments);
                Assert.Matches(read.FlagDefinitions[1].UrlRegex, "/order/42");
                Assert.Equal("Renamed", read.Name);
                Assert.Equal(new[] { "ConfigBot*" }, ((ApplicationSettings)MainForm.ReadXml(typeof(ApplicationSettings), MainForm.ApplicationSettingsFile)).KnownBots);
            }
            finally
            {
                if (global != null) File.WriteAllBytes(MainForm.ApplicationSettingsFile, global); else File.Delete(MainForm.ApplicationSettingsFile);
            }
        }

        [Fact]
        public void CopySamplesGivesTheLogAndAConfigurationPointingAtIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);

            SampleSetup.CopySamples(folder);

            // The sample configuration's Path must point at the Samples subfolder beside it, which
            // must hold exactly one .log file.
            AnalyzerSettings sample = (AnalyzerSettings)MainForm.ReadXml(typeof(AnalyzerSettings), Path.Combine(folder, "Sample Website.lvs"));
            Assert.Equal(folder + @"\Samples", sample.Path);
            Assert.Single(Directory.GetFiles(sample.Path, "*.log"));
            Assert.NotEmpty(sample.FlagDefinitions);
        }
    }
}
