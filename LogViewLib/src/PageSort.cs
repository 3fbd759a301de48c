namespace LogViewLib
{
    /// <summary>
    /// Sort orders of PageComparer.
    /// </summary>
    public enum PageSort { Key, EntryCount, TotalCount, NewEntryCount, ExitCount }
}
