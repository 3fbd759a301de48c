using System;
using System.IO;
using LogViewLib;

namespace LogViewPro.Tests
{
    /// <summary>
    /// Small log files written for the tests, with the CRLF line ends that the IIS format counts.
    /// </summary>
    static class TestLogs
    {
        public const string IISFields = "#Fields: date time c-ip cs-method cs-uri-stem cs-uri-query sc-status sc-bytes time-taken cs(User-Agent) cs(Referer)";

        /// <summary>
        /// Two sessions: 10.1.2.3 with two pages and an image, 192.168.7.9 with one page.
        /// </summary>
        public static readonly string[] IISLog = {
            "#Software: Microsoft Internet Information Services 10.0",
            "#Date: 2026-08-01 10:00:00",
            IISFields,
            "2026-08-01 10:00:00 10.1.2.3 GET /index.aspx - 200 1000 15 Mozilla/5.0 -",
            "2026-08-01 10:00:01 10.1.2.3 GET /logo.gif - 200 500 5 Mozilla/5.0 http://localhost/index.aspx",
            "2026-08-01 10:01:00 192.168.7.9 GET /index.aspx - 200 1000 15 Mozilla/5.0 -",
            "2026-08-01 10:01:30 10.1.2.3 GET /shop.aspx id=7 200 800 20 Mozilla/5.0 http://localhost/index.aspx",
        };

        public static string Write(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
            return path;
        }

        public static AnalyzerSettings Settings()
        {
            AnalyzerSettings settings = new AnalyzerSettings();
            settings.SetDefaultValues();
            return settings;
        }

        public static Sessions Analyze(AnalyzerSettings settings, params string[] lines)
        {
            return Read(new LogFileAnalyzer(settings), Write(lines)).GetSessions();
        }

        /// <summary>
        /// Reads a whole log file, as a caller of the library does.
        /// </summary>
        public static LogFileAnalyzer Read(LogFileAnalyzer analyzer, string filename)
        {
            analyzer.Open(filename);
            while (!analyzer.Eof) analyzer.Read();
            analyzer.Close();
            return analyzer;
        }
    }
}
