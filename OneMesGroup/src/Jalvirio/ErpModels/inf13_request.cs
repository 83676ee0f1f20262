/*
 * Request with a shipnote and a status string, built either empty for deserializers or with both
 * values copied in.
 */
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    [Serializable]
    public sealed class inf13_request
    {
        public string  shipnote { get; set; }
        public string  status { get; set; }

        public inf13_request() { }
        public inf13_request(string shipnote, string status)
        {
            this.shipnote = shipnote;
            this.status = status;
        }
    }
}
