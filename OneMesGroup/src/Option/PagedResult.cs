/*
 * One page of items, plus Total, an int set apart from List's own count.
 */
using System.Collections.Generic;

namespace One.MesGroup.Option
{

    /// <summary>分页查询的结果。</summary>
    public class PagedResult<T>
    {
        public List<T> List { get; set; }

        public int Total { get; set; }
    }

}
