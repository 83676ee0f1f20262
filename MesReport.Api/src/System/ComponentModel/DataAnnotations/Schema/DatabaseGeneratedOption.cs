/*
 * Defines three numbered options, 0 to 2, for how a database generates a column value.
 */
using System;

namespace System.ComponentModel.DataAnnotations.Schema
{
    [Obsolete]
    internal enum DatabaseGeneratedOption
    {
        None = 0,
        Identity = 1,
        Computed = 2,
    }
}
