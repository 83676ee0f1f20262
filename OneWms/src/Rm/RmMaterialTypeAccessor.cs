/*
 * Reads and writes material type rows in rm_material_type and their check rules in rm_check_rules,
 * using the Query and Execute helpers inherited from RmAccessorBase. Read methods build a SELECT,
 * add optional filters, and map rows to model lists through Fill or the generic Query. Filters go
 * in either as named parameters or as text spliced into the SQL after SqlText doubles its single
 * quotes. Write methods return null on success, or a message when execution fails or a check
 * refuses the change. Parent links live in ParentId; _flag = 2 marks a type as deleted, and most
 * reads keep only _flag = 1.
 */
using Apewer;
using Apewer.Source;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace One.Wms.Rm
{
    public class RmMaterialTypeAccessor : RmAccessorBase
    {
        public RmMaterialTypeAccessor(string profile, OneLanguage lang)
            : base(profile, lang)
        {

        }

        /// <summary>
        /// Wms数据库访问对象。
        /// </summary>
        public RmMaterialTypeAccessor(string profile, IDbClient source, OneLanguage lang)
            : base(profile, source, lang)
        {

        }


        /// <summary>
        /// 获取物料类别
        /// </summary>
        /// <returns></returns>
        public List<RMaterialType> GetAll(string name)
        {
            // Only enabled (Status = 1) live rows; the trailing space lets the optional name
            // filter be appended directly.
            var sql = @"select * from rm_material_type where Status = 1 and _flag = 1  ";
            var parameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(name))
            {
                // The name goes in as @name and is wrapped in % on the server; a null or empty
                // name skips this and returns every enabled row.
                sql += "and Name like '%' + @name + '%'";
                parameters.Add("@name", name);
            }
            return Query<RMaterialType>(sql, parameters).ToList();
        }

        public List<MaterialType> GetMaterialType()
        {
            // Keeps only IsType = 1 rows whose ParentId is not '0', so rows directly under '0' are
            // still included but '0'-rooted top entries with ParentId '0' themselves are not.
            string sql = "select _key id, Name from rm_material_type  where Status = 1 and IsType = 1 and ParentId!='0' and _flag = 1  ";
            using (var Q = Query(sql, null))
            {
                return Q.Fill<MaterialType>().ToList();
            }
        }


        /// <summary>
        /// 根据TypeIds获取所有子类别的ID
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public List<string> GetChildTypeIds(string typeId)
        {
            // typeId is a comma-separated key list; after quote doubling each comma becomes "','",
            // so with the surrounding quotes below "a,b" turns into 'a','b' in the IN list.
            typeId = SqlText(typeId).Replace(",", "','");
            // Recursive CTE: the anchor selects the given keys, and each pass adds rows whose
            // ParentId is already in t, skipping Status 9. The result holds the starting keys
            // themselves plus descendants at every depth.
            string sql = @"
           with t as
            (
              select b._key from rm_material_type b where _key in ('" + typeId + @"')
              union all
              select a._key from rm_material_type a join t as b on a.ParentId= b._key and a.Status <> 9
            )
            select * from t";
            using (var q = Query(sql, null))
            {
                // No rows gives an empty list rather than null.
                if (q.Rows == 0)
                {
                    return new List<string>();
                }
                var ids = new List<string>();
                foreach (DataRow dr in q.Table.Rows)
                {
                    // Column 0 is _key, the only column the CTE returns.
                    ids.Add(dr[0].ToString());
                }
                return ids;
            }
        }

        /// <summary>
        /// 根据Ids获取所有子类别的ID
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public List<RMaterialType> GetByIds(List<string> ids)
        {
            // Each id is quote-doubled, then all are joined with "','" and wrapped in quotes, e.g.
            // [a, b] becomes ('a','b'); rows with Status 9 or a _flag other than 1 are left out.
            var sql = @"select * from rm_material_type where Status <> 9 and _key in ('" + string.Join("','", ids.Select(SqlText)) + "') and _flag = 1  ";
            return Query<RMaterialType>(sql).ToList();
        }

        /// <summary>
        /// 获取所有的物料类别
        /// </summary>
        /// <returns></returns>
        public List<MaterialTypeTreedata> GetAllType()
        {
            // No Status filter, so disabled types are included; rows come back flat in CreateTime
            // order, with the hierarchy carried only by pId.
            var sql = @"select _key id,ParentId pId, _key as value, name label from rm_material_type where  _flag=1 order by CreateTime";
            using (var q = Query(sql, null))
            {
                return q.Fill<MaterialTypeTreedata>().ToList();
            }
        }
        /// <summary>
        /// 获取物料类别列表
        /// </summary>
        /// <param name="key"></param>
        /// <param name="status"></param>
        /// <param name="page"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public PageItem<RMaterialTypePageModel> GetTypeList(string key, string status, int page, int size, int type)
        {
            PageItem<RMaterialTypePageModel> data = new PageItem<RMaterialTypePageModel>();
            // Lists IsType = 1 rows that are not Status 9 and not deleted; further filters are
            // appended to this text.
            string sqlMaterial = @"select mt._key Id, mt.Name, mt.ValidPeriod, mt.CreateTime, mt.CreateUserId, mt.CreateUserName as CreateUserName, mt.Status,mt.ParentId
                from rm_material_type mt where mt.IsType = 1 and mt.Status <> 9 and _flag=1 ";
            var parameters = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(key))
            {
                sqlMaterial = sqlMaterial + " and mt.Name like '%' + @key + '%'";
                parameters.Add("@key", key);
            }

            // A status of "2" is treated like an empty one, meaning no status filter.
            if (!string.IsNullOrEmpty(status) && status != "2")
            {
                sqlMaterial = sqlMaterial + " and mt.Status = @status";
                parameters.Add("@status", status);
            }
            // This SQL ordering does not decide page contents, because the rows are reordered by
            // Id before paging below.
            sqlMaterial = sqlMaterial + " order by  mt._created desc";

            using (var q = Query(sqlMaterial, parameters))
            {
                // The whole filtered set is fetched; paging happens in memory.
                var s = q.Fill<RMaterialTypePageModel>();
                data.Page = page;
                data.PageSize = size;
                // Total counts every matching row, not just the current page.
                data.Total = s.Count();
                // Example: page 3, size 10 skips 20 rows and takes the next 10; page 1 skips none.
                data.DataList = s.OrderBy(s => s.Id).Skip((page - 1) * size).Take(size).ToList();
                return data;
            }

        }

        /// <summary>
        /// 获取物料类别规则
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<UpdateMaterialCheckRuleDetailModel> GetRule(string id)
        {
            string sql = "select _key Id,RuleName,RuleType from rm_check_rules where MaterialTypeId =@id";
            // A null id is sent as an empty parameter rather than DBNull.
            var parameters = new Dictionary<string, object> { { "@id", id ?? "" } };

            using (var q = Query(sql, parameters))
            {
                return q.Fill<UpdateMaterialCheckRuleDetailModel>().ToList();
            }
        }

        /// <summary>
        /// 添加物料类别
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string AddMaterialType(EditRMaterialTypeModel model, string userkey, string username)
        {
            // The duplicate-name check ignores deleted rows (_flag 2); on an edit, the row's own
            // key is excluded so keeping its name passes.
            var sql = "select 1 from rm_material_type where _flag <> 2 and Name = @name ";
            var parameters = new Dictionary<string, object> { { "@name", model.Name ?? "" } };
            if (!string.IsNullOrEmpty(model.Id))
            {
                sql += " and _key !=@id";
                parameters.Add("@id", model.Id);
            }
            if (this.Query(sql, parameters).Rows > 0)
            {
                // Lang.First supplies the localized text, with the Chinese string as fallback.
                return Lang.First(320526, "存在相同的物料类别");
            }

            // A new row gets a fresh key from TextUtility.Key(), _flag 1, CreateTime as Lucid text
            // and _created as a stamp. ValidPeriod and Status are inserted unquoted as numbers,
            // and rm_profile comes from the base RmProfile.
            string sqlAdd = $@"INSERT INTO [rm_material_type]([_key], [_flag], [Name], [Code], [ValidPeriod], [ParentId], [CreateTime], [CreateUserId], [IsType], [Status], [_created], [_updated], [rm_profile], [CreateUserName]) VALUES 
                                                (N'{TextUtility.Key()}', 1, N'{SqlText(model.Name)}', '{ SqlText(model.Code) }', {model.ValidPeriod}, N'{SqlText(model.ParentId)}', '{DateTime.Now.Lucid()}', '{SqlText(userkey)}', '{SqlText(model.IsType)}', {model.Status}, {DateTime.Now.Stamp()}, NULL, N'{SqlText(RmProfile)}', N'{SqlText(username)}');";
            if (!string.IsNullOrEmpty(model.Id))
            {
                // When Id is set this update replaces the insert. Creator fields and CreateTime
                // stay unchanged, _updated is stamped, and _flag is set back to 1, which also
                // restores a row that had been deleted.
                sqlAdd = $@"UPDATE [rm_material_type] SET  [_flag] = 1, [Name] = N'{SqlText(model.Name)}', [Code] = N'{ SqlText(model.Code) }', [ValidPeriod] = {model.ValidPeriod}, [ParentId] = N'{SqlText(model.ParentId)}',  [IsType] = '{SqlText(model.IsType)}', [Status] = {model.Status},   [_updated] = {DateTime.Now.Stamp()} WHERE [_key] = N'{SqlText(model.Id)}' ";
            }

            // Only one statement runs, either the insert or the update.
            IExecute ie = Execute(sqlAdd);
            if (!ie.Success)
            {
                return ie.Message;
            }
            return null;
        }




        /// <summary>
        /// 删除物料类别
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public string DeleteMaterialType(string ids)
        {
            // The whole ids text, with its quotes doubled, forms one literal in the IN list. Any
            // matching row whose status is not 0 blocks the delete, and the message names the
            // first such row.
            var sql = "select Name from rm_material_type where status <> 0 and _key in ('" + SqlText(ids) + "')";
            using (var q = Query(sql, null))
            {
                if (q.Rows > 0)
                {
                    return Lang.First(320527, "类别【{0}】已启用，无法删除", q.Text(0, "Name"));
                }
                else
                {
                    // Soft delete: rows stay in the table with _flag 2, so reads filtering _flag =
                    // 1 and the duplicate-name check in AddMaterialType no longer see them.
                    string sqlDelete = $"update rm_material_type set _flag=2,_updated={DateTime.Now.Stamp()} where _key in ('{SqlText(ids)}');";
                    IExecute ie = Execute(sqlDelete);
                    if (!ie.Success)
                    {
                        return ie.Message;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// 物料类别的启用和禁用
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public string ChangeMaterialTypeStatus(string ids, string status)
        {
            // Status is written as quoted text, with no check that the keys exist or that the
            // value is in range.
            string sql = "update rm_material_type set Status = '" + SqlText(status) + "' where _key in ('" + SqlText(ids) + "')";
            IExecute ie = Execute(sql);
            if (!ie.Success)
            {
                return ie.Message;
            }
            return null;
        }

        /// <summary>
        /// 新增物料检验规则
        /// </summary>
        /// <param name="materialType"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public string AddRules(string materialType, List<UpdateMaterialCheckRuleDetailModel> list, string profile)
        {
            // All inserts are concatenated into one batch and run by a single Execute call; each
            // rule gets its own key and the given profile rather than RmProfile.
            StringBuilder sql = new StringBuilder();
            foreach (var item in list)
            {
                sql.Append($@" INSERT INTO [dbo].[rm_check_rules]([_key], [_flag], [MaterialTypeId], [RuleName], [RuleType], [_created], [_updated], [rm_profile]) VALUES 
(N'{TextUtility.Key()}', 1, '{SqlText(materialType)}', '{SqlText(item.RuleName)}', '{SqlText(item.RuleType)}', {DateTime.Now.Stamp()}, NULL, N'{SqlText(profile)}');");
            }
            IExecute ie = Execute(sql.ToString());
            if (!ie.Success)
            {
                return ie.Message;
            }
            return null;
        }

        /// <summary>
        /// 更新物料类别检验规则
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public string UpdateRules(List<UpdateMaterialCheckRuleDetailModel> list)
        {
            // Updates are matched by rule key and run as one batch; only RuleName and RuleType
            // change.
            StringBuilder sql = new StringBuilder();
            foreach (var item in list)
            {
                sql.Append(@"update rm_check_rules 
                set RuleName = '" + SqlText(item.RuleName) + "', RuleType='" + SqlText(item.RuleType) + "' where _key = '" + SqlText(item.Id) + "';");
            }
            IExecute ie = Execute(sql.ToString());
            if (!ie.Success)
            {
                return ie.Message;
            }
            return null;
        }

        /// <summary>
        /// 删除物料类别检验规则
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public string DeleteRules(string ids)
        {
            // ids holds the keys joined with "','"; each key becomes a parameter of the IN list.
            string[] keyList = (ids ?? "").Split(new[] { "','" }, StringSplitOptions.None);
            var parameters = new Dictionary<string, object>();
            // Example: "a','b" yields @id0 = a and @id1 = b, and names becomes "@id0, @id1".
            for (int i = 0; i < keyList.Length; i++) parameters.Add("@id" + i, keyList[i]);
            string names = string.Join(", ", parameters.Keys);
            // If any rule is referenced by a sub-batch check through CheckId, nothing is deleted.
            string sqlQuery = "select 1 from rm_material_sub_batch_check where CheckId in (" + names + ")";
            using (var q = Query(sqlQuery, parameters))
            {
                if (q.Rows > 0)
                {
                    return "部分规则已经被使用，无法进行删除";
                }
            }
            // A hard delete, unlike material types; it reuses the same parameter dictionary and
            // names built above.
            string sql = "delete from rm_check_rules where _key in (" + names + ")";
            IExecute ie = Execute(sql, parameters);
            if (!ie.Success)
            {
                return ie.Message;
            }
            return null;

        }

        /// <summary>
        /// Converts the value to text and doubles each single quote so it fits inside a '...'
        /// literal, e.g. it's becomes it''s.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value)?.Replace("'", "''");
        }


    }
}
