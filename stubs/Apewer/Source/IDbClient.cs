// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;
using System.Collections.Generic;

namespace Apewer.Source
{

    /// <summary>A database client.</summary>
    public interface IDbClient : IDbAdo, IDbOrm
    {

        /// <summary>Inserts many records; an error text, empty on success.</summary>
        string BulkCopy<T>(IEnumerable<T> records, string table = null);

        /// <summary>Runs an action in a transaction: commits when it ends, rolls back and throws again when it throws. An error text of the transaction, empty on success.</summary>
        string InTransaction(Action action);

        /// <summary>Runs a function in a transaction: an error text returned (or an exception thrown) rolls it back; the text is returned.</summary>
        string InTransaction(Func<string> func);

        /// <summary>Runs a function in a transaction, as InTransaction(func); the name tells who runs it.</summary>
        string InTransaction(Func<string> func, string name);

    }

}
