/*
 * Reads web server log files line by line and groups their requests into visitor sessions,
 * optionally gathering page-flow and hourly statistics. Open prepares the reader, and each Read
 * call hands the previously buffered line to a format-specific parser: header-driven W3C/IIS
 * columns or Apache columns. The parser builds a RequestInfo and passes it to AnalyzeRequest.
 * AnalyzeRequest matches the request to an active session by IP address, user agent and cookie,
 * starts a new session after a timeout, and updates counters, flags, IDs, path checkpoints and
 * page statistics. Sessions and statistics carry over between files unless Open is called with
 * firstFile true. A monitor mode replays one recorded session by seeking to its saved line
 * positions and to the headers in force at each of them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace LogViewLib {
	/// <summary>
	/// Splits web server log files into visitor sessions and collects statistics.
	/// </summary>
  public class LogFileAnalyzer {

    const int BUFFERSIZE = 8196;
    const int DisplayFlagLength = 1;
    /// <summary>
    /// Used when the configured delayed cookie timeout is zero or negative.
    /// </summary>
    static TimeSpan DefaultDelayedCookiesTimeout = new TimeSpan(0, 0, 15);
    /// <summary>
    /// line holds the last line read, kept back until the next read shows whether a "++"
    /// continuation must be joined to it; newline is the line just read.
    /// </summary>
    string line;
    string newline;
    /// <summary>
    /// linepos is the start position of the held line and newlinepos is where the next line starts;
    /// -1 means no line is held.
    /// </summary>
    long linepos;
    long newlinepos;
    /// <summary>
    /// Start position of the line most recently passed to a parser, exposed as LastPos; it is set
    /// for header lines and rejected lines as well.
    /// </summary>
    long lastpos;
    string filename;
    /// <summary>
    /// Running reader position, advanced by each line's character count plus the separator length,
    /// so it equals a byte offset only while every character occupies one byte.
    /// </summary>
    long pos;
    bool eof;
    /// <summary>
    /// Positions of the #Fields and #Date headers currently in force; each new session copies them
    /// so monitor mode can replay them.
    /// </summary>
    long fielddefpos;
    long datedefpos;
    FileStream stream;
    StreamReader reader;
    /// <summary>
    /// Every header position seen in the current file, in file order, returned by
    /// GetFieldDefPositions and GetDateDefPositions.
    /// </summary>
    ArrayList fielddefpositions;
    ArrayList datedefpositions;
    /// <summary>
    /// Set only in monitor mode, to the request just analyzed for the monitored session; every Read
    /// clears it first.
    /// </summary>
    RequestInfo currentRequest;
    LogFileFormat format;
    /// <summary>
    /// 1 for LF-terminated lines and 2 for CRLF; added to each line length when advancing pos.
    /// </summary>
    int lineSeparatorLength;
    TimeSpan sessionTimeout;
    string[] scriptEndings;
    bool scriptNoExtension;
    string[] scriptExceptions;
    string[] scriptIncludes;
    string[] asyncEndings;
    string[] asyncIncludes;
    string[] asyncExceptions;
    string sessionCookie;
    bool ignoreMultipleCookies;
    bool persistentCookies;
    string sessionField;
    string ipField;
    bool cookielessSessions;
    bool savePositions;
    bool detailedStats;
    bool timeTakenStats;
    bool linkByReferer;
    int errors;
    int errors_time;
    bool delayedCookies;
    TimeSpan delayedCookiesTimeout;
    bool preFilter;
    string[] preFilterIP;
    string[] preFilterMethod;
    string[] preFilterUserAgent;
    string[] preFilterHost;
    bool gaCookie;
    ArrayList flagDefinitions;
    ArrayList idDefinitions;
    ArrayList pathDefinitions;
    bool fixOutOfOrder;
    bool monitorSession;
    /// <summary>
    /// Header positions saved during an earlier pass, searched by MonitorRead to restore the
    /// headers in force at each saved request position.
    /// </summary>
    long[] monitorFieldDefPositions;
    long[] monitorDateDefPositions;
    SessionInfo monitorAnalyzingSession;
    /// <summary>
    /// Index into the monitored session's Positions of the position most recently moved to.
    /// </summary>
    int monitorIndex;
    bool convertToLocalTime;
    TimeZoneInfo timeZone;
    bool filterDateEnabled;
    DateTime filterDate;
    /// <summary>
    /// Date used for rows that have no date column, taken from the latest #Date or #Start-Date
    /// header.
    /// </summary>
    string default_date;
    /// <summary>
    /// Number of columns a data row must have, counted from the latest #Fields header.
    /// </summary>
    int fieldcount;
    /// <summary>
    /// Time of the previous accepted W3C/IIS row, used by the out-of-order check; Open resets it to
    /// DateTime.MinValue.
    /// </summary>
    DateTime last_time;
    /// <summary>
    /// Zero-based column index of each known field in the current #Fields header, or -1 when the
    /// header lacks that field.
    /// </summary>
    int pos_date;
    int pos_time;
    int pos_c_ip;
    int pos_cs_username;
    int pos_cs_method;
    int pos_cs_uri;
    int pos_cs_uri_stem;
    int pos_cs_uri_query;
    int pos_sc_status;
    int pos_sc_bytes;
    int pos_time_taken;
    int pos_cs_user_agent;
    int pos_cs_cookie;
    int pos_cs_referer;
    int pos_cs_host;
    int pos_sessionid;
    int pos_ipfield;
    /// <summary>
    /// Every session created since the first file was opened, in creation order, closed ones
    /// included.
    /// </summary>
    Sessions sessions;
    /// <summary>
    /// Sessions still open for new requests, keyed by SessionKey; entries leave on timeout or
    /// during cleanup but remain in sessions.
    /// </summary>
    Hashtable activeSessions;
    /// <summary>
    /// Maps a cookieless key to its session for delayed cookies; delayedKeys holds the same keys in
    /// creation order, each with its expiry time.
    /// </summary>
    Dictionary<SessionKey, SessionInfo> delayedSessions;
    Queue<DelayedItem> delayedKeys;
    /// <summary>
    /// Log time of the last sweep of idle sessions; it starts far in the past so the first request
    /// triggers a sweep.
    /// </summary>
    DateTime lastCleanup;
    TimeSpan cleanUpInterval;
    bool analyzeStreams;
    bool webStatistics;
    NameObjectCollection pages;
    NameObjectCollection referer;
    CounterSet[] hours;
    string host;
    /// <summary>
    /// Country ranges bucketed by IP address divided by Constants.BlockSize, plus an optional
    /// bucket -1 that is searched after the matching bucket.
    /// </summary>
    public Dictionary<int, List<IPRange>> IPIndex { get; set; }

	  const int MaxAdvancedCols = 50;

	  /// <summary>
	  /// Queue entry pairing a delayed-cookie key with the log time at which it expires.
	  /// </summary>
	  class DelayedItem {
		public DateTime RemoveTime;
		public SessionKey Key;
		public override string ToString(){return Key.ToString() + " " +RemoveTime.ToString();}
	  }

    #region Properties
    public LogFileFormat Format { get { return format; } set { format = value; } }

    public int LineSeparatorLength {
      get { return lineSeparatorLength; }
      set { lineSeparatorLength = value; }
    }

    public bool AnalyzeStreams {
      get { return analyzeStreams; }
      set { analyzeStreams = value; }
    }

    public bool WebStatistics {
      get { return webStatistics; }
      set { webStatistics = value; }
    }
    public TimeSpan SessionTimeout {
      get { return sessionTimeout; }
      set { sessionTimeout = value; }
    }
    public string[] ScriptEndings {
      get { return scriptEndings; }
      set { scriptEndings = value; }
    }
    public bool ScriptNoExtension {
      get { return scriptNoExtension; }
      set { scriptNoExtension = value; }
    }
    public string[] ScriptExceptions {
      get { return scriptExceptions; }
      set { scriptExceptions = value; }
    }
    public string[] ScriptIncludes {
      get { return scriptIncludes; }
      set { scriptIncludes = value; }
    }
    public string[] AsyncEndings {
      get { return asyncEndings; }
      set { asyncEndings = value; }
    }
    public string[] AsyncIncludes {
      get { return asyncIncludes; }
      set { asyncIncludes = value; }
    }
    public string[] AsyncExceptions {
      get { return asyncExceptions; }
      set { asyncExceptions = value; }
    }
    public string SessionCookie {
      get { return sessionCookie; }
      set { sessionCookie = value; }
    }
    public string SessionField {
      get { return sessionField; }
      set { sessionField = value; }
    }
    public string IPField {
      get { return ipField; }
      set { ipField = value; }
    }
    public bool CookielessSessions {
      get { return cookielessSessions; }
      set { cookielessSessions = value; }
    }
    public ArrayList FlagDefinitions {
      get { return flagDefinitions; }
      set { flagDefinitions = value; }
    }
    public ArrayList IDDefinitions {
      get { return idDefinitions; }
      set { idDefinitions = value; }
    }
    public ArrayList PathDefinitions {
      get { return pathDefinitions; }
      set { pathDefinitions = value; }
    }
    public bool MonitorSession {
      get { return monitorSession; }
      set { monitorSession = value; }
    }
    public bool SavePositions {
      get { return savePositions; }
      set { savePositions = value; }
    }
    public bool LinkByReferer {
      get { return linkByReferer; }
      set { linkByReferer = value; }
    }
    public long LastPos { get { return lastpos; } }
    public bool Eof { get { return eof; } }
    public int Errors { get { return errors; } }
    public int ErrorsTime { get { return errors_time; } }
    public RequestInfo CurrentRequest { get { return currentRequest; } }
    #endregion
    #region Public methods

    /// <summary>
    /// Returns a copy of the #Fields positions seen in the current file, which a caller can later
    /// pass to OpenMonitor.
    /// </summary>
    public long[] GetFieldDefPositions() {
      long[] positions = new long[fielddefpositions.Count];
      fielddefpositions.CopyTo(positions);
      return positions;
    }

    public long[] GetDateDefPositions() {
      long[] positions = new long[datedefpositions.Count];
      datedefpositions.CopyTo(positions);
      return positions;
    }

    public bool FilterDateEnabled {
      get { return filterDateEnabled; }
      set { filterDateEnabled = value; }
    }

    public DateTime FilterDate {
      get { return filterDate; }
      set { filterDate = value; }
    }

    /// <summary>
    /// The session timeout is read in minutes and the delayed cookie timeout in seconds. The
    /// definition lists are copied into new ArrayLists. The separator length set here stands only
    /// for IIS, because Open detects it for every other format.
    /// </summary>
    public LogFileAnalyzer(AnalyzerSettings settings) {
      //Initialize properties
      Format = settings.Format;
      SessionTimeout = new TimeSpan(0, 0, settings.SessionTimeout, 0, 0);
      ScriptEndings = settings.ScriptEndings;
      ScriptNoExtension = settings.ScriptNoExtension;
      ScriptExceptions = settings.ScriptExceptions;
      ScriptIncludes = settings.ScriptIncludes;
      AsyncEndings = settings.AsyncEndings;
      AsyncIncludes = settings.AsyncIncludes;
      AsyncExceptions = settings.AsyncExceptions;
      SessionCookie = settings.SessionCookie;
      this.ignoreMultipleCookies = settings.IgnoreMultipleCookies;
      this.persistentCookies = settings.PersistentCookies;
      this.sessionField = settings.SessionField;
      IPField = settings.IPField;
      FlagDefinitions = new ArrayList(settings.FlagDefinitions);
      PathDefinitions = new ArrayList(settings.PathDefinitions);
      IDDefinitions = new ArrayList(settings.IDDefinitions);
      cookielessSessions = settings.CookielessSessions;
      // Idle sessions are swept at most once per five minutes of log time, not wall-clock time.
      cleanUpInterval = new TimeSpan(0, 0, 5, 0, 0);
      savePositions = settings.SavePositions;
      detailedStats = settings.DetailedStats;
      timeTakenStats = settings.TimeTakenStats;
      linkByReferer = settings.LinkByReferer;
      monitorSession = false;
      delayedCookies = settings.DelayedCookies;
      delayedCookiesTimeout = settings.DelayedCookieTimeout > 0 ? new TimeSpan(0, 0, settings.DelayedCookieTimeout) : DefaultDelayedCookiesTimeout;
      preFilter = settings.PreFilter;
      preFilterIP = settings.PreFilterIP;
      preFilterMethod = settings.PreFilterMethod;
      preFilterUserAgent = settings.PreFilterUserAgent;
      preFilterHost = settings.PreFilterHost;
      gaCookie = settings.GACookie;
      fixOutOfOrder = settings.FixOutOfOrder;
      host = settings.Host;

      switch (format) {
        case LogFileFormat.IIS:
          LineSeparatorLength = 2;
          break;
        case LogFileFormat.Apache:
          LineSeparatorLength = 1;
          break;
        default:
          LineSeparatorLength = 2;
          break;
      }
    }
    public void Open(string filename) {
      Open(filename, true);
    }

    /// <summary>
    /// firstFile true discards all sessions and statistics; false keeps them, so sessions continue
    /// across consecutive files. Per-file state such as headers, positions, error counts and the
    /// last time is reset either way.
    /// </summary>
    public void Open(string filename, bool firstFile) {
      this.filename = filename;
      line = null;
      eof = false;
      errors = 0;
      errors_time = 0;
      lastpos = -1;
      last_time = DateTime.MinValue;

      if (firstFile) {
        sessions = new Sessions();
        activeSessions = new Hashtable();
        if (delayedCookies) {
          delayedKeys = new Queue<DelayedItem>();
          delayedSessions = new Dictionary<SessionKey, SessionInfo>();
        }
        lastCleanup = new DateTime(1900, 1, 1);
        // Stream analysis and web statistics share the pages collection.
        if (analyzeStreams) {
          pages = new NameObjectCollection();
        }

        if (webStatistics) {
          pages = new NameObjectCollection();
          referer = new NameObjectCollection();
          hours = new CounterSet[24];
          for (int h = 0; h < 24; h++) {
            hours[h] = new CounterSet("");
          }
        }
      }

      fielddefpositions = new ArrayList();
      datedefpositions = new ArrayList();
      ClearPositions();
      // Fallback date used until a #Date header is read.
      default_date = "2000-01-01";
      pos = 0;
      fielddefpos = 0;
      datedefpos = 0;

      //Detect LineSeparator
      if (Format != LogFileFormat.IIS) {
        // Scans up to the first line break: LF alone, or CR not followed by LF, gives 1; CRLF
        // gives 2; a file with no break keeps the current value. The file is then reopened so that
        // reading starts again at position 0.
        stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        reader = new StreamReader(stream, Encoding.Default);
        int c;
        while ((c = reader.Read()) >= 0) {
          if (c == 0x0a) {
            lineSeparatorLength = 1;
            break;
          }
          if (c == 0x0d) {
            c = reader.Read();
            if (c == 0x0a) {
              LineSeparatorLength = 2;
              break;
            }
            LineSeparatorLength = 1;
            break;
          }
        }
        reader.Close();
        stream.Close();
      }

      // FileShare.ReadWrite allows opening a log that another process still has open for writing.
      stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
      reader = new StreamReader(stream, Encoding.Default, false, 32768);
      newlinepos = pos;
      linepos = -1;
    }

    /// <summary>
    /// The date and fields headers in effect at the session's start are read first. Each takes two
    /// Read calls, because a line is analyzed only on the Read after the one that buffers it. The
    /// reader is then placed at the session's first line.
    /// </summary>
    public void OpenMonitor(string filename, SessionInfo si, long[] fieldDefPositions, long[] dateDefPositions) {
      Open(filename);
      monitorSession = true;
      monitorAnalyzingSession = si;
      monitorFieldDefPositions = fieldDefPositions;
      monitorDateDefPositions = dateDefPositions;
      monitorIndex = 0;
      if (Format == LogFileFormat.IIS || Format == LogFileFormat.W3C || format == LogFileFormat.IISAdvanced) {
        // A DateDefPos of 0 is treated as meaning no date header.
        if (si.DateDefPos > 0) {
          SetPos(si.DateDefPos);
          Read();
          Read();
        }
        SetPos(si.FieldDefPos);
        Read();
        Read();
      }
      SetPos(si.StartPos);
    }

    /// <summary>
    /// Without saved positions the file is read sequentially. Otherwise the first Read buffers the
    /// line at the current position and the second analyzes it. The reader then jumps to the next
    /// saved position, first re-reading any #Date or #Fields header before that position that
    /// differs from the one in force.
    /// </summary>
    public void MonitorRead() {
      if (monitorAnalyzingSession.Positions == null) {
        Read();
        return;
      }

      Read();
      monitorIndex++;
      Read();
      // Once the line at the last saved position is analyzed, nothing more is read. The caller
      // sees the last request and stops.
      if (monitorIndex >= monitorAnalyzingSession.Positions.Length) return;
      long pos2R = monitorAnalyzingSession.Positions[monitorIndex];
      long dlast = -1;
      // Finds the last date header before the target; positions are in ascending order, so the
      // scan stops at the first one at or past the target. Example: headers at 0 and 5000 with
      // target 7200 give 5000.
      for (int i = 0; i < monitorDateDefPositions.Length; i++) {
        if (monitorDateDefPositions[i] >= pos2R) break;
        dlast = monitorDateDefPositions[i];
      }
      if (dlast >= 0 && dlast != datedefpos) {
        // Header reads clear currentRequest, so the request produced by this call is saved and
        // restored around them.
        RequestInfo request = currentRequest;
        SetPos(dlast);
        Read();
        Read();
        currentRequest = request;
      }
      long flast = -1;
      for (int i = 0; i < monitorFieldDefPositions.Length; i++) {
        if (monitorFieldDefPositions[i] >= pos2R) break;
        flast = monitorFieldDefPositions[i];
      }
      if (flast >= 0 && flast != fielddefpos) {
        RequestInfo request = currentRequest;
        SetPos(flast);
        Read();
        Read();
        currentRequest = request;
      }
      SetPos(pos2R);
    }

    /// <summary>
    /// Buffered reader data is discarded before seeking, otherwise ReadLine would keep returning
    /// characters from the old location. With line cleared, the next Read only buffers and analyzes
    /// nothing.
    /// </summary>
    public void SetPos(long pos) {
      this.pos = pos;
      newlinepos = pos;
      linepos = -1;
      line = null;
      reader.DiscardBufferedData();
      stream.Position = pos;
      newlinepos = pos;
      linepos = -1;
    }

    /// <summary>
    /// Analysis runs one line behind: each call buffers the new line and analyzes the previous one,
    /// because a following line that starts with "++" is joined onto it. At end of file the held
    /// line is analyzed and eof is set.
    /// </summary>
    public void Read() {
      currentRequest = null;
      if ((newline = reader.ReadLine()) != null) {
        pos += newline.Length + LineSeparatorLength;
        // The held line loses its last character and gains the continuation without the "++".
        // Example: "abc-" followed by "++def" becomes "abcdef".
        if (newline.StartsWith("++")) {
          line = line.Substring(0, line.Length - 1) + newline.Substring(2);
        }
        else {
          if (line != null) AnalyzeLine(linepos, line);
          line = newline;
          linepos = newlinepos;
        }
        newlinepos = pos;
        eof = false;
      }
      else {
        if (line != null) AnalyzeLine(linepos, line);
        eof = true;
      }
    }

    /// <summary>
    /// Sessions still active get their positions copied here; sessions that left the active table
    /// were copied when they left it.
    /// </summary>
    public void Close() {
      reader.Close();
      stream.Close();

      if (savePositions) {
        foreach (SessionInfo si in activeSessions.Values) {
          si.CopyPositions();
        }
      }
    }

    public Sessions GetSessions() {
      return sessions;
    }

    public NameObjectCollection GetPages() {
      return pages;
    }

    public NameObjectCollection GetReferer() {
      return referer;
    }

    public CounterSet[] GetHours() {
      return hours;
    }
    #endregion
    #region Analysis
    /// <summary>
    /// IIS rows are split on single spaces, IISAdvanced rows with the quote-aware AdvancedSplit,
    /// and W3C rows with W3CSplit; any other format value leaves the line unanalyzed.
    /// </summary>
    private void AnalyzeLine(long pos, string line) {
      switch (format) {
        case LogFileFormat.Apache:
          AnalyzeLineApache(pos, line);
          break;
        case LogFileFormat.IIS:
          AnalyzeLineW3C(pos, line, false, false);
          break;
        case LogFileFormat.IISAdvanced:
          AnalyzeLineW3C(pos, line, false, true);
          break;
        case LogFileFormat.W3C:
          AnalyzeLineW3C(pos, line, true);
          break;
      }
    }

    /// <summary>
    /// Splits on spaces outside double quotes. Example: a "b c" d gives "a", "b c", "d". A column
    /// with a doubled quote inside its quoted text has each "" collapsed to one quote. More than
    /// MaxAdvancedCols columns throws, and the W3C parser's catch then counts the line as an error.
    /// </summary>
    public static string[] AdvancedSplit(string line) {
      int[] poss = new int[MaxAdvancedCols];
      int[] pose = new int[MaxAdvancedCols];
      bool[] bs = new bool[MaxAdvancedCols];
      bool inString = false;
      // poss holds the index just before each column's start (its separator) and pose holds its
      // end; column 0 starts after index -1.
      poss[0] = -1;
      int currentStart = 1;
      for (int i = 0; i < line.Length; i++) {
        if (inString) {
          if (line[i] == '"') {
            inString = false;
            // A closing quote immediately followed by another quote marks the column as containing
            // doubled quotes; that second quote then reopens the string.
            if (i < line.Length - 1 && line[i + 1] == '"') {
              bs[currentStart - 1] = true;
            }
          }
        }
        else {
          if (line[i] == ' ') {
            // A run of spaces yields a single separator: each further space only moves the current
            // column's start forward.
            if (i > 0 && line[i - 1] == ' ') {
              poss[currentStart - 1] = i;
            }
            else {
              pose[currentStart - 1] = i;
              poss[currentStart] = i;
              currentStart++;
            }
          }
          else if (line[i] == '"') {
            inString = true;
          }
        }
      }
      pose[currentStart - 1] = line.Length;
      string[] cols = new string[currentStart];
      for (int i = 0; i < currentStart; i++) {
        // Quoted columns drop the opening quote and their final character, which is taken to be
        // the closing quote.
        if (poss[i] + 1 < pose[i] && line[poss[i] + 1] == '"') {
          if (bs[i]) {
            cols[i] = line.Substring(poss[i] + 2, pose[i] - poss[i] - 3).Replace("\"\"", "\"");
          }
          else {
            cols[i] = line.Substring(poss[i] + 2, pose[i] - poss[i] - 3);
          }
        }
        else {
          cols[i] = line.Substring(poss[i] + 1, pose[i] - poss[i] - 1);
        }
      }
      return cols;
    }

    /// <summary>
    /// Splits on spaces outside quotes and strips the enclosing quotes. Example: 1 "a b" x gives
    /// "1", "a b", "x". Empty tokens, such as the one between two adjacent spaces, become "-".
    /// </summary>
    private string[] W3CSplit(string line) {
      ArrayList cols = new ArrayList();
      int i = 0;
      bool inString = false;
      bool escape = false;
      int s = 0;
      int e = 0;
      while (i < line.Length) {
        if (escape) {
          escape = false;
        }
        else if (line[i] == '\\') {
          escape = true;
        }
        else if (line[i] == '\"') {
          // A quote at the token start moves the start past it. Any other quote marks the token
          // end, which drops the closing quote and anything after it up to the next space.
          inString = !inString;
          if (i == s)
            s++;
          else
            e = i;
        }
        else if (line[i] == ' ' && !inString) {
          if (e == 0) e = i;
          if (e - s > 0) cols.Add(line.Substring(s, e - s));
          else cols.Add("-");
          s = i + 1;
          e = 0;
        }
        i++;
      }
      if (e == 0) e = i;
      if (e - s > 0) cols.Add(line.Substring(s, e - s));
      else cols.Add("-");
      return (string[])cols.ToArray(typeof(string));
    }

    /// <summary>
    /// Analyzes a line of an IIS or W3C log file and adds the result to the sessions.
    /// </summary>
    private void AnalyzeLineW3C(long pos, string line, bool w3c, bool advanced = false) {
      // lastpos is set before parsing, so it also covers header lines and lines that fail.
      lastpos = pos;
      try {
        string[] cols;
        if (w3c)
          cols = W3CSplit(line);
        else if (advanced)
          cols = AdvancedSplit(line);
        else
          cols = line.Split(' ');

        // An empty line throws here, and the catch counts it as an error.
        if (line[0] == '#') {
          // A #Fields header resets every column index and maps each field name to its column.
          // Example: "#Fields: date time c-ip" gives pos_date 0, pos_time 1, pos_c_ip 2 and
          // fieldcount 3.
          if (cols[0] == "#Fields:") {
            ClearPositions();
            fieldcount = 0;
            fielddefpos = pos;
            fielddefpositions.Add(pos);
            for (int i = 1; i < cols.Length; i++) {
              switch (cols[i]) {
                case "date": pos_date = fieldcount; break;
                case "time": pos_time = fieldcount; break;
                case "c-ip": pos_c_ip = fieldcount; break;
                case "cs-username": pos_cs_username = fieldcount; break;
                case "cs-method": pos_cs_method = fieldcount; break;
                case "cs-uri": pos_cs_uri = fieldcount; break;
                case "cs-uri-stem": pos_cs_uri_stem = fieldcount; break;
                case "cs-uri-query": pos_cs_uri_query = fieldcount; break;
                case "sc-status": pos_sc_status = fieldcount; break;
                case "sc-bytes": pos_sc_bytes = fieldcount; break;
                case "time-taken": pos_time_taken = fieldcount; break;
                case "cs(User-Agent)": pos_cs_user_agent = fieldcount; break;
                case "cs(Cookie)": pos_cs_cookie = fieldcount; break;
                case "cs(Referer)": pos_cs_referer = fieldcount; break;
                case "cs-host": pos_cs_host = fieldcount; break;
                case "cs(Host)": pos_cs_host = fieldcount; break;
                // These two names advance fieldcount by an extra step, so each one takes two
                // columns in data rows. An empty name, such as one left by a trailing space,
                // cancels the later increment and takes no column.
                case "BeginRequest-UTC":
                  fieldcount++;
                  break;
                case "EndRequest-UTC":
                  fieldcount++;
                  break;
                case "":
                  fieldcount--;
                  break;
              }
              // The custom session and IP fields are matched by exact header name, in addition to
              // any standard meaning the same name has.
              if (SessionField != null && SessionField != string.Empty && cols[i] == SessionField) {
                pos_sessionid = fieldcount;
              }
              if (IPField != null && IPField != string.Empty && cols[i] == IPField) {
                pos_ipfield = fieldcount;
              }
              fieldcount++;
            }
          }
          else if (cols[0] == "#Date:" || cols[0] == "#Start-Date:") {
            // cols[1] becomes the date for rows without a date column; any later column of the
            // header, such as a time, is ignored.
            datedefpos = pos;
            datedefpositions.Add(pos);
            default_date = cols[1];
          }
        }
        else if (cols.Length == fieldcount) {
          RequestInfo request = new RequestInfo();
          if (monitorSession) {
            request.OriginalLine = line;
          }
          string date;
          string time = cols[pos_time];
          if (pos_date >= 0) {
            date = cols[pos_date];
          }
          else {
            date = default_date;
          }
          request.Time = DateTimeFunctions.ParseIISTime(date, time);
          //Simple fix to out of order times ( < 5 seconds difference)
          if (request.Time < last_time) {
            if (fixOutOfOrder) request.Time = last_time;
            else
            if (last_time - request.Time > new TimeSpan(0, 0, 5)) {
              errors++;
              errors_time++;
              return;
            }
          }
          last_time = request.Time;

          // Missing columns give null, except status, which defaults to "200", bytes, which
          // default to 0, and time taken, which defaults to -1.
          request.IPAddress = pos_c_ip >= 0 ? cols[pos_c_ip] : null;
          request.Username = pos_cs_username >= 0 ? cols[pos_cs_username] : null;
          request.Method = pos_cs_method >= 0 ? cols[pos_cs_method] : null;
          // With a combined uri column the query is split off at the first '?', and "-" means no
          // query. A separate W3C query column may carry a leading '?', which is removed.
          if (pos_cs_uri > 0) {
            request.Url = cols[pos_cs_uri];
            int j = request.Url.IndexOf('?');
            if (j >= 0) {
              request.QueryString = request.Url.Substring(j + 1);
              request.Url = request.Url.Substring(0, j);
            }
            else {
              request.QueryString = "-";
            }
          }
          else {
            request.Url = pos_cs_uri_stem >= 0 ? cols[pos_cs_uri_stem] : null;
            request.QueryString = pos_cs_uri_query >= 0 ? cols[pos_cs_uri_query] : null;
            if (w3c && request.QueryString != null && request.QueryString[0] == '?') {
              request.QueryString = request.QueryString.Substring(1);
            }
          }
          request.Status = pos_sc_status >= 0 ? cols[pos_sc_status] : "200";
          // A non-numeric bytes or time-taken value makes int.Parse throw, and the row counts as
          // an error.
          request.Bytes = pos_sc_bytes >= 0 ? int.Parse(cols[pos_sc_bytes]) : 0;
          request.TimeTaken = pos_time_taken >= 0 ? int.Parse(cols[pos_time_taken]) : -1;
          request.UserAgent = pos_cs_user_agent >= 0 ? cols[pos_cs_user_agent] : null;
          request.Cookie = pos_cs_cookie >= 0 ? cols[pos_cs_cookie] : null;
          request.Referer = pos_cs_referer >= 0 ? cols[pos_cs_referer] : null;
          request.Host = pos_cs_host >= 0 ? cols[pos_cs_host] : null;
          // "-" and "?" both mean no session id.
          if (pos_sessionid >= 0) {
            request.SessionID = cols[pos_sessionid];
            if (request.SessionID == "-" || request.SessionID == "?") request.SessionID = null;
          }

          if (pos_ipfield >= 0 && cols[pos_ipfield] != "-" && cols[pos_ipfield] != "null") {
            if (cols[pos_ipfield].IndexOf(',') <= 0) {
              request.IPAddress = cols[pos_ipfield];
            }
            else {
              string[] ips = cols[pos_ipfield].Split(',');
              request.IPAddress = ips[ips.Length - 1].Trim();
            }
          }

          //For cookieless sessions, remove the session id from the referer
          if (cookielessSessions && request.Referer != null) {
            int i = request.Referer.IndexOf("/(");
            if (i >= 0) {
              int j = request.Referer.IndexOf(")/", i);
              if (j > 0) {
                request.Referer = request.Referer.Substring(0, i) + request.Referer.Substring(j + 1);
              }
            }
          }

          // Async is tested only for non-script URLs, so a request is never both.
          request.IsScript = IsScript(request.Url);
          if (!request.IsScript) request.IsAsync = IsAsync(request.Url);
          if (convertToLocalTime) {
            request.Time = TimeZoneInfo.ConvertTimeFromUtc(request.Time, timeZone);
          }
          // filterDate is compared with the request's date at midnight; rows on any other day are
          // dropped without counting an error.
          if (filterDateEnabled && filterDate != new DateTime(request.Time.Year, request.Time.Month, request.Time.Day, 0, 0, 0, 0)) return;
          AnalyzeRequest(pos, request);
        }
        else if (!line.StartsWith("\0", StringComparison.Ordinal)) {
          errors++;
        }
      }
      catch (Exception) {
        errors++;
      }
    }

    /// <summary>
    /// Columns after ApacheSplit: 0 IP address, 2 user, 3 time, 4 request line, 5 status, 6 bytes,
    /// 7 referer, 8 user agent, 9 cookie.
    /// </summary>
    private void AnalyzeLineApache(long pos, string line) {
      lastpos = pos;
      // Comment lines are skipped without counting as errors.
      if (line.StartsWith("#")) return;
      string[] cols = StringFunctions.ApacheSplit(line, ' ');
      try {
        // At least five columns are required; shorter lines count as errors unless they start with
        // NUL.
        if (cols.Length < 5) {
          if (!line.StartsWith("\0", StringComparison.Ordinal)) errors++;
        }
        else {
          RequestInfo request = new RequestInfo();
          if (monitorSession) {
            request.OriginalLine = line;
          }

          request.IPAddress = cols.Length > 0 ? cols[0] : null;
          request.Username = cols.Length > 2 ? cols[2] : null;
          request.Time = cols.Length > 3 ? DateTimeFunctions.ParseApacheTime(cols[3]) : DateTime.Today;
          if (cols.Length > 4) {
            // The request column is read as method, URL and further parts. With fewer than two
            // parts the whole trimmed column is taken as the URL and the method stays null.
            string[] parts = cols[4].Split(' ');
            if (parts.Length >= 2) {
              request.Method = parts[0].ToUpper();
              request.Url = parts[1];
              int j = request.Url.IndexOf('?');
              if (j >= 0) {
                request.QueryString = request.Url.Substring(j + 1);
                request.Url = request.Url.Substring(0, j);
              }
              else {
                request.QueryString = "-";
              }
            }
            else {
              request.Method = null;
              request.Url = cols[4].Trim();
              int j = request.Url.IndexOf('?');
              if (j >= 0) {
                request.QueryString = request.Url.Substring(j + 1);
                request.Url = request.Url.Substring(0, j);
              }
              else {
                request.QueryString = "-";
              }
            }
          }

          request.Status = cols.Length > 5 ? cols[5] : null;
          // A bytes value of "-" or empty gives 0; Apache rows carry no time taken, so it is -1.
          request.Bytes = cols.Length > 6 && cols[6] != "-" && cols[6] != "" ? int.Parse(cols[6]) : 0;
          request.Referer = cols.Length > 7 ? cols[7] : null;
          request.UserAgent = cols.Length > 8 ? cols[8] : null;
          request.Cookie = cols.Length > 9 ? cols[9] : null;
          request.TimeTaken = -1;

          request.IsScript = IsScript(request.Url);
          if (!request.IsScript) request.IsAsync = IsAsync(request.Url);
          if (convertToLocalTime) {
            request.Time = TimeZoneInfo.ConvertTimeFromUtc(request.Time, timeZone);
          }

          AnalyzeRequest(pos, request);
        }
      }
      catch (Exception) {
        errors++;
      }
    }

    /// <summary>
    /// Assigns a parsed request to a session, creating or closing sessions as needed, then updates
    /// session counters, flag, ID and path matches, page statistics, delayed-cookie expiry and the
    /// idle sweep, in that order.
    /// </summary>
    private void AnalyzeRequest(long pos, RequestInfo req) {
      // A request that matches any pre-filter pattern is dropped before any session is touched, so
      // it is counted nowhere.
      if (preFilter) {
        if (preFilterIP != null && req.IPAddress != null) {
          for (int i = 0; i < preFilterIP.Length; i++) {
            if (StringFunctions.Matches(req.IPAddress, preFilterIP[i])) return;
          }
        }
        if (preFilterMethod != null && req.Method != null) {
          for (int i = 0; i < preFilterMethod.Length; i++) {
            if (StringFunctions.Matches(req.Method, preFilterMethod[i])) return;
          }
        }
        if (preFilterUserAgent != null && req.UserAgent != null) {
          for (int i = 0; i < preFilterUserAgent.Length; i++) {
            if (StringFunctions.Matches(req.UserAgent, preFilterUserAgent[i])) return;
          }
        }
        if (preFilterHost != null && req.Host != null) {
          for (int i = 0; i < preFilterHost.Length; i++) {
            if (StringFunctions.Matches(req.Host, preFilterHost[i])) return;
          }
        }
      }

      SessionKey key;
      SessionInfo si;
      string cookie = null;
      string display_name = null;
      // skey identifies a visitor by IP address and user agent only; it serves as the fallback key
      // and as the delayed-cookie key.
      SessionKey skey = new SessionKey(req.IPAddress, req.UserAgent, null);

      if (sessionCookie != null && (req.Cookie != null) || (req.SessionID != null)) {
        // A session id column takes precedence over the cookie header.
        if (req.SessionID != null) {
          cookie = req.SessionID;
        }
        else {
          // Cookie pairs are split on ';', and one separator character after each ';' is skipped
          // before a case-insensitive prefix match. Example: with sessionCookie "SID=", "a=1;
          // SID=xyz" yields "xyz".
          string[] parts = req.Cookie.Split(';');
          int offset = 0;
          for (int i = 0; i < parts.Length; i++) {
            if (i > 0) {
              offset = 1;
            }
            if (parts[i] != "-" && parts[i].Length > 0) {
              if (string.Compare(parts[i], offset, sessionCookie, 0, sessionCookie.Length, true) == 0) {
                cookie = parts[i].Substring(offset + sessionCookie.Length);
                break;
              }
            }
          }
        }
        if (cookie != null) {
          // When the cookie holds several values, only the part before the first comma is kept.
          if (ignoreMultipleCookies) {
            int j = cookie.IndexOf(',');
            if (j >= 0) {
              cookie = cookie.Substring(0, j);
            }
          }

          if (gaCookie) {
            string[] parts = cookie.Split('.');
            if (parts.Length == 4) {
              cookie = "GAx.x." + parts[2] + "." + parts[3];
            }
          }

          // A cookie key with no active session takes over a session stored under the cookieless
          // key and rekeys it, so requests made before and after the cookie appeared stay
          // together. Without persistent cookies, a brand-new session is stored under the
          // cookieless key instead.
          key = new SessionKey(req.IPAddress, req.UserAgent, cookie);
          si = (SessionInfo)activeSessions[key];
          if (si == null) {
            si = (SessionInfo)activeSessions[skey];
            if (si != null) {
              activeSessions.Remove(skey);
              si.Key = key;
              activeSessions.Add(key, si);
            }
            else if (!persistentCookies) key = skey;
          }
        }
        else {
          key = skey;
          si = (SessionInfo)activeSessions[key];
        }
      }
      else {
        key = skey;
        si = (SessionInfo)activeSessions[key];
      }

      // The delayed table is used only when there is no cookie or cookies are not persistent. A
      // request joins a session created under the same IP address and user agent within the last
      // delayedCookiesTimeout.
      if (delayedCookies && si == null) {
        if (cookie == null || !persistentCookies) delayedSessions.TryGetValue(skey, out si);
      }

      // Referer linking first looks for the active session whose last cookie equals this one, then
      // for one with the same user agent whose last script the referer points to; among candidates
      // the latest EndTime wins.
      if (si == null && linkByReferer) {
        bool found = false;
        if (cookie != null) {
          DateTime max = new DateTime(1900, 1, 1, 0, 0, 0);
          foreach (SessionInfo tsi in activeSessions.Values) {
            if (tsi.LastCookie != null && tsi.LastCookie == cookie) {
              if (tsi.EndTime >= max) {
                si = tsi;
                key = si.Key;
                max = si.EndTime;
                found = true;
              }
            }
          }
        }

        if (!found && req.Referer != null && req.Referer != "-") {
          DateTime max = new DateTime(1900, 1, 1, 0, 0, 0);
          foreach (SessionInfo tsi in activeSessions.Values) {
            if (tsi.UserAgent == req.UserAgent) {
              if (tsi.LastScript != null) {
                // A session with a different cookie is skipped only when both sides have a cookie.
                if (tsi.Key.Cookie == null || cookie == null || tsi.Key.Cookie == cookie) {
                  if (Refers(tsi.LastScript, req.Referer)) {
                    if (tsi.EndTime >= max) {
                      si = tsi;
                      key = si.Key;
                      max = si.EndTime;
                    }
                  }
                }
              }
            }
          }
        }
      }

      // Example: with a 20-minute timeout, a session last active at 10:00 is closed by a request
      // at 10:25, and that request starts a new session.
      if (si != null && req.Time - si.EndTime > sessionTimeout) {
        if (savePositions) {
          si.CopyPositions();
        }
        activeSessions.Remove(key);
        if (delayedSessions != null) {
          delayedSessions.Remove(skey);
        }
        si = null;
      }

      // A new session starts at this request, with counters at zero and one flag, ID and path slot
      // per definition.
      if (si == null) {
        si = new SessionInfo();
        si.Key = key;
        si.StartPos = pos;
        si.StartTime = req.Time;

        // Only numeric addresses are converted and looked up for a country; host names keep
        // IPAddress 0.
        if (AddrConv.IsNumeric(req.IPAddress)) {
          si.IPAddress = AddrConv.StringToUInt(req.IPAddress);
          si.HostName = req.IPAddress;
          si.Country = GetCountry(si.IPAddress);
        }
        else {
          si.IPAddress = 0;
          si.HostName = req.IPAddress;
        }

        si.UserAgent = req.UserAgent;
        si.HostHeader = req.Host;
        if (req.QueryString != null && req.QueryString != "-") {
          si.EntryScript = req.Url + "?" + req.QueryString;
        }
        else {
          si.EntryScript = req.Url;
        }
        si.Hits = 0;
        si.Scripts = 0;
        si.Pages = 0;
        si.Redirects = 0;
        si.ServerErrors = 0;
        si.ClientErrors = 0;
        si.Flags = new int[flagDefinitions.Count];
        si.IDs = new NameObjectCollection[idDefinitions.Count];
        si.Paths = new int[PathDefinitions.Count];

        // A new session enters both the active table and the permanent list.
        activeSessions.Add(key, si);
        sessions.Add(si);

        // The session is registered under the cookieless key; if that key is already registered,
        // the earlier session keeps it until it expires.
        if (delayedCookies) {
          SessionKey key2;
          if (key.Cookie == null) key2 = key;
          else key2 = new SessionKey(key.IPAddress, key.UserAgent, null);
          if (!delayedSessions.ContainsKey(key2)) {
            delayedSessions.Add(key2, si);
            delayedKeys.Enqueue(new DelayedItem { Key = key2, RemoveTime = req.Time + delayedCookiesTimeout });
          }
        }

        // The header positions in force at this request are stored so monitor mode can replay
        // them.
        si.DateDefPos = datedefpos;
        si.FieldDefPos = fielddefpos;
        if (savePositions) {
          si.positions = new ArrayList();
        }
        if (detailedStats) {
          si.PagesPerMinute = new Dictionary<short, int>();
          si.AsyncPerMinute = new Dictionary<short, int>();
        }
        if (timeTakenStats) {
          si.TimeTakenPerMinute = new Dictionary<short, TimeTaken>();
          si.TimeTotal = new Dictionary<short, float>();
        }
      }

      // Each request's start position is recorded in order, and MonitorRead later visits these
      // positions one by one.
      if (savePositions) {
        si.positions.Add(pos);
      }
      si.Hits++;
      si.EndPos = pos;
      si.EndTime = req.Time;

      NameValueCollection queryParams = null;

      int newStatus;
      // The first character of the status decides its class: "302" counts as a redirect, "404" as
      // a client error, "503" as a server error; anything else, or no status, counts as success.
      if (req.Status != null && req.Status.Length > 0) {
        switch (req.Status[0]) {
          case '3':
            newStatus = 3;
            si.Redirects++;
            break;
          case '4':
            newStatus = 4;
            si.ClientErrors++;
            break;
          case '5':
            newStatus = 5;
            si.ServerErrors++;
            break;
          default:
            newStatus = 2;
            break;
        }
      }
      else {
        newStatus = 2;
      }

      // LastScript is what referer linking compares later referers against.
      if (linkByReferer) {
        si.LastCookie = cookie;
        if (req.IsScript) {
          if (newStatus == 3) {
            if (req.Referer != null && req.Referer.Length > 8) {
              int pos2 = req.Referer.IndexOf('/', 7);
              if (pos2 >= 0) {
                si.LastScript = req.Referer.Substring(pos2);
              }
            }
          }
          else {
            if (req.QueryString != null && req.QueryString != "-") {
              si.LastScript = req.Url + "?" + req.QueryString;
            }
            else {
              si.LastScript = req.Url;
            }
          }
        }
      }

      // Every script counts as a script, and as a page unless its status is 301 or 302, so 200,
      // 303 and 304 responses are pages.
      if (req.IsScript) {
        si.Scripts++;
        if (newStatus != 3 || (req.Status != "302" && req.Status != "301"))
          si.Pages++;
        // The session's referer is taken from its first script request.
        if (si.Referer == null) si.Referer = req.Referer;
      }

      if (req.IsAsync) {
        // OPTIONS requests are not counted as async requests.
        if (req.Method != "OPTIONS")
          si.AsyncRequests++;
      }

      if (detailedStats) {
        // Minute of the day, from 0 to 1439. Example: 13:45 gives 825.
        short minute = (short)(req.Time.Hour * 60 + req.Time.Minute);
        if (req.IsScript) {
          if (si.PagesPerMinute.ContainsKey(minute)) {
            si.PagesPerMinute[minute]++;
          }
          else {
            si.PagesPerMinute.Add(minute, 1);
          }
        }

        if (req.IsAsync) {
          if (si.AsyncPerMinute.ContainsKey(minute)) {
            si.AsyncPerMinute[minute]++;
          }
          else {
            si.AsyncPerMinute.Add(minute, 1);
          }
        }

      }

      if (timeTakenStats) {
        if (req.TimeTaken >= 0) {
          short minute = (short)(req.Time.Hour * 60 + req.Time.Minute);
          // Each time-taken value is increased by 5 before being added to the per-minute count and
          // totals; the maximum keeps the raw value.
          float time = req.TimeTaken + 5;
          if (si.TimeTakenPerMinute.ContainsKey(minute)) {
            si.TimeTakenPerMinute[minute].Count++;
            si.TimeTakenPerMinute[minute].Time += time;
          }
          else {
            si.TimeTakenPerMinute.Add(minute, new TimeTaken { Count = 1, Time = time });
          }

          if (req.TimeTaken > si.TimeTakenMax) {
            si.TimeTakenMax = req.TimeTaken;
          }

          // Values over 60000 are spread backwards over earlier minutes in 60000 steps, using the
          // raw value. Example: 150000 at minute 600 adds 60000 to minute 600, 60000 to 599 and
          // 30000 to 598.
          if (time <= 60000) {
            if (si.TimeTotal.ContainsKey(minute)) { si.TimeTotal[minute] += time; }
            else { si.TimeTotal.Add(minute, time); }
          }
          else {
            for (int i = req.TimeTaken; i > 0 && minute >= 0; i -= 60000, minute--) {
              if (si.TimeTotal.ContainsKey(minute)) { si.TimeTotal[minute] += (i > 60000 ? 60000 : i); }
              else { si.TimeTotal.Add(minute, i > 60000 ? 60000 : i); }
            }
          }
        }
      }

      // Check flag definitions
      for (int i = 0; i < flagDefinitions.Count; i++) {
        // Each flag definition counts the requests that satisfy all of its criteria.
        FlagDefinition fd = (FlagDefinition)flagDefinitions[i];
        // A definition applies to every request unless it is marked Script. Each criterion is
        // checked only when both the definition and the request have a value, so a missing request
        // field never rejects. URL segments take precedence over the URL regex, and query segments
        // over the query regex.
        if (!fd.Script || req.IsScript) {
          if (fd.UrlSegments.Length > 0 && req.Url != null) {
            if (!StringFunctions.MatchesSegments(req.Url, fd.UrlSegments)) continue;
          }
          else if (fd.UrlRegex != null && req.Url != null) {
            if (!fd.UrlRegex.IsMatch(req.Url)) continue;
          }

          if (fd.QueryStringSegments.Length > 0 && req.QueryString != null) {
            if (!StringFunctions.MatchesSegments(req.QueryString, fd.QueryStringSegments)) continue;
          }
          else if (fd.QueryStringRegex != null && req.QueryString != null) {
            if (!fd.QueryStringRegex.IsMatch(req.QueryString)) continue;
          }

          if (fd.Method != null && req.Method != null) {
            if (!StringFunctions.Matches(req.Method, fd.Method)) continue;
          }

          if (fd.Referer != null && req.Referer != null) {
            if (!StringFunctions.Matches(req.Referer, fd.Referer)) continue;
          }

          if (fd.Status != null && req.Status != null) {
            if (!StringFunctions.Matches(req.Status, fd.Status)) continue;
          }

          if (fd.ParameterName != null && fd.ParameterValue != null && req.QueryString != null) {
            // Query parameters are parsed at most once per request and shared by the flag, ID and
            // path checks.
            if (queryParams == null) queryParams = ExtractParameters(req.QueryString);
            string ss = queryParams[fd.ParameterName];
            if (ss == null || !StringFunctions.Matches(ss, fd.ParameterValue)) continue;
          }

          // The flag count rises once per matching request.
          si.Flags[i]++;
          if (monitorSession) {
            // In monitor mode the display code, or else the first character of the name, is
            // appended to the request's display strings.
            string name;
            if (fd.DisplayCode != null) name = fd.DisplayCode;
            else name = fd.Name.Substring(0, 1);
            if (fd.Display) {
              if (req.DisplayFlag == null) {
                req.DisplayFlag = name;
              }
              else {
                req.DisplayFlag += name;
              }
            }
            if (fd.DisplayReferer) {
              if (req.DisplayRefererFlag == null) {
                req.DisplayRefererFlag = name;
              }
              else {
                req.DisplayRefererFlag += name;
              }
            }
          }
        }
      }

      // Check id definitions
      if (req.QueryString != null) {
        // ID definitions run only when the request has a query string, and collect ID values per
        // session.
        for (int i = 0; i < idDefinitions.Count; i++) {
          FlagDefinition fd = (FlagDefinition)idDefinitions[i];
          string id = null;

          // DoNotSave definitions are evaluated only in monitor mode, where they display values
          // without storing them.
          if (!fd.DoNotSave || monitorSession) {
            if (!fd.Script || req.IsScript) {
              if (fd.UrlSegments.Length > 0 && req.Url != null) {
                if (!StringFunctions.MatchesSegments(req.Url, fd.UrlSegments)) continue;
              }
              else if (fd.UrlRegex != null && req.Url != null) {
                if (!fd.UrlRegex.IsMatch(req.Url)) continue;
                // The first capture group of the URL regex supplies the ID; a parameter name
                // checked below replaces it.
                Match m = fd.UrlRegex.Match(req.Url);
                if (!m.Success) continue;
                if (m.Groups.Count > 1) id = m.Groups[1].Value;
              }

              if (fd.QueryString != null && req.QueryString != null) {
                if (!StringFunctions.Matches(req.QueryString, fd.QueryString)) continue;
              }

              if (fd.Referer != null && req.Referer != null) {
                if (!StringFunctions.Matches(req.Referer, fd.Referer)) continue;
              }

              if (fd.Status != null && req.Status != null) {
                if (!StringFunctions.Matches(req.Status, fd.Status)) continue;
              }

              // When a parameter name is set, its decoded value becomes the ID, and a request that
              // lacks the parameter is skipped.
              if (fd.ParameterName != null && req.QueryString != null) {
                if (queryParams == null) queryParams = ExtractParameters(req.QueryString);
                id = queryParams[fd.ParameterName];
                if (id == null) continue;
              }

              if (id != null) {
                if (fd.Display && monitorSession) {
                  if (req.DisplayText == null) {
                    req.DisplayText = fd.ParameterName + "=" + id;
                  }
                  else {
                    req.DisplayText += ", " + fd.ParameterName + "=" + id;
                  }
                }

                if (!fd.DoNotSave) {
                  // Counts how often each value occurred. Example: ids 5, 5, 7 leave "5" at 2 and
                  // "7" at 1.
                  if (si.IDs[i] == null) si.IDs[i] = new NameObjectCollection();
                  NameObjectCollection noc = si.IDs[i];
                  if (noc[id] == null) noc[id] = 1; else noc[id] = (int)noc[id] + 1;
                }

                // Page-identifying IDs extend the page name used by stream analysis and web
                // statistics, joined with '&'.
                if (fd.IndentifiesPage) {
                  if (analyzeStreams || webStatistics) {
                    if (display_name == null) display_name = fd.ParameterName + "=" + id; else display_name += "&" + fd.ParameterName + "=" + id;
                  }
                }
              }
            }
          }
        }
      }

      // Check path definitions
      for (int i = 0; i < PathDefinitions.Count; i++) {
        // A path definition is an ordered list of checkpoints, and si.Paths[i] is the index of the
        // next checkpoint the session must reach.
        PathDefinition pd = (PathDefinition)PathDefinitions[i];
        // Only the next checkpoint is tested, so a request advances a path by at most one step.
        // Example: with three checkpoints, a value of 3 means the path is complete and no further
        // checks run.
        if (si.Paths[i] < pd.Checkpoints.Count) {
          FlagDefinition fd = pd.Checkpoints[si.Paths[i]];
          if (!fd.Script || req.IsScript) {
            if (fd.UrlSegments.Length > 0 && req.Url != null) {
              if (!StringFunctions.MatchesSegments(req.Url, fd.UrlSegments)) continue;
            }
            else if (fd.UrlRegex != null && req.Url != null) {
              if (!fd.UrlRegex.IsMatch(req.Url)) continue;
            }

            if (fd.QueryString != null && req.QueryString != null) {
              if (!StringFunctions.Matches(req.QueryString, fd.QueryString)) continue;
            }

            if (fd.Referer != null && req.Referer != null) {
              if (!StringFunctions.Matches(req.Referer, fd.Referer)) continue;
            }

            if (fd.Status != null && req.Status != null) {
              if (!StringFunctions.Matches(req.Status, fd.Status)) continue;
            }

            if (fd.ParameterName != null && fd.ParameterValue != null && req.QueryString != null) {
              if (queryParams == null) queryParams = ExtractParameters(req.QueryString);
              string ss = queryParams[fd.ParameterName];
              if (ss == null || !StringFunctions.Matches(ss, fd.ParameterValue)) continue;
            }

            si.Paths[i]++;
            if (monitorSession) {
              req.DisplayCheckpoint = si.Paths[i];
            }
          }
        }
      }

      // Monitor mode works on a fresh session list, so index 0 is the session started at the
      // monitored position; only its requests are exposed.
      if (monitorSession && sessions.IndexOf(si) == 0) {
        currentRequest = req;
      }

      //Add to pagedict if this is a successful page request
      if (analyzeStreams && req.IsScript) {
        // Only successful or 304 script requests count as page views.
        if (newStatus == 2 || req.Status == "304") {
          // Example: URL "/list.aspx" with ID text "cat=5" gives the page name "/list.aspx?cat=5".
          if (display_name == null) display_name = req.Url; else display_name = req.Url + "?" + display_name;
          PageInfo pi = (PageInfo)pages[display_name];
          if (pi == null) {
            pi = new PageInfo(display_name);
            pages.Add(display_name, pi);
          }
          pi.TotalCount++;
          if (si.LastPage == null) {
            pi.EntryCount++;
            pi.NewEntryCount++;
            if (req.Referer != null && req.Referer.StartsWith("http://")) {
              int epos = req.Referer.IndexOf("/", 7);
              string s;
              if (epos >= 0) s = req.Referer.Substring(7, epos - 7); else s = req.Referer.Substring(7);
              if (s != host) {
                SuccessorInfo ri = (SuccessorInfo)pi.ExternalReferers[s];
                if (ri == null) {
                  ri = new SuccessorInfo(s);
                  pi.ExternalReferers.Add(s, ri);
                }
                ri.Count++;
                pi.ExternalEntryCount++;
              }
              else {
                pi.NewEntryCount--;
              }
            }
          }
          else {
            // Running mean of the time spent on the previous page. Example: an average of 10 over
            // 2 visits plus a new gap of 40 seconds gives (10*2+40)/3 = 20.
            TimeSpan difference = req.Time - si.LastTime;
            si.LastPage.TimeAverage = (si.LastPage.TimeAverage * si.LastPage.TimeCount + difference.TotalSeconds) / (si.LastPage.TimeCount + 1);
            si.LastPage.TimeCount++;
            // Staying on the same page counts a stay; otherwise the move is recorded as a
            // successor of the previous page and a predecessor of this one.
            if (si.LastPage.Key == pi.Key) {
              pi.StayCount++;
            }
            else {
              si.LastPage.SuccessorCount++;
              SuccessorInfo ri = (SuccessorInfo)si.LastPage.Successors[display_name];
              if (ri == null) {
                ri = new SuccessorInfo(display_name);
                si.LastPage.Successors.Add(display_name, ri);
              }
              ri.Count++;
              ri.TimeAverage = (ri.TimeAverage * ri.TimeCount + difference.TotalSeconds) / (ri.TimeCount + 1);
              ri.TimeCount++;

              ri = (SuccessorInfo)pi.Predecessors[si.LastPage.Key];
              if (ri == null) {
                ri = new SuccessorInfo(si.LastPage.Key);
                pi.Predecessors.Add(si.LastPage.Key, ri);
              }
              ri.Count++;
              pi.PredecessorCount++;
            }
          }

          si.LastPage = pi;
          si.LastTime = req.Time;
        }
      }
      // Hourly hit and page counts; page statistics are gathered here only when stream analysis
      // has not already gathered them.
      if (webStatistics) {
        int h = req.Time.Hour;
        hours[h].TotalHits++;
        if (req.IsScript) {
          if (newStatus == 2 || req.Status == "304") {
            hours[h].TotalPages++;
          }
        }
        // With stream analysis on, the page was already named and counted above.
        if (!analyzeStreams && req.IsScript && (newStatus == 2 || req.Status == "304")) {
          if (display_name == null) display_name = req.Url; else display_name = req.Url + "?" + display_name;

          // Page names and referer hosts are cut to 250 characters.
          if (display_name.Length > 250) {
            display_name = display_name.Substring(0, 250);
          }
          PageInfo pi = (PageInfo)pages[display_name];
          if (pi == null) {
            pi = new PageInfo(display_name);
            pages.Add(display_name, pi);
          }
          pi.TotalCount++;
          if (si.LastPage == null) {
            pi.EntryCount++;
            pi.NewEntryCount++;
            if (req.Referer != null && req.Referer.StartsWith("http://")) {
              int epos = req.Referer.IndexOf("/", 7);
              string s;
              if (epos >= 0) s = req.Referer.Substring(7, epos - 7); else s = req.Referer.Substring(7);

              if (s.Length > 250) {
                s = s.Substring(0, 250);
              }

              // Unlike stream analysis, external referers are tallied in one collection shared by
              // all pages.
              if (s != host) {
                SuccessorInfo ri = (SuccessorInfo)referer[s];
                if (ri == null) {
                  ri = new SuccessorInfo(s);
                  referer.Add(s, ri);
                }
                ri.Count++;
                pi.ExternalEntryCount++;
              }
              else {
                pi.NewEntryCount--;
              }

            }
          }
          else {
            TimeSpan difference = req.Time - si.LastTime;
            si.LastPage.TimeAverage = (si.LastPage.TimeAverage * si.LastPage.TimeCount + difference.TotalSeconds) / (si.LastPage.TimeCount + 1);
            si.LastPage.TimeCount++;
            if (si.LastPage.Key.CompareTo(pi.Key) == 0) {
              pi.StayCount++;
            }
            else {
              si.LastPage.SuccessorCount++;
              pi.PredecessorCount++;
            }
          }

          si.LastPage = pi;
          si.LastTime = req.Time;
        }
      }

      // Drops delayed-cookie entries whose expiry is at or before this request's time, oldest
      // first, stopping at the first entry still valid.
      if (delayedCookies) {
        if (delayedSessions.Count > 0) {
          DelayedItem di = delayedKeys.Peek();
          while (di.RemoveTime <= req.Time) {
            delayedSessions.Remove(di.Key);
            delayedKeys.Dequeue();
            if (delayedSessions.Count > 0) di = delayedKeys.Peek(); else break;
          }
        }
      }

      // Once per cleanup interval of log time, sessions idle for longer than the timeout leave the
      // active table, so later requests from the same visitor start new sessions.
      if (req.Time - lastCleanup > cleanUpInterval) {
        lastCleanup = req.Time;
        ArrayList stoppedSessions = new ArrayList();

        // Keys are collected first and removed after the loop, because a Hashtable cannot change
        // while it is being enumerated.
        foreach (SessionKey skey2 in activeSessions.Keys) {
          SessionInfo si2 = (SessionInfo)activeSessions[skey2];
          if (req.Time - si2.EndTime > sessionTimeout) {
            stoppedSessions.Add(skey2);
            if (savePositions) {
              si2.CopyPositions();
            }
          }
        }
        for (int i = 0; i < stoppedSessions.Count; i++) {
          activeSessions.Remove(stoppedSessions[i]);
        }
      }
    }

    /// <summary>
    /// Splits a query string into decoded name/value pairs. "-" yields an empty collection, and
    /// parts without '=' or with an empty name are skipped. Only values are URL-decoded; names are
    /// kept as logged.
    /// </summary>
    NameValueCollection ExtractParameters(string queryString) {
      NameValueCollection noc = new NameValueCollection();
      if (queryString != "-") {
        string[] parts = queryString.Split('&');
        for (int i = 0; i < parts.Length; i++) {
          int z = parts[i].IndexOf('=');
          if (z > 0) {
            string name = parts[i].Substring(0, z);
            string value = HttpUtility.UrlDecode(parts[i].Substring(z + 1));
            noc.Add(name, value);
          }
        }
      }
      return noc;
    }

    /// <summary>
    /// Script endings are matched case-insensitively at the end of the URL, and "/" always counts.
    /// With scriptNoExtension, a trailing slash or a last segment without a dot also counts, so
    /// "/shop/cart" is a script and "/img/logo.png" is not. Includes add matches, and exceptions
    /// override all of these.
    /// </summary>
    bool IsScript(string uri) {
      bool isscript = false;
      for (int i = 0; i < scriptEndings.Length; i++) {
        int l = scriptEndings[i].Length;
        if (uri.Length >= l && string.Compare(uri, uri.Length - l, scriptEndings[i], 0, l, true) == 0) {
          isscript = true; break;
        }
      }

      if (uri == "/") {
        isscript = true;
      }
      else if (scriptNoExtension && uri.EndsWith("/")) {
        isscript = true;
      }
      else if (scriptNoExtension && !isscript) {
        int pos2 = uri.LastIndexOf('/');
        if (pos2 >= 0 && uri.IndexOf('.', pos2 + 1) < 0) {
          isscript = true;
        }
      }

      if (!isscript && ScriptIncludes != null) {
        for (int i = 0; i < ScriptIncludes.Length; i++) {
          if (StringFunctions.Matches(uri, ScriptIncludes[i])) {
            isscript = true; break;
          }
        }
      }
      if (isscript && scriptExceptions != null) {
        for (int i = 0; i < scriptExceptions.Length; i++) {
          if (StringFunctions.Matches(uri, scriptExceptions[i])) {
            return false;
          }
        }
      }
      return isscript;
    }

    /// <summary>
    /// Returns false when no async endings are configured, even if includes exist; otherwise
    /// matching works like IsScript without the extension rules.
    /// </summary>
    public bool IsAsync(string uri) {
      bool isasync = false;
      if (asyncEndings == null) return false;
      for (int i = 0; i < asyncEndings.Length; i++) {
        int l = asyncEndings[i].Length;
        if (uri.Length >= l && string.Compare(uri, uri.Length - l, asyncEndings[i], 0, l, true) == 0) { isasync = true; break; }
      }

      if (!isasync && asyncIncludes != null) {
        for (int i = 0; i < asyncIncludes.Length; i++) {
          if (StringFunctions.Matches(uri, asyncIncludes[i])) {
            isasync = true; break;
          }
        }
      }
      if (isasync && asyncExceptions != null) {
        for (int i = 0; i < asyncExceptions.Length; i++) {
          if (StringFunctions.Matches(uri, asyncExceptions[i])) {
            return false;
          }
        }
      }
      return isasync;
    }

    /// <summary>
    /// Marks every column as absent and resets the column count; run on Open and at each #Fields
    /// header.
    /// </summary>
    private void ClearPositions() {
      fieldcount = 0;
      pos_date = -1;
      pos_time = -1;
      pos_c_ip = -1;
      pos_cs_username = -1;
      pos_cs_method = -1;
      pos_cs_uri = -1;
      pos_cs_uri_stem = -1;
      pos_cs_uri_query = -1;
      pos_sc_status = -1;
      pos_sc_bytes = -1;
      pos_time_taken = -1;
      pos_cs_user_agent = -1;
      pos_cs_cookie = -1;
      pos_sessionid = -1;
      pos_ipfield = -1;
      pos_cs_referer = -1;
	  pos_cs_host = -1;
    }

    bool Refers(string url, string referer) {
      if (referer.Length < 8) return false;
      int epos = referer.IndexOf('/', referer.StartsWith("https://") ? 8 : 7);
      if (epos >= 0) {
        if (string.Compare(referer, epos, url, 0, url.Length, true) == 0) return true;
        if (referer.EndsWith("/")) {
          url = url.ToLower();
          int pos2 = url.IndexOf("index");
          if (pos2 < 0) pos2 = url.IndexOf("default");
          if (pos2 >= 0 && string.Compare(referer, epos, url, 0, pos2, true) == 0) return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Searches the bucket for the address first and then bucket -1, returning the first range that
    /// contains the address, or null when none does.
    /// </summary>
    string GetCountry(uint ip) {
      if (IPIndex != null) {
        int key = (int)(ip / Constants.BlockSize);
        if (IPIndex.ContainsKey(key)) {
          IPRange[] iprs = IPIndex[key].ToArray();
          for (int i = 0; i < iprs.Length; i++) {
            if (iprs[i].IPStart <= ip && iprs[i].IPEnd >= ip) {
              return iprs[i].Country;
            }
          }
        }
        if (IPIndex.ContainsKey(-1)) {
          IPRange[] iprs = IPIndex[-1].ToArray();
          for (int i = 0; i < iprs.Length; i++) {
            if (iprs[i].IPStart <= ip && iprs[i].IPEnd >= ip) {
              return iprs[i].Country;
            }
          }
        }
      }
      return null;
    }
    #endregion
  }
}
