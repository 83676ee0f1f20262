/*
 * Response with a result code, an error message and an array of inf05_item rows.
 */
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    [Serializable]
    public sealed class inf05_response
    {
        public int code { get;set; }
        public string errorMessage { get; set; }
        public inf05_item[] data { get; set; }
    }
}
