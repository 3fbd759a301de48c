using System;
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
    }
}
