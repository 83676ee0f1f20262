/*
 * Plain data shape for an order, with no mapping attributes. It has the same field names as the
 * AddOrder request, with these differences: times are DateTime here, and EndTime is nullable
 * unlike BeginTime. InboundNum is long rather than int, and the creator is CreateUser.
 * FactoryAlias, FactoryProfile and HeadquartersKey have no counterpart in that request.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class OrderData
    {
        public DateTime BeginTime { get; set; }

        public DateTime CreateTime { get; set; }

        public string CreateUser { get; set; }

        public string Customer { get; set; }

        public DateTime? EndTime { get; set; }

        public string FactoryAlias { get; set; }

        public string FactoryProfile { get; set; }

        public string HeadquartersKey { get; set; }

        public long InboundNum { get; set; }

        public string PowerGear { get; set; }

        public string PowerGearRange1 { get; set; }

        public string PowerGearRange2 { get; set; }

        public string ProductCode { get; set; }

        public int SaleNum { get; set; }

        public string SaleOrder { get; set; }

        public int TotalNum { get; set; }

        public int Type { get; set; }
    }

}
