/*
 * Merges several W3C extended-format web logs into one file in time order. Run opens a
 * LogfileReader for each source; each reader parses header directives and splits data lines into
 * fields. Run keeps only the columns every source shares, narrowed further when a ShrinkDefinition
 * is given, and writes a fresh header. It then repeatedly writes the record with the earliest
 * timestamp among all readers and advances that reader. The ShrinkDefinition can also drop records
 * by URI and trim the cookie column, and results reach callers through events rather than return
 * values or exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LogViewLib
{
    /// <summary>
    /// Carries either a percentage, for Progress events computed from byte counts, or a result
    /// text, for Finished events; Run sets only one of the two per event.
    /// </summary>
    public class MergeEventArgs : EventArgs
    {
        public int Progress { get; set; }
        public string Message { get; set; }
    }

    public class LogfileMerger
    {
        private List<string> sourceFiles;
        private string targetFile;
        /// <summary>
        /// Sum of the source file lengths and the denominator of progress percentages; Run adds
        /// each source file's length to it.
        /// </summary>
        private long totalBytes;
        /// <summary>
        /// Null means all shared columns are kept, no records are excluded and cookies are copied
        /// unchanged.
        /// </summary>
        private ShrinkDefinition shrink;
        /// <summary>
        /// Passed to every reader to choose its line splitter; in Run it also turns spaces inside
        /// values into '+' and a lone '?' into '-'.
        /// </summary>
        private bool advanced;

        public event EventHandler<MergeEventArgs> Finished;
        public event EventHandler<MergeEventArgs> Progress;

        /// <summary>
        /// Checked at the top of every merge iteration; when set, Run closes all readers, stops
        /// writing and reports a cancel message instead of counts.
        /// </summary>
        public bool Cancel { get; set; }
        /// <summary>
        /// Full exception text, including the stack trace, set only when Run fails; the Finished
        /// message carries just the exception's message.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Runs the whole merge synchronously on the caller's thread; exceptions raised while
        /// merging are caught, open files are closed and the outcome goes to Finished.
        /// </summary>
        public void Run()
        {
            List<LogfileReader> readers = new List<LogfileReader>();
            StreamWriter strw = null;
            try
            {
                int lines = 0;
                int written = 0;
                int errors = 0;

                // Sizes are summed before any reader opens, so a missing source fails here with
                // nothing yet to close.
                foreach (string s in sourceFiles)
                {
                    FileInfo fi = new FileInfo(s);
                    totalBytes += fi.Length;
                }

                foreach (string s in sourceFiles)
                {
                    // Each constructor already reads up to the first data line, so a bad header or
                    // first record throws into the catch block, which closes only the readers
                    // added so far.
                    LogfileReader reader = new LogfileReader(s, advanced);
                    readers.Add(reader);
                }
                foreach (LogfileReader reader in readers)
                {
                    // A file that ended before any data line following a #Fields directive has no
                    // current record, and the merge stops before anything is written.
                    if (!reader.Reading)
                    {
                        throw new ApplicationException("Invalid data in " + reader.Filename);
                    }
                }
                // Output columns are those present in every file, in the first file's order.
                // Example: first file 'date time c-ip cs-uri-stem', second 'time date cs-uri-stem
                // sc-status' gives 'date time cs-uri-stem'. Copies are iterated so Remove does not
                // disturb the loop, and an empty source list throws at readers[0] and ends in the
                // catch block.
                List<string> cols = new List<string>(readers[0].Columns);
                for (int i = 1; i < readers.Count; i++)
                {
                    foreach (string s in new List<string>(cols))
                    {
                        if (!readers[i].Columns.Contains(s))
                        {
                            cols.Remove(s);
                        }
                    }
                }
                // Shrinking only narrows the shared set; names listed in the ShrinkDefinition but
                // missing from a file are not added.
                if (shrink != null)
                {
                    foreach (string s in new List<string>(cols))
                    {
                        if (!shrink.Columns.Contains(s))
                        {
                            cols.Remove(s);
                        }
                    }
                }
                // The header date is the earliest #Date or #Start-Date among the sources, written
                // with a midnight time; each record is still timed by its own file's date.
                DateTime defaultDate = readers[0].DefaultDate;
                for (int i = 1; i < readers.Count; i++)
                {
                    if (readers[i].DefaultDate < defaultDate)
                    {
                        defaultDate = readers[i].DefaultDate;
                    }
                }
                // Overwrites any existing target (append is false) using Encoding.Default, the
                // same encoding the readers use.
                strw = new StreamWriter(targetFile, false, Encoding.Default);
                strw.WriteLine("#Software: Telbera Logfile Merger");
                strw.WriteLine("#Version: 1.0");
                strw.WriteLine("#Date: {0:yyyy-MM-dd} 00:00:00", defaultDate);
                strw.Write("#Fields:");
                foreach (string s in cols)
                {
                    strw.Write(" " + s);
                }
                strw.WriteLine();
                // Each pass picks the reader whose current record is earliest, writes it and
                // advances only that reader, so the output is in time order as far as each source
                // is.
                while (true)
                {
                    if (Cancel)
                    {
                        foreach (LogfileReader r in readers)
                        {
                            r.Cancel();
                        }
                        break;
                    }
                    // Strict < sends ties to the reader earliest in sourceFiles; exhausted readers
                    // are skipped because Reading is false for them.
                    DateTime min = DateTime.MaxValue;
                    int minpos = -1;
                    for (int i = 0; i < readers.Count; i++)
                    {
                        if (readers[i].Reading && readers[i].CurrentTime < min)
                        {
                            min = readers[i].CurrentTime;
                            minpos = i;
                        }
                    }
                    // No reader has a record left.
                    if (minpos == -1)
                    {
                        break;
                    }
                    LogfileReader reader = readers[minpos];
                    // The record is kept unless exclusion is fully configured and its cs-uri-stem
                    // matches a pattern; a file without that column yields '-', which is matched
                    // instead. Excluded records still advance their reader and count toward
                    // progress.
                    if (shrink == null || !shrink.ExcludeUris || shrink.Excludes == null || !IsExcluded(reader["cs-uri-stem"]))
                    {
                        for (int i = 0; i < cols.Count; i++)
                        {
                            if (i > 0)
                            {
                                strw.Write(" ");
                            }
                            // The cookie column is filtered only when cookie shrinking is on and a
                            // cookie list exists; every other column is copied.
                            if (shrink == null || !shrink.ShrinkCookies || shrink.Cookies == null || cols[i] != "cs(Cookie)")
                            {
                                string str = reader[cols[i]];
                                // Output fields are separated by single spaces, so a space inside
                                // a value would read back as two fields; '+' replaces it.
                                if (advanced && str.Contains(' '))
                                {
                                    str = str.Replace(' ', '+');
                                }
                                if (advanced && str == "?")
                                {
                                    str = "-";
                                }
                                strw.Write(str);
                            }
                            else
                            {
                                strw.Write(FilterCookies(reader[cols[i]]));
                            }
                        }
                        strw.WriteLine();
                        written++;
                    }
                    // Advancing replaces the reader's fields, so this must follow the write. Lines
                    // whose parsing throws are skipped and added to errors instead of ending the
                    // merge.
                    reader.ReadNext(ref errors);

                    lines++;
                    // Progress fires every 10,000 consumed records. Example: 5,000,000 bytes read
                    // of 20,000,000 total gives 25.
                    if (lines % 10000 == 0)
                    {
                        if (Progress != null)
                        {
                            long cur = 0;
                            foreach (LogfileReader r in readers)
                            {
                                cur += r.BytesRead;
                            }
                            double perc = (double)cur / totalBytes * 100;
                            Progress(this, new MergeEventArgs()
                            {
                                Progress = (int)perc
                            });
                        }
                    }
                }
                // Closed before Finished so handlers see a complete file; after a cancel the
                // output keeps the lines written so far.
                strw.Close();
                string msg;
                if (Cancel)
                {
                    msg = "Merging cancelled.";
                }
                else
                {
                    // written leaves out excluded records, and errors counts skipped lines from
                    // every reader.
                    msg = "Merging complete. " + written + " lines written, " + errors + " errors.";
                }
                if (Finished != null)
                {
                    Finished(this, new MergeEventArgs()
                    {
                        Message = msg
                    });
                }
            }
            catch (Exception exc)
            {
                // Closes whatever was opened before the failure; readers already at end of file
                // skip their close.
                foreach (LogfileReader r in readers)
                {
                    r.Cancel();
                }
                if (strw != null)
                {
                    strw.Close();
                }
                ErrorMessage = exc.ToString();
                if (Finished != null)
                {
                    Finished(this, new MergeEventArgs()
                    {
                        Message = "An error occured: " + exc.Message
                    });
                }
            }
        }

        /// <summary>
        /// Keeps only the ';'-separated cookies whose start matches an entry of shrink.Cookies,
        /// ignoring case, and joins them with ';+'. Example with entries 'sid=' and 't=':
        /// 'sid=x;+a=1;+t=y' becomes 'sid=x;+t=y'. A '-' value, or one with no match, gives an
        /// empty string.
        /// </summary>
        private string FilterCookies(string str)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            string[] split = str.Split(';');
            // Every piece after the first begins with the character that followed its ';' (the '+'
            // in ';+'), which start skips both for matching and for copying.
            int start = 0;
            for (int i = 0; i < split.Length; i++)
            {
                if (i > 0)
                {
                    start = 1;
                }
                for (int c = 0; c < shrink.Cookies.Length; c++)
                {
                    // Only the first cookie-entry-length characters are compared, so each entry
                    // acts as a prefix; a piece matching several entries is appended once per
                    // match.
                    if (split[i] != "-" && split[i].Length > 0 && String.Compare(split[i], start, shrink.Cookies[c], 0, shrink.Cookies[c].Length, true) == 0)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            sb.Append(";+");
                        }
                        sb.Append(split[i].Substring(start));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// True when the URI matches any exclusion pattern, each a single StringFunctions.Matches
        /// pattern with an optional leading or trailing '*', compared without case.
        /// </summary>
        private bool IsExcluded(string uri)
        {
            for (int i = 0; i < shrink.Excludes.Length; i++)
            {
                if (StringFunctions.Matches(uri, shrink.Excludes[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public LogfileMerger(List<string> sourceFiles, string targetFile, ShrinkDefinition shrink, bool advanced)
        {
            this.sourceFiles = sourceFiles;
            this.targetFile = targetFile;
            this.shrink = shrink;
            this.advanced = advanced;
        }

        /// <summary>
        /// Streams one log file record by record. It keeps the current data line split into fields,
        /// the column layout from the latest #Fields directive and the date from the latest #Date
        /// directive, and derives CurrentTime for each record.
        /// </summary>
        class LogfileReader
        {
            /// <summary>
            /// Characters of every line read plus two per line; Run compares this total with file
            /// lengths for progress.
            /// </summary>
            public long BytesRead { get; private set; }

            private StreamReader reader;

            public string Filename { get; private set; }
            public List<string> Columns { get; private set; }
            /// <summary>
            /// Maps each column name to its field index in a data line; an index exceeds the name's
            /// position in Columns when request-time markers come before it.
            /// </summary>
            private Dictionary<string, int> colPos;
            /// <summary>
            /// Exact number of fields a data line must have to be accepted.
            /// </summary>
            private int numberOfCols;
            private string[] fields;
            private int outOfOrder;
            private int lines;

            public bool Advanced { get; set; }

            /// <summary>
            /// False once the end of file is reached, or when no data line was ever found.
            /// </summary>
            public bool Reading { get { return fields != null; } }

            /// <summary>
            /// Returns '-' for columns the current layout lacks, so Run can ask any reader for any
            /// shared name even after a later #Fields line changes that file's layout.
            /// </summary>
            public string this[string col]
            {
                get
                {
                    if (colPos.ContainsKey(col))
                    {
                        return fields[colPos[col]];
                    }
                    return "-";
                }
            }
            /// <summary>
            /// Date for records without a date column, taken from the latest #Date or #Start-Date
            /// directive; DateTime.MinValue until one appears.
            /// </summary>
            public DateTime DefaultDate { get; private set; } = DateTime.MinValue;
            private DateTime lastTime = DateTime.MinValue;
            public DateTime CurrentTime { get; private set; } = DateTime.MinValue;

            public LogfileReader(string filename, bool advanced)
            {
                this.Filename = filename;
                this.Advanced = advanced;
                // Uses a 1,000,000-character read buffer and the default encoding without
                // byte-order-mark detection.
                reader = new StreamReader(filename, Encoding.Default, false, 1000000);
                // Moves to the first data record; parse failures here reach the caller, unlike in
                // ReadNext(ref int).
                ReadNext();
            }

            /// <summary>
            /// Keeps reading until a line parses or the file ends, adding one to errors for each
            /// line whose parsing threw.
            /// </summary>
            public bool ReadNext(ref int errors)
            {
                while (true)
                {

                    try
                    {
                        return ReadNext();
                    }
                    catch
                    {
                        errors++;
                    }
                }
            }

            /// <summary>
            /// Reads lines until a data line appears after a #Fields directive, applying directives
            /// on the way, and returns false after closing the file at its end. Data lines met
            /// before any #Fields directive are skipped.
            /// </summary>
            public bool ReadNext()
            {
                string line;
                string[] split;
                while (true)
                {
                    if ((line = reader.ReadLine()) == null)
                    {
                        fields = null;
                        reader.Close();
                        return false;
                    }
                    lines++;
                    // Counts characters rather than encoded bytes, plus two for the line break.
                    BytesRead += line.Length + 2;
                    if (Advanced)
                    {
                        split = LogFileAnalyzer.AdvancedSplit(line);
                    }
                    else
                    {
                        split = line.Split(' ');
                    }
                    // An empty line has no first character and throws here; the error-counting
                    // overload absorbs that.
                    if (split[0][0] == '#')
                    {
                        if (split[0] == "#Date:" || split[0] == "#Start-Date:")
                        {
                            this.DefaultDate = ParseDate(split[1]);
                        }
                        else if (split[0] == "#Fields:")
                        {
                            // A new #Fields directive replaces the whole layout. Each
                            // BeginRequest-UTC or EndRequest-UTC name stands for two data fields
                            // and is not exposed as a column. Example: '#Fields: date
                            // BeginRequest-UTC time' maps date to 0 and time to 3, and
                            // numberOfCols becomes 4.
                            colPos = new Dictionary<string, int>();
                            Columns = new List<string>();
                            int extra = 0;
                            for (int i = 1; i < split.Length; i++)
                            {
                                if (split[i] == "BeginRequest-UTC" || split[i] == "EndRequest-UTC")
                                {
                                    extra++;
                                }
                                else
                                {
                                    Columns.Add(split[i]);
                                    colPos.Add(split[i], i - 1 + extra);
                                }
                            }
                            numberOfCols = split.Length - 1 + extra;
                        }
                    }
                    else if (colPos != null)
                    {
                        // Hier kommt eine Logzeile
                        break;
                    }
                }
                // A line with the wrong field count throws before fields changes, so the previous
                // record stays current.
                if (split.Length != numberOfCols)
                {
                    throw new ApplicationException("Uncorrect number of fields");
                }
                fields = split;
                lastTime = CurrentTime;
                // A record carries either its own date plus a time, or only a time added to
                // DefaultDate; a layout without a time column throws here.
                if (colPos.ContainsKey("date"))
                {
                    CurrentTime = ParseDate(fields[colPos["date"]]) + ParseTime(fields[colPos["time"]]);
                }
                else
                {
                    CurrentTime = DefaultDate + ParseTime(fields[colPos["time"]]);
                }
                return true;
            }

            /// <summary>
            /// Closes the stream only while a record is current; at end of file ReadNext has
            /// already closed it.
            /// </summary>
            public void Cancel()
            {
                if (fields != null)
                {
                    reader.Close();
                }
            }

            /// <summary>
            /// Reads fixed positions of a yyyy-MM-dd value: the year from 0-3, the month from 5-6
            /// and the day from 8-9; the separators are not checked.
            /// </summary>
            public static DateTime ParseDate(string s)
            {
                return new DateTime(int.Parse(s.Substring(0, 4)), int.Parse(s.Substring(5, 2)), int.Parse(s.Substring(8, 2)));
            }

            /// <summary>
            /// Accepts hh:mm:ss, or hh:mm:ss.fff with milliseconds when the text is exactly 12
            /// characters. Example: '01:02:03.450' gives 1 h 2 min 3 s 450 ms.
            /// </summary>
            public static TimeSpan ParseTime(string s)
            {
                if (s.Length == 12)
                {
                    return new TimeSpan(0, int.Parse(s.Substring(0, 2)), int.Parse(s.Substring(3, 2)), int.Parse(s.Substring(6, 2)), int.Parse(s.Substring(9)));
                }
                return new TimeSpan(int.Parse(s.Substring(0, 2)), int.Parse(s.Substring(3, 2)), int.Parse(s.Substring(6, 2)));
            }
        }
    }
}
