// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

namespace Apewer.Source
{

    /// <summary>A record with a key.</summary>
    public interface IRecord
    {

        string Key { get; set; }

        /// <summary>Gives the record a new key.</summary>
        void ResetKey();

    }

}
