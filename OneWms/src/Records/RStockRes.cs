/*
 * Carries a stock or area entry with codes, factory, name, type, status and creator as a plain
 * object. It has no Table or Column attributes, so nothing here maps it to a table. _flag and
 * _updated are long values that keep their leading underscores.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RStockRes
    {
        public string Area { get; set; }

        public string AreaDesc { get; set; }

        public string Code { get; set; }

        public string CreateTime { get; set; }

        public string Factory { get; set; }

        public string FactoryName { get; set; }

        public string Id { get; set; }

        public string InnerCode { get; set; }

        public string Name { get; set; }

        public string OptionsName { get; set; }

        public long _flag { get; set; }

        public string Type { get; set; }

        public int Status { get; set; }

        public long _updated { get; set; }

        public string CreateUserName { get; set; }
    }
}
