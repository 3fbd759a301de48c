/*
 * Serializable record of one request line: values such as time, client address, user, method, URL
 * parts, status, sizes and headers, display values for flags, text and checkpoints, and the raw
 * line text.
 */
using System;

namespace LogViewLib
{
    [Serializable]
    public class RequestInfo
    {
        public bool IsScript;
        public bool IsAsync;
        public DateTime Time;
        public string IPAddress;
        public string Username;
        public string Method;
        public string Url;
        public string QueryString;
        public string Status;
        public int Bytes;
        public int TimeTaken;
        public string UserAgent;
        public string Cookie;
        public string SessionID;
        public string Referer;
        public string Host;
        public string DisplayFlag;
        public string DisplayRefererFlag;
        public string DisplayText;
        public int DisplayCheckpoint;
        public string OriginalLine;
    }
}
