/*
 * Logs each exception handed to it under the BridgeController tag, using its ToString text.
 */
using System;
using Apewer;

namespace One.MesReport {
    public partial class Program {

        /// <summary>
        /// BridgeController 的动作抛出的异常写入日志。
        /// </summary>
        static void OnException(Exception exception) {
            Logger.Write("BridgeController", exception?.ToString());
        }
    }
}
