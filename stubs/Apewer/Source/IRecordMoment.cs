// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

namespace Apewer.Source
{

    /// <summary>A record that marks its moments as text: Insert fills Created and Updated where empty, Update sets Updated.</summary>
    public interface IRecordMoment
    {

        string Created { get; set; }

        string Updated { get; set; }

    }

}
