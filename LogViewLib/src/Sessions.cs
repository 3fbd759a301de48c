using System;
using System.Collections;

namespace LogViewLib
{
    /// <summary>
    /// The sessions of an analysis, in the order they were started.
    /// </summary>
    public class Sessions : CollectionBase
    {
        public SessionInfo this[int index]
        {
            get { return ((SessionInfo)List[index]); }
            set { List[index] = value; }
        }

        public int Add(SessionInfo value)
        {
            return (List.Add(value));
        }

        public int IndexOf(SessionInfo value)
        {
            return (List.IndexOf(value));
        }
    }
}
