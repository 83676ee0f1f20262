// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

namespace Apewer.Source
{

    /// <summary>A record whose key column is the primary key of its table.</summary>
    public interface IRecordPrimaryKey { }

}
