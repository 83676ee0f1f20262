// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;
using System.Collections.Generic;
using System.Data;

namespace Apewer.Source
{

    /// <summary>Plain SQL access to a store.</summary>
    public interface IDbAdo : IDisposable
    {

        /// <summary>Opens the connection (creating the store where it is missing); an error text, empty on success.</summary>
        string Connect();

        string ConnectionString { get; }

        /// <summary>Throw the database's exceptions instead of reporting them through the results.</summary>
        bool ThrowAdoException { get; set; }

        /// <summary>Parameters: a Dictionary&lt;string, object&gt;, a list or array of IDataParameter, or an object whose properties are the parameters.</summary>
        IQuery Query(string sql, object parameters = null);

        IExecute Execute(string sql, object parameters = null, bool autoTransaction = false);

        /// <summary>Tables of the store.</summary>
        string[] TableNames();

        /// <summary>Switches to another store (creating it where it is missing); an error text, empty on success.</summary>
        string Change(string store);

        IDbTransaction Transaction { get; }

        /// <summary>Starts a transaction; commit tells whether one still open at Dispose is committed (else rolled back).</summary>
        string Begin(bool commit = false);

        string Commit();

        string Rollback();

        /// <summary>The first cell of a query as text (trimmed where trim); null where there is none.</summary>
        string Cell(string sql, bool trim = true);

        T Cell<T>(string sql, Func<string, T> convert);

        /// <summary>The first column of a query as texts.</summary>
        string[] Column(string sql, bool trim = true);

        /// <summary>The first column of a query, each value (null for NULL) converted.</summary>
        T[] Column<T>(string sql, Func<object, T> convert);

        /// <summary>The rows of a query as dynamic objects with one member per column.</summary>
        dynamic[] Dynamic(string sql, Dictionary<string, object> parameters = null, bool trim = false);

        /// <summary>The first two columns of a query as keys and values; a repeated key keeps its first value unless replace.</summary>
        Dictionary<TKey, TValue> Dictionary<TKey, TValue>(string sql, Func<object, TKey> key, Func<object, TValue> value, bool replace = false);

    }

}
