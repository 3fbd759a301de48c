/*
 * Checks the library's analysis, merging and matching code directly, without the main window. Most
 * tests build inputs in memory or write small logs through TestLogs, call one library entry point,
 * and compare its results with hand-traced values. The merger tests share the Merge helper, which
 * runs a LogfileMerger to completion on temporary files. Filter tests build sessions with the
 * Session helper, so only the fields a filter reads need setting. The DNS test changes a static
 * cache and puts it back, so later tests in the same process see it unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LogViewLib;
using Xunit;

namespace LogViewPro.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void CounterTotalsFlagsIDsAndDistinctIPs()
        {
            AnalyzerSettings settings = TestLogs.Settings();
            FlagDefinition shop = new FlagDefinition { Name = "Shop", ComputeHitTotal = true };
            shop.Url = "/shop*";
            FlagDefinition home = new FlagDefinition { Name = "Home" };
            home.Url = "/index*";
            settings.FlagDefinitions.Add(shop);
            settings.FlagDefinitions.Add(home);
            settings.IDDefinitions.Add(new FlagDefinition { Name = "Customer", ParameterName = "customer", ComputeSessionTotal = true });
            Sessions sessions = TestLogs.Analyze(settings, TestLogs.IISFields,
                "2026-08-01 10:00:00 10.1.2.3 GET /shop.aspx customer=x 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 10:00:01 10.1.2.3 GET /shop.aspx customer=x 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 10:00:02 10.1.2.3 GET /shop.aspx customer=x 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 11:00:00 10.1.2.3 GET /shop.aspx customer=y 200 1000 15 Mozilla/5.0 -",
                "2026-08-01 11:00:05 10.1.2.4 GET /index.aspx customer=y 200 1000 15 Mozilla/5.0 -");

            Counter all = new Counter(settings);
            all.Count(sessions, true);
            // Only the third session is made active; the second Counter passes false and, as
            // asserted, counts only active sessions: one session, one hit, one address.
            sessions[2].Active = true;
            Counter active = new Counter(settings);
            active.Count(sessions, false);

            Assert.Equal(new[] { 3, 5, 5, 3, 2 }, new[] { all.Totals.TotalSessions, all.Totals.TotalHits, all.Totals.TotalPages, all.Totals.TotalPageSessions, all.IPs });
            CounterSet[] flags = all.FlagCounters.Cast<CounterSet>().ToArray();
            Assert.Equal(new[] { 4, 2, 0, 0 }, new[] { flags[0].TotalHits, flags[0].TotalSessions, flags[1].TotalHits, flags[1].TotalSessions });
            Assert.Equal(new[] { "x", "y" }, all.GetSortedIDCounters(0, CounterSort.Hits).Cast<CounterSet>().Select(c => c.Value));
            Assert.Equal(new[] { "y", "x" }, all.GetSortedIDCounters(0, CounterSort.Sessions).Cast<CounterSet>().Select(c => c.Value));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { active.Totals.TotalSessions, active.Totals.TotalHits, active.IPs });
        }

        /// <summary>
        /// Writes each log to its own temporary file, runs the merger into a fresh target on the
        /// calling thread, and returns the Finished message while handing back every line written.
        /// </summary>
        static string Merge(ShrinkDefinition shrink, bool advanced, out string[] merged, params string[][] logs)
        {
            string target = Path.GetTempFileName();
            LogfileMerger merger = new LogfileMerger(logs.Select(log => TestLogs.Write(log)).ToList(), target, shrink, advanced);
            string message = null;
            merger.Finished += (sender, e) => message = e.Message;
            merger.Run();
            merged = File.ReadAllLines(target);
            return message;
        }

        /// <summary>
        /// The first log has date and sc-bytes and the second has time-taken instead, so only time,
        /// c-ip and cs-uri-stem are shared and kept. The four rows come out ordered by time across
        /// both files, 10:00:00 to 10:00:30, and the fractional seconds survive.
        /// </summary>
        [Fact]
        public void MergerWritesTheCommonColumnsInTimeOrder()
        {
            string message = Merge(null, false, out string[] merged,
                new[] { "#Date: 2026-08-01 00:00:00", "#Fields: date time c-ip cs-uri-stem sc-bytes", "2026-08-01 10:00:00 10.1.2.3 /a.aspx 100", "2026-08-01 10:00:20 10.1.2.3 /c.aspx 300" },
                new[] { "#Date: 2026-08-01 00:00:00", "#Fields: time c-ip cs-uri-stem time-taken", "10:00:10 10.1.2.4 /b.aspx 15", "10:00:30.500 10.1.2.4 /d.aspx 15" });

            Assert.Equal("Merging complete. 4 lines written, 0 errors.", message);
            Assert.Equal(new[] { "#Date: 2026-08-01 00:00:00", "#Fields: time c-ip cs-uri-stem",
                "10:00:00 10.1.2.3 /a.aspx", "10:00:10 10.1.2.4 /b.aspx", "10:00:20 10.1.2.3 /c.aspx", "10:00:30.500 10.1.2.4 /d.aspx" }, merged.Skip(2));
        }

        /// <summary>
        /// With the default shrink values, sc-bytes is dropped from the header and rows. The
        /// other=1 cookie is removed, while ASP.NET_SessionId and _ga are kept. The *.gif exclude
        /// removes the logo request completely.
        /// </summary>
        [Fact]
        public void MergerShrinksColumnsCookiesAndExcludedUris()
        {
            ShrinkDefinition shrink = new ShrinkDefinition();
            shrink.SetDefaultValues();
            shrink.ExcludeUris = true;
            shrink.Excludes = new[] { "*.gif" };

            Merge(shrink, false, out string[] merged, new[] { "#Fields: date time c-ip cs-uri-stem sc-bytes cs(Cookie)",
                "2026-08-01 10:00:00 10.1.2.3 /a.aspx 100 ASP.NET_SessionId=abc;+other=1;+_ga=GA1.2.3.4",
                "2026-08-01 10:00:01 10.1.2.3 /logo.gif 100 other=1" });

            Assert.Equal(new[] { "#Fields: date time c-ip cs-uri-stem cs(Cookie)", "2026-08-01 10:00:00 10.1.2.3 /a.aspx ASP.NET_SessionId=abc;+_ga=GA1.2.3.4" }, merged.Skip(3));
        }

        /// <summary>
        /// The BeginRequest-UTC value takes two tokens, a date and a time, and is dropped along
        /// with its header name. A "?" query becomes "-", and the quoted user agent loses its
        /// quotes and has its space written as "+".
        /// </summary>
        [Fact]
        public void MergerReadsTheAdvancedForm()
        {
            Merge(null, true, out string[] merged, new[] { "#Fields: date time BeginRequest-UTC c-ip cs-uri-query cs(User-Agent)",
                "2026-08-01 10:00:00 2026-08-01 08:00:00 10.1.2.3 ? \"Mozilla/5.0 (X11)\"" });

            Assert.Equal(new[] { "#Fields: date time c-ip cs-uri-query cs(User-Agent)", "2026-08-01 10:00:00 10.1.2.3 - Mozilla/5.0+(X11)" }, merged.Skip(3));
        }

        /// <summary>
        /// A random name under the temp folder is used as an input that does not exist; the merger
        /// reports through both Finished and ErrorMessage rather than throwing out of Run.
        /// </summary>
        [Fact]
        public void MergerReportsAnUnreadableFile()
        {
            LogfileMerger merger = new LogfileMerger(new List<string> { Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) }, Path.GetTempFileName(), null, false);
            string message = null;
            merger.Finished += (sender, e) => message = e.Message;
            merger.Run();

            Assert.StartsWith("An error occured: ", message);
            Assert.NotNull(merger.ErrorMessage);
        }

        [Fact]
        public void NetworkFinderJoinsAdjacentBlocks()
        {
            List<NetworkFinderRange> ranges = NetworkFinder.FindNetworks(new[] { "10.0.3.1", "10.0.0.1", "10.0.1.5", "10.0.0.2" }.Select(AddrConv.StringToUInt).ToList());

            Assert.Equal(new[] { "10.0.0.0/512/3", "10.0.3.0/256/1" }, ranges.Select(r => AddrConv.UIntToString(r.IPFrom) + "/" + r.Size + "/" + r.Count));
        }

        /// <summary>
        /// Key sorts ascending; the count sorts put the highest first. TotalCount 3,2,1 gives bca,
        /// EntryCount 3,2,1 gives bac, and NewEntryCount 3,2,1 gives acb. Only b has a StayCount,
        /// and under ExitCount it sorts last.
        /// </summary>
        [Fact]
        public void PageComparerSortsByKeyAscendingAndCountsDescending()
        {
            PageInfo a = new PageInfo("a") { TotalCount = 1, EntryCount = 2, NewEntryCount = 3 };
            PageInfo b = new PageInfo("b") { TotalCount = 3, EntryCount = 3, NewEntryCount = 1, StayCount = 3 };
            PageInfo c = new PageInfo("c") { TotalCount = 2, EntryCount = 1, NewEntryCount = 2 };
            Func<PageSort, string> sorted = sort =>
            {
                ArrayList pages = new ArrayList { b, c, a };
                pages.Sort(new PageComparer(sort));
                return string.Concat(pages.Cast<PageInfo>().Select(p => p.Key));
            };

            Assert.Equal(new[] { "abc", "bca", "bac", "acb", "cab" }, new[] { PageSort.Key, PageSort.TotalCount, PageSort.EntryCount, PageSort.NewEntryCount, PageSort.ExitCount }.Select(sorted));
        }

        /// <summary>
        /// The second argument is the lookup's time limit. The private static cache is reached by
        /// reflection to show that a resolved name is stored. Once the entry is overwritten, a new
        /// resolver returns the stored value without a fresh lookup. The entry is removed at the
        /// end because the cache is shared by every resolver in the process.
        /// </summary>
        [Fact]
        public void DnsResolverNamesAnAddressAndCachesIt()
        {
            Assert.Equal("localhost", new DnsResolver().Resolve("127.0.0.1", 10000));
            Dictionary<string, string> cache = (Dictionary<string, string>)typeof(DnsResolver).GetField("dnsCache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal("localhost", cache["127.0.0.1"]);
            cache["127.0.0.1"] = "cached.example";
            Assert.Equal("cached.example", new DnsResolver().Resolve("127.0.0.1", 10000));
            cache.Remove("127.0.0.1");
        }

        [Fact]
        public void ConversionsOfAddressesTimesAndCountries()
        {
            uint address = AddrConv.StringToUInt("10.1.2.3");
            Assert.Equal(0x0A010203u, address);
            Assert.Equal("10.1.2.3", AddrConv.UIntToString(address));
            Assert.True(AddrConv.IsNumeric("10.1.2.3"));
            Assert.False(AddrConv.IsNumeric("host.example.com"));
            Assert.Equal(new DateTime(2026, 8, 1, 10, 11, 12), DateTimeFunctions.ParseIISTime("2026-08-01", "10:11:12"));
            Assert.Equal(new DateTime(2026, 8, 1, 10, 11, 12, 345), DateTimeFunctions.ParseIISTime("2026-08-01", "10:11:12.345"));
            // The +0200 offset is not applied; the result keeps the clock time as written.
            Assert.Equal(new DateTime(2026, 12, 1, 10, 11, 12), DateTimeFunctions.ParseApacheTime("01/Dec/2026:10:11:12 +0200"));
            // Assert.Throws needs the exact type, so a date without a time must raise a plain
            // Exception.
            Assert.Throws<Exception>(() => DateTimeFunctions.ParseApacheTime("01/Dec/2026"));
            Assert.Equal("Germany", CountryNames.GetName("DE"));
            Assert.Equal("Private", CountryNames.GetName("ZZ"));
            // Country codes are case sensitive: lowercase "de" is not found.
            Assert.Equal("(unknown)", CountryNames.GetName("de"));
        }

        [Fact]
        public void PatternsWithWildcardsAlternativesConjunctionsAndNegation()
        {
            Assert.True(StringFunctions.Matches("/Shop/Cart.aspx", "/shop*"));
            Assert.True(StringFunctions.Matches("/images/logo.GIF", "*.gif"));
            Assert.True(StringFunctions.Matches("Mozilla (bingbot)", "*BingBot*"));
            Assert.False(StringFunctions.Matches("/shop", "/shop/*"));
            Assert.False(StringFunctions.Matches("/a.aspx", "/b.aspx"));
            // MatchesExt2 adds "|" for alternatives, "&" for parts that must all hold, and a
            // leading "!" that negates a part.
            Assert.True(StringFunctions.MatchesExt2("Chrome 120", "*Firefox*|*Chrome*"));
            Assert.False(StringFunctions.MatchesExt2("Mozilla bot", "Mozilla*&!*bot*"));
            Assert.True(StringFunctions.MatchesExt2("Mozilla 5", "Mozilla*&!*bot*"));
            Assert.False(StringFunctions.MatchesExt2("Opera", "*Firefox*|*Chrome*"));
        }

        /// <summary>
        /// Pages is set equal to hits. Flags, IDs and Paths are empty arrays so that matching has
        /// something to walk. The cookie goes into the session key, and null means no session
        /// cookie.
        /// </summary>
        static SessionInfo Session(string ip, int hits, string agent = "Mozilla/5.0", string cookie = null)
        {
            return new SessionInfo { IPAddress = AddrConv.StringToUInt(ip), Hits = hits, Pages = hits, UserAgent = agent, Referer = "http://www.example.com/", EntryScript = "/index.aspx",
                Key = new SessionKey(ip, agent, cookie), Flags = new int[0], IDs = new NameObjectCollection[0], Paths = new int[0],
                StartTime = new DateTime(2026, 8, 1, 10, 0, 0), EndTime = new DateTime(2026, 8, 1, 10, 0, 0) };
        }

        [Fact]
        public void FilterMatchesRangesRefererEntryScriptAndCookie()
        {
            FilterDefinition filter = new FilterDefinition(0, 0, 0);
            filter.IPAddressFrom = AddrConv.StringToUInt("10.1.2.0");
            filter.IPAddressTo = AddrConv.StringToUInt("10.1.2.255");
            // Only a lower bound of two hits; Undefined leaves the upper end open.
            filter.Hits = new Range(2, FilterDefinition.Undefined);
            filter.Referer = "*example*";
            filter.EntryScript = "/index*";
            // "-" here accepts only sessions without a session cookie, so the "abc" session below
            // is rejected.
            filter.SessionCookie = "-";

            Assert.True(filter.Matches(Session("10.1.2.3", 2), null, null));
            Assert.False(filter.Matches(Session("10.1.3.3", 2), null, null));
            Assert.False(filter.Matches(Session("10.1.2.3", 1), null, null));
            Assert.False(filter.Matches(Session("10.1.2.3", 2, cookie: "abc"), null, null));
            SessionInfo direct = Session("10.1.2.3", 2);
            direct.Referer = null;
            // A missing referer fails the "*example*" pattern rather than passing it.
            Assert.False(filter.Matches(direct, null, null));
            SessionInfo other = Session("10.1.2.3", 2);
            other.EntryScript = "/shop.aspx";
            Assert.False(filter.Matches(other, null, null));
        }

        [Fact]
        public void FilterExcludesOrRequiresBotsAndNetworks()
        {
            string[] bots = { "*bot*" };
            Network[] networks = { new Network("Office", new[] { new NetworkRange(AddrConv.StringToUInt("10.1.0.0"), AddrConv.StringToUInt("10.1.255.255")) }) };
            FilterDefinition noBots = new FilterDefinition(0, 0, 0) { ExcludeBots = true };
            FilterDefinition onlyBots = new FilterDefinition(0, 0, 0) { IncludeBots = true };
            FilterDefinition office = new FilterDefinition(0, 0, 0) { IncludeNetworks = true, Networks = new[] { 0 } };
            FilterDefinition outside = new FilterDefinition(0, 0, 0) { ExcludeNetworks = true, Networks = new[] { 0 } };
            SessionInfo bot = Session("10.1.2.3", 1, "Googlebot/2.1");
            SessionInfo visitor = Session("192.168.1.1", 1);

            Assert.Equal(new[] { false, true, true, false }, new[] { noBots.Matches(bot, bots, networks), noBots.Matches(visitor, bots, networks), onlyBots.Matches(bot, bots, networks), onlyBots.Matches(visitor, bots, networks) });
            Assert.Equal(new[] { true, false, false, true }, new[] { office.Matches(bot, bots, networks), office.Matches(visitor, bots, networks), outside.Matches(bot, bots, networks), outside.Matches(visitor, bots, networks) });
        }

        [Fact]
        public void CombinationNeedsAnIncludeFilterAndNoExcludeFilter()
        {
            FilterDefinition many = new FilterDefinition(0, 0, 0) { Hits = new Range(3, FilterDefinition.Undefined) };
            FilterDefinition office = new FilterDefinition(0, 0, 0) { IPAddressFrom = AddrConv.StringToUInt("10.0.0.0"), IPAddressTo = AddrConv.StringToUInt("10.255.255.255") };
            // A combination matches when an include filter matches and no exclude filter does. The
            // last assertion shows that an empty include list does not reject anything.
            FilterDefinition combination = new FilterDefinition { Combination = true, IncludeFilters = new List<FilterDefinition> { many }, ExcludeFilters = new List<FilterDefinition> { office } };
            FilterDefinition excludeOnly = new FilterDefinition { Combination = true, IncludeFilters = new List<FilterDefinition>(), ExcludeFilters = new List<FilterDefinition> { office } };

            Assert.True(combination.Matches(Session("192.168.1.1", 5), null, null));
            Assert.False(combination.Matches(Session("10.1.1.1", 5), null, null));
            Assert.False(combination.Matches(Session("192.168.1.1", 1), null, null));
            Assert.True(excludeOnly.Matches(Session("192.168.1.1", 1), null, null));
        }

        [Fact]
        public void AdjustImageListStretchesOnlyAbove125Percent()
        {
            ImageList normal = new ImageList { ImageSize = new Size(16, 16) };
            normal.Images.Add(new Bitmap(16, 16));
            ImageList large = new ImageList { ImageSize = new Size(16, 16) };
            large.Images.Add(new Bitmap(16, 16));

            // At 1.25 the images keep 16 by 16. At 1.5 both the list's size and its stored image
            // become 28 by 28.
            HighDpiHelper.AdjustImageList(normal, 1.25f);
            HighDpiHelper.AdjustImageList(large, 1.5f);

            Assert.Equal(new Size(16, 16), normal.ImageSize);
            Assert.Equal(new Size(28, 28), large.ImageSize);
            Assert.Equal(new Size(28, 28), large.Images[0].Size);
        }

        [Fact]
        public void RegKeyRefusesAMalformedKey()
        {
            Assert.False(new RegData().SetRegKey("0000-0000-0000-0000"));
        }
    }
}
