// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

namespace Apewer.Source
{

    /// <summary>The result of a statement that reads no rows.</summary>
    public interface IExecute
    {

        bool Success { get; }

        string Message { get; }

        /// <summary>Rows affected.</summary>
        int Rows { get; }

    }

}
