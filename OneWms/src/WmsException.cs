using System;

namespace One.Wms
{
    /// <summary>A warehouse rule refused the operation; the message says why.</summary>
    public class WmsException : Exception
    {
        public WmsException(string message) : base(message) { }
    }
}
