/*
 * Same shape as the stock models, for the stock status form: form id, a single-record view
 * request, and a response carrying status plus the record's Id and Number.
 */
using System;

namespace One.MesGroup.VelriVex.Models
{
    public class StockStatus
    {
        public readonly string FormId = "BD_StockStatus";
    }
    [Serializable]
    public class StockStatusViewRequest : SingleViewRequest
    {

    }
    [Serializable]
    public class StockStatusViewResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public StockStatusView Result { get; set; }
    }
    [Serializable]
    public class StockStatusView
    {
        public string Id { get; set; }
        public string Number { get; set; }
    }

}
