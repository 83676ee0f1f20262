/*
 * Exception for ERP access failures; every message starts with a fixed lead-in, optionally
 * followed by the given text.
 */
using System;
using Apewer;

namespace One.MesGroup.Velvetor
{
    /// <summary>
    /// ERP 引发的异常.
    /// </summary>
    public sealed class ErpException : Exception
    {
        public ErpException() : base("访问 ERP 时发生了错误。")
        {
        }

        public ErpException(string messaeg) : base("访问 ERP 时发生了错误：" + messaeg)
        {
        }
    }
}
