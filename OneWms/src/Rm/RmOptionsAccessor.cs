/*
 * Builds SQL text for rm_options_type and rm_options, runs it through the base accessor's Query
 * and Execute, and uses its Get, Insert, Update and Delete for entity changes. Most option queries
 * treat Status 9 as removed, and DeleteById(ROptions) sets that status before deleting. Both paged
 * lists fetch every matching row, report that count as total, then cut the page in memory with
 * Skip and Take. String inputs pass through EscapeSql before concatenation.
 */
using One;
using One.Wms.Rm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer.Source;

namespace One.Wms.Rm
{
    public class RmOptionsAccessor : RmAccessorBase
    {
        public RmOptionsAccessor(string profile, OneLanguage lang) : base(profile, lang)
        {
        }

        public RmOptionsAccessor(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang)
        {
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted literal; null stays null,
        /// and concatenating null adds nothing, so the comparison becomes against ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public List<ROptionsTypeRes> GetTypePage(string name, int page, ref int total)
        {
            total = 0;
            string strSql = @"
            SELECT _key as Id
                  ,Name
              FROM rm_options_type where Status = 1 and _flag = 1
            ";

            if (!string.IsNullOrEmpty(name))
            {
                strSql += @" and Name like '%" + EscapeSql(name) + "%'";
            }
            // Ordering by creation time keeps page contents stable between calls.
            strSql += " order by _created";
            using (var rd = Query(strSql))
            {
                total = rd.Rows;

                // The page size is fixed at 20 and total counts all matches before paging; page 3
                // skips 40 rows and takes up to 20, while page 0 gives Skip(-20), which LINQ
                // treats as Skip(0).
                return rd.Fill<ROptionsTypeRes>().Skip((page - 1) * 20).Take(20).ToList();
            }
        }

        public bool CheckTypeName(string name)
        {
            string strSql = "select count(1) from rm_options_type where Name = '" + EscapeSql(name) + "' and Status = 1 and _flag = 1";
            using (var rd = Query( strSql))
            {
                return rd.Int32() > 0;
            }
        }

        public string AddOptionType(string name)
        {
            var model = new ROptionsType()
            {
                Name = name,
                Profile = RmProfile,
                Status = 1,
            };
            return Insert(model);
        }

        public int GetCountByTypeId(List<string> typeId)
        {
            // A list ["a","b"] becomes in ('a','b'); an empty list becomes in (''). Only options
            // with Status 1 are counted.
            string strSql = "select count(1) from rm_options where Type in ('" + string.Join("','", typeId.Select(EscapeSql)) + "') and Status = 1 and _flag = 1";

            using (var rd = Query( strSql))
            {
                return rd.Int32();
            }
        }

        public string DeleteById(List<string> id)
        {
            var msg = string.Empty;
            // Concatenates the message returned for each id, in list order, with no separator.
            id.ForEach(x =>
            {
                msg += Delete<ROptionsType>(x);
            });
            return msg;
        }

        public string Updatestatus(string id, string status)
        {
            // Writes status as a quoted string straight into rm_options and returns the Execute
            // result's message; UpdateStatus instead parses it to int and saves through the entity
            // Update.
            var sql = $@"update  rm_options  set Status = '{EscapeSql(status)}' where _key='{EscapeSql(id)}';";
            return this.Execute(sql).Message;
        }

        public string UpdateType(string name, string id)
        {
            var model = this.Get<ROptionsType>(id);
            model.Name = name;
            return Update(model);
        }

        public List<ROptionsType> GetAll()
        {
            return Query<ROptionsType>().ToList();
        }

        public List<ROptionPageModel> GetOptionsList(string key, string status, int page, int pagesize, ref int total)
        {
            // Rows with Status 9 are left out, distinct removes duplicate join rows, and
            // CreateUserName is the same fixed literal for every row.
            string strSql = @"
              select distinct o._key as Id, ot._key as TypeId, ot.Name as TypeName, o.Remark, o.Code, o.Status,
                o.CreateTime, o.CreateUserId,o.ncc_code as NccCode,o.Type,o._created,
              -- u.Name as CreateUserName
              '默认值' as CreateUserName
              from rm_options o
              left join rm_options_type ot
              on o.Type = ot._key
              -- left join WHS_Base.dbo.Users u
              -- on o.CreateUserId = u.Id
              where o.Status <> 9";

            if (!string.IsNullOrEmpty(key))
            {
                var safeKey = EscapeSql(key);
                // The same escaped key is matched against type name, remark and code; a match in
                // any one keeps the row.
                strSql += @" and (ot.Name like '%" + safeKey + "%' or o.Remark like '%" + safeKey + "%' or o.Code like '%" + safeKey + "%')";
            }

            if (!string.IsNullOrEmpty(status))
            {
                strSql += @" and o.Status = '" + EscapeSql(status) + "'";
            }

            strSql += " order by o.Type,o._created";
            using (var rd = Query(strSql))
            {
                total = rd.Rows;

                // total is the full match count; page 2 with pagesize 10 skips 10 rows and takes
                // up to 10.
                return rd.Fill<ROptionPageModel>().Skip((page - 1) * pagesize).Take(pagesize).ToList();
            }
        }

        public bool CheckName(string code)
        {
            string strSql = "select count(1) from rm_options where Code = '" + EscapeSql(code) + "' and Status <> 9 and _flag = 1";

            using (var rd = Query(strSql))
            {
                return rd.Int64() > 0;
            }
        }

        public bool CheckName(string code, string id)
        {
            // Excludes the option with the given id, so an edited option keeping its own code does
            // not count; unlike the other overload it does not filter on _flag.
            string strSql = "select count(1) from rm_options where Code = '" + EscapeSql(code) + "' and Status <> 9 and _key <> '" + EscapeSql(id) + "'";

            using (var rd = Query(strSql))
            {
                return rd.Int64() > 0;
            }
        }

        public List<ROptionPageModel> GetOptionsList()
        {
            // Only Id is selected, so each returned model carries just the key of a type whose
            // Name equals the fixed literal.
            string strSql = @"select _key as Id from rm_options_type
              where Name = '仓库类型' and Status <> 9 and _flag = 1";

            return Query<ROptionPageModel>(strSql).ToList();
        }

        public string AddOption(EditROptionModel model)
        {
            var model2 = new ROptions()
            {
                Type = model.Type,
                Remark = model.Remark,
                Code = model.Code,
                Status = model.Status,
                CreateTime = DateTime.Now.Lucid(),
                CreateUserId = model.UserId,
                Profile = RmProfile
            };
            return Insert(model2);
        }

        public string UpdateOptions(EditROptionModel model)
        {
            // Only Remark, Code and Status are copied; Type, creator and creation time keep their
            // stored values.
            var model2 = this.Get<ROptions>(model.Id);
            model2.Remark = model.Remark;
            model2.Code = model.Code;
            model2.Status = model.Status;
            return Update(model2);
        }

        public ROptions GetById(string id)
        {
            var sql = "select * from rm_options where Status <> 9 and _key = '" + EscapeSql(id) + "' and _flag = 1";

            // FirstOrDefault yields null when no active, flagged row has this key.
            return Query<ROptions>(sql).FirstOrDefault();
        }

        public string DeleteById(ROptions option)
        {
            // Status 9 is saved before Delete runs on the same key; only Delete's message is
            // returned, not Update's.
            option.Status = 9;
            this.Update(option);
            return Delete<ROptions>(option.Key);
        }

        public string UpdateStatus(string id, string status)
        {
            var rOptions = this.Get<ROptions>(id);
            // int.Parse throws on a non-numeric status before anything is saved.
            rOptions.Status = int.Parse(status);
            return Update(rOptions);
        }

    }
}
