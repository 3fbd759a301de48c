/*
 * Adds up per-session statistics into totals, per-flag counters and per-ID counters for an
 * analysis set. A Counter is built from AnalyzerSettings, which fixes how many flag and ID slots
 * it holds. Count then walks a Sessions collection and adds each selected session's hits, pages,
 * async requests and flag or ID values into CounterSet objects. Per-ID results are read back
 * through GetSortedIDCounters, ordered by CounterComparer.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace LogViewLib
{
    /// <summary>
    /// Set of hits,pages,sessions,async requests
    /// </summary>
    public class CounterSet
    {
        /// <summary>
        /// Name of this counter set, i.e flag name, customer ID etc, item uri, etc.
        /// </summary>
        public string Value;

        /// <summary>
        /// Hit counts total
        /// </summary>
        public int TotalHits;

        /// <summary>
        /// Page counts total over all sessions
        /// </summary>
        public int TotalPages;

        /// <summary>
        /// Ajax request counts
        /// </summary>
        public int TotalAsyncRequests;

        /// <summary>
        /// Sessions with at least one page or one async request
        /// </summary>
        public int TotalSessions;

        /// <summary>
        /// Sessions with at least one page, used for conversion rates
        /// </summary>
        public int TotalPageSessions;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="val">Name set</param>
        public CounterSet(string val)
        {
            Value = val;
            TotalHits = 0;
            TotalPages = 0;
            TotalAsyncRequests = 0;
            TotalSessions = 0;
            TotalPageSessions = 0;
        }


    }

    /// <summary>
    /// Sorts counter sets by hits or sessions, highest first
    /// </summary>
    public class CounterComparer : IComparer
    {
        CounterSort sort;
        public CounterComparer(CounterSort sort)
        {
            this.sort = sort;
        }
        /// <summary>
        /// Casts both arguments to CounterSet, so a list holding any other type throws
        /// InvalidCastException. Any sort value other than Hits compares TotalSessions.
        /// </summary>
        public int Compare(object x, object y)
        {
            CounterSet a = (CounterSet)x;
            CounterSet b = (CounterSet)y;
            if (sort == CounterSort.Hits)
            {
                // Negating CompareTo puts larger totals first. Equal totals return 0, and
                // ArrayList.Sort is not stable, so the order of ties is not fixed.
                return -a.TotalHits.CompareTo(b.TotalHits);
            }
            else
            {
                return -a.TotalSessions.CompareTo(b.TotalSessions);
            }
        }
    }

    /// <summary>
    /// IP distribution
    /// </summary>
    public class CounterItem
    {
        public CounterItem(string name, int count)
        {
            Name = name;
            Count = count;
        }

        public CounterItem()
        { }

        public string Name { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// Two types of session related accounting.
    /// </summary>
    public enum CounterSort { Hits, Sessions }

    /// <summary>
    /// Session summary data and conversion per flag data
    /// </summary>
    public class Counter
    {
        /// <summary>
        /// The settings are kept so Count reads the same flag and ID definitions, by index, that
        /// sized the counter lists in the constructor.
        /// </summary>
        private AnalyzerSettings settings;
        private CounterSet totals;
        public CounterSet Totals
        {
            get { return totals; }
        }

        public int IPs { get; set; }

        /// <summary>
        /// Holds one CounterSet per entry of settings.FlagDefinitions, at the same index, named
        /// after that flag.
        /// </summary>
        private ArrayList flagCounters;
        public ArrayList FlagCounters
        {
            get { return flagCounters; }
        }
        /// <summary>
        /// Holds one NameObjectCollection per entry of settings.IDDefinitions, at the same index.
        /// Each maps an ID value to its CounterSet.
        /// </summary>
        private ArrayList idCounters;

        public ArrayList IDCounters
        {
            get { return idCounters; }
        }
        public ArrayList GetSortedIDCounters(int index, CounterSort sort)
        {

            // The values are copied into a new ArrayList, so sorting never reorders the collection
            // held in idCounters.
            ArrayList names = new ArrayList(((NameObjectCollection)this.IDCounters[index]).AllValues);
            names.Sort(new CounterComparer(sort));
            return names;
        }


        /// <summary>
        /// List sizes come from the definition counts at construction time. If definitions are
        /// added later, Count indexes past the end of these lists.
        /// </summary>
        public Counter(AnalyzerSettings settings)
        {
            this.settings = settings;
            totals = new CounterSet(string.Empty);
            flagCounters = new ArrayList();
            idCounters = new ArrayList();
            IPs = 0;
            for (int i = 0; i < settings.FlagDefinitions.Count; i++)
            {
                flagCounters.Add(new CounterSet(settings.FlagDefinitions[i].Name));
            }
            for (int i = 0; i < settings.IDDefinitions.Count; i++)
            {
                idCounters.Add(new NameObjectCollection());
            }
        }

        /// <summary>
        /// Totals accumulate across calls and are never reset, so calling Count twice on the same
        /// sessions doubles every total except IPs.
        /// </summary>
        public void Count(Sessions sessions, bool all)
        {
            // Maps each IP address to its session count. Only the number of distinct keys is kept,
            // in IPs.
            Dictionary<uint, int> ips = new Dictionary<uint, int>();

            foreach (SessionInfo session in sessions)
            {
                // With all set to false, only active sessions are counted.
                if (session.Active || all)
                {
                    int day = session.StartTime.Day;
                    totals.TotalHits += session.Hits;
                    totals.TotalPages += session.Pages;
                    totals.TotalAsyncRequests += session.AsyncRequests;
                    totals.TotalSessions++;
                    // TotalPageSessions is kept only on the totals; flag and ID counters get no
                    // page or async figures from this method.
                    if (session.Pages > 0)
                    {
                        totals.TotalPageSessions++;
                    }
                    if (ips.ContainsKey(session.IPAddress))
                    {
                        ips[session.IPAddress]++;
                    }
                    else
                    {
                        ips.Add(session.IPAddress, 1);
                    }
                    for (int i = 0; i < settings.FlagDefinitions.Count; i++)
                    {
                        // A flag whose two compute options are both off keeps the zero totals its
                        // CounterSet was created with.
                        if (settings.FlagDefinitions[i].ComputeHitTotal || settings.FlagDefinitions[i].ComputeSessionTotal)
                        {
                            CounterSet counterSet = (CounterSet)this.flagCounters[i];
                            // The session's flag value is added as hits. The session counts toward
                            // TotalSessions only if that value is above zero.
                            counterSet.TotalHits += session.Flags[i];
                            if (session.Flags[i] > 0)
                            {
                                counterSet.TotalSessions++;
                            }
                        }
                    }
                    for (int i = 0; i < settings.IDDefinitions.Count; i++)
                    {
                        if (settings.IDDefinitions[i].ComputeHitTotal || settings.IDDefinitions[i].ComputeSessionTotal)
                        {
                            NameObjectCollection counterSet = (NameObjectCollection)this.idCounters[i];
                            NameObjectCollection names = session.IDs[i];

                            // A session with no values for this ID class adds nothing to it.
                            if (names != null)
                            {
                                foreach (string id in names)
                                {
                                    // Each ID value gets its CounterSet on first sight. Example:
                                    // one session with IDs[0] holding "A" = 3 and another with "A"
                                    // = 2 give one CounterSet "A" with TotalHits 5 and
                                    // TotalSessions 2.
                                    CounterSet cs = (CounterSet)counterSet[id];
                                    if (cs == null)
                                    {
                                        cs = new CounterSet(id);
                                        counterSet.Add(id, cs);
                                    }
                                    cs.TotalHits += (int)names[id];
                                    cs.TotalSessions++;
                                }
                            }
                        }
                    }
                }
            }
            // IPs is replaced on each call, not added to, unlike the other totals.
            this.IPs = ips.Count;
        }
    }

}
