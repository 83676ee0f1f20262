/*
 * Reads and maintains storage locations (rm_stock_location rows joined to their rm_stock), and
 * also writes warehouse move logs and lists user accounts. Everything runs through the
 * RmAccessorBase helpers Query, Insert, Update, Get and Delete, and rows created here are stamped
 * with RmProfile. The stock-role argument works the same way in each listing method: the literal
 * "false" disables filtering, and any other value restricts results to the stocks it names.
 * CheckName is meant to run before AddLocation or UpdateLocation to detect duplicate names within
 * a stock. DeleteLocation sets status 9 and then deletes the row.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;
namespace One.Wms.Rm
{
    public class RmLocationAccessoer : RmAccessorBase
    {
        /// <summary>
        /// The first constructor leaves the database client to the base class; the second passes in
        /// an existing IDbClient.
        /// </summary>
        public RmLocationAccessoer(string profile, OneLanguage lang) : base(profile, lang) { }
        public RmLocationAccessoer(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang) { }

        public List<RLocationPageModel> GetLocationPage(string stockrole)
        {
            // Status = 1 on both tables and _flag = 1 keep only active stocks and locations.
            // Because the filter also touches s columns, locations without a matching stock are
            // dropped despite the right join.
            string sql = @"
            select sl._Key as Id, s.Type, s.Code, s.Name, sl.LocationName, sl.Status,
                s._key as StockId
            from rm_stock s
            right join rm_stock_location sl
            on s._Key = sl.StockId
            where s.Status = 1 AND sl.Status=1 and s._flag = 1 and sl._flag=1
            
            ";
            var parameters = new Dictionary<string, object>();
            // A comma list such as "A,B" becomes named parameters @role0 and @role1 in an IN
            // clause, so the values are never concatenated into the SQL.
            if (stockrole != "false")
            {
                var keys = stockrole.Split(',');
                var names = new List<string>();
                for (int i = 0; i < keys.Length; i++)
                {
                    names.Add("@role" + i);
                    parameters.Add("@role" + i, keys[i]);
                }
                sql += " and  s._Key in (" + string.Join(",", names) + ")";
            }
            RLocationPageModel[] models = Query<RLocationPageModel>(sql + " order by sl.LocationName", parameters);
            return models.ToList();
        }

        public List<UseInfo> ListGetUser()
        {
            // Reads from the mes_group database, not this accessor's own tables, and returns only
            // accounts with _flag = 1.
            string sql = "select _key as Id,_nick as Nick,_company as Company,_name as Name from mes_group.dbo._account_user where _flag =1";
            using (var query = Query(sql, null))
            {
                return query.Table.DataTableToModels<UseInfo>();
            }
        }

        /// <summary>
        /// Wms移动日志
        /// </summary>
        public string AddMoveLocationLog(RWarehouseLog log)
        {
            // Overwrites any profile the caller set, so the log row always belongs to this
            // accessor's profile.
            log.Profile = RmProfile;
            return Insert(log);
        }

        public List<RLocationPageModel> GetLocationPage(string stockName, string locationName, int page, int pagesize, string role, ref int total)
        {
            // Unlike the other GetLocationPage, this one lists every location status except 9,
            // which DeleteLocation assigns.
            string sql = @"
            select sl._key as Id, s.Type, s.Code, s.Name, sl.LocationName, sl.Status,
                s._key as StockId, sl._created as created, sl.Creator as CreateUserName,sl.FullNumber
            from rm_stock s
            right join rm_stock_location sl  on s._key = sl.StockId
            -- left join rm_warehouse_log D on sl._key = D.DataId and D.Type = 1 and D.Name = '原料仓库位新增'
            -- left join WHS_Base.dbo.Users u on D.CreateUser = u.Id
            where s.Status = 1 and sl.Status <> 9 and s._flag = 1 and sl._flag = 1
            ";
            var parameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(stockName))
            {
                // The search text is concatenated between wildcards inside SQL, so it matches
                // anywhere in the name while still being passed as a parameter.
                sql += " and s.Name like '%' + @stockName + '%'";
                parameters.Add("@stockName", stockName);
            }
            if (!string.IsNullOrEmpty(locationName))
            {
                sql += " and sl.LocationName like '%' + @locationName + '%'";
                parameters.Add("@locationName", locationName);
            }
            sql += " order by sl._created ";
            var models = Query<RLocationPageModel>(sql, parameters);
            // Role filtering happens in memory after the query. It uses a substring test of
            // StockId against the whole role string rather than splitting it.
            if (role != "false")
            {
                models = CollectionUtility.FindAll(models, s => { return role.Contains(s.StockId); });
            }
            // The total is counted after the role filter but before paging, so it reflects every
            // matching row.
            total = models.Length;
            // Pages are 1-based: page 2 with pagesize 10 skips 10 rows and takes the next 10. A
            // page of 1 or less skips nothing.
            return models.Skip((page - 1) * pagesize).Take(pagesize).ToList();
        }

        public List<LocationInfo> GetLocation(string type, string strockrole, string source = "")
        {
            // numb sums pallet_qty for the pallets at each location that still count as occupying
            // it. These are status 2, 3, 4 or 21 pallets whose application has status 2 or which
            // have no application, plus status 5 pallets whose stock-out has status 1. ISNULL
            // turns locations with no such pallets into 0.
            var sql = @"select s._key as StockId, s.Name, sl._key as Id, sl.LocationName, sl.FullNumber, sl.RuleString, ISNULL(loc.numb, 0) as numb
            from rm_stock s
            right join rm_stock_location sl on s._key = sl.StockId
            left join rm_options op on op._key = s.Type
            left join (
                select pp.location_key, sum(pp.pallet_qty) as numb
                from wh_pack_pallets pp
                left join wh_apply g on g._key = pp.applyKey
                left join wh_other_stockout_entry whentry on pp._key = whentry.pallet_key and whentry._flag = 1
                left join wh_other_stockout whother on whother._key = whentry.parent_key
                where pp._flag = 1
                  and pp.location_key is not null
                  and (
                       (pp.status in (2,3,4,21) and g.status = 2 and pp.applyId is not null and pp.applyId <> '')
                    or (pp.status in (2,3,4,21) and (pp.applyId is null or pp.applyId = ''))
                    or (pp.status = 5 and whother.status = 1)
                  )
                group by pp.location_key
            ) loc on loc.location_key = sl._key
            where s._flag = 1 and sl._flag = 1 and op.Code = @type" + "\r\n            order by sl._created";
            var parameters = new Dictionary<string, object>();
            // A null type is sent as DBNull, and op.Code = NULL matches no rows, so the result is
            // empty.
            parameters.Add("@type", (object)type ?? DBNull.Value);

            List<LocationInfo> list = Query<LocationInfo>(sql, parameters).ToList();
            if (strockrole != "false")
            {
                list = list.FindAll(s => { return strockrole.Contains(s.StockId); });
            }
            if ("STOCKIN".Equals(source))
            {
                //入库只返回未满库位数据
                list = list.Where(a => a.FullNumber == 0 || a.numb < a.FullNumber).ToList();
            }
            return list;
        }

        /// <summary>
        /// 检查所在库位是否存在
        /// </summary>
        /// <param name="locationName"></param>
        /// <param name="stockId"></param>
        public bool CheckName(string locationName, string stockId)
        {
            // The count covers every row regardless of _flag or Status, so even deleted or
            // disabled locations block a reused name.
            string sql = @"select count(1) from rm_stock_location
        where LocationName = @locationName and StockId = @stockId";
            var parameters = new Dictionary<string, object>();
            parameters.Add("@locationName", (object)locationName ?? DBNull.Value);
            parameters.Add("@stockId", (object)stockId ?? DBNull.Value);
            using (IQuery query = Query(sql, parameters))
            {
                return query.Int32(0, 0) > 0;
            }
        }


        /// <summary>
        /// 检查所在库位是否存在
        /// </summary>
        /// <param name="locationName"></param>
        /// <param name="stockId"></param>
        /// <param name="id"></param>
        public bool CheckName(string locationName, string stockId, string id)
        {
            // Excludes the row being edited, so saving a location under its own unchanged name
            // does not report a duplicate.
            string sql = @"select count(1) from rm_stock_location
        where LocationName = @locationName and StockId = @stockId and _key <> @id";
            var parameters = new Dictionary<string, object>();
            parameters.Add("@locationName", (object)locationName ?? DBNull.Value);
            parameters.Add("@stockId", (object)stockId ?? DBNull.Value);
            parameters.Add("@id", (object)id ?? DBNull.Value);
            using (IQuery query = Query(sql, parameters))
            {
                return query.Int32(0, 0) > 0;
            }
        }

        /// <summary>
        /// 添加库位
        /// </summary>
        /// <param name="model"></param>
        public string AddLocation(EditRLocationModel model)
        {
            // Builds a new entity instead of inserting the model directly, so only these fields
            // come from the caller; the key is left to Insert.
            RStockLocation location = new RStockLocation();
            location.StockId = model.StockId;
            location.LocationName = model.LocationName;
            location.Status = model.Status;
            location.Profile = RmProfile;
            location.Creator = model.Creator;
            location.FullNumber = model.FullNumber;//装填量
            return Insert(location);
        }


        /// <summary>
        /// 更新库位
        /// </summary>
        /// <param name="model"></param>
        public string UpdateLocation(EditRLocationModel model)
        {
            // Reloads the stored row so that Profile and Creator keep their saved values; only the
            // four copied fields change.
            var location = GetById(model.Id);
            if (location == null)
            {
                // The fixed message is returned as the result string in place of Update's result.
                return "未找响应库位信息，更新失败";
            }
            location.StockId = model.StockId;
            location.LocationName = model.LocationName;
            location.Status = model.Status;
            location.FullNumber = model.FullNumber;//装填量
            return Update(location);
        }


        /// <summary>
        /// 更新库位状态
        /// </summary>
        /// <param name="Status"></param>
        /// <param name="Id"></param>
        public string UpdateLocation(int Status, string Id)
        {
            var location = GetById(Id);
            if (location == null)
            {
                return "未找响应库位信息，更新失败";
            }
            // Only Status changes. DeleteLocation uses this overload with 9.
            location.Status = Status;
            return Update(location);
        }


        public RStockLocation GetById(string id)
        {
            return Get<RStockLocation>(id);
        }

        /// <summary>
        /// 删除库位，更改库位状态
        /// </summary>
        /// <param name="id"></param>
        public string DeleteLocation(string id)
        {
            // The result of the status change is discarded, and the Delete result is what the
            // caller receives.
            UpdateLocation(9, id);
            return Delete<RStockLocation>(id);
        }
    }
}
