// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

namespace Apewer.Source
{

    /// <summary>A record that carries its creation and update stamps; Insert and Update fill them.</summary>
    public interface IRecordStamp
    {

        long Created { get; set; }

        long Updated { get; set; }

        long GenerateStamp();

    }

}
