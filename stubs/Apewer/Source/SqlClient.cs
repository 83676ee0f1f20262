// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Apewer.Source
{

    /// <summary>
    /// Client of a SQL Server store. SQL Server can't be had here: the store is a MariaDB database of the same
    /// name, each connection runs in sql_mode MSSQL, and the T-SQL forms MariaDB lacks are rewritten (see TSql).
    /// </summary>
    public class SqlClient : DbClient
    {

        public SqlClient(string address, string store, string user, string pass, Timeout timeout = null) : base(address, store, user, pass, timeout) { }

        /// <summary>Takes a SQL Server connection string (Data Source, Initial Catalog, User ID, Password).</summary>
        public SqlClient(string connectionString, Timeout timeout = null)
            : this(Part(connectionString, "data source", "server", "address", "addr"), Part(connectionString, "initial catalog", "database"),
                  Part(connectionString, "user id", "uid", "user"), Part(connectionString, "password", "pwd"), timeout) { }

        static string Part(string connectionString, params string[] keys)
        {
            var builder = new DbConnectionStringBuilder();
            try { builder.ConnectionString = connectionString ?? ""; } catch { return null; }
            foreach (var key in keys) if (builder.TryGetValue(key, out var value)) return value?.ToString();
            return null;
        }

        protected override void Opened(MySqlConnection connection)
        {
            // T-SQL literals take the backslash as a plain character.
            using (var command = new MySqlCommand("set session sql_mode = 'MSSQL,NO_BACKSLASH_ESCAPES'", connection)) command.ExecuteNonQuery();
        }

        protected override string Prepare(string sql)
        {
            // A batch that ends in EXEC (@x) runs the statements before it, then the text @x holds; the integer columns
            // (integer, or decimal without fraction digits) of the #temp tables that text reads now stand and are told too.
            var integer = (Func<string, bool>)IntegerColumn;
            var before = TSql.Exec(sql, out var variable);
            if (before != null)
            {
                RunExecute(Prepare(before), null, false);
                sql = Run("select " + variable, null).Text(0, 0);
                var temp = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match match in Regex.Matches(sql ?? "", @"#\w+"))
                {
                    var columns = Run("show columns from `" + match.Value + "`", null);
                    for (var i = 0; i < columns.Rows; i++) if (Regex.IsMatch(columns.Text(i, 1), @"^((tiny|small|medium|big)?int|decimal\(\d+,0\))")) temp.Add(columns.Text(i, 0));
                }
                integer = x => temp.Contains(x) || IntegerColumn(x);
            }
            // A text the rewrite can't follow goes as it is; the server then reports what it lacks.
            try { return TSql.Rewrite(sql, integer); }
            catch { return sql; }
        }

        HashSet<string> _integers;
        string _integersStore;

        /// <summary>Whether the store's columns of the name are all of integer types (read once per client and store).</summary>
        bool IntegerColumn(string name)
        {
            if (_integers == null || _integersStore != Store)
            {
                var query = Run("select column_name from information_schema.columns where table_schema = database() group by column_name"
                    + " having sum(data_type not in ('tinyint', 'smallint', 'mediumint', 'int', 'bigint')) = 0", null);
                _integers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < query.Rows; i++) _integers.Add(query.Text(i, 0));
                _integersStore = Store;
            }
            return _integers.Contains(name);
        }

        /// <summary>Creates a store (database) where it is missing; an error text, empty on success.</summary>
        public string CreateStore(string store, int size = 0)
        {
            if (string.IsNullOrEmpty(store)) return "The store is empty.";
            var execute = RunExecute("create database if not exists `" + store.Replace("`", "") + "`", null, false);
            return execute.Success ? null : execute.Message;
        }

    }

}
