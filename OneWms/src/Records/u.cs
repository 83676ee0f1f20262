/*
 * Wraps the header key of an NCC stock document to delete as a request body.
 */
using System;

namespace One.Wms
{
    /// <summary>NCC 库存单据删除接口的请求体：要删除的单据表头主键。</summary>
    public class u<T>
    {
        public u(T pk_generalh)
        {
            this.pk_generalh = pk_generalh;
        }

        public T pk_generalh { get; set; }
    }
}
