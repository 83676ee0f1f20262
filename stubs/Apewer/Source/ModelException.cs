// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;

namespace Apewer.Source
{

    /// <summary>A class is no valid record model.</summary>
    public class ModelException : Exception
    {

        public ModelException(string message, Exception inner = null) : base(message, inner) { }

    }

}
