/*
 * Gives the server its stored settings, raw binary records, files under a data directory and a
 * key–value store. Accessor builds SQL text over the _server_config and _server_raw tables and
 * maps rows onto ConfigRecord and RawRecord. Data resolves a directory and a name under one data
 * root, refuses any path that leaves that root, and runs file reads and writes through one lock.
 * Redis sends an indexer through static Get and Set. These use a connection from Connector, or
 * in-process dictionaries per database number while Connector is null. SetConfig and Data.Write
 * return null on success and message text on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Apewer;
using Apewer.Source;
using Apewer.Source.Sql;
using Apewer.Source.MsSqlCe;
using Apewer.Web;

namespace One.MesGroup.Server
{
    /// <summary>
    /// Query, Execute, Get and Source come from AccessorBase. Each method here builds its own SQL
    /// text.
    /// </summary>
    public sealed class Accessor : AccessorBase
    {
        /// <summary>
        /// Returns the stored value for an application and field. Returns empty text when either
        /// argument is empty after AntiInject, or when no row matches. Only rows with _flag = 1
        /// count, and the newest by _updated wins: with two live rows for the same pair, the value
        /// of the one updated later comes back.
        /// </summary>
        public string GetConfig(string application, string field)
        {
            // Both inputs pass through AntiInject before being pasted into the SQL text, and the
            // empty checks run on the cleaned values.
            string app = TextUtility.AntiInject(application);
            string fld = TextUtility.AntiInject(field);
            if (app.IsEmpty()) { return ""; }
            if (fld.IsEmpty()) { return ""; }

            string cmd = "select * from _server_config where _flag = 1 and _application = '" + app + "' and _field = '" + fld + "' order by _updated desc; ";
            var record = Query<ConfigRecord>(cmd).FirstOrDefault();
            // A row whose Value is null also comes back as empty text.
            return record?.Value ?? "";
        }

        /// <summary>
        /// Inserts a row when no live row exists for the application and field, otherwise
        /// overwrites the value of the first row returned. Returns null on success, a fixed message
        /// for an empty argument, or the text returned by Source.Insert or Source.Update.
        /// </summary>
        public string SetConfig(string application, string field, string value)
        {
            string app = TextUtility.AntiInject(application);
            string fld = TextUtility.AntiInject(field);
            if (app.IsEmpty()) { return "应用程序为空。"; }
            if (fld.IsEmpty()) { return "字段为空。"; }

            // Query.
            var cmd = "select * from _server_config where _flag = 1 and _application = '" + app + "' and _field = '" + fld + "'; ";
            var records = Query<ConfigRecord>(cmd);
            // This query has no ORDER BY, so with several live rows records[0] is whichever row
            // the database returns first.
            if (records.Length < 1)
            {
                // Insert.
                var newRec = new ConfigRecord();
                newRec.Application = app;
                newRec.Field = fld;
                // A null value is stored as empty text on insert, while the update branch below
                // assigns value as given.
                newRec.Value = value ?? "";
                var insert = Source.Insert(newRec);
                // Insert and Update report failure as non-empty text, which is handed straight
                // back to the caller.
                if (!insert.IsEmpty()) { return insert; }
            }
            else
            {
                // Update.
                var record = records[0];
                record.Value = value; 
                var update = Source.Update(record);
                if (!update.IsEmpty()) { return update; }
            }
            return null;
        }
        /// <summary>
        /// Loads one raw record by key through the base class Get and returns null for an empty
        /// key. Unlike DeleteRaw, this does not pass the key through SafeKey.
        /// </summary>
        public RawRecord GetRaw(string key)
        {
            if (key.IsEmpty()) { return null; }
            return Get<RawRecord>(key, 1);
        }

        public bool DeleteRaw(string key)
        {
            // The key is cut down by SafeKey(255) for both the empty check and the SQL text. A key
            // that becomes empty yields false without touching the database, and true comes back
            // only when at least one row was deleted.
            if (key.SafeKey(255).IsEmpty()) { return false; }
            var cmd = "delete from _server_raw where _key = '" + key.SafeKey(255) + "'; ";
            return Execute(cmd).Rows > 0;
        }

        public RawRecord[] ListRaw()
        {
            // The column list leaves out _date, which RawRecord maps to Data, so listing doesn't
            // read the binary contents. Rows come back oldest-created first.
            var cmd = "select _created, _updated, _flag, _key, _length from _server_raw order by _created; ";
            return Query<RawRecord>(cmd);
        }
    }

    /// <summary>
    /// Maps one row of _server_config. Key, Created and the other shared columns are inherited from
    /// RecordBase.
    /// </summary>
    [Serializable]
    [Caption("服务器配置")]
    [Table("_server_config", "mes_group")]
    class ConfigRecord : RecordBase, IToJson
    {
        [Caption("应用程序标识")]
        [Column("_application")]
        public string Application { get; set; }

        [Caption("字段")]
        [Column("_field")]
        public string Field { get; set; }

        [Caption("值")]
        [Column("_value", ColumnType.NText)]
        public string Value { get; set; }

        public Json ToJson()
        {
            var result = Json.NewObject();
            result.SetProperty("application", Application);
            result.SetProperty("field", Field);
            result.SetProperty("value", Value);
            return result;
        }
    }

    /// <summary>
    /// 处理文件数据。
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// One lock shared by every Read and Write in this process, so a read here never overlaps a
        /// write made here. It does nothing about other processes.
        /// </summary>
        private static object Locker = new object();

        /// <summary>
        /// Filled from RuntimeUtility.DataPath on the first Combine call and kept afterwards.
        /// </summary>
        private static string DataDir = null;

        /// <summary>
        /// 合并路径。
        /// </summary>
        private static string Combine(string dir, string name)
        {
            // Each segment of dir, then of name, is trimmed and appended, and empty segments are
            // dropped. For example, dir "a/ b" with name "c.txt" gives DataDir/a/b/c.txt. A ".."
            // segment is kept and resolved by the check below: dir "a" with name "../../x" lands
            // above DataDir and yields null.
            if (DataDir.IsEmpty()) { DataDir = RuntimeUtility.DataPath; }
            string path = DataDir;
            foreach (string split in dir.Split('/', '\\'))
            {
                var value = split.ToTrim();
                if (value.NotEmpty()) { path = Path.Combine(path, value); }
            }
            foreach (string split in name.Split('/', '\\'))
            {
                var value = split.ToTrim();
                if (value.NotEmpty()) { path = Path.Combine(path, value); }
            }
            var root = Path.GetFullPath(DataDir);
            // The trailing separator makes the prefix test compare whole directory names, so a
            // sibling such as /data2 doesn't pass as inside a root of /data.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) { root += Path.DirectorySeparatorChar; }
            var full = Path.GetFullPath(path);
            if (!full.StartsWith(root, StringComparison.Ordinal)) { return null; }
            return path;
        }

        /// <summary>
        /// 保存数据文件。
        /// </summary>
        public static string Write(string dir, string name, byte[] bytes)
        {
            // Writes bytes to the file that Combine resolves, creating the parent directory first,
            // and logs both outcomes. Returns null on success, or message text for bad arguments,
            // a rejected path or a failed write.
            if (dir.IsEmpty() || name.IsEmpty()) { return "参数无效。"; }
            // A null array writes an empty file.
            if (bytes == null) { bytes = new byte[0]; }
            string path = Combine(dir, name);
            if (path == null) { return "参数无效。"; }
            // The parent directory is ensured before the lock is taken, so only the file write
            // itself is serialized.
            StorageUtility.AssureParent(path);
            lock (Locker)
            {
                try
                {
                    File.WriteAllBytes(path, bytes);
                    var s = "保存文件 " + path + " 成功。";
                    Logger.Write("Server.Data.Write", s);
                    return null;
                }
                catch (Exception ex)
                {
                    var s = "保存文件 " + path + " 失败：" + ex.Message;
                    Logger.Write("Server.Data.Write", s);
                    return s;
                }
            }
        }

        /// <summary>
        /// 读取数据文件。
        /// </summary>
        public static byte[] Read(string dir, string name, bool wipeBom = false)
        {
            // Returns the file contents, or null for empty arguments or a path outside the data
            // root. wipeBom is passed through to StorageUtility.ReadFile.
            if (dir.IsEmpty() || name.IsEmpty()) { return null; }
            string path = Combine(dir, name);
            if (path == null) { return null; }
            lock (Locker) { return StorageUtility.ReadFile(path, wipeBom); }
        }
    }

    /// <summary>
    /// 许可证。
    /// </summary>
    [Table("server_portal_license", "mes_group")]
    public class PortalLicense : RecordBase, IRecordPrimaryKey
    {
        [Column("license_key")]
        public string LicenseKey { get; set; }

        [Column("base64", ColumnType.NText)]
        public string Base64 { get; set; }

        [Column("signature")]
        public string Signature { get; set; }
    }

    /// <summary>
    /// 模块权限。
    /// </summary>
    [Serializable]
    public sealed class PortalPermission
    {
        /// <summary>
        /// 模块标识。
        /// </summary>
        public string ID { get; set; }
        
        /// <summary>
        /// 模块名称。
        /// </summary>
        public string Caption { get; set; }
    }

    /// <summary>
    /// 原始数据记录。
    /// </summary>
    [Caption("原始数据")]
    [Table("_server_raw", "mes_group")]
    public sealed class RawRecord : RecordBase, IToJson
    {
        /// <summary>
        /// Kept in its own _length column, so ListRaw can report sizes without reading the binary
        /// column.
        /// </summary>
        [Caption("数据长度")]
        [Column("_length", ColumnType.Integer)]
        public long Length { get; set; }

        /// <summary>
        /// Data maps to the _date column, the one ListRaw leaves out.
        /// </summary>
        [Caption("数据内容（二进制）")]
        [Column("_date", ColumnType.Bytes)]
        public byte[] Data { get; set; }

        /// <summary>
        /// The JSON carries only key, created time and length; Data is not included.
        /// </summary>
        public Json ToJson()
        {
            var json = new Json();
            json.SetProperty("key", Key);
            json.SetProperty("created", Created);
            json.SetProperty("length", Length);
            return json;
        }
    }

    /// <summary>
    /// 链接。
    /// </summary>
    public class Redis
    {
        /// <summary>
        /// 链接程序。
        /// </summary>
        public static Func<Apewer.Source.Redis> Connector = null;

        /// <summary>
        /// The database number fixed at construction and passed to every Get and Set. The
        /// in-process fallback indexes a 16-slot array with it, so only 0 to 15 work there.
        /// </summary>
        int _db;

        Redis(int db)
        {
            _db = db;
        }

        /// <summary>
        /// Reads and writes go through the static Get and Set for this instance's database. The
        /// setter does not pass on the text that Set returns.
        /// </summary>
        public string this[string key]
        {
            get { return Get(_db, key); }
            set { Set(_db, key, value); }
        }

        /// <summary>
        /// Each access builds a new instance for database 1. All instances share the static
        /// connector and store, so nothing is lost between them.
        /// </summary>
        internal static Redis Account { get { return new Redis(1); } }

        static object _locker = new object();

        /// <summary>
        /// Store used while Connector is null: one dictionary per database number, created on first
        /// use under _locker.
        /// </summary>
        static Dictionary<string, string>[] _dict = null;

        /// <summary>
        /// An empty key returns null. Without a connector, the value comes from the in-process
        /// dictionary, or null when absent. With one, each call opens a fresh connection, selects
        /// the database, reads the text and disposes the connection. A failed connect returns the
        /// failure message in place of a value.
        /// </summary>
        static string Get(int db, string key)
        {
            if (string.IsNullOrEmpty(key)) { return null; }
            if (Connector == null)
            {
                lock (_locker)
                {
                    if (_dict == null) { _dict = new Dictionary<string, string>[16]; }
                    if (_dict[db] == null) { _dict[db] = new Dictionary<string, string>(); }
                    string value;
                    if (_dict[db].TryGetValue(key, out value)) { return value; }
                    else { return null; }
                }
            }
            using (var redis = Connector())
            {
                if (redis.Connect().NotEmpty()) { return "连接服务器失败。"; }
                redis.SelectDB(db);
                return redis.GetText(key);
            }
        }

        /// <summary>
        /// Without a connector, the value is stored as given, null or empty included, and null is
        /// returned. With one, a null or empty value deletes the key and returns null or a
        /// delete-failure message; any other value returns SetText's result.
        /// </summary>
        static string Set(int db, string key, string value)
        {
            if (string.IsNullOrEmpty(key)) { return null; }
            if (Connector == null)
            {
                lock (_locker)
                {
                    if (_dict == null) { _dict = new Dictionary<string, string>[16]; }
                    if (_dict[db] == null) { _dict[db] = new Dictionary<string, string>(); }
                    if (_dict[db].ContainsKey(key)) { _dict[db][key] = value; }
                    else { _dict[db].Add(key, value); }
                    return null;
                }
            }
            else
            {
                using (var r = Connector())
                {
                    if (r.Connect().NotEmpty()) { return "连接服务器失败。"; }
                    r.SelectDB(db);
                    if (string.IsNullOrEmpty(value)) { return r.Delete(key) ? null : "删除失败。"; }
                    else { return r.SetText(key, value); }
                }
            }
        }
    }
}
