/*
 * A small in-memory entity set over a Dao. Each DbSet<T> reads its whole table on first
 * enumeration through the owner's UseSource, takes a snapshot of every row's simple columns, and
 * registers the row in the shared weak table DbSetWriters.Writers. Add and Remove only queue rows.
 * Dao.SaveChanges calls Save on every DbSet property, which inserts, then deletes, then compares
 * each loaded row with its snapshot and issues an update for the changed columns. The batch Update
 * extension finds a row's set through the same weak table and writes it at once, so it only writes
 * rows that a set has loaded or saved. The Dao constructor must run InitSets before any set is
 * used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Apewer.Source;

namespace System.Data.Entity
{
    /// <summary>
    /// 一张表的行（[Table] 的名称，否则类名），首次使用时整表读入；Add、Remove 与读入后改过的行由上下文的 SaveChanges 写回。
    /// 键：[Key] 的属性，否则名为 id 或 类名id 的属性；整数的单键由数据库生成（[DatabaseGenerated(None)] 除外）。
    /// </summary>
    internal partial class DbSet<T> : IEnumerable<T>, DbSetWriter where T : class
    {
        /// <summary>
        /// Every SQL statement this set runs goes through the owner's UseSource.
        /// </summary>
        readonly One.MesReport.Dao _owner;
        /// <summary>
        /// Stays null until Rows is first called. Save only adds inserted rows to it, or takes
        /// deleted rows out of it, once the table has been read.
        /// </summary>
        List<T> _rows;
        /// <summary>
        /// Keyed by reference, so two rows with equal values stay separate. Each entry is the row's
        /// values in Columns order as last read or written. Update compares against this snapshot
        /// and takes the key from it, so a row whose key was changed is still updated by its old
        /// key.
        /// </summary>
        readonly Dictionary<T, object[]> _loaded = new Dictionary<T, object[]>(ReferenceEqualityComparer.Instance);
        readonly List<T> _added = new List<T>();
        readonly List<T> _removed = new List<T>();

        static readonly PropertyInfo[] Columns = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType)).ToArray();

        /// <summary>
        /// This must stay below Columns. Static field initializers run in text order, and KeysOf
        /// reads Columns, which would still be null if it came first.
        /// </summary>
        static readonly PropertyInfo[] Keys = KeysOf();

        /// <summary>
        /// The name is put into SQL exactly as given, for example js_mes.rt_pallet_info, without
        /// the brackets that Field adds to column names.
        /// </summary>
        static readonly string Table = typeof(T).GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.TableAttribute>()?.Name ?? typeof(T).Name;

        /// <summary>
        /// A single int key named id with no DatabaseGenerated attribute gives Generated null, and
        /// null != "None" is true, so it counts as identity. [DatabaseGenerated(None)] gives "None"
        /// and turns this off. Composite or string keys are never identity.
        /// </summary>
        static readonly bool Identity = Keys.Length == 1 && IsInteger(Keys[0].PropertyType) && Generated(Keys[0]) != "None";

        static string Generated(PropertyInfo property) => property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedAttribute>()?.DatabaseGeneratedOption.ToString();

        internal DbSet(One.MesReport.Dao owner) { _owner = owner; }

        /// <summary>
        /// Nullable types are unwrapped first, so int? and long? keys also count as integers.
        /// </summary>
        static bool IsInteger(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte);
        }

        /// <summary>
        /// Primitive includes bool, char and the floating types. Nullable types are unwrapped, so
        /// DateTime? is a column as well.
        /// </summary>
        static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(byte[]) || type == typeof(TimeSpan);
        }

        /// <summary>
        /// [Key] properties win, and every one of them forms a composite key. Otherwise, for a
        /// class Order, a property named id and then one named Orderid is taken, ignoring case.
        /// Only members of Columns are searched. An empty result turns off updates and deletes, and
        /// Find then matches only a call with no key values, which returns the first row.
        /// </summary>
        static PropertyInfo[] KeysOf()
        {
            var keys = Columns.Where(p => p.GetCustomAttribute<KeyAttribute>() != null).ToArray();
            if (keys.Length > 0) return keys;
            var id = Columns.FirstOrDefault(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase))
                ?? Columns.FirstOrDefault(p => string.Equals(p.Name, typeof(T).Name + "id", StringComparison.OrdinalIgnoreCase));
            return id == null ? new PropertyInfo[0] : new[] { id };
        }

        /// <summary>
        /// The Column attribute's name, or the property name, goes in square brackets, for example
        /// [qty].
        /// </summary>
        static string Field(PropertyInfo property) => "[" + (property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>()?.Name ?? property.Name) + "]";

        static object[] Values(T row) => Columns.Select(p => p.GetValue(row)).ToArray();

        /// <summary>
        /// The first call runs one select of the whole table and takes each row's snapshot right
        /// after the fill. If the query fails, the exception leaves _rows null, so the next call
        /// tries again. AddOrUpdate makes a row object read by two sets belong to the latest one.
        /// </summary>
        List<T> Rows()
        {
            if (_rows != null) return _rows;
            var rows = _owner.UseSource(delegate (IDbClient source)
            {
                using (var query = source.Query("select * from " + Table))
                {
                    if (!query.Success) throw new Exception(query.Message);
                    return query.Fill<T>();
                }
            });
            _rows = rows.ToList();
            foreach (var row in _rows)
            {
                _loaded[row] = Values(row);
                DbSetWriters.Writers.AddOrUpdate(row, this);
            }
            return _rows;
        }

        /// <summary>
        /// Enumerating the set is what starts the load. Rows passed to Add are not seen here until
        /// Save has inserted them.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => Rows().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>条件所选的行。</summary>
        public DbQuery<T> Where(Func<T, bool> predicate) => new DbQuery<T>(Enumerable.Where(this, predicate));

        /// <summary>加入一行，SaveChanges 时插入。</summary>
        public T Add(T entity)
        {
            // There is no duplicate check, so adding the same object twice inserts it twice.
            _added.Add(entity);
            return entity;
        }

        /// <summary>去掉一行，SaveChanges 时删除。</summary>
        public T Remove(T entity)
        {
            // A row still waiting in _added is just dropped, and no SQL runs for it. Any other row
            // is queued for a delete and stays in _rows until Save.
            if (!_added.Remove(entity)) _removed.Add(entity);
            return entity;
        }

        /// <summary>键值（按键的顺序）所指的行；没有时为 null。</summary>
        public T Find(params object[] keyValues)
        {
            // The number of values must equal the number of keys. Each value is converted to its
            // key's type first, so Find("5") matches an int id of 5.
            if (keyValues == null || keyValues.Length != Keys.Length) return null;
            return Rows().FirstOrDefault(row => Keys.Select((k, i) => Equals(k.GetValue(row), Convert(keyValues[i], k.PropertyType))).All(x => x));
        }

        static object Convert(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // If a conversion fails, the value is returned unchanged. The Equals test in Find then
            // fails, so no row matches instead of an exception being thrown.
            try { return value == null ? null : System.Convert.ChangeType(value, type); } catch { return value; }
        }

        /// <summary>按键写回改过的列；返回影响的行数。</summary>
        int DbSetWriter.Update(object entity)
        {
            // Rows this set has not loaded or saved are not in _loaded, so they return 0 and write
            // nothing.
            var row = (T)entity;
            if (!_loaded.TryGetValue(row, out var before)) return 0;
            var now = Values(row);
            // Example: with Columns [id, name, qty], a snapshot [7, "a", 1] and current values [7,
            // "a", 3], changed is [2]. The statement is then update T set [qty] = @v2 where [id] =
            // @k0, with @k0 = 7.
            var changed = Enumerable.Range(0, Columns.Length).Where(i => !Equals(before[i], now[i])).ToArray();
            if (changed.Length < 1 || Keys.Length < 1) return 0;
            var parameters = new Dictionary<string, object>();
            foreach (var i in changed) parameters["@v" + i] = now[i];
            for (var k = 0; k < Keys.Length; k++) parameters["@k" + k] = before[Array.IndexOf(Columns, Keys[k])];
            var sql = "update " + Table + " set " + string.Join(", ", changed.Select(i => Field(Columns[i]) + " = @v" + i))
                + " where " + string.Join(" and ", Keys.Select((k, i) => Field(k) + " = @k" + i));
            var rows = Execute(sql, parameters);
            // The snapshot is replaced only after Execute returns. A failed write throws before
            // this line, so the next Save tries the same change again, while a successful one is
            // not repeated.
            _loaded[row] = now;
            return rows;
        }

        int Execute(string sql, Dictionary<string, object> parameters)
        {
            return _owner.UseSource(delegate (IDbClient source)
            {
                var execute = source.Execute(sql, parameters);
                if (!execute.Success) throw new Exception(execute.Message);
                return execute.Rows;
            });
        }

        int Insert(T row)
        {
            // An identity key is left out only when it holds its type's zero. Converting 0 to the
            // key's type matters because a boxed int 0 never equals a boxed long 0L. A nonzero id
            // is inserted as given.
            var columns = Columns.Where(p => !(Identity && p == Keys[0] && Equals(p.GetValue(row), Convert(0, p.PropertyType)))).ToArray();
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < columns.Length; i++) parameters["@v" + i] = columns[i].GetValue(row);
            // The @v numbering follows the filtered columns, so it can differ from the Columns
            // indexes that Update uses.
            var sql = "insert into " + Table + " (" + string.Join(", ", columns.Select(Field)) + ") values (" + string.Join(", ", parameters.Keys) + ")";
            return _owner.UseSource(delegate (IDbClient source)
            {
                var execute = source.Execute(sql, parameters);
                if (!execute.Success) throw new Exception(execute.Message);
                // last_insert_id() is MySQL's. It is read inside the same UseSource delegate as
                // the insert, converted to the key's type, and written back onto the entity.
                if (Identity && columns.Length < Columns.Length)
                {
                    using (var query = source.Query("select last_insert_id()")) Keys[0].SetValue(row, Convert(query.Value(0, 0), Keys[0].PropertyType));
                }
                return execute.Rows;
            });
        }

        /// <summary>插入加入的行，删除去掉的行，写回读入后改过的行；返回影响的行数。</summary>
        int DbSetWriter.Save()
        {
            // Steps run in this order: inserts, deletes, then updates.
            var count = 0;
            foreach (var row in _added)
            {
                count += Insert(row);
                // An inserted row gets its snapshot straight away, so the update pass below finds
                // nothing changed in it. If the table was never read, the row is not tracked, and
                // the batch Update extension will not write it later.
                if (_rows != null)
                {
                    _rows.Add(row);
                    _loaded[row] = Values(row);
                    DbSetWriters.Writers.AddOrUpdate(row, this);
                }
            }
            _added.Clear();
            foreach (var row in _removed)
            {
                var parameters = new Dictionary<string, object>();
                for (var k = 0; k < Keys.Length; k++) parameters["@k" + k] = Keys[k].GetValue(row);
                // Without keys no delete statement can be built, but the row is still dropped from
                // memory.
                if (Keys.Length > 0) count += Execute("delete from " + Table + " where " + string.Join(" and ", Keys.Select((k, i) => Field(k) + " = @k" + i)), parameters);
                _rows?.Remove(row);
                _loaded.Remove(row);
            }
            _removed.Clear();
            // Every loaded row is compared with its snapshot. The copy keeps the loop independent
            // of the list.
            if (_rows != null) foreach (var row in _rows.ToArray()) count += ((DbSetWriter)this).Update(row);
            return count;
        }
    }

    /// <summary>表中按条件选出的行。</summary>
    internal class DbQuery<T> : IEnumerable<T>
    {
        readonly IEnumerable<T> _rows;

        internal DbQuery(IEnumerable<T> rows) { _rows = rows; }

        public IEnumerator<T> GetEnumerator() => _rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>如数据库的 MAX：没有行时为 null。</summary>
        public TResult? Max<TResult>(Func<T, TResult> selector) where TResult : struct => Enumerable.Max(_rows, x => (TResult?)selector(x));
    }

    /// <summary>写回一张表的行。</summary>
    internal interface DbSetWriter
    {
        int Update(object entity);
        int Save();
    }

    /// <summary>读入的行所属的表。</summary>
    internal static class DbSetWriters
    {
        /// <summary>
        /// Keys are compared by reference and are not kept alive by this table, so rows that are no
        /// longer used can still be freed.
        /// </summary>
        internal static readonly ConditionalWeakTable<object, DbSetWriter> Writers = new ConditionalWeakTable<object, DbSetWriter>();
    }
}

namespace One.MesReport
{
    partial class Dao
    {
        /// <summary>
        /// 为上下文中 DbSet&lt;T&gt; 类型的属性各建一张表。
        /// </summary>
        void InitSets()
        {
            foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var type = property.PropertyType;
                // Only writable public properties typed DbSet<> are filled. Each gets a new set
                // built through its non-public constructor, with this Dao as owner.
                if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(DbSet<>) || !property.CanWrite) continue;
                property.SetValue(this, Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null));
            }
        }

        /// <summary>
        /// 写回各表的改动（插入、删除、改过的行）；返回影响的行数。
        /// </summary>
        public int SaveChanges()
        {
            var count = 0;
            foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Indexers are skipped because GetValue on them would need arguments. Any public
                // property whose value is a DbSetWriter is saved, including read-only ones.
                if (property.GetIndexParameters().Length == 0 && property.GetValue(this) is DbSetWriter set) count += set.Save();
            }
            return count;
        }
    }
}

namespace Warehouse.DAL
{
    internal static class BatchUpdateExtensions
    {
        /// <summary>
        /// 批量更新：把表达式中赋值的属性写入每一行，立即写回数据库；返回影响的行数。
        /// </summary>
        public static int Update<T>(this IEnumerable<T> rows, Expression<Func<T, T>> update) where T : class
        {
            var init = update.Body as MemberInitExpression;
            // The expression must build a new object, as in x => new T { Qty = x.Qty + 1 }. Only
            // the properties assigned in it are copied.
            if (init == null) throw new NotSupportedException("The update must be a member initializer (x => new T { ... }).");
            var compiled = update.Compile();
            var members = init.Bindings.OfType<MemberAssignment>().Select(b => b.Member).OfType<PropertyInfo>().ToArray();
            var count = 0;
            // The rows are copied to an array first, so the source is fully read before any row is
            // changed. Rows with no registered set get the new values in memory but add nothing to
            // the count.
            foreach (var row in rows.ToArray())
            {
                var values = compiled(row);
                foreach (var member in members) member.SetValue(row, member.GetValue(values));
                if (DbSetWriters.Writers.TryGetValue(row, out var writer)) count += writer.Update(row);
            }
            return count;
        }
    }
}
