/*
 * xUnit tests that feed small logs through LogFileAnalyzer, mostly via TestLogs helpers that build
 * default settings, write lines to a file and read it. The local helpers build on that. Line
 * formats one request to follow TestLogs.IISFields. Analyze applies a settings tweak and returns
 * the sessions. Open tweaks the analyzer itself before reading, so analyzer-level switches and the
 * error counters can be checked. Each test expects an outcome traced over a few timestamped lines,
 * covering log formats, session splitting, flags, IDs, pre-filtering, ordering errors and page
 * statistics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LogViewLib;
using Xunit;

namespace LogViewPro.Tests
{
    public class AnalyzerTests
    {
        /// <summary>
        /// Builds a flag whose name and URL are the same path, for use as a path checkpoint.
        /// </summary>
        static FlagDefinition Checkpoint(string url)
        {
            FlagDefinition fd = new FlagDefinition();
            fd.Name = url;
            fd.Url = url;
            return fd;
        }

        /// <summary>
        /// Paths holds one value per path definition, in the order they were added. The first
        /// session is expected to score 2 on index→shop but only 1 on the reversed path, and the
        /// second session 1 and 0. So progress counts checkpoints reached in the defined order.
        /// </summary>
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

        /// <summary>
        /// The first minute slot is expected to hold two requests summing 30 ms and the next slot
        /// one request. TimeTakenMax of 20 shows the largest single time is tracked apart from the
        /// per-minute sums.
        /// </summary>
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

        /// <summary>
        /// The quoted user agent contains spaces but is read as one field, without its quotes. The
        /// query value starts with "?", yet flag a=1 still matches the first request and not a=2.
        /// The two different client IPs give two sessions.
        /// </summary>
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

        /// <summary>
        /// The header names 8 fields, but each data line has 9 tokens, so BeginRequest-UTC consumes
        /// a date and a time. EndTime is expected to be 10:00:04 from the local columns, not the
        /// 08:00:04 UTC one. Both requests share an IP and are 4 s apart, giving one session of 2
        /// pages.
        /// </summary>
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

        /// <summary>
        /// The second #Fields line reorders the columns and swaps cs-uri for cs-uri-stem. The first
        /// entry keeps "?a=1" because cs-uri carries the query. The trailing space after the first
        /// header must not cause an error.
        /// </summary>
        [Fact]
        public void EachFieldsLineReplacesTheWholeLayout()
        {
            AnalyzerSettings settings = TestLogs.Settings();
            settings.Format = LogFileFormat.IISAdvanced;
            LogFileAnalyzer analyzer = TestLogs.Read(new LogFileAnalyzer(settings), TestLogs.Write(
                "#Fields: date time c-ip cs-uri cs(User-Agent) ",
                "2026-08-01 10:00:00 10.1.2.3 /index.aspx?a=1 Mozilla/5.0",
                "#Fields: date time c-ip cs(User-Agent) cs-uri-stem",
                "2026-08-01 10:00:04 10.1.2.4 Mozilla/5.0 /about.aspx"));

            Assert.Equal(new[] { "/index.aspx?a=1", "/about.aspx" }, analyzer.GetSessions().Cast<SessionInfo>().Select(si => si.EntryScript));
            Assert.Equal(0, analyzer.Errors);
        }

        /// <summary>
        /// Adds a flag that matches when query parameter name has the given value.
        /// </summary>
        static void ParameterFlag(AnalyzerSettings settings, string name, string value)
        {
            FlagDefinition fd = new FlagDefinition();
            fd.Name = name + "=" + value;
            fd.ParameterName = name;
            fd.ParameterValue = value;
            settings.FlagDefinitions.Add(fd);
        }

        /// <summary>
        /// Ten fields, cookie before referer. The tests using it write their request lines by hand
        /// instead of through Line.
        /// </summary>
        const string Cookies = "#Fields: date time c-ip cs-method cs-uri-stem cs-uri-query sc-status cs(User-Agent) cs(Cookie) cs(Referer)";

        /// <summary>
        /// Every request uses GET, the same agent and the same two fixed numeric columns. Only
        /// time, IP, URL, query, status and referer vary.
        /// </summary>
        static string Line(string time, string ip, string url, string query = "-", string status = "200", string referer = "-")
        {
            return "2026-08-01 " + time + " " + ip + " GET " + url + " " + query + " " + status + " 1000 15 Mozilla/5.0 " + referer;
        }

        static Sessions Analyze(Action<AnalyzerSettings> setup, params string[] lines)
        {
            AnalyzerSettings settings = TestLogs.Settings();
            setup(settings);
            return TestLogs.Analyze(settings, lines);
        }

        /// <summary>
        /// setup runs on the analyzer before the file is read, so properties such as FilterDate or
        /// WebStatistics apply to every line.
        /// </summary>
        static LogFileAnalyzer Open(AnalyzerSettings settings, Action<LogFileAnalyzer> setup, params string[] lines)
        {
            LogFileAnalyzer analyzer = new LogFileAnalyzer(settings);
            setup(analyzer);
            return TestLogs.Read(analyzer, TestLogs.Write(lines));
        }

        /// <summary>
        /// The first line is in combined format with referer and agent; the last is in common
        /// format without them. logo.png counts as a hit but not a page, giving 2 hits and 1 page.
        /// StartTime is expected to be the literal 10:00:05 despite the +0200 offset. The 404
        /// response counts as a client error.
        /// </summary>
        [Fact]
        public void ApacheFormatReadsCombinedAndCommonLines()
        {
            AnalyzerSettings settings = TestLogs.Settings();
            settings.Format = LogFileFormat.Apache;
            string file = Path.GetTempFileName();
            File.WriteAllText(file,
                "10.1.2.3 - frank [01/Aug/2026:10:00:00 +0200] \"GET /index.php?a=1 HTTP/1.1\" 200 2326 \"http://www.example.com/\" \"Mozilla/5.0 (X11)\"\n" +
                "10.1.2.3 - frank [01/Aug/2026:10:00:02 +0200] \"GET /logo.png HTTP/1.1\" 200 - \"http://localhost/index.php\" \"Mozilla/5.0 (X11)\"\n" +
                "10.1.2.9 - - [01/Aug/2026:10:00:05 +0200] \"GET /about.php HTTP/1.0\" 404 512\n");
            LogFileAnalyzer analyzer = TestLogs.Read(new LogFileAnalyzer(settings), file);

            Sessions sessions = analyzer.GetSessions();
            Assert.Equal(2, sessions.Count);
            Assert.Equal("/index.php?a=1", sessions[0].EntryScript);
            Assert.Equal("http://www.example.com/", sessions[0].Referer);
            Assert.Equal("Mozilla/5.0 (X11)", sessions[0].UserAgent);
            Assert.Equal(new[] { 2, 1 }, new[] { sessions[0].Hits, sessions[0].Pages });
            Assert.Equal(new DateTime(2026, 8, 1, 10, 0, 5), sessions[1].StartTime);
            Assert.Equal(1, sessions[1].ClientErrors);
            Assert.Null(sessions[1].UserAgent);
            Assert.Equal(0, analyzer.Errors);
        }

        /// <summary>
        /// Same IP at 10:00, 10:14 and 10:30: the 14-minute gap stays in one session, the 16-minute
        /// gap starts another, so hits are 2 and 1. The session cookie is found before or after
        /// other cookies, and the third request returns to session aaa even though bbb came
        /// between. With LinkByReferer, a different IP whose referer ends in /a.aspx joins the
        /// first session.
        /// </summary>
        [Fact]
        public void SessionsSplitByTimeoutAndByCookie()
        {
            Sessions byTime = Analyze(s => { }, TestLogs.IISFields,
                Line("10:00:00", "10.1.2.3", "/a.aspx"), Line("10:14:00", "10.1.2.3", "/b.aspx"), Line("10:30:00", "10.1.2.3", "/c.aspx"));
            Assert.Equal(new[] { 2, 1 }, byTime.Cast<SessionInfo>().Select(si => si.Hits));

            Sessions byCookie = Analyze(s => s.SessionCookie = "ASP.NET_SessionId=", Cookies,
                "2026-08-01 10:00:00 10.1.2.3 GET /a.aspx - 200 Mozilla/5.0 ASP.NET_SessionId=aaa;+_ga=1 -",
                "2026-08-01 10:00:05 10.1.2.3 GET /a.aspx - 200 Mozilla/5.0 _ga=1;+ASP.NET_SessionId=bbb -",
                "2026-08-01 10:00:09 10.1.2.3 GET /b.aspx - 200 Mozilla/5.0 ASP.NET_SessionId=aaa -");
            Assert.Equal(new[] { "aaa", "bbb" }, byCookie.Cast<SessionInfo>().Select(si => si.Key.Cookie));
            Assert.Equal(new[] { 2, 1 }, byCookie.Cast<SessionInfo>().Select(si => si.Hits));

            Sessions byReferer = Analyze(s => s.LinkByReferer = true, TestLogs.IISFields,
                Line("10:00:00", "10.1.2.3", "/a.aspx"), Line("10:00:20", "10.9.9.9", "/b.aspx", "-", "200", "https://www.example.com/a.aspx"));
            Assert.Equal(new[] { 2 }, byReferer.Cast<SessionInfo>().Select(si => si.Hits));
        }

        [Fact]
        public void DelayedCookiesJoinCookielessRequestsOnlyWithinTheirTimeout()
        {
            string[] log = { Cookies,
                "2026-08-01 10:00:00 10.1.2.3 GET /a.aspx - 200 Mozilla/5.0 ASP.NET_SessionId=aaa -",
                "2026-08-01 10:00:05 10.1.2.3 GET /logo.gif - 200 Mozilla/5.0 - -",
                "2026-08-01 10:00:30 10.9.9.9 GET /a.aspx - 200 Mozilla/5.0 - -",
                "2026-08-01 10:00:40 10.1.2.3 GET /b.aspx - 200 Mozilla/5.0 - -" };

            Sessions delayed = Analyze(s => s.SessionCookie = "ASP.NET_SessionId=", log);
            Sessions direct = Analyze(s => { s.SessionCookie = "ASP.NET_SessionId="; s.DelayedCookies = false; }, log);

            Assert.Equal(new[] { 2, 1, 1 }, delayed.Cast<SessionInfo>().Select(si => si.Hits));
            Assert.Equal(new[] { 1, 2, 1 }, direct.Cast<SessionInfo>().Select(si => si.Hits));
        }

        /// <summary>
        /// An unbalanced parenthesis sets RegexError, and assigning a valid pattern clears it.
        /// Session one: shop and cart both match the "|"-separated wildcards (2), /order/42 matches
        /// the regex (1), and id=71 matches 7* (1). Session two: /order/x and id=8 match nothing,
        /// so it stays 0,0,0.
        /// </summary>
        [Fact]
        public void FlagsMatchUrlSegmentsRegexAndParameters()
        {
            FlagDefinition segments = new FlagDefinition { Name = "Shop" };
            segments.Url = "/shop*|/cart*";
            FlagDefinition regex = new FlagDefinition { Name = "Order" };
            regex.Url = "regex:^/order/([0-9]+$";
            Assert.True(regex.RegexError);
            regex.Url = "regex:^/order/[0-9]+$";
            Assert.False(regex.RegexError);
            FlagDefinition parameter = new FlagDefinition { Name = "Id", ParameterName = "id", ParameterValue = "7*" };
            Sessions sessions = Analyze(s => { s.FlagDefinitions.Add(segments); s.FlagDefinitions.Add(regex); s.FlagDefinitions.Add(parameter); },
                TestLogs.IISFields,
                Line("10:00:00", "10.1.2.3", "/shop.aspx", "id=71"), Line("10:00:01", "10.1.2.3", "/cart.aspx"), Line("10:00:02", "10.1.2.3", "/order/42"),
                Line("10:00:03", "10.1.2.4", "/order/x"), Line("10:00:04", "10.1.2.4", "/index.aspx", "id=8"));

            Assert.Equal(new[] { 2, 1, 1 }, sessions[0].Flags);
            Assert.Equal(new[] { 0, 0, 0 }, sessions[1].Flags);
        }

        /// <summary>
        /// The first full read supplies the session and line positions. The monitor then re-reads
        /// with the same loop as ReplaySession. /shop2.aspx with status 404 matches both flags, so
        /// its display characters join in definition order as "CM".
        /// </summary>
        [Fact]
        public void MonitorModeMarksRequestsWithDisplayCodes()
        {
            AnalyzerSettings settings = TestLogs.Settings();
            FlagDefinition shop = new FlagDefinition { Name = "Shop", Display = true, DisplayCode = "C" };
            shop.Url = "/shop*";
            FlagDefinition notFound = new FlagDefinition { Name = "Missing", Display = true, Status = "404" };
            settings.FlagDefinitions.Add(shop);
            settings.FlagDefinitions.Add(notFound);
            string file = TestLogs.Write(TestLogs.IISFields, Line("10:00:00", "10.1.2.3", "/shop.aspx"), Line("10:00:01", "10.1.2.3", "/shop2.aspx", "-", "404"));
            LogFileAnalyzer first = TestLogs.Read(new LogFileAnalyzer(settings), file);

            LogFileAnalyzer monitor = new LogFileAnalyzer(settings);
            SessionInfo si = first.GetSessions()[0];
            monitor.OpenMonitor(file, si, first.GetFieldDefPositions(), first.GetDateDefPositions());
            List<string> flags = new List<string>();
            while (!monitor.Eof && monitor.LastPos < si.EndPos)
            {
                monitor.MonitorRead();
                if (monitor.CurrentRequest != null) flags.Add(monitor.CurrentRequest.DisplayFlag);
            }
            monitor.Close();

            Assert.Equal(new[] { "C", "CM" }, flags);
        }

        /// <summary>
        /// Each ID definition gets a collection of value → count. "a%20b" is decoded to "a b" and
        /// counted twice, once with an extra parameter present. The named group id captures 12, and
        /// /product/x adds nothing.
        /// </summary>
        [Fact]
        public void IDDefinitionsCountValuesFromParametersAndRegexGroups()
        {
            FlagDefinition customer = new FlagDefinition { Name = "Customer", ParameterName = "customer" };
            FlagDefinition product = new FlagDefinition { Name = "Product" };
            product.Url = "regex:^/product/(?<id>[0-9]+)$";
            Sessions sessions = Analyze(s => { s.IDDefinitions.Add(customer); s.IDDefinitions.Add(product); }, TestLogs.IISFields,
                Line("10:00:00", "10.1.2.3", "/index.aspx", "customer=a%20b"), Line("10:00:01", "10.1.2.3", "/index.aspx", "customer=a%20b&x=1"),
                Line("10:00:02", "10.1.2.3", "/product/12"), Line("10:00:03", "10.1.2.3", "/product/x"));

            NameObjectCollection[] ids = sessions[0].IDs;
            Assert.Equal(new[] { "a b" }, ids[0].AllKeys);
            Assert.Equal(2, ids[0]["a b"]);
            Assert.Equal(new[] { "12" }, ids[1].AllKeys);
        }

        [Fact]
        public void PreFilterDropsMatchingRequests()
        {
            Sessions sessions = Analyze(s => { s.PreFilter = true; s.PreFilterIP = new[] { "10.9.*" }; s.PreFilterMethod = new[] { "HEAD" }; }, TestLogs.IISFields,
                Line("10:00:00", "10.9.0.1", "/a.aspx"), Line("10:00:01", "10.1.2.3", "/a.aspx"), Line("10:00:02", "10.1.2.3", "/b.aspx").Replace(" GET ", " HEAD "));

            Assert.Single(sessions);
            Assert.Equal(1, sessions[0].Hits);
        }

        /// <summary>
        /// The times run 10:00:10, 10:00:07, 10:00:00, then an unparsable line. Strict mode reports
        /// 2 errors, one of them a time error, and keeps two of the three requests. With fixing,
        /// only the broken line is an error, all 3 requests count, and EndTime stays at the latest
        /// time, 10:00:10.
        /// </summary>
        [Fact]
        public void OutOfOrderLinesAreErrorsUnlessFixed()
        {
            string[] log = { TestLogs.IISFields, Line("10:00:10", "10.1.2.3", "/a.aspx"), Line("10:00:07", "10.1.2.3", "/b.aspx"), Line("10:00:00", "10.1.2.3", "/c.aspx"), "broken line" };

            LogFileAnalyzer strict = Open(TestLogs.Settings(), a => { }, log);
            AnalyzerSettings fixing = TestLogs.Settings();
            fixing.FixOutOfOrder = true;
            LogFileAnalyzer fixedOrder = Open(fixing, a => { }, log);

            Assert.Equal(new[] { 2, 1 }, new[] { strict.Errors, strict.ErrorsTime });
            Assert.Equal(2, strict.GetSessions()[0].Hits);
            Assert.Equal(new[] { 1, 0 }, new[] { fixedOrder.Errors, fixedOrder.ErrorsTime });
            Assert.Equal(3, fixedOrder.GetSessions()[0].Hits);
            Assert.Equal(new DateTime(2026, 8, 1, 10, 0, 10), fixedOrder.GetSessions()[0].EndTime);
        }

        /// <summary>
        /// The joined request reads /index.aspx, so the trailing "_" and leading "++" are dropped
        /// when the lines are joined. Each line adds its length plus 2 bytes of line break. The
        /// joined request keeps the first physical line's offset, and the next request starts after
        /// both lines.
        /// </summary>
        [Fact]
        public void ContinuationLinesJoinThePreviousLine()
        {
            string first = "2026-08-01 10:00:00 10.1.2.3 GET /ind_", continued = "++ex.aspx - 200 1000 15 Mozilla/5.0 -";
            LogFileAnalyzer analyzer = Open(TestLogs.Settings(), a => { }, TestLogs.IISFields, first, continued, Line("10:00:01", "10.1.2.3", "/b.aspx"));

            SessionInfo si = analyzer.GetSessions()[0];
            Assert.Equal(0, analyzer.Errors);
            Assert.Equal("/index.aspx", si.EntryScript);
            Assert.Equal(2, si.Pages);
            long start = TestLogs.IISFields.Length + 2;
            Assert.Equal(new[] { start, start + first.Length + 2 + continued.Length + 2 }, si.Positions);
        }

        /// <summary>
        /// The two requests fall 30 s apart but on different days. Only the 2026-08-02 one is kept,
        /// and the skipped line is not counted as an error.
        /// </summary>
        [Fact]
        public void FilterDateKeepsOnlyThatDay()
        {
            LogFileAnalyzer analyzer = Open(TestLogs.Settings(), a => { a.FilterDateEnabled = true; a.FilterDate = new DateTime(2026, 8, 2); }, TestLogs.IISFields,
                Line("23:59:00", "10.1.2.3", "/a.aspx"), Line("23:59:30", "10.1.2.3", "/b.aspx").Replace("2026-08-01", "2026-08-02"));

            Assert.Single(analyzer.GetSessions());
            Assert.Equal("/b.aspx", analyzer.GetSessions()[0].EntryScript);
            Assert.Equal(0, analyzer.Errors);
        }

        static readonly string[] PageFlow = { TestLogs.IISFields,
            Line("10:00:00", "10.0.0.5", "/p.aspx", "-", "200", "http://www.example.com/"),
            Line("10:00:30", "10.0.0.5", "/q.aspx"), Line("10:00:40", "10.0.0.5", "/q.aspx"), Line("10:00:41", "10.0.0.5", "/logo.gif"),
            Line("11:00:00", "10.0.0.3", "/q.aspx", "-", "200", "http://localhost/start"), Line("11:00:20", "10.0.0.3", "/p.aspx"),
            Line("11:30:00", "10.0.0.4", "/r.aspx") };

        /// <summary>
        /// p: 2 visits, the entry and the external entry of session one, a successor q, and the
        /// exit of session two. q: 3 visits, entry of session two, one stay for q→q, and the exit
        /// of session one, since logo.gif is not a page. The localhost referer is not listed as a
        /// host. Hour 10 has 4 hits and 3 pages, hour 11 has 3 of each. Enabling streams too must
        /// not change these counts.
        /// </summary>
        [Fact]
        public void WebStatisticsCountPagesRefererHostsAndHours()
        {
            LogFileAnalyzer analyzer = Open(TestLogs.Settings(), a => a.WebStatistics = true, PageFlow);

            PageInfo p = (PageInfo)analyzer.GetPages()["/p.aspx"];
            PageInfo q = (PageInfo)analyzer.GetPages()["/q.aspx"];
            Assert.Equal(new[] { 2, 1, 1, 1, 1, 1 }, new[] { p.TotalCount, p.EntryCount, p.NewEntryCount, p.ExternalEntryCount, p.SuccessorCount, p.Exits });
            Assert.Equal(new[] { 3, 1, 0, 1, 1, 1 }, new[] { q.TotalCount, q.EntryCount, q.NewEntryCount, q.StayCount, q.SuccessorCount, q.Exits });
            Assert.Equal(new[] { "www.example.com" }, analyzer.GetReferer().AllKeys);
            Assert.Equal(1, ((SuccessorInfo)analyzer.GetReferer()["www.example.com"]).Count);
            CounterSet[] hours = analyzer.GetHours();
            Assert.Equal(new[] { 4, 3 }, new[] { hours[10].TotalHits, hours[10].TotalPages });
            Assert.Equal(new[] { 3, 3 }, new[] { hours[11].TotalHits, hours[11].TotalPages });

            LogFileAnalyzer both = Open(TestLogs.Settings(), a => { a.WebStatistics = true; a.AnalyzeStreams = true; }, PageFlow);
            Assert.Equal(analyzer.GetPages().AllKeys, both.GetPages().AllKeys);
            q = (PageInfo)both.GetPages()["/q.aspx"];
            Assert.Equal(new[] { 3, 1, 0, 1, 1, 1 }, new[] { q.TotalCount, q.EntryCount, q.NewEntryCount, q.StayCount, q.SuccessorCount, q.Exits });
        }

        [Fact]
        public void AnalyzeStreamsRecordsSuccessorsWithTheirTime()
        {
            LogFileAnalyzer analyzer = Open(TestLogs.Settings(), a => a.AnalyzeStreams = true, PageFlow);

            PageInfo p = (PageInfo)analyzer.GetPages()["/p.aspx"];
            PageInfo q = (PageInfo)analyzer.GetPages()["/q.aspx"];
            SuccessorInfo pq = (SuccessorInfo)p.Successors["/q.aspx"];
            Assert.Equal(1, pq.Count);
            Assert.Equal(new[] { 30.0, 1 }, new[] { pq.TimeAverage, pq.TimeCount });
            Assert.Equal(new[] { "/p.aspx" }, q.Successors.AllKeys);
            Assert.Equal(new[] { "/q.aspx" }, p.Predecessors.AllKeys);
            Assert.Equal(new[] { "www.example.com" }, p.ExternalReferers.AllKeys);
            Assert.Equal(15.0, q.TimeAverage);
        }
    }
}
