// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer
{

    /// <summary>Priority of a log entry.</summary>
    public enum LogPriority
    {
        Information
    }

}
