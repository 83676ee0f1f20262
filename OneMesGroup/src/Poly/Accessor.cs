namespace One.MesGroup.Poly {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Apewer;
    using Apewer.Source;

    /// <summary>
    /// 聚合应用数据访问。
    /// </summary>
    public sealed class Accessor : AccessorBase {

        /// <summary>
        /// 实例化数据访问类。
        /// </summary>
        public Accessor() : base() { }

        /// <summary>
        /// 渠道实例化数据访问类。
        /// </summary>
        /// <param name="source">数据库连接。</param>
        public Accessor(IDbClient source) : base(source) { }


        /// <summary>
        /// 查询符合条件的记录。
        /// </summary>
        public Factory[] ListFactory() {
            // Lists only rows with _flag = 1; DeleteFactory sets the flag to 2, so deleted rows
            // are left out.
            var sq = $"select * from {Table<Factory>()} where _flag = 1";
            using (var query = Source.Query(sq)) { return query.Fill<Factory>(); }
        }

        /// <summary>
        /// 根据聚合标记获取对应厂区记录。
        /// </summary>
        /// <param name="profileName">聚合标记。</param>
        public Factory GetFactory(string profileName) {
            if (profileName.IsEmpty()) return null;
            // Searches the result of List<Factory>(1) in memory; an empty profile name returns
            // null without querying.
            return List<Factory>(1).Find(x => x.Profile == profileName);
        }

        /// <summary>
        /// 根据 OA 编码获取对应厂区记录。
        /// </summary>
        /// <param name="oaCode">OA 编码。</param>
        public Factory GetFactoryByOAcode(string oaCode) {
            if (oaCode.IsEmpty()) return null;
            return List<Factory>(1).Find(x => x.oa_code == oaCode);
        }

        /// <summary>
        /// 查询指定聚合标记的厂区记录。
        /// </summary>
        /// <param name="profiles">聚合标记。</param>
        public Factory[] GetFactories(string[] profiles) {
            // Removes duplicate and blank profile names first; when nothing is left, an empty
            // array is returned instead of the full list.
            profiles = TextUtility.Distinct(profiles).Trim(true);
            if (profiles.IsEmpty()) return new Factory[0];
            return List<Factory>(1).FindAll(x => x.Profile.In(profiles));
        }

        /// <summary>
        /// 设置厂区别名。
        /// </summary>
        /// <param name="key">键。</param>
        /// <param name="value">厂区别名。</param>
        public string SetFactoryAlias(string key, string value) => SetColumn<Factory>("_alias", key, value);

        /// <summary>
        /// 设置厂区 MES 数据库。
        /// </summary>
        /// <param name="key">厂区键。</param>
        /// <param name="value">数据库键。</param>
        public string SetFactoryMesDB(string key, string value) => SetColumn<Factory>("_mesdb", key, value);

        /// <summary>
        /// 设置厂区 POLY 数据库。
        /// </summary>
        /// <param name="key">厂区键。</param>
        /// <param name="value">数据库键。</param>
        public string SetFactoryPolyDB(string key, string value) => SetColumn<Factory>("_polydb", key, value);

        /// <summary>
        /// 启用（或禁用）厂区。
        /// <para/>0：禁用；1-9：不同级别的 OA 审批权限；大于等于 10：系统操作权限。
        /// </summary>
        /// <param name="key">厂区键。</param>
        /// <param name="value">启用值。</param>
        public string SetFactoryEnabled(string key, long value) => SetColumn<Factory>("_enabled", key, value);

        /// <summary>
        /// 删除厂区。
        /// </summary>
        /// <param name="key">厂区键。</param>
        /// <returns>成功时返回 null。</returns>
        public string DeleteFactory(string key) => SetFlag<Factory>(key, 2);



        /// <summary>
        /// 查询符合条件的记录。
        /// </summary>
        public Source[] ListSource() {
            var table = Table<Source>();
            var sq = $"select * from {table} where _flag = 1 order by _profile, _type, _address, _store, _created";
            return Query<Source>(sq);
        }



        /// <summary>
        /// 查询盘库员权限
        /// </summary>
        public string StockRole(string profile, string userkey) {
            var table = Table<StockAudit>();
            var sq = $"select * from {table} where _flag = 1 and profile=@profile and user_key=@userkey";
            var parameters = new Dictionary<string, object> { { "@profile", profile ?? "" }, { "@userkey", userkey ?? "" } };
            StockAudit[] result = Query<StockAudit>(sq, parameters);
            // Joins all of the user's stock keys with commas, for example "A,B"; returns null when
            // the user has none.
            if (result.Count() > 0) {
                return string.Join(",", result.Select(s => s.StockKey));
            } else {
                return null;
            }
        }



        /// <summary>
        /// 获取厂区 MES 数据源。
        /// </summary>
        /// <param name="profile">厂区聚合名称。</param>
        public Source GetFactorySource(string profile, string dbName) {
            // dbName is put directly into the SQL as a column name on the factory table, so it
            // must be a real column such as _mesdb or _polydb. The left join returns no source row
            // when that column matches nothing.
            var sq = $@"select s.* from _poly_fectory f
                        left join _poly_source s on f.{dbName} = s._key
                        where f._profile = @profile";
            var parameters = new Dictionary<string, object> { { "@profile", profile ?? "" } };
            Source[] sourcex = Query<Source>(sq, parameters);
            return sourcex.FirstOrDefault();
        }

        /// <summary>
        /// 设置表结果的刷新时间。
        /// </summary>
        /// <param name="key">数据标识。</param>
        public string SetSyncStamp(string key) => SetColumn<Sync>("_stamp", key, DateTime.Now.Stamp());

        /// <summary>
        /// 设置 MES 订单的刷新时间。
        /// </summary>
        /// <param name="key">刷新状态的键。</param>
        public string SetSyncTrace(string key, string value) => SetColumn<Sync>("_trace", key, value);

        /// <summary>
        /// 设置 MES 元件信息的刷新时间。
        /// </summary>
        /// <param name="key">刷新状态的键。</param>
        public string SetSyncComp(string key, string value) => SetColumn<Sync>("_comp", key, value);

        /// <summary>
        /// 设置 MES ，不良信息的刷新时间
        /// </summary>
        public string SetSyncDefect(string key, string value) => SetColumn<Sync>("_defect", key, value);

        /// <summary>
        /// 设置 MES 外观色差信息的刷新时间
        /// </summary>
        public string SetSyncIv(string key, string value) => SetColumn<Sync>("_iv", key, value);

        /// <summary>
        /// 设置 MES EL信息的刷新时间
        /// </summary>
        public string SetSyncEl(string key, string value) => SetColumn<Sync>("_el", key, value);

        /// <summary>
        /// 设置 PACK信息的刷新时间
        /// </summary>
        public string SetSyncPack(string key, string value) => SetColumn<Sync>("_pack", key, value);

        /// <summary>
        /// 设置数据版本号。
        /// </summary>
        /// <param name="key">刷新状态的键。</param>
        public string SetSyncVersion(string key, string version) => SetColumn<Sync>("_ver", key, version);



        /// <summary>
        /// 查询所有自定义变量。
        /// </summary>
        /// <param name="factoryKey">厂区唯一标识（键、编号）。</param>
        public Variable[] ListVariable(string factoryKey) {
            // SafeKey keeps the interpolated factory key in a form that is safe to embed; when it
            // ends up empty, an empty array is returned without a query.
            var key = factoryKey.SafeKey();
            if (key.IsEmpty()) return new Variable[0];
            var sq = $"select * from _poly_variable where _flag = 1 and _factory = '{key}'";
            using (var query = Source.Query(sq)) {
                // A failed query returns an empty array, so callers cannot tell it apart from
                // having no variables.
                if (!query.Success) return new Variable[0];
                return query.Fill<Variable>();
            }
        }

        /// <summary>
        /// 获取变量（若变量不存在则返回空白字符串）。
        /// </summary>
        /// <param name="factoryKey">厂区唯一标识（键、编号）。</param>
        /// <param name="field">变量名称。</param>
        public Variable GetVariable(string factoryKey, string field) {
            var key = factoryKey.SafeKey();
            if (key.IsEmpty()) return null;
            if (field.IsEmpty()) return null;
            var codetext = $"select * from _poly_variable where _flag = 1 and _factory = '{key}' and _field = @field";
            var parameters = new Dictionary<string, object> { { "@field", field } };
            using (var query = Source.Query(codetext, parameters)) {
                if (!query.Success) return null;
                return query.Fill<Variable>().FirstOrDefault();
            }
        }

        /// <summary>
        /// 设置或更新变量。
        /// <para/>若 <paramref name="value"/> 为空则删除对应变量。
        /// </summary>
        /// <param name="factoryKey">厂区唯一标识（键、编号）。</param>
        /// <param name="field">变量名称。</param>
        /// <param name="value">变量的值。</param>
        public string SetVariable(string factoryKey, string field, string value) {
            var key = factoryKey.SafeKey();
            if (key.IsEmpty()) return "没有指定厂区。";
            if (field.IsEmpty()) return "没有指定变量的字段。";
            // The old value is soft-deleted by setting _flag to 2 before a new row is inserted, so
            // at most one active row remains per field. An empty value leaves the field deleted.
            var codetext = $"update _poly_variable set _flag = 2 where _flag = 1 and _factory = '{key}' and _field = @field ";
            var parameters = new Dictionary<string, object> { { "@field", field } };
            var execute = Source.Execute(codetext, parameters);
            if (!execute.Success) return execute.Message;
            // Returns the message from Insert; this method returns null when the field was only
            // deleted.
            if (value.NotEmpty()) return Source.Insert(new Variable {FactoryKey = key, Field = field, Value = value });
            return null;
        }

    }

    /// <summary>
    /// 警示人员等级
    /// </summary>
    [Serializable]
    public class Grades
    {
        /// <summary>
        /// 厂区唯一标识
        /// </summary>
        public string factorykey { get; set; }
        /// <summary>
        /// 聚合标识
        /// </summary>		
        public string profile { get; set; }
        /// <summary>
        /// 简称
        /// </summary>		
        public string alias { get; set; }
        /// <summary>
        /// 等级名称
        /// </summary>		
        public string name { get; set; }
        /// <summary>
        /// 等级
        /// </summary>		
        public  string grade { get; set; }
    }
}
