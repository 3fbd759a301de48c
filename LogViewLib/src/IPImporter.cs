/*
 * Loads IP-to-country ranges from a comma-separated file into a list of IPRange, reporting through
 * events. Run reads the file one line at a time through ReadCsvLine and keeps only rows whose
 * first two fields are numeric. It converts those fields to start and end addresses and takes the
 * upper-cased third field as the country. Progress is raised every 200 accepted rows. Finished is
 * raised once at the end, with an error text and IPRanges set to null on cancellation or
 * exception. Both events are invoked without a null check, so handlers must be attached before
 * Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LogViewLib
    {
    public class IPImporterEventArgs : EventArgs
        {
        public int Progress { get; set; }
        public string Error { get; set; }
        }

    public class IPImporter
        {
        public string Filename { get; private set; }
        public List<IPRange> IPRanges { get; private set; }
        /// <summary>
        /// Checked before each row is handled. Setting it stops the read, discards the ranges and
        /// reports "Operation cancelled.".
        /// </summary>
        public bool Cancel { get; set; }

        public long TotalBytes { get; private set; }
        /// <summary>
        /// Counts the characters of each line plus two for a line break, an estimate compared
        /// against the file's byte length.
        /// </summary>
        public long BytesRead { get; private set; }

        public event EventHandler<IPImporterEventArgs> Progress;
        public event EventHandler<IPImporterEventArgs> Finished;

        public void Run()
            {
            StreamReader sr = null;
            try
                {
                IPRanges = new List<IPRange>();
                var fileInfo = new FileInfo(Filename);
                TotalBytes = fileInfo.Length;
                BytesRead = 0;

                sr = new StreamReader(Filename, Encoding.Default);

                string[] fields;

                int i = 0;

                while ((fields = ReadCsvLine(sr)) != null)
                    {
                    if (Cancel)
                        break;

                    // Header rows or other non-numeric rows are skipped. A numeric row also needs
                    // a third field; without one the index throws, and Run ends through the catch.
                    if (AddrConv.IsNumeric(fields[0]) && AddrConv.IsNumeric(fields[1]))
                        {
                        var range = new IPRange();
                        range.IPStart = AddrConv.StringToUInt(fields[0].Trim());
                        range.IPEnd = AddrConv.StringToUInt(fields[1].Trim());
                        range.Country = fields[2].Trim().ToUpper();

                        IPRanges.Add(range);
                        i++;

                        // The value is a percentage of the estimated bytes read: after 50,000 of
                        // 200,000 it reports 25.
                        if (i % 200 == 0)
                            Progress(this, new IPImporterEventArgs
                                {
                                Progress = (int)((double)BytesRead / TotalBytes * 100.0)
                                });
                        }
                    }

                sr.Close();

                if (Cancel)
                    {
                    IPRanges = null;
                    Finished(this, new IPImporterEventArgs
                        {
                        Error = "Operation cancelled."
                        });
                    }
                else
                    Finished(this, new IPImporterEventArgs());
                }
            catch (Exception ex)
                {
                if (sr != null)
                    sr.Close();
                IPRanges = null;
                Finished(this, new IPImporterEventArgs
                    {
                    Error = ex.Message
                    });
                }
            }

        public IPImporter(string filename)
            {
            Filename = filename;
            }
        
        /// <summary>
        /// Splits one line on commas outside double quotes and returns null at end of input. A
        /// backslash stops the next character from toggling quoting, but an escaped comma still
        /// splits. The backslashes stay in the fields, and CleanStr removes only one enclosing pair
        /// of quotes, so "a,b",US gives a,b and US.
        /// </summary>
        private string[] ReadCsvLine(TextReader reader)
            {
            string line;
            var result = new List<string>();

            if ((line = reader.ReadLine()) != null)
                {
                BytesRead += line.Length + 2; // CRLF

                bool quoted = false;
                bool escaped = false;
                int lastPos = 0;

                for (int pos = 0; pos < line.Length; pos++)
                    {
                    if (line[pos] == '\\' && !escaped)
                        {
                        escaped = true;
                        continue;
                        }

                    if (line[pos] == '"' && !escaped)
                        quoted = !quoted;

                    if (!quoted && line[pos] == ',')
                        {
                        result.Add(CleanStr(line.Substring(lastPos, pos - lastPos)));
                        lastPos = pos + 1;
                        }

                    escaped = false;
                    }

                result.Add(CleanStr(line.Substring(lastPos)));
                }
            else
                return null;

            return result.ToArray();
            }

        /// <summary>
        /// Returns empty for null and otherwise cuts the string to at most length characters.
        /// </summary>
        private static string TruncateString(string s, int length)
            {
            if (s == null)
                return string.Empty;

            if (s.Length > length)
                return s.Substring(0, length);

            return s;
            }

        /// <summary>
        /// Strips one pair of quotes only when the string has at least two characters and starts
        /// and ends with a quote, so "" becomes empty and a lone quote is kept.
        /// </summary>
        private static string CleanStr(string s)
            {
            if (s.Length > 1)
                if (s[0] == '"' && s[s.Length-1] == '"')
                    return s.Substring(1, s.Length - 2);

            return s;
            }
        }
    }
