namespace LogViewLib
{
    /// <summary>
    /// Requests of one minute and their summed time taken in milliseconds.
    /// </summary>
    public class TimeTaken
    {
        public int Count;
        public float Time;
    }
}
