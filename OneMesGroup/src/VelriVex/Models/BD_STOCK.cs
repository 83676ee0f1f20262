/*
 * Models the stock master-data form: its form id, a single-record view request by number or id,
 * and a response whose Result holds the record's Id and Number.
 */
using System;

namespace One.MesGroup.VelriVex.Models
{
    public class Stock
    {
        public readonly string FormId = "BD_STOCK";
    }
    [Serializable]
    public class StockViewRequest : SingleViewRequest
    {

    }
    [Serializable]
    public class StockViewResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public StockView Result { get; set; }
    }
    [Serializable]
    public class StockView
    {
        public string Id { get; set; }
        public string Number { get; set; }
    }
}
