using System;
using LogViewLib;
using Xunit;

namespace LogViewPro.Tests
{
    public class AnalyzerTests
    {
        static FlagDefinition Checkpoint(string url)
        {
            FlagDefinition fd = new FlagDefinition();
            fd.Name = url;
            fd.Url = url;
            return fd;
        }

        [Fact]
        public void PathDefinitionAdvancesThroughItsCheckpointsInOrder()
        {
            AnalyzerSettings settings = TestLogs.Settings();
            PathDefinition path = new PathDefinition();
            path.Checkpoints.Add(Checkpoint("/index.aspx"));
            path.Checkpoints.Add(Checkpoint("/shop.aspx"));
            settings.PathDefinitions.Add(path);
            PathDefinition reversed = new PathDefinition();
            reversed.Checkpoints.Add(Checkpoint("/shop.aspx"));
            reversed.Checkpoints.Add(Checkpoint("/index.aspx"));
            settings.PathDefinitions.Add(reversed);

            Sessions sessions = TestLogs.Analyze(settings, TestLogs.IISLog);

            Assert.Equal(new[] { 2, 1 }, sessions[0].Paths);
            Assert.Equal(new[] { 1, 0 }, sessions[1].Paths);
        }

        [Fact]
        public void TimeTakenStatsSumsEachMinute()
        {
            AnalyzerSettings settings = TestLogs.Settings();
            settings.TimeTakenStats = true;

            SessionInfo si = TestLogs.Analyze(settings, TestLogs.IISLog)[0];

            TimeTaken first = si.TimeTakenPerMinute[600];
            Assert.Equal(2, first.Count);
            Assert.Equal(30f, first.Time);
            Assert.Equal(1, si.TimeTakenPerMinute[601].Count);
            Assert.Equal(20, si.TimeTakenMax);
        }

        [Fact]
        public void W3CFormatReadsQuotedFieldsAndQueryAfterQuestionMark()
        {
            AnalyzerSettings settings = TestLogs.Settings();
            settings.Format = LogFileFormat.W3C;
            ParameterFlag(settings, "a", "1");

            Sessions sessions = TestLogs.Analyze(settings,
                "#Fields: date time c-ip cs-method cs-uri-stem cs-uri-query sc-status cs(User-Agent)",
                "2026-08-01 10:00:00 10.1.2.3 GET /index.aspx ?a=1 200 \"Mozilla/5.0 (X11; Linux)\"",
                "2026-08-01 10:00:05 10.1.2.4 GET /index.aspx ?a=2 200 \"Mozilla/5.0 (X11; Linux)\"");

            Assert.Equal(2, sessions.Count);
            Assert.Equal("Mozilla/5.0 (X11; Linux)", sessions[0].UserAgent);
            Assert.Equal(1, sessions[0].Flags[0]);
            Assert.Equal(0, sessions[1].Flags[0]);
        }

        [Fact]
        public void IISAdvancedFormatCountsBeginRequestAsTwoColumns()
        {
            AnalyzerSettings settings = TestLogs.Settings();
            settings.Format = LogFileFormat.IISAdvanced;

            Sessions sessions = TestLogs.Analyze(settings,
                "#Fields: date time BeginRequest-UTC c-ip cs-method cs-uri-stem sc-status cs(User-Agent)",
                "2026-08-01 10:00:00 2026-08-01 08:00:00 10.1.2.3 GET /index.aspx 200 \"Mozilla/5.0 (X11; Linux)\"",
                "2026-08-01 10:00:04 2026-08-01 08:00:04 10.1.2.3 GET /about.aspx 200 \"Mozilla/5.0 (X11; Linux)\"");

            Assert.Single(sessions);
            SessionInfo si = sessions[0];
            Assert.Equal(2, si.Pages);
            Assert.Equal(new DateTime(2026, 8, 1, 10, 0, 4), si.EndTime);
            Assert.Equal("/index.aspx", si.EntryScript);
        }

        static void ParameterFlag(AnalyzerSettings settings, string name, string value)
        {
            FlagDefinition fd = new FlagDefinition();
            fd.Name = name + "=" + value;
            fd.ParameterName = name;
            fd.ParameterValue = value;
            settings.FlagDefinitions.Add(fd);
        }
    }
}
