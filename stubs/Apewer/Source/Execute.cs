// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

namespace Apewer.Source
{

    /// <summary>The result of a statement that reads no rows.</summary>
    public class Execute : IExecute
    {

        public Execute(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public Execute(bool success, int rows)
        {
            Success = success;
            Rows = rows;
        }

        public bool Success { get; private set; }

        public string Message { get; private set; }

        public int Rows { get; private set; }

    }

}
