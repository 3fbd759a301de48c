/*
 * Orders PageInfo objects for the non-generic sort APIs by the PageSort key chosen at
 * construction.
 */
using System.Collections;

namespace LogViewLib
{
    public class PageComparer : IComparer
    {
        private PageSort sort;

        public PageComparer(PageSort sort)
        {
            this.sort = sort;
        }

        #region IComparer Members

        public int Compare(object x, object y)
        {
            // Key sorts ascending, while every count sorts descending because the operands are
            // swapped. An unknown PageSort treats all pages as equal, and both arguments must be
            // PageInfo instances.
            PageInfo p1 = (PageInfo)x;
            PageInfo p2 = (PageInfo)y;
            switch (sort)
            {
                case PageSort.Key:
                    return p1.Key.CompareTo(p2.Key);
                case PageSort.EntryCount:
                    return p2.EntryCount.CompareTo(p1.EntryCount);
                case PageSort.TotalCount:
                    return p2.TotalCount.CompareTo(p1.TotalCount);
                case PageSort.NewEntryCount:
                    return p2.NewEntryCount.CompareTo(p1.NewEntryCount);
                case PageSort.ExitCount:
                    return p2.Exits.CompareTo(p1.Exits);
                default:
                    return 0;
            }
        }

        #endregion
    }
}
