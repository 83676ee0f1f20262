/*
 * Thrown by ErpClient.HttpSend for empty, non-JSON, unparsable or unsuccessful ERP responses.
 */
using Apewer;
using Apewer.Network;
using One.MesGroup.Peldanor;
using One.MesGroup.Poly;
using System;
using System.Dynamic;

namespace One.MesGroup.Peldanor {
    public class ErpException : Exception {
        public ErpException(string message) : base(message) { }
    }
}
