/*
 * Reads production lines and yield configuration from mes_main and rewrites the config_yield
 * table. Queries go through a per-call mesModel context, while the insert and the truncate run
 * through one DbUtility shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Warehouse.Models;
using One.MesReport;

namespace Warehouse.DAL.YieldIndex
{   
    /// <summary>
    /// 良率指数设置类
    /// </summary>
    public class YieldIndex
    {
        /// <summary>
        /// Because the field is static, it is created once from Dao.MesMain() and shared by every
        /// YieldIndex instance.
        /// </summary>
        static DbUtility dbhelp = new DbUtility(Dao.MesMain());
        /// <summary>
        /// 获取产线信息
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetLineInfo()
        {
            using (mesModel _mesDB = new mesModel())
            {
                StringBuilder sqlStr = new StringBuilder();
                sqlStr.Append($@"select * from mes_main.dbo.df_lines order by line_id");
                List<dynamic> list = _mesDB.DynamicListFromSql(sqlStr.ToString());
                // Returns null rather than an empty list when DynamicListFromSql gives null;
                // otherwise returns a new list with the same rows.
                if (list != null)
                {
                    return list.ToList();
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        public List<dynamic> GetYieldConfig(string sqlStr)
        {
            using (mesModel _mesDB = new mesModel())
            {
                // The statement text is run exactly as the caller supplies it.
                List<dynamic> list = _mesDB.DynamicListFromSql(sqlStr);
                if (list != null)
                {
                    return list.ToList();
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// 插入良率设置数据
        /// </summary>
        /// <param name="name">产线名</param>
        /// <param name="value">value</param>
        public int InsertConfigYield(string name, string value)
        {
            using (mesModel _mesDB = new mesModel())
            {
                // The VALUES list names no columns, so the two values fill config_yield's first
                // two columns in table order. Quotes in either value are doubled by SqlText.
                string sql = $@"insert into [mes_main].[dbo].[config_yield] values ('{SqlText(name)}','{SqlText(value)}')";
                return dbhelp.ExecuteNonQuery(sql);
            }
        }

        /// <summary>
        /// 删除良率设置数据
        /// </summary>
        public int DelConfigYield()
        {
            using (mesModel _mesDB = new mesModel())
            {
                string sql = $@"truncate table [mes_main].[dbo].[config_yield]";
                // TRUNCATE removes every row of config_yield, not only one line's settings.
                return dbhelp.ExecuteNonQuery(sql);
            }
        }

        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
