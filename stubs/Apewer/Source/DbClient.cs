// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using MySqlConnector;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Apewer.Source
{

    /// <summary>Common part of the clients: one MySqlConnector connection to the MariaDB server.</summary>
    public abstract class DbClient : IDbClient
    {

        MySqlConnection _connection;
        MySqlTransaction _transaction;
        bool _commitOnDispose;
        readonly object _locker = new object();

        protected DbClient(string address, string store, string user, string pass, Timeout timeout)
        {
            Address = address;
            Store = store;
            User = user;
            Pass = pass;
            Timeout = timeout ?? new Timeout();
        }

        /// <summary>Host, with a port after "," or ":" where it is not 3306.</summary>
        public string Address { get; private set; }

        public string Store { get; private set; }

        public string User { get; private set; }

        public string Pass { get; private set; }

        public Timeout Timeout { get; private set; }

        public bool ThrowAdoException { get; set; }

        public virtual string ConnectionString => $"Data Source={Address}; Initial Catalog={Store}; User ID={User}; Password={Pass}";

        public IDbTransaction Transaction => _transaction;

        #region Connection

        MySqlConnectionStringBuilder Builder(bool withStore)
        {
            var host = Address ?? "127.0.0.1";
            uint port = 3306;
            var split = host.LastIndexOfAny(new char[] { ',', ':' });
            if (split > 0 && uint.TryParse(host.Substring(split + 1).Trim(), out var p)) { port = p; host = host.Substring(0, split); }
            var builder = new MySqlConnectionStringBuilder
            {
                Server = host.Trim(),
                Port = port,
                UserID = User ?? "",
                Password = Pass ?? "",
                CharacterSet = "utf8mb4",
                AllowUserVariables = true,
                ConvertZeroDateTime = true,
                ConnectionTimeout = (uint)Math.Max(1, Timeout.Connect),
                DefaultCommandTimeout = (uint)Math.Max(0, Timeout.Command),
            };
            if (withStore && !string.IsNullOrEmpty(Store)) builder.Database = Store;
            return builder;
        }

        /// <summary>Runs once on every connection opened.</summary>
        protected virtual void Opened(MySqlConnection connection) { }

        public string Connect()
        {
            lock (_locker)
            {
                if (_connection != null && _connection.State == ConnectionState.Open) return null;
                try
                {
                    _connection?.Dispose();
                    _connection = null;
                    var connection = new MySqlConnection(Builder(true).ConnectionString);
                    try
                    {
                        connection.Open();
                    }
                    catch (MySqlException ex) when (ex.ErrorCode == MySqlErrorCode.UnknownDatabase)
                    {
                        // A store that doesn't exist yet is created.
                        connection.Dispose();
                        connection = new MySqlConnection(Builder(false).ConnectionString);
                        connection.Open();
                        using (var create = new MySqlCommand($"create database if not exists `{Store.Replace("`", "")}`", connection)) create.ExecuteNonQuery();
                        connection.ChangeDatabase(Store);
                    }
                    Opened(connection);
                    _connection = connection;
                    return null;
                }
                catch (Exception ex)
                {
                    if (ThrowAdoException) throw;
                    return ex.Message;
                }
            }
        }

        public string Change(string store)
        {
            if (string.IsNullOrEmpty(store)) return "The store is empty.";
            lock (_locker)
            {
                var previous = Store;
                Store = store;
                if (_connection == null || _connection.State != ConnectionState.Open) return Connect();
                try
                {
                    using (var create = new MySqlCommand($"create database if not exists `{store.Replace("`", "")}`", _connection)) create.ExecuteNonQuery();
                    _connection.ChangeDatabase(store);
                    return null;
                }
                catch (Exception ex)
                {
                    Store = previous;
                    if (ThrowAdoException) throw;
                    return ex.Message;
                }
            }
        }

        // The server keeps table names in lower case (lower_case_table_names=1), so that they match in any case as
        // in T-SQL; SQL Server lists them as created. Names created through these clients are kept to list them so;
        // a table created elsewhere (the db/*.sql schemas, by hand) is listed as the program's code spells its name.
        static readonly ConcurrentDictionary<string, string> _created = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static readonly Regex _createTable = new Regex(@"\bcreate\s+table\s+(?:if\s+not\s+exists\s+)?(?:[\[`""]?\w+[\]`""]?\s*\.\s*)*[\[`""]?(\w+)", RegexOptions.IgnoreCase);

        static void Created(string sql)
        {
            foreach (Match match in _createTable.Matches(sql)) _created[match.Groups[1].Value] = match.Groups[1].Value;
        }

        static readonly ConcurrentDictionary<string, string> _spelled = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static readonly HashSet<string> _read = new HashSet<string>();

        /// <summary>The names the program's code spells in its texts (the string literals of the assemblies that use these clients), with upper-case letters.
        /// Callers that come together wait under the lock; an assembly is marked read once its words are in.</summary>
        static void ReadSpellings()
        {
            lock (_read) foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location) || _read.Contains(assembly.Location)) continue;
                try
                {
                    if (!assembly.GetReferencedAssemblies().Any(x => x.Name == "Apewer")) continue;
                    using (var pe = new PEReader(System.IO.File.OpenRead(assembly.Location)))
                    {
                        var reader = pe.GetMetadataReader();
                        if (reader.GetHeapSize(HeapIndex.UserString) < 2) continue;
                        for (var handle = MetadataTokens.UserStringHandle(1); !handle.IsNil; handle = reader.GetNextHandle(handle))
                        {
                            foreach (Match word in Regex.Matches(reader.GetUserString(handle), @"\w+"))
                                if (word.Value.Any(char.IsUpper)) _spelled.TryAdd(word.Value, word.Value);
                        }
                    }
                }
                catch { }
                finally { _read.Add(assembly.Location); }
            }
        }

        /// <summary>Tables of the store, named as created where this program created them, else as its code spells them.</summary>
        public string[] TableNames()
        {
            ReadSpellings();
            var query = Run("select table_name from information_schema.tables where table_schema = database() order by table_name", null);
            var names = new string[query.Rows];
            for (var i = 0; i < names.Length; i++)
            {
                var name = query.Text(i, 0);
                names[i] = _created.TryGetValue(name, out var created) ? created : _spelled.TryGetValue(name, out var spelled) ? spelled : name;
            }
            return names;
        }

        public virtual void Dispose()
        {
            lock (_locker)
            {
                if (_transaction != null)
                {
                    try { if (_commitOnDispose) _transaction.Commit(); else _transaction.Rollback(); } catch { }
                    _transaction.Dispose();
                    _transaction = null;
                }
                _connection?.Dispose();
                _connection = null;
            }
        }

        #endregion

        #region Transaction

        public string Begin(bool commit = false)
        {
            lock (_locker)
            {
                if (_transaction != null) return "A transaction is already open.";
                var connect = Connect();
                if (!string.IsNullOrEmpty(connect)) return connect;
                try
                {
                    _transaction = _connection.BeginTransaction();
                    _commitOnDispose = commit;
                    return null;
                }
                catch (Exception ex)
                {
                    if (ThrowAdoException) throw;
                    return ex.Message;
                }
            }
        }

        public string Commit() => EndTransaction(true);

        public string Rollback() => EndTransaction(false);

        string EndTransaction(bool commit)
        {
            lock (_locker)
            {
                if (_transaction == null) return "No transaction is open.";
                try
                {
                    if (commit) _transaction.Commit(); else _transaction.Rollback();
                    return null;
                }
                catch (Exception ex)
                {
                    if (ThrowAdoException) throw;
                    return ex.Message;
                }
                finally
                {
                    _transaction.Dispose();
                    _transaction = null;
                }
            }
        }

        #endregion

        #region ADO

        /// <summary>Turns the caller's SQL into what the server takes.</summary>
        protected virtual string Prepare(string sql) => sql;

        static void AddParameter(MySqlCommand command, string name, object value)
        {
            if (string.IsNullOrEmpty(name)) return;
            if (name[0] == ':' || name[0] == '?') name = "@" + name.Substring(1);
            else if (name[0] != '@') name = "@" + name;
            if (value is Enum) value = Convert.ToInt64(value);
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        static void AddParameters(MySqlCommand command, object parameters)
        {
            switch (parameters)
            {
                case null:
                    return;
                case IEnumerable<KeyValuePair<string, object>> pairs:
                    foreach (var pair in pairs) AddParameter(command, pair.Key, pair.Value);
                    return;
                case IDictionary dictionary:
                    foreach (DictionaryEntry entry in dictionary) AddParameter(command, entry.Key?.ToString(), entry.Value);
                    return;
                case IDataParameter parameter:
                    AddParameter(command, parameter.ParameterName, parameter.Value);
                    return;
                case IEnumerable items when !(parameters is string):
                    foreach (var item in items)
                    {
                        if (item is IDataParameter p) AddParameter(command, p.ParameterName, p.Value);
                    }
                    return;
                default:
                    foreach (var property in parameters.GetType().GetProperties())
                    {
                        if (property.GetIndexParameters().Length > 0 || !property.CanRead) continue;
                        AddParameter(command, property.Name, property.GetValue(parameters));
                    }
                    return;
            }
        }

        MySqlCommand Command(string sql, object parameters)
        {
            Created(sql);
            var command = new MySqlCommand(sql, _connection, _transaction);
            command.CommandTimeout = Math.Max(0, Timeout.Command);
            AddParameters(command, parameters);
            return command;
        }

        public IQuery Query(string sql, object parameters = null) => Run(Prepare(sql), parameters);

        public IExecute Execute(string sql, object parameters = null, bool autoTransaction = false) => RunExecute(Prepare(sql), parameters, autoTransaction);

        static readonly Regex _assignment = new Regex(@"^@\w+\s*:=");

        /// <summary>Reads the first result set that has columns, other than one of variable assignments only.</summary>
        internal IQuery Run(string sql, object parameters)
        {
            if (string.IsNullOrWhiteSpace(sql)) return new Query(false, "The SQL is empty.");
            lock (_locker)
            {
                var connect = Connect();
                if (!string.IsNullOrEmpty(connect)) return new Query(false, connect);
                try
                {
                    using (var command = Command(sql, parameters))
                    using (var reader = command.ExecuteReader())
                    {
                        var table = new DataTable();
                        do
                        {
                            if (reader.FieldCount < 1) continue;
                            // T-SQL's SELECT @x = .. (rewritten SELECT @x := ..) sets variables and gives no result set.
                            if (Enumerable.Range(0, reader.FieldCount).All(x => _assignment.IsMatch(reader.GetName(x) ?? ""))) continue;
                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                var name = reader.GetName(i);
                                if (string.IsNullOrEmpty(name)) name = "Column" + (i + 1).ToString();
                                var unique = name;
                                for (var n = 2; table.Columns.Contains(unique); n++) unique = name + n.ToString();
                                var type = reader.GetFieldType(i);
                                table.Columns.Add(unique, type ?? typeof(object));
                            }
                            var values = new object[reader.FieldCount];
                            table.BeginLoadData();
                            while (reader.Read())
                            {
                                reader.GetValues(values);
                                table.Rows.Add(values);
                            }
                            table.EndLoadData();
                            break;
                        }
                        while (reader.NextResult());
                        // Let the statements after the one read run too.
                        while (reader.NextResult()) { }
                        return new Query(table);
                    }
                }
                catch (Exception ex)
                {
                    if (ThrowAdoException) throw;
                    return new Query(ex);
                }
            }
        }

        internal IExecute RunExecute(string sql, object parameters, bool autoTransaction)
        {
            if (string.IsNullOrWhiteSpace(sql)) return new Execute(false, "The SQL is empty.");
            lock (_locker)
            {
                var connect = Connect();
                if (!string.IsNullOrEmpty(connect)) return new Execute(false, connect);
                var own = autoTransaction && _transaction == null;
                if (own) _transaction = _connection.BeginTransaction();
                try
                {
                    int rows;
                    using (var command = Command(sql, parameters)) rows = command.ExecuteNonQuery();
                    if (own) { _transaction.Commit(); _transaction.Dispose(); _transaction = null; }
                    return new Execute(true, rows);
                }
                catch (Exception ex)
                {
                    if (own) { try { _transaction.Rollback(); } catch { } _transaction.Dispose(); _transaction = null; }
                    if (ThrowAdoException) throw;
                    return new Execute(false, ex.Message);
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>Runs an action in a transaction: commits when it ends, rolls back and throws again when it throws. An error text of the transaction, empty on success.</summary>
        public string InTransaction(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return InTransaction(() => { action(); return null; });
        }

        /// <summary>Runs a function in a transaction, as InTransaction(func); the name tells who runs it.</summary>
        public string InTransaction(Func<string> func, string name) => InTransaction(func);

        /// <summary>Runs a function in a transaction: an error text returned (or an exception thrown) rolls it back.</summary>
        public string InTransaction(Func<string> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            var begin = Begin(false);
            if (!string.IsNullOrEmpty(begin)) return begin;
            string result;
            try
            {
                result = func();
            }
            catch
            {
                Rollback();
                throw;
            }
            if (!string.IsNullOrEmpty(result))
            {
                Rollback();
                return result;
            }
            return Commit();
        }

        /// <summary>The first cell of a query as text; null where there is none.</summary>
        public string Cell(string sql, bool trim = true)
        {
            using (var query = Query(sql))
            {
                if (!query.Success || query.Rows < 1) return null;
                var text = query.Text(0, 0);
                return trim ? text?.Trim() : text;
            }
        }

        public T Cell<T>(string sql, Func<string, T> convert)
        {
            var text = Cell(sql, false);
            return convert == null ? default(T) : convert(text);
        }

        /// <summary>The first column of a query as texts.</summary>
        public string[] Column(string sql, bool trim = true)
        {
            using (var query = Query(sql))
            {
                if (!query.Success) return new string[0];
                var texts = new string[query.Rows];
                for (var i = 0; i < texts.Length; i++)
                {
                    texts[i] = query.Text(i, 0);
                    if (trim) texts[i] = texts[i]?.Trim();
                }
                return texts;
            }
        }

        public T[] Column<T>(string sql, Func<object, T> convert)
        {
            using (var query = Query(sql))
            {
                if (!query.Success) return new T[0];
                var values = new T[query.Rows];
                for (var i = 0; i < values.Length; i++) values[i] = convert(query.Value(i, 0));
                return values;
            }
        }

        /// <summary>The rows of a query as dynamic objects with one member per column.</summary>
        public dynamic[] Dynamic(string sql, Dictionary<string, object> parameters = null, bool trim = false)
        {
            using (var query = Query(sql, parameters))
            {
                if (!query.Success) return new object[0];
                var rows = new object[query.Rows];
                for (var r = 0; r < rows.Length; r++)
                {
                    IDictionary<string, object> item = new ExpandoObject();
                    for (var c = 0; c < query.Columns; c++)
                    {
                        var value = query.Value(r, c);
                        if (trim && value is string s) value = s.Trim();
                        item[query.Table.Columns[c].ColumnName] = value;
                    }
                    rows[r] = item;
                }
                return rows;
            }
        }

        /// <summary>The first two columns of a query as keys and values; a repeated key keeps its first value unless replace.</summary>
        public Dictionary<TKey, TValue> Dictionary<TKey, TValue>(string sql, Func<object, TKey> key, Func<object, TValue> value, bool replace = false)
        {
            var dictionary = new Dictionary<TKey, TValue>();
            using (var query = Query(sql))
            {
                if (!query.Success) return dictionary;
                for (var r = 0; r < query.Rows; r++)
                {
                    var k = key(query.Value(r, 0));
                    if (k == null) continue;
                    if (dictionary.ContainsKey(k) && !replace) continue;
                    dictionary[k] = value(query.Value(r, 1));
                }
            }
            return dictionary;
        }

        #endregion

        #region ORM

        static string Quote(string name) => "`" + (name ?? "").Replace("`", "") + "`";

        static bool IsInteger(Type type) => type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte)
            || type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort) || type == typeof(sbyte) || type == typeof(bool) || type.IsEnum;

        /// <summary>SQL type of a column: numbers, dates and bytes by the property type, text by the declared column type.</summary>
        static string SqlType(ColumnAttribute column, ref int rowBytes)
        {
            var type = Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
            if (column.Incremental) return "bigint auto_increment";
            if (IsInteger(type)) return type == typeof(bool) ? "tinyint" : "bigint";
            if (type == typeof(double) || type == typeof(float)) return "double";
            if (type == typeof(decimal)) return "decimal(38,10)";
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset)) return "datetime(3)";
            if (type == typeof(byte[])) return "longblob";
            if (column.Declared)
            {
                switch (column.Type)
                {
                    case ColumnType.Bytes: return "longblob";
                    case ColumnType.Integer:
                    case ColumnType.Long: return "bigint";
                    case ColumnType.Text:
                    case ColumnType.NText:
                    case ColumnType.String:
                    case ColumnType.StringAnsi: return "longtext";
                }
            }
            var length = column.Type == ColumnType.NVarChar191 ? 191 : column.Length;
            if (length <= 0) return "longtext";
            // A row holds 65535 bytes at most: the rest of the long text columns become text.
            var bytes = length * 4 + 2;
            if (rowBytes + bytes > 60000) return column.PrimaryKey ? $"varchar({Math.Min(length, 191)})" : "longtext";
            rowBytes += bytes;
            return (column.Type == ColumnType.CHAR ? "char(" : "varchar(") + length.ToString() + ")";
        }

        public string Initialize(Type model)
        {
            var structure = TableStructure.Parse(model);
            if (structure == null) return $"The type {model?.Name} has no [Table].";
            _created[structure.TableName] = structure.TableName;
            var columns = Run("select column_name from information_schema.columns where table_schema = database() and table_name = @table", new Dictionary<string, object> { { "table", structure.TableName } });
            if (!columns.Success) return columns.Message;
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < columns.Rows; i++) existing.Add(columns.Text(i, 0));

            var rowBytes = 0;
            var sql = new StringBuilder();
            if (existing.Count < 1)
            {
                sql.Append("create table if not exists ").Append(Quote(structure.TableName)).Append(" (");
                var first = true;
                foreach (var column in structure.Columns)
                {
                    if (!first) sql.Append(", ");
                    first = false;
                    sql.Append(Quote(column.Field)).Append(' ').Append(SqlType(column, ref rowBytes));
                    if (column.PrimaryKey) sql.Append(" not null");
                }
                var keys = structure.Columns.Where(x => x.PrimaryKey || x.Incremental).Select(x => Quote(x.Field)).ToArray();
                if (keys.Length > 0) sql.Append(", primary key (").Append(string.Join(", ", keys)).Append(')');
                sql.Append(") default charset = utf8mb4");
            }
            else
            {
                foreach (var column in structure.Columns)
                {
                    if (existing.Contains(column.Field)) continue;
                    sql.Append("alter table ").Append(Quote(structure.TableName)).Append(" add column ").Append(Quote(column.Field)).Append(' ');
                    sql.Append(SqlType(column, ref rowBytes).Replace(" auto_increment", "")).Append("; ");
                }
                if (sql.Length < 1) return null;
            }
            var execute = RunExecute(sql.ToString(), null, false);
            return execute.Success ? null : execute.Message;
        }

        /// <summary>Creates an index on one column of a table.</summary>
        public string Initialize(ColumnAttribute index)
        {
            if (index?.Property == null) return "The index is invalid.";
            var structure = TableStructure.Parse(index.Property.ReflectedType);
            if (structure == null) return "The index has no table.";
            var name = Quote("idx_" + index.Field);
            var execute = RunExecute($"create index if not exists {name} on {Quote(structure.TableName)} ({Quote(index.Field)})", null, false);
            return execute.Success ? null : execute.Message;
        }

        internal static object ToParameter(ColumnAttribute column, object record)
        {
            var value = column.Property.GetValue(record);
            if (value is Enum) return Convert.ToInt64(value);
            return value;
        }

        static TableStructure StructureOf(Type type) => TableStructure.Parse(type) ?? TableStructure.Parse(type, false, true);

        static ColumnAttribute KeyOf(TableStructure structure)
        {
            if (structure.PrimaryKey != null) return structure.PrimaryKey;
            return Array.Find(structure.Columns, x => x.Property.Name == "Key" && x.Property.PropertyType == typeof(string))
                ?? Array.Find(structure.Columns, x => string.Equals(x.Field, "_key", StringComparison.OrdinalIgnoreCase));
        }

        static ColumnAttribute FlagOf(TableStructure structure) => Array.Find(structure.Columns, x => string.Equals(x.Field, "_flag", StringComparison.OrdinalIgnoreCase));

        // The Created that Insert gave a record that had none: callers fill one record for many rows, and it is not another row's.
        static readonly ConditionalWeakTable<object, object> _givenCreated = new ConditionalWeakTable<object, object>();

        public string Insert(object record, string table = null, bool adjust = true, bool ignoreError = false, bool insertUid = false)
        {
            if (record == null) return "The record is null.";
            var structure = StructureOf(record.GetType());
            if (string.IsNullOrEmpty(table)) table = structure.TableName;
            if (adjust)
            {
                if (record is IRecord keyed && string.IsNullOrEmpty(keyed.Key)) keyed.ResetKey();
                if (record is IRecordStamp stamped)
                {
                    if (stamped.Created == 0) _givenCreated.AddOrUpdate(record, stamped.Created = stamped.GenerateStamp());
                    if (stamped.Updated == 0) stamped.Updated = stamped.Created;
                }
                if (record is IRecordMoment moment)
                {
                    if (string.IsNullOrEmpty(moment.Created)) _givenCreated.AddOrUpdate(record, moment.Created = ClockUtility.Lucid(DateTime.Now, true, true, true, true));
                    if (string.IsNullOrEmpty(moment.Updated)) moment.Updated = moment.Created;
                }
            }
            var columns = structure.Columns.Where(x => insertUid || !x.Incremental).ToArray();
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < columns.Length; i++) parameters.Add("@p" + i.ToString(), ToParameter(columns[i], record));
            var sql = (ignoreError ? "insert ignore into " : "insert into ") + Quote(table)
                + " (" + string.Join(", ", columns.Select(x => Quote(x.Field))) + ") values ("
                + string.Join(", ", parameters.Keys) + ")";
            lock (_locker)
            {
                var execute = RunExecute(sql, parameters, false);
                if (!execute.Success) return execute.Message;
                var incremental = Array.Find(structure.Columns, x => x.Incremental);
                if (incremental != null && !insertUid && execute.Rows > 0)
                {
                    var id = Run("select last_insert_id()", null).Int64(0, 0);
                    var type = Nullable.GetUnderlyingType(incremental.Property.PropertyType) ?? incremental.Property.PropertyType;
                    try { incremental.Property.SetValue(record, Convert.ChangeType(id, type)); } catch { }
                }
            }
            return null;
        }

        public string Update(object record, string table = null, bool adjust = true, bool updateUid = false)
        {
            if (record == null) return "The record is null.";
            var structure = StructureOf(record.GetType());
            if (string.IsNullOrEmpty(table)) table = structure.TableName;
            var key = KeyOf(structure);
            if (key == null) return $"The type {record.GetType().Name} has no key column.";
            if (adjust && record is IRecordStamp stamped) stamped.Updated = stamped.GenerateStamp();
            if (adjust && record is IRecordMoment moment) moment.Updated = ClockUtility.Lucid(DateTime.Now, true, true, true, true);
            // A record whose Created is empty (callers fill a fresh one and copy the stored key into it), or still the one Insert gave it, keeps the stored one.
            var given = _givenCreated.TryGetValue(record, out var created) ? created : null;
            var keepCreated = (record is IRecordStamp s && (s.Created == 0 || Equals(given, s.Created))) || (record is IRecordMoment m && (string.IsNullOrEmpty(m.Created) || Equals(given, m.Created)));
            var columns = structure.Columns.Where(x => x != key && (updateUid || !x.Incremental) && !(keepCreated && x.Property.Name == "Created")).ToArray();
            if (columns.Length < 1) return null;
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < columns.Length; i++) parameters.Add("@p" + i.ToString(), ToParameter(columns[i], record));
            parameters.Add("@key", ToParameter(key, record));
            var sql = "update " + Quote(table) + " set " + string.Join(", ", columns.Select((x, i) => Quote(x.Field) + " = @p" + i.ToString()))
                + " where " + Quote(key.Field) + " = @key";
            var execute = RunExecute(sql, parameters, false);
            if (!execute.Success) return execute.Message;
            return null;
        }

        public T[] Query<T>(string sql, object parameters = null)
        {
            using (var query = Query(sql, parameters))
            {
                if (!query.Success) return new T[0];
                return SourceUtility.Fill<T>(query);
            }
        }

        public T[] List<T>(long flag = 0)
        {
            var structure = StructureOf(typeof(T));
            var sql = "select * from " + Quote(structure.TableName);
            var flagColumn = FlagOf(structure);
            if (flag != 0 && flagColumn != null) sql += " where " + Quote(flagColumn.Field) + " = " + flag.ToString();
            using (var query = Run(sql, null)) return query.Success ? SourceUtility.Fill<T>(query) : new T[0];
        }

        public T Get<T>(string key, long flag = 0)
        {
            if (string.IsNullOrEmpty(key)) return default(T);
            var structure = StructureOf(typeof(T));
            var keyColumn = KeyOf(structure);
            if (keyColumn == null) return default(T);
            var sql = "select * from " + Quote(structure.TableName) + " where " + Quote(keyColumn.Field) + " = @key";
            var flagColumn = FlagOf(structure);
            if (flag != 0 && flagColumn != null) sql += " and " + Quote(flagColumn.Field) + " = " + flag.ToString();
            sql += " limit 1";
            using (var query = Run(sql, new Dictionary<string, object> { { "key", key } }))
            {
                if (!query.Success || query.Rows < 1) return default(T);
                return SourceUtility.Fill<T>(query)[0];
            }
        }

        public string[] Keys<T>(long flag = 0)
        {
            var structure = StructureOf(typeof(T));
            var keyColumn = KeyOf(structure);
            if (keyColumn == null) return new string[0];
            var sql = "select " + Quote(keyColumn.Field) + " from " + Quote(structure.TableName);
            var flagColumn = FlagOf(structure);
            if (flag != 0 && flagColumn != null) sql += " where " + Quote(flagColumn.Field) + " = " + flag.ToString();
            using (var query = Run(sql, null))
            {
                var keys = new string[query.Rows];
                for (var i = 0; i < keys.Length; i++) keys[i] = query.Text(i, 0);
                return keys;
            }
        }

        public string BulkCopy<T>(IEnumerable<T> records, string table = null)
        {
            if (records == null) return null;
            lock (_locker)
            {
                var own = _transaction == null;
                if (own) { var begin = Begin(false); if (!string.IsNullOrEmpty(begin)) return begin; }
                foreach (var record in records)
                {
                    if (record == null) continue;
                    var error = Insert(record, table, false, false, true);
                    if (!string.IsNullOrEmpty(error))
                    {
                        if (own) Rollback();
                        return error;
                    }
                }
                return own ? Commit() : null;
            }
        }

        /// <summary>Inserts the rows of a DataTable into the table of its name (or the one given).</summary>
        public string BulkCopy(DataTable rows, string table = null)
        {
            if (rows == null) return null;
            if (string.IsNullOrEmpty(table)) table = rows.TableName;
            if (string.IsNullOrEmpty(table)) return "The table name is empty.";
            var names = rows.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray();
            var sql = "insert into " + Quote(table) + " (" + string.Join(", ", names.Select(Quote)) + ") values ("
                + string.Join(", ", names.Select((x, i) => "@p" + i.ToString())) + ")";
            lock (_locker)
            {
                var own = _transaction == null;
                if (own) { var begin = Begin(false); if (!string.IsNullOrEmpty(begin)) return begin; }
                foreach (DataRow row in rows.Rows)
                {
                    var parameters = new Dictionary<string, object>();
                    for (var i = 0; i < names.Length; i++) parameters.Add("@p" + i.ToString(), row[i] is DBNull ? null : row[i]);
                    var execute = RunExecute(sql, parameters, false);
                    if (!execute.Success)
                    {
                        if (own) Rollback();
                        return execute.Message;
                    }
                }
                return own ? Commit() : null;
            }
        }

        #endregion

    }

}
