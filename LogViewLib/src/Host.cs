/*
 * Plain record of one host's address and name, with its session, page and hit counts.
 */
namespace LogViewLib
    {
    public class Host
	    {
		#region Define Attributes

        public string IPAddress;
		public string HostName;
        public int PageSessions;
		public int Sessions;
        public int Pages;
		public int Hits;
	    #endregion
	    }
    }
