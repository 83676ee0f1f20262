/*
 * Reads records and IDs from database tables through the base accessor's Source, building SQL text
 * in which Escape doubles single quotes in every value. Each ID lookup rejects an empty code
 * first, then runs a one-cell query through GetId, so callers get either a nonzero ID or an
 * exception that names the record kind and code. GetMO throws when no order matches, ListStock
 * returns whatever rows match, and ListGrade returns the grade enum rows ordered by EValue.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using System;

namespace One.MesGroup.Peldanor {
    public class ErpDao : AccessorBase {

        public ErpDao() { }

        public ErpDao(IDbClient source) : base(source) { }

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted SQL literal: "O'Neil" becomes
        /// "O''Neil"; null stays null.
        /// </summary>
        private static string Escape(string text) {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// An empty cell means no row matched, and a zero value is rejected as an invalid ID; both
        /// throw, with model and code in the message.
        /// </summary>
        private long GetId(string model, string code, string sql) {
            string cell = Source.Cell(sql);
            if (cell.IsEmpty()) throw new Exception("未找到" + model + "【" + code + "】的 ID。");
            long id = cell.Int64();
            if (id == 0L) throw new Exception(model + "【" + code + "】的 ID 无效。");
            return id;
        }

        /// <summary>
        /// 获取某个厂区的仓库列表。
        /// </summary>
        /// <param name="orgId">厂区 ID。</param>
        public Warehouse[] ListStock(string orgId) {
            string sql = "select * from lq_warehouse where org = '" + Escape(orgId) + "'";
            return Query<Warehouse>(sql);
        }

        /// <summary>
        /// 获取一个登录账号的 ID。
        /// </summary>
        public long GetUserIdByCode(string code) {
            if (code.IsEmpty()) throw new Exception("未指定账号的编码。");
            string sql = "select id from lq_user where bincode = '" + Escape(code) + "'";
            return GetId("账号", code, sql);
        }

        /// <summary>
        /// 获取一个组织的 ID。
        /// </summary>
        public long GetOrgIdByCode(string code) {
            if (code.IsEmpty()) throw new Exception("未指定组织的编码。");
            string sql = "select id from lq_organization where code = '" + Escape(code) + "'";
            return GetId("组织", code, sql);
        }

        /// <summary>
        /// 获取一个仓库的 ID。
        /// </summary>
        public long GetStockIdByCode(string code) {
            if (code.IsEmpty()) throw new Exception("未指定仓库的编码。");
            string sql = "select id from lq_warehouse where code = '" + Escape(code) + "'";
            return GetId("仓库", code, sql);
        }

        /// <summary>
        /// 获取一个库位的 ID。
        /// </summary>
        public long GetBinIdByCode(string code) {
            if (code.IsEmpty()) throw new Exception("未指定库位的编码。");
            string sql = "select bin from lq_bin where bincode = '" + Escape(code) + "'";
            return GetId("库位", code, sql);
        }

        /// <summary>
        /// 获取订单。
        /// </summary>
        public MO GetMO(string code) {
            if (code.IsEmpty()) throw new Exception("未指定订单的编码。");
            string sql = "select * from lq_mo where docno = '" + Escape(code) +"'";
            // First(null) yields null when no row matches, which the following check turns into an
            // exception.
            MO val = Source.Query<MO>(sql).First(null);
            if (!val) throw new Exception("订单【"+code+"】不存在。");
            return val;
        }

        /// <summary>
        /// 获取所有星级。
        /// </summary>
        public 龙启.Enum[] ListGrade() {
            string sql = "select * from lq_enum where etypename = '料品等级'";
            龙启.Enum[] rows = Source.Query<龙启.Enum>(sql);
            // Orders the rows by EValue before returning them.
            rows.Ascend(x => x.EValue);
            return rows;
        }
    }
}
