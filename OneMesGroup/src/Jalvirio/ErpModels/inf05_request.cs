/*
 * Request body with a source item code, a power and a level; the full constructor copies all three
 * arguments unchanged.
 */
using System;

namespace One.MesGroup.Jalvirio.ErpModels
{
    [Serializable]
    public sealed class inf05_request
    {
        public string itemcode1 { get; set; }
        public int power { get; set; }
        public string level { get; set; }
        
        public inf05_request() { }

        public inf05_request(string itemcode1, int power, string level)
        {
            this.itemcode1 = itemcode1;
            this.power = power;
            this.level = level;
        }
    }
}
