/*
 * Data-contract settings for LogfileMerger: which columns to keep, which cookie names to retain in
 * cs(Cookie), and which URI patterns drop a record.
 */
using System.Runtime.Serialization;

namespace LogViewLib
{
    [DataContract]
    public class ShrinkDefinition
    {
        [DataMember]
        public string[] Columns;
        [DataMember]
        public bool ShrinkCookies;
        [DataMember]
        public string[] Cookies;
        [DataMember]
        public bool ExcludeUris;
        [DataMember]
        public string[] Excludes;

        /// <summary>
        /// Fills the column and cookie lists with defaults and turns cookie shrinking on; the URI
        /// exclusion settings stay as they were.
        /// </summary>
        public void SetDefaultValues()
        {
            Columns = new string[] {"date", "time", "c-ip", "cs-method", "cs-uri-stem", "cs-uri-query", "sc-status", "cs-host", "cs(User-Agent)", "cs(Cookie)", "cs(Referer)", "cs(Host)"};
            ShrinkCookies = true;
            Cookies = new string[] { "_ga=", "ASP.NET_SessionId=" };
            
        }

    }
}
