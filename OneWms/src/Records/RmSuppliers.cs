/*
 * Plain data holder with no Table or Column attributes, so unlike the record types beside it, it
 * is not declared as a mapped row. Status is a long and Debt a double, and every other field,
 * CreateTime included, is a string.
 */
using System;

namespace One.Wms
{
    /// <summary>原料仓使用的供应商：集团供应商（mes_group）与其公司的信息。</summary>
    public class RmSuppliers
    {
        public string Key { get; set; }

        public string Id { get; set; }

        public string Code { get; set; }

        public string InnerCode { get; set; }

        public string Name { get; set; }

        public long Status { get; set; }

        public string Type { get; set; }

        public string TypeName { get; set; }

        public double Debt { get; set; }

        public string Contact { get; set; }

        public string Telephone { get; set; }

        public string ContactAddress { get; set; }

        public string CreateTime { get; set; }

        public string CreateUserName { get; set; }

        public string OAId { get; set; }
    }
}
