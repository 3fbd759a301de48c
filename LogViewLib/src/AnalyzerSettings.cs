using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace LogViewLib
{
    /// <summary>
    /// Log Format: W3 Standard IIS 4/5/6 Common Log File Format
    /// </summary>
    public enum LogFileFormat { IIS, LogFile, None, CSV, Database, Apache, IIS7, AWStats, Custom, W3C, IISAdvanced };

    /// <summary>
    /// Time Frame: Daily, Weekly or Monthly Log Files
    /// </summary>
    public enum TimePeriod { Daily, Weekly, Monthly, Yearly };

    /// <summary>
    /// Settings for an analysis set
    /// </summary>
    [Serializable()]
    public class AnalyzerSettings
    {
        /// <summary>
        /// Analysis set name
        /// </summary>
        public string Name;

        /// <summary>
        /// Log files location. For IIS 4, 5, 6 and W3C this is a pointer to the W3SVC2 directory or a specific log file to analyze.
        /// </summary>
        public string Path;

        /// <summary>
        /// Format of log files
        /// </summary>
        public LogFileFormat Format = LogFileFormat.IIS;

        /// <summary>
        /// Host name used as default host name when it not present in log file record
        /// </summary>
        public string Host;

        /// <summary>
        /// If true session are calculated per host name otherwise session are calculated per IP regardless of the host name
        /// </summary>
        public bool Https;

        /// <summary>
        /// Session timeout in minutes
        /// </summary>
        public int SessionTimeout;

        /// <summary>
        /// List of file extensions for html pages
        /// </summary>
        public string[] ScriptEndings;

        /// <summary>
        /// List of file extensions for async calls
        /// </summary>
        public string[] AsyncEndings;

        /// <summary>
        /// For a script ending (usually aspx, asp or htm) allow no extension ex, .aspx denotes a page to be a html page but request for /myfirstpage will also be included add a special script ending containing just one dot (".") for this to work
        /// </summary>
        public bool ScriptNoExtension;


        /// <summary>
        /// Scriptendings, uri including
        /// </summary>
        public string[] ScriptIncludes;

        /// <summary>
        /// Scriptendings, uri exceptions
        /// </summary>
        public string[] ScriptExceptions;

        /// <summary>
        /// Ajax requests, uri including
        /// </summary>
        public string[] AsyncIncludes;

        /// <summary>
        /// Ajax requests, uri exceptions
        /// </summary>
        public string[] AsyncExceptions;


        public string SessionCookie;

        /// <summary>
        /// Session Cookie name
        /// </summary>
        public string SessionField;

        /// <summary>
        /// Ignore the session cookie if the cookie requests comes from a google robot
        /// </summary>
        public bool GACookie = false;

        /// <summary>
        /// Client IP from request header
        /// </summary>
        public string IPField;

        /// <summary>
        /// Session comes from a parameter in the query string instead of cookie
        /// </summary>
        public bool CookielessSessions;

        /// <summary>
        /// All Flag counters
        /// </summary>
        public FlagDefinitionList FlagDefinitions;

        /// <summary>
        /// All ID counters
        /// </summary>
        public FlagDefinitionList IDDefinitions;

        /// <summary>
        /// Mappings for request uri
        /// </summary>
        public PathDefinitionList PathDefinitions;


        /// <summary>
        /// Last analysis position is saved
        /// </summary>
        public bool SavePositions;

        /// <summary>
        /// Detailed stats are available
        /// </summary>
        public bool DetailedStats;

        /// <summary>
        /// Try to compute time taken and bandwidth, only if the log format has time taken field
        /// </summary>
        public bool TimeTakenStats = false;

        /// <summary>
        /// Link sessions by referer chains
        /// </summary>
        public bool LinkByReferer = false;


        /// <summary>
        /// Show referer per item detail
        /// </summary>
        public bool DisplayReferer;

        /// <summary>
        /// Cookie received with pages are not registered until next page
        /// </summary>
        public bool DelayedCookies;

        /// <summary>
        /// Maximum number of seconds to wait for delayed cookies until next page
        /// </summary>
        public int DelayedCookieTimeout;

        /// <summary>
        /// Don't count multiple cookie requests for same IP address. Relevant only for log formats with IP.
        /// </summary>
        public bool IgnoreMultipleCookies = false;

        /// <summary>
        /// Ignore session cookie if a persistent log cookie is already present
        /// </summary>
        public bool PersistentCookies;

        /// <summary>
        /// Database file name
        /// </summary>
        public string DatabaseFile;

        /// <summary>
        /// Daily, Weekly or Monthly time frame
        /// </summary>
        public TimePeriod LogTimePeriod = TimePeriod.Daily;

        /// <summary>
        /// Time in log file is local time (not including UTC offset)
        /// </summary>
        public bool RolloverLocalTime = false;

        /// <summary>
        /// Prefilter enabled
        /// </summary>
        public bool PreFilter = false;

        /// <summary>
        /// IP addresses to pre-filter from logs
        /// </summary>
        public string[] PreFilterIP = null;

        /// <summary>
        /// UserAgent strings to pre-filter from logs
        /// </summary>
        public string[] PreFilterUserAgent = null;

        /// <summary>
        /// HTTP methods to pre-filter from logs
        /// </summary>
        public string[] PreFilterMethod = null;

        /// <summary>
        /// Fix entries that are out of time order by moving them up in the list
        /// </summary>
        public bool FixOutOfOrder = false;

        /// <summary>
        /// Prefilter host strings
        /// </summary>
        public string[] PreFilterHost = null;

        /// <summary>
        /// Default values
        /// </summary>
        public void SetDefaultValues()
        {
            // Fields not assigned here keep their initializer values or the type defaults, for
            // example SessionTimeout and DelayedCookieTimeout stay at 0 until set, and
            // PreFilterHost stays null.
            Format = LogFileFormat.IIS;
            Name = "(new)";
            Host = "localhost";
            // With true, sessions are split per host name as well as per IP.
            Https = true;
            // Minutes.
            SessionTimeout = 15;
            ScriptNoExtension = true;
            // Comparisons against these include the leading dot.
            ScriptEndings = new string[] { ".aspx", ".asp", ".htm", ".html", ".php" };
            AsyncEndings = new string[] { ".asmx", ".asbx", ".ashx" };
            // SessionCookie has no doc comment of its own; the value here is a cookie name prefix
            // ending in "=".
            SessionCookie = "_ga=";
            GACookie = false;
            // Fresh empty lists, so Counter sees zero flag and ID definitions until some are
            // added.
            FlagDefinitions = new FlagDefinitionList();
            IDDefinitions = new FlagDefinitionList();
            PathDefinitions = new PathDefinitionList();
            SavePositions = true;
            // The second assignment wins, so defaults leave DetailedStats false.
            DetailedStats = true;
            DetailedStats = false;

            LogTimePeriod = TimePeriod.Daily;

            DelayedCookies = true;

            DisplayReferer = true;

            PreFilter = false;
            // Null rather than empty arrays; code reading these pre-filter lists has to allow for
            // null.
            PreFilterIP = null;
            PreFilterMethod = null;
            PreFilterUserAgent = null;

            PersistentCookies = true;
        }
    }
}
