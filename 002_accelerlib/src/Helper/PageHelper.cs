using System;
using System.Collections.Generic;
using System.Linq;

namespace accelerlib
{
    /// <summary>
    /// Splits a list into pages of a fixed size.
    /// </summary>
    public class PageHelper<T>
    {
        readonly List<T> source;

        public int PageSize { get; }

        /// <summary>
        /// Number of pages, the last one possibly short; 0 for an empty list.
        /// </summary>
        public int Pagecount { get; }

        public PageHelper(int pageSize, List<T> list)
        {
            PageSize = Math.Max(pageSize, 1);
            source = list ?? new List<T>();
            Pagecount = (source.Count + PageSize - 1) / PageSize;
        }

        /// <summary>
        /// The items of the page at index (from 0); empty past the last page.
        /// </summary>
        public List<T> PageGo(int index)
        {
            return source.Skip(index * PageSize).Take(PageSize).ToList();
        }
    }
}
