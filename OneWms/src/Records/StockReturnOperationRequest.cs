/*
 * Plain data holder with no mapping attributes in which all twelve properties are strings,
 * backTime and returnType included. Any time or type value therefore reaches consumers as text and
 * must be parsed there.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class StockReturnOperationRequest
    {
        public string backTime { get; set; }

        public string code { get; set; }

        public string dealType { get; set; }

        public string departmentCode { get; set; }

        public string orderNo { get; set; }

        public string packpallet { get; set; }

        public string profile { get; set; }

        public string remark { get; set; }

        public string researchProject { get; set; }

        public string returnType { get; set; }

        public string transactorKey { get; set; }

        public string workNo { get; set; }
    }
}
