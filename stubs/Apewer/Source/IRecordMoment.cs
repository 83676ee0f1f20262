// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

namespace Apewer.Source
{

    /// <summary>A record that marks a moment.</summary>
    public interface IRecordMoment { }

}
