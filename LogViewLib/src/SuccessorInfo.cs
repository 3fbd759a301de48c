namespace LogViewLib
{
    /// <summary>
    /// A page or referer host that follows or precedes a page, with how often and after how long.
    /// </summary>
    public class SuccessorInfo
    {
        public string Key;
        public int Count;
        public double TimeAverage;
        public int TimeCount;

        public SuccessorInfo(string key)
        {
            this.Key = key;
        }
    }
}
