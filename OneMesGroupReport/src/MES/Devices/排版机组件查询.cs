/*
 * Lists layout-machine history records from compose_hist, optionally limited by read-time range
 * and serial numbers and ordered by read stamp. Execute passes the condition's Profiles and a
 * callback to Standard; for a given database, condition and factory, the callback converts the
 * text times with AsDateTime, splits Serials with SplitValues, builds SQL with GenerateSQL and
 * reads rows with Query under the factory alias.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;

#pragma warning disable CS1591
#pragma warning disable IDE0060
namespace One.MesGroup.Report.MES.Devices
{

    [Template("排版机组件查询", "/report/mes/devices/serials-compose")]
    public class 排版机组件查询 : TemplateBase
    {
        public override string Execute() => this.Standard<Condition, Row>(x => x.Profiles, (db, x, f) => Query(db, GenerateSQL(x.BeginTime.AsDateTime(), x.EndTime.AsDateTime(), x.Serials.SplitValues()), f.Alias));

        #region 自定义方法

        /// <summary>
        /// Each criterion is appended as " and ..." after "where 1 = 1", so any subset, including
        /// none, gives valid SQL. With none, the whole table is returned. The end bound is
        /// exclusive.
        /// </summary>
        public string GenerateSQL(DateTime? begin, DateTime? end, string[] serials)
        {
            string conditions = string.Empty;
            if (begin != null)
                conditions += $" and readtime_stamp >= '{begin.Stamp()}'";
            if (end != null)
                conditions += $" and readtime_stamp < '{end.Stamp()}'";
            if (serials.NotEmpty())
                conditions += $" and virtual_id in ('{serials.Select(x => SourceUtility.Escape(x, 0)).ToArray().Join("','")}')";

            // An UpdateUserId of 1 is labelled 返修串; any other value, including null, is labelled
            // 合格串.
            return $@"  SELECT device_code,virtual_id,string_id,readtime_lucid,case when UpdateUserId = 1 then '返修串' else '合格串' end UpdateUserId
                FROM mes_level2_iface.dbo.compose_hist
                where 1 = 1 {conditions} ORDER BY readtime_stamp";
        }

        /// <summary>
        /// 排版机组件查询
        /// </summary>
        public static Row[] Query(IDbClient mes_main, string sql, string factoryAlias = null)
        {
            if (mes_main == null) throw new ArgumentNullException(nameof(mes_main));
            if (sql.IsEmpty()) throw new ArgumentNullException(nameof(sql));
            using (var adorm = mes_main.Query(sql))
            {
                if (!adorm.Success) throw new SqlException(adorm);
                // Rows are read by index and column name into an array sized from the row count.
                int count = adorm.Rows;
                var array = new Row[count];
                for (int i = 0; i < count; i++)
                {
                    var 记录 = new Row();
                    // FactoryAlias stays null when no alias, or an empty one, is passed.
                    if (factoryAlias.NotEmpty())
                        记录.FactoryAlias = factoryAlias;
                    记录.排版机机台号 = adorm.Text(i, "device_code");
                    记录.组件序列号 = adorm.Text(i, "virtual_id");
                    记录.排版机左右侧 = adorm.Text(i, "string_id");
                    记录.返修标记 = adorm.Text(i, "UpdateUserId");
                    记录.排版机采集时间 = adorm.Text(i, "readtime_lucid");
                    array[i] = 记录;
                }
                return array;
            }
        }
        #endregion
        [Serializable]
        public sealed class Row
        {
            [Caption("生产基地")] public string FactoryAlias { get; set; }
            public string 排版机机台号 { get; set; }
            public string 组件序列号 { get; set; }
            public string 排版机左右侧 { get; set; }
            public string 返修标记 { get; set; }
            public string 排版机采集时间 { get; set; }
        }

        [Serializable]
        public sealed class Condition
        {
            #region 属性
            /// <summary>
            /// Every field is text; Execute converts the times and splits Serials before building
            /// the SQL.
            /// </summary>
            public string Profiles { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string Serials { get; set; }
            #endregion
        }
    }
}
