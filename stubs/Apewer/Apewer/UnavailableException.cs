// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer
{

    /// <summary>Raised when a service is unavailable.</summary>
    public class UnavailableException : Exception
    {

        public UnavailableException(string message = null) : base(message ?? "Unavailable.") { }

    }

}
