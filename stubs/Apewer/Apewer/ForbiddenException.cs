// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer
{

    /// <summary>Raised when a request is refused (Forbidden).</summary>
    public class ForbiddenException : Exception
    {

        public ForbiddenException(string message = null) : base(message ?? "Forbidden.") { }

    }

}
