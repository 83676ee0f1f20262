// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

namespace Apewer.Source
{

    /// <summary>Type of a column.</summary>
    public enum ColumnType
    {
        Bytes,
        Integer,
        Long,
        VarChar,
        VARCHAR = VarChar,
        NVarChar,
        NVarChar191,
        CHAR,
        Text,
        NText,
        String,
        StringAnsi,
    }

}
