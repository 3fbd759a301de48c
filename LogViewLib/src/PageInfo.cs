/*
 * Holds statistics for one page identified by Key: hit counters, collections of neighbouring and
 * referring pages, and a running average of time values.
 */
namespace LogViewLib
{
    public class PageInfo
    {
        public string Key;
        public int TotalCount;
        public int EntryCount;
        public int NewEntryCount;
        public int ExternalEntryCount;
        public int PredecessorCount;
        public int StayCount;
        public int SuccessorCount;
        /// <summary>
        /// Example: TotalCount 10, StayCount 2 and SuccessorCount 5 give 3 exits.
        /// </summary>
        public int Exits { get { return TotalCount - StayCount - SuccessorCount; } }
        public int Visits { get { return EntryCount + PredecessorCount; } }
        public NameObjectCollection Successors;
        public NameObjectCollection ExternalReferers;
        public NameObjectCollection Predecessors;
        public double TimeAverage;
        public int TimeCount;

        public PageInfo(string key)
        {
            this.Key = key;
            this.TotalCount = 0;
            this.EntryCount = 0;
            this.SuccessorCount = 0;
            this.TimeCount = 0;
            this.TimeAverage = 0;
            // The three collections start empty rather than null; counters not assigned here start
            // at zero by default.
            this.Successors = new NameObjectCollection();
            this.ExternalReferers = new NameObjectCollection();
            this.Predecessors = new NameObjectCollection();
        }
    }
}
