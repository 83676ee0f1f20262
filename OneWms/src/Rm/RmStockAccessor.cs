/*
 * Reads and writes warehouse records in rm_stock through the query, insert, update and delete
 * helpers inherited from RmAccessorBase, joining rm_options to get each warehouse's type remark.
 * Several readers take a role string that is the literal "false" when no restriction applies;
 * otherwise rows are kept only when their key appears in it, either filtered in memory after the
 * query or added as an SQL IN clause. Edits go through GetById: the status update loads the row,
 * changes Status and saves it, and DeleteById sets status 9 before deleting, which the Status <> 9
 * readers treat as removed.
 */
using One;
using System.Text;
using Apewer;
using Apewer.Source;
using System;
using System.Linq;
using System.Collections.Generic;

namespace One.Wms.Rm
{
    public class RmStockAccessor : RmAccessorBase
    {
        /// <summary>
        /// The first constructor passes only the profile and language to the base; the second also
        /// hands over an existing database client.
        /// </summary>
        public RmStockAccessor(string profile, OneLanguage lang) : base(profile, lang)
        {
        }

        public RmStockAccessor(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang)
        {

        }

        #region 信息查询

        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="type"></param>
        /// <param name="stockrole"></param>
        /// <returns></returns>
        public List<RStock> GetAll(string type, string stockrole)
        {

            // The where clause requires b._flag = 1, so warehouses whose Type has no matching
            // option row are dropped even though the join is a left join.
            string json = @"SELECT * FROM rm_stock a
                         left join rm_options b on a.Type = b._key where a._flag = 1  and b._flag = 1 ";

            var parameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(type))
            {
                // The type argument is matched against the option's Remark text, not the type key;
                // a null or empty type adds no condition.
                json += " and b.Remark = @type";
                parameters.Add("@type", type);
            }

            json += " order by a._created desc";

            var list = Query<RStock>(json, parameters).ToList();

            // Any stockrole other than the literal "false" keeps only warehouses whose Key occurs
            // inside it, e.g. "k1,k2" keeps keys k1 and k2; a null stockrole throws
            // NullReferenceException once the filter runs on a non-empty list.
            if (stockrole != "false")
                list = list.FindAll(s => stockrole.Contains(s.Key));

            return list;
        }

        /// <summary>
        /// 检查仓库名称是否重复
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public RStock CheckSameName(string stock)
        {

            // Only Status 1 rows count as a clash, so a name held by a disabled or status-9
            // warehouse is reported as free; returns the first match or null.
            string sql = "select * from [rm_stock] where name = @name and status = 1";
            return Query<RStock>(sql, new Dictionary<string, object> { { "@name", stock ?? "" } }).FirstOrDefault();

        }

        /// <summary>
        /// 分页获取仓库列表
        /// </summary>
        /// <param name="page">页</param>
        /// <param name="pagesize">页容量</param>
        /// <param name="roles"></param>
        /// <param name="total">总行数</param>
        /// <returns></returns>
        public List<RStockRes> GetStockList(int page, int pagesize, string roles, ref int total)
        {
            // Loads every warehouse that is not status 9 and has _flag 1, with the type remark as
            // OptionsName; FactoryName is always empty.
            var sql = @"SELECT A._key as Id,A._flag,A.Name,A.Code,A.Type,A.Status,A.Factory,A._created as CreateTime,A._updated, '' as FactoryName, C.Remark OptionsName,A.CreateUserName,A.Area FROM rm_stock A left join rm_options C on A.Type = C._key and C.Status = 1  where A.Status <> 9 and A._flag = 1 ";

            var items = Query<RStockRes>(sql);

            if (roles != "false")
                items = items.FindAll(s => roles.Contains(s.Id));

            // The total is taken after the role filter and before paging, so it counts all rows
            // the caller may see.
            total = items.Length;
            // Pages are 1-based: page 2 with pagesize 20 skips 20 rows and takes the next 20; page
            // 0 gives a negative skip, which Skip treats as zero.
            var result = items.Skip((page - 1) * pagesize).Take(pagesize);
            var list = result.ToList();

            list.ForEach(a =>
            {
                // CreateTime arrives as the _created text; it is parsed as a long, turned into a
                // date by the DateTime extension and rewritten in Lucid form. Null becomes 0, and
                // non-numeric text throws FormatException.
                a.CreateTime = (long.Parse(a.CreateTime ?? "0").DateTime()).Lucid();
            });
            return list;
        }

        /// <summary>
        /// 获取仓库信息
        /// </summary>
        /// <param name="key"></param>
        /// <param name="roles"></param>
        /// <returns></returns>
        public List<RStockRes> GetStockList(string key, string roles)
        {
            // Same projection as the paged overload, narrowed to one key; the role filter and date
            // formatting match it, but there is no paging or total.
            var sql = @"SELECT A._key as Id,A._flag,A.Name,A.Code,A.Type,A.Status,A.Factory,A._created as CreateTime,A._updated, '' as FactoryName, C.Remark OptionsName,A.CreateUserName,A.Area FROM rm_stock A left join rm_options C on A.Type = C._key and C.Status = 1  where A.Status <> 9 and A._flag = 1 and A._key = @key";

            var items = Query<RStockRes>(sql, new Dictionary<string, object> { { "@key", key ?? "" } });

            if (roles != "false")
                items = items.FindAll(s => roles.Contains(s.Id));

            var list = items.ToList();

            list.ForEach(a =>
            {
                a.CreateTime = (long.Parse(a.CreateTime ?? "0").DateTime()).Lucid();
            });
            return list;
        }

        /// <summary>
        /// 检查仓库编码是否可用
        /// </summary>
        /// <param name="code"></param>
        /// <returns>false 可用，true 不可用</returns>
        public bool CheckCode(string code)
        {
            // Returns true when a live warehouse (status not 9, _flag 1) already uses the code,
            // matching the documented false-means-available result.
            string sql = "SELECT count(1) FROM rm_stock where Code = @code and Status <> 9 and _flag = 1";

            using (var query = Query(sql, new Dictionary<string, object> { { "@code", code ?? "" } }))
                return query.Int32() > 0;
        }

        #endregion

        #region 方法

        /// <summary>
        /// 添加仓库
        /// </summary>
        /// <param name="model"></param>
        /// <param name="key">新仓库的主键</param>
        /// <returns></returns>
        public string AddStock(EditRStockModel model, ref string key)
        {
            // Copies the editable fields onto a new RStock and stamps it with this accessor's
            // profile and the model's creator.
            var rmStock = new RStock();
            rmStock.Code = model.Code;
            rmStock.Name = model.Name;
            rmStock.Type = model.Type;
            rmStock.Status = model.Status;
            rmStock.Factory = model.Factory;
            rmStock.Profile = RmProfile;
            rmStock.CreateUserName = model.Creator;
            rmStock.Area = model.Area;

            // The key already carried by the new record is handed back through the ref parameter
            // before Insert, since Insert returns only a string.
            key = rmStock.Key;

            return Insert(rmStock, false);
        }

        public RStock GetById(string id)
        {
            return Get<RStock>(id);
        }

        /// <summary>
        /// 检查仓库编码是否可用
        /// </summary>
        /// <param name="code"></param>
        /// <param name="id"></param>
        /// <returns>false 可用，true 不可用</returns>
        public bool CheckCode(string code, string id)
        {
            // Used when editing: same count as the single-argument overload but excluding the
            // warehouse's own key, so saving it with its unchanged code is not reported as taken.
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT count(1) FROM rm_stock where Code = @code and Status <> 9 and _key <> @id and _flag = 1 ");

            using (var query = Query(sql.ToString(), new Dictionary<string, object> { { "@code", code ?? "" }, { "@id", id ?? "" } }))
                return query.Int32() > 0;
        }

        /// <summary>
        /// 修改仓库
        /// </summary>
        /// <param name="model"></param>
        /// <param name="rStock"></param>
        /// <returns></returns>
        public string UpdateStock(EditRStockModel model, RStock rStock = null)
        {

            // Without a preloaded record it is fetched by model.Id; if nothing is found, the
            // assignments below throw NullReferenceException.
            if (rStock == null)
                rStock = GetById(model.Id);

            // Profile and CreateUserName are left as stored; only the editable fields are
            // overwritten before saving.
            rStock.Code = model.Code;
            rStock.Name = model.Name;
            rStock.Type = model.Type;
            rStock.Status = model.Status;
            rStock.Factory = model.Factory;
            rStock.Area = model.Area;

            return Update(rStock);
        }

        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Status"></param>
        /// <returns></returns>
        public string UpdateStock(string Id, int Status)
        {
            var rStock = GetById(Id);
            // When the id matches no record, a message text is returned in place of the Update
            // result.
            if (rStock == null)
            {
                return "未找到对应仓库";
            }
            rStock.Status = Status;

            return Update(rStock);
        }

        /// <summary>
        /// 删除仓库
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string DeleteById(string id)
        {
            // Status 9 is written first so the readers here treat the row as removed; the status
            // update's result is ignored, so Delete runs even when the row was not found.
            UpdateStock(id, 9);
            return Delete<RStock>(id);
        }

        /// <summary>
        /// 根据类型获取数据
        /// </summary>
        /// <param name="type"></param>
        /// <param name="stockrole"></param>
        /// <returns></returns>
        public List<object> GetRStockListByType(string type, string stockrole, string profile, out string msg)
        {
            msg = "";
            var list = new List<object>();
            // Quotes the role list for an IN clause: single quotes are doubled and each comma
            // becomes ',' so "k1,k2" becomes ('k1','k2') once wrapped below. The literal "false"
            // has neither, so it stays unchanged and still means no restriction; a null stockrole
            // throws here.
            stockrole = stockrole.Replace("'", "''").Replace(",", "','");

            string json;

            // "normal" excludes warehouses whose type remark is 线边仓, "xbc" keeps only those, and
            // any other value applies no type condition; all three require Status 1.
            if (type == "normal")
            {
                json = @"select a._key as Id,a.*,b.Remark as TypeName,b.Code as TypeCode from rm_stock a 
                        left join rm_options b on a.Type = b._key and b.Status = 1 where a.Status = 1 and b.Remark<>'线边仓'  and a._flag = 1 ";
                if (stockrole != "false")
                    json += " and a._key in('" + stockrole + "')";
            }
            else if (type == "xbc")
            {
                json = @"select a._key as Id,a.*,b.Remark as TypeName,b.Code as TypeCode from rm_stock a 
                        left join rm_options b on a.Type = b._key and b.Status = 1 where a.Status = 1 and b.Remark='线边仓'  and a._flag = 1  ";
                if (stockrole != "false")
                    json += " and a._key in('" + stockrole + "')";
            }
            else
            {
                json = @"select a._key as Id,a.*,b.Remark as TypeName,b.Code as TypeCode from rm_stock a 
                        left join rm_options b on a.Type = b._key and b.Status = 1 where a.Status = 1 and a._flag = 1 ";
                if (stockrole != "false")
                    json += " and a._key in('" + stockrole + "')";
            }

            list = this.Dynamic(json).ToList();

            // An empty result still returns the empty list, but msg is set through Lang.First with
            // a built-in default text.
            if (list.Count == 0)
            {
                msg = Lang.First(320382, "未查到仓库信息");
                return list;
            }

            return list;
        }

        public APPVersion GetAPPVersionInfo(string name)
        {
            // Returns the first active version row with this name, or null; a null name is
            // searched as empty text.
            var sql = "select * from rm_app_version where name = @name and _flag=1"; ;
            return Query<APPVersion>(sql, new Dictionary<string, object> { { "@name", name ?? "" } }).FirstOrDefault();
        }
        #endregion
    }
}
