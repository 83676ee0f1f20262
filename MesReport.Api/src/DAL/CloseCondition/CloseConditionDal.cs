/*
 * Runs close-condition and process-info SQL for the lamination and PutInBox steps against
 * mesModel. Every method follows one pattern. It opens a fresh mesModel and has a new
 * CloseConditionSqlDal produce the full statement text. It then executes that text through
 * DynamicListFromSql with no parameter set and copies the rows into a list. No state is shared
 * between calls, so they can run in any order.
 */
using Apewer;
using Apewer.AspNetBridge;
using Warehouse.Models.mesModel;
using One;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Warehouse.DAL.CloseCondition
{
    public class CloseConditionDal
    {
        /// <summary>
        /// 更新叠片（Lamination）工序关闭开关条件
        /// </summary>
        /// <param name="LCLCondition"></param>
        /// <returns></returns>
        public List<object> UpdateLCLCondition(dynamic LCLCondition)
        {
            using (var db = new mesModel())
            {
                CloseConditionSqlDal CloseConSql = new CloseConditionSqlDal();
                // The dynamic condition is handed to the builder, which turns it into the whole
                // statement; the returned list holds whatever rows that statement selects.
                string query = CloseConSql.InsertLCLConditionSql(LCLCondition);
                // ToList copies the rows into a list before the using block disposes db, so the
                // caller never reads through a closed context.
                return db.DynamicListFromSql(query, null).ToList();
            }
        }

        /// <summary>
        /// 更新封装（PutInBox）工序关闭开关条件
        /// </summary>
        /// <param name="PUTCondition"></param>
        /// <returns></returns>
        public List<object> UpdatePUTCondition(dynamic PUTCondition)
        {
            using (var db = new mesModel())
            {
                CloseConditionSqlDal CloseConSql = new CloseConditionSqlDal();
                string query = CloseConSql.InsertPUTConditionSql(PUTCondition);
                return db.DynamicListFromSql(query, null).ToList();
            }
        }

        /// <summary>
        /// 查询叠片（Lamination）信息
        /// </summary>
        /// <returns></returns>
        public List<dynamic> SearchLCLInfo()
        {
            using (var db = new mesModel())
            {
                CloseConditionSqlDal Conditionsql = new CloseConditionSqlDal();
                string query = Conditionsql.SearchLCLInfoSql();
                return db.DynamicListFromSql(query, null).ToList();
            }
        }

        /// <summary>
        /// 查询封装（PutInBox）信息
        /// </summary>
        /// <returns></returns>
        public List<dynamic> SearchPUTInfo()
        {
            using (var db = new mesModel())
            {
                CloseConditionSqlDal Conditionsql = new CloseConditionSqlDal();
                string query = Conditionsql.SearchPUTInfoSql();
                return db.DynamicListFromSql(query, null).ToList();
            }
        }

    }
}
