// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer
{

    /// <summary>Raised when a request is refused (Unauthorized).</summary>
    public class UnauthorizedException : Exception
    {

        public UnauthorizedException(string message = null) : base(message ?? "Unauthorized.") { }

    }

}
