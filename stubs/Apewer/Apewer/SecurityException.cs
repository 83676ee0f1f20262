// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer
{

    /// <summary>Raised when a request is refused (Security).</summary>
    public class SecurityException : Exception
    {

        public SecurityException(string message = null) : base(message ?? "Security.") { }

    }

}
