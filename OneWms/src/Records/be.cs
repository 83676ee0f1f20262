/*
 * Wraps the header key of an NCC document to delete as a request body, generic over the key's
 * type.
 */
using System;

namespace One.Wms
{
    /// <summary>NCC 形态转换单删除接口的请求体：要删除的单据表头主键，与其他库存单据的删除请求同形。</summary>
    public class be<T>
    {
        public be(T pk_generalh)
        {
            this.pk_generalh = pk_generalh;
        }

        public T pk_generalh { get; set; }
    }
}
