/*
 * Holds a location's ids and names, its RuleString, and two int counts, FullNumber and numb, which
 * are 0 when unset.
 */
using System;

namespace One.Wms
{
    /// <summary>库位与其中已放的数量（numb）。</summary>
    public class LocationInfo
    {
        public string StockId { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public string LocationName { get; set; }

        public int FullNumber { get; set; }

        public string RuleString { get; set; }

        public int numb { get; set; }
    }
}
