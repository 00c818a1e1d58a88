/*
 * Carries a Result string and, for each page number, a list of Point values; each page's Points
 * list starts empty.
 */
using System.Collections.Generic;

namespace ServerAppCertificate
{
    public class ListPagePointFounds
    {
        public string Result { get; set; }
        public List<PagePointFound> PagePointFounds { get; set; }
    }

    public class PagePointFound
    {
        public int Page { get; set; }
        public List<Point> Points { get; set; } = new List<Point>();
    }
}
