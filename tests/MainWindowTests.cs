using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using LogViewLib;
using Xunit;

namespace LogViewPro.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void OpenLogfileLoadsSessionsWithPagesAndHits()
        {
            LoadForm form = new LoadForm();
            form.Filename = TestLogs.Write(TestLogs.IISLog);
            form.Settings = TestLogs.Settings();
            form.ShowDialog();

            Assert.Equal(2, form.LoadedSessions.Count);
            SessionInfo first = form.LoadedSessions[0];
            Assert.Equal("10.1.2.3", first.HostName);
            Assert.Equal(2, first.Pages);
            Assert.Equal(3, first.Hits);
            Assert.Equal(1, form.LoadedSessions[1].Hits);
            Assert.Single(form.FieldDefPositions);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReplayGivesOnlyTheSessionsOwnRequestsInOrder(bool savePositions)
        {
            AnalyzerSettings settings = TestLogs.Settings();
            settings.SavePositions = savePositions;
            string filename = TestLogs.Write(TestLogs.IISLog);
            LogFileAnalyzer analyzer = new LogFileAnalyzer(settings);
            analyzer.Open(filename);
            while (!analyzer.Eof) analyzer.Read();
            analyzer.Close();

            ArrayList items = MainForm.ReplaySession(settings, null, filename, analyzer.GetSessions()[0], analyzer.GetFieldDefPositions(), analyzer.GetDateDefPositions());

            Assert.Equal(new[] { TestLogs.IISLog[3], TestLogs.IISLog[4], TestLogs.IISLog[6] },
                items.ToArray().Select(item => ((SessionViewItem)item).Request.OriginalLine));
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

            MainForm.ActivateSessions(sessions, filter, applicationSettings);
            DailyStatsControl chart = new DailyStatsControl();
            chart.LoadStatistics(sessions);

            Assert.Equal(new[] { true, false, false }, sessions.Cast<SessionInfo>().Select(si => si.Active));
            double[] perMinute = (double[])typeof(DailyStatsControl).GetField("sessions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chart);
            Assert.Equal(1, perMinute[600]);
        }

        [Fact]
        public void ImportedIPDatabaseGivesSessionsTheirCountries()
        {
            IPImporter importer = new IPImporter(TestLogs.Write("IPfrom,IPto,Country", "10.1.0.0,10.1.255.255,de", "192.168.0.0,192.168.255.255,ZZ", "11.0.0.0,11.3.255.255,US"));
            string error = "not finished";
            importer.Progress += (sender, e) => { };
            importer.Finished += (sender, e) => error = e.Error;
            importer.Run();
            Assert.Null(error);

            LogFileAnalyzer analyzer = new LogFileAnalyzer(TestLogs.Settings());
            analyzer.IPIndex = MainForm.BuildIPIndex(importer.IPRanges);
            analyzer.Open(TestLogs.Write(TestLogs.IISFields,
                "2026-08-01 10:00:00 10.1.2.3 GET /index.aspx - 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 10:00:10 11.2.0.99 GET /index.aspx - 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 10:00:20 192.168.7.9 GET /index.aspx - 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 10:00:30 12.0.0.1 GET /index.aspx - 200 1000 15 Mozilla/5.0 -"));
            while (!analyzer.Eof) analyzer.Read();
            analyzer.Close();

            Assert.Equal(new[] { "DE", "US", "ZZ", null }, analyzer.GetSessions().Cast<SessionInfo>().Select(si => si.Country));
        }
    }
}
