/*
 * Parsed ERP reply: HttpSend throws with ResCode and ResMsg when Success is false, otherwise
 * callers read Data.
 */
using Apewer;
using Apewer.Network;
using One.MesGroup.Peldanor;
using One.MesGroup.Poly;
using System.Dynamic;

namespace One.MesGroup.Peldanor {
    public class ErpResponse {
        public int ResCode { get; set; }
        public bool Success { get; set; }
        public string ResMsg { get; set; }
        public string Data { get; set; }
    }
}
