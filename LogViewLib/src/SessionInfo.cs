/*
 * Describes one visitor session identified by a SessionKey of address, user agent and cookie. It
 * holds the session's file positions, time span, request and error counters, client details,
 * per-minute statistics and the page and time seen last. Fields marked XmlIgnore are left out of
 * XML serialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LogViewLib
{
    [Serializable]
    public class SessionInfo
    {
        public SessionKey Key;
        public long StartPos;
        public long EndPos;
        public DateTime StartTime;
        public DateTime EndTime;
        public int Hits;
        public int Scripts;
        public int AsyncRequests;
        public int Pages;
        public int Redirects;
        public int ClientErrors;
        public int ServerErrors;
        public uint IPAddress;
        public string Country;
        public string HostName;
        public string UserAgent;
        public string Referer;
        public string EntryScript;
        public string LastScript;
        public string LastCookie;
        public string HostHeader;
        public int[] Flags;
        public int[] Paths;

        /// <summary>
        /// Excluded from XML serialization, as are Active, Row, StartSecond and EndSecond below.
        /// </summary>
        [XmlIgnore()]
        public NameObjectCollection[] IDs;
        public long DateDefPos;
        public long FieldDefPos;
        [XmlIgnore()]
        public bool Active;
        [XmlIgnore()]
        public int Row;
        [XmlIgnore()]
        public int StartSecond;
        [XmlIgnore()]
        public int EndSecond;
        public long[] Positions;
        /// <summary>
        /// Collects positions while the session is being built; CopyPositions moves them into
        /// Positions.
        /// </summary>
        internal ArrayList positions;
        public Dictionary<short, int> PagesPerMinute;
        public Dictionary<short, int> AsyncPerMinute;
        public Dictionary<short, TimeTaken> TimeTakenPerMinute;
        public Dictionary<short, float> TimeTotal;
        public int TimeTakenMax;
        public PageInfo LastPage;
        public DateTime LastTime;
        public DateTime RemoveDelayed;

        /// <summary>
        /// Copies the list into a long array and then drops it, so later calls do nothing until
        /// positions is filled again.
        /// </summary>
        internal void CopyPositions()
        {
            if (positions != null)
            {
                Positions = new long[positions.Count];
                positions.CopyTo(Positions);
                positions = null;
            }
        }
    }

    /// <summary>
    /// Identifies a session by address, user agent and cookie. Hashing uses only the address, so
    /// keys from one address share a hash code while Equals still tells them apart by all three
    /// values; Equals expects another SessionKey.
    /// </summary>
    public class SessionKey
    {
        public string IPAddress;
        public string UserAgent;
        public string Cookie;

        public SessionKey() { }

        public SessionKey(string ipAddress, string userAgent, string cookie)
        {
            this.IPAddress = ipAddress;
            this.UserAgent = userAgent;
            this.Cookie = cookie;
        }

        public override int GetHashCode()
        {
            return IPAddress.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            SessionKey k = (SessionKey)obj;
            return IPAddress == k.IPAddress && UserAgent == k.UserAgent && Cookie == k.Cookie;
        }

        public override string ToString()
        {
            // Example: address 'a', agent 'b' and no cookie give 'a:b:NULL'.
            return IPAddress + ":" + UserAgent + ":" + (Cookie == null ? "NULL" : Cookie);
        }
    }
}
