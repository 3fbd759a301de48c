using System;
using System.Collections;
using System.Linq;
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
    }
}
