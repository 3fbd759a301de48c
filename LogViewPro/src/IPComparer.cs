/*
 * Sorts IPInfo records in descending order of one statistic. The statistic is picked by a mode
 * number passed to the constructor: sessions, pages, hits, counter, or counter per session or per
 * page. Pairs that are not both IPInfo compare equal.
 */
using System;
using System.Collections;

namespace LogViewPro
{
    public class IPComparer : IComparer
    {
        /// <summary>
        /// Mode 1 to 6, fixed at construction; any other value makes every pair compare equal.
        /// </summary>
        private int sort;
        public IPComparer(int sort)
        {
            this.sort = sort;
        }
        public int Compare(object x,object y)
        {
            if((x is IPInfo)&&(y is IPInfo))
            {
                IPInfo a = (IPInfo)x;
                IPInfo b = (IPInfo)y;
                // Negating CompareTo reverses the order, so Sessions 5 against 3 gives -1 and 5
                // sorts first.
                if(sort == 1)
                    return (-a.Sessions.CompareTo(b.Sessions));
                else if(sort == 2)
                    return (-a.Pages.CompareTo(b.Pages));
                else if(sort == 3)
                    return (-a.Hits.CompareTo(b.Hits));
                else if(sort == 4)
                    return (-a.Counter.CompareTo(b.Counter));
                else if(sort == 5)
                {
                    // Operands are swapped so that higher counter-per-session ratios sort first. A
                    // range with no sessions ranks as ratio 0, as in the page ratio below.
                    double A = b.Sessions>0?(double)b.Counter/b.Sessions:0;
                    return A.CompareTo(a.Sessions>0?(double)a.Counter/a.Sessions:0);
                }
                else if(sort == 6)
                {
                    // For example, Counter 10 over 4 pages gives 2.5, which sorts ahead of 8 over
                    // 4 at 2.0.
                    double A = b.Pages>0?(double)b.Counter/b.Pages:0;
                    return A.CompareTo(a.Pages>0?(double)a.Counter/a.Pages:0);
                }
            }
            return 0;
        }
    }
}
