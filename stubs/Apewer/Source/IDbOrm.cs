// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;

namespace Apewer.Source
{

    /// <summary>Record access to a store.</summary>
    public interface IDbOrm
    {

        /// <summary>Creates the table of a record class, or adds the columns it misses; an error text, empty on success.</summary>
        string Initialize(Type model);

        /// <summary>Inserts a record; adjust gives a key to a record that has none and fills empty stamps;
        /// ignoreError skips a row that clashes with an existing key; insertUid writes incremental columns too.
        /// An error text, empty on success.</summary>
        string Insert(object record, string table = null, bool adjust = true, bool ignoreError = false, bool insertUid = false);

        /// <summary>Updates a record by its key; adjust renews the Updated stamp. An error text, empty on success.</summary>
        string Update(object record, string table = null, bool adjust = true, bool updateUid = false);

        T[] Query<T>(string sql, object parameters = null);

        /// <summary>Rows of a record class; a flag other than 0 lists only the rows with that flag.</summary>
        T[] List<T>(long flag = 0);

        /// <summary>The record of a key; a flag other than 0 asks for that flag too. Null where there is none.</summary>
        T Get<T>(string key, long flag = 0);

        /// <summary>Keys of the rows of a record class; a flag other than 0 lists only the rows with that flag.</summary>
        string[] Keys<T>(long flag = 0);

    }

}
