/*
 * Pages lists that are already held in memory.
 */
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup
{

    /// <summary>列表的公共处理。</summary>
    public static class CommonModel
    {

        /// <summary>取出第 pageIndex 页（从 1 开始），totalCount 得到列表的总数。</summary>
        public static List<T> ToPageList<T>(this List<T> list, int pageIndex, int pageSize, ref int totalCount)
        {
            if (list == null) list = new List<T>();
            totalCount = list.Count;
            if (pageIndex < 1) pageIndex = 1;
            // A page size below 1 returns the whole list unpaged.
            if (pageSize < 1) return list;
            // Page 3 with size 10 skips 20 items and takes up to 10. A page beyond the end yields
            // an empty list.
            return list.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }

    }

}
