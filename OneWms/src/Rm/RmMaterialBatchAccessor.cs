/*
 * Reads and changes raw-material batch data, meaning rm_material_batch and its sub-batches,
 * checks, arrival notices, stock-out logs, pallets and material apply forms. It does this by
 * building SQL text and running it through the base accessor's Query, Dynamic, Update, Execute and
 * Insert helpers. Caller text mostly enters the SQL through the private Escape, InList and
 * QuotedList helpers at the end of the class. Supplier names are filled in memory from a supplier
 * list the caller passes in, and a stockrole string can narrow results to certain stocks. A few
 * methods run several steps in a fixed order: DeleteWOStockOut, ChangeMoveStates and
 * InsertMaterial, which copies allocation edits into new batches inside InTransaction.
 */
using Apewer;
using Apewer.Source;
using Newtonsoft.Json;
using One;
using One.MesGroup;
using One.MesGroup.Account;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace One.Wms.Rm
{
    /// <summary>
    /// Accessor for raw-material batches; each public method builds its own SQL, and the only state
    /// it uses is what the base class holds, such as RmProfile and Lang.
    /// </summary>
    public class RmMaterialBatchAccessor : RmAccessorBase
    {
        /// <summary>
        /// Passes profile and language to the base class, which opens its own database client.
        /// </summary>
        public RmMaterialBatchAccessor(string profile = null, OneLanguage? lang = null)
            : base(profile, lang) { }

        /// <summary>
        /// Uses an IDbClient the caller already holds, so this accessor can share that client with
        /// other accessors.
        /// </summary>
        public RmMaterialBatchAccessor(IDbClient source, string profile = null, OneLanguage? lang = null)
            : base(profile, source, lang) { }

        /// <summary>
        /// Returns true when at least one live rm_material_sub_batch_check row has one of the given
        /// CheckIds, and false when the query fails.
        /// </summary>
        public bool CheckUsed(List<int> checkIds)
        {
            // The ids are ints, so they are joined straight into the IN list without quoting; a
            // list of 3 and 7 gives " and CheckId in (3,7)".
            var x = " and CheckId in (" + string.Join(",", checkIds) + ")";
            var sql = "select count(*) from rm_material_sub_batch_check where   _flag = 1 " + x;
            using (var q = Query(sql))
            {
                // A failed query yields false, so callers cannot tell a failure apart from "not
                // used".
                if (!q.Success)
                    return false;
                else
                    return q.Int32(0) > 0;
            }
        }
        /// <summary>
        /// For each MaterialTypeId, returns the row with the highest WaterCode among live batches
        /// whose DateStr equals typeName followed by dateStr.
        /// </summary>
        public List<dynamic> GetMaxWaterCode(List<string> typeIds, string dateStr, string typeName)
        {
            // Each type id is escaped and quoted, so the ids A and B become " and MaterialTypeId
            // in ('A','B')".
            var x = " and MaterialTypeId in ('" + string.Join("','", typeIds.Select(t => Escape(t))) + "')";
            // ROW_NUMBER restarts at 1 for each MaterialTypeId and counts down by WaterCode, so
            // keeping rowNum = 1 leaves one top row per type. Types with no matching batch produce
            // no row.
            string sql = $@"
            select MaterialTypeId, WaterCode from (
             select MaterialTypeId, WaterCode, 
             ROW_NUMBER() over (partition by MaterialTypeId order by WaterCode desc) as rowNum
             from rm_material_batch
             where   _flag = 1 {x} and DateStr = '{Escape(typeName + dateStr)}'
            ) h where h.rowNum = 1";
           
            // Each result is a dynamic row with MaterialTypeId and WaterCode.
            return Dynamic(sql).ToList();
        }

        /// <summary>
        /// Stamps every batch with this accessor's RmProfile and the current time before inserting
        /// the whole list, and returns the insert result's Message text rather than a success flag.
        /// </summary>
        public string AddBatch(List<RMaterialBatch> list)
        {
            foreach (RMaterialBatch item in list)
            {
                item.Profile = RmProfile;
                item.CreateTime = DateTime.Now.Lucid();
            }
            return Insert(list).Message;
        }
        /// <summary>
        /// Same stamping as AddBatch, but for receiving logs; it returns only whether the insert
        /// succeeded.
        /// </summary>
        public bool AddBatchLog(List<RReceivingLog> list)
        {
            foreach (RReceivingLog item in list)
            {
                item.Profile = RmProfile;
                item.CreateTime = DateTime.Now.Lucid();
            }
            return Insert(list).Success;
        }
        /// <summary>
        /// Loads one live batch by _key, with its material type name, material code, unit remark,
        /// description, receive quantity and supplier name.
        /// </summary>
        public RMaterialInfo GetRMaterialBatchInfo(string id, List<RmSuppliers> suppliers)
        {
            // The LEFT JOINs keep the batch row even when its type, material or unit option is
            // missing or not Status 1; those columns then come back empty.
            var sql = $@"
                select rb._key as Id, Number, rt.Name as MaterialType, MaterialCode,
                o.Remark as Unit, r.Description,rb.ReceiveNum,rb.SupplierId
                from rm_material_batch rb
                left join rm_material_type rt on rt._key = rb.MaterialTypeId and rt.Status = 1
                left join rm_material r on rb.MaterialCode = r.Code and r.Status = 1
                left join rm_options o on r.Unit = o._key and o.Status = 1
                where rb._key = '{Escape(id)}'   and rb._flag = 1";
            // When the query fails or finds no row, the method returns an empty RMaterialInfo
            // rather than null.
            using (var q = Query(sql))
            {
                var info = new RMaterialInfo();
                if (q.Success && q.Table.Rows.Count > 0)
                {
                    info.Id = q.Text(0, "Id");
                    info.Number = q.Text(0, "Number");
                    info.MaterialType = q.Text(0, "MaterialType");
                    info.MaterialCode = q.Text(0, "MaterialCode");
                    info.Unit = q.Text(0, "Unit");
                    // The supplier name is looked up by Id in the caller's list; the first match
                    // wins, and no match leaves SupplierName null.
                    var supplierInfo = suppliers.FirstOrDefault(a => a.Id == q.Text(0, "SupplierId"));
                    info.SupplierName = supplierInfo?.Name;
                    info.Description = q.Text(0, "Description");
                    info.ReceiveNum = Convert.ToDouble(q.Text(0, "ReceiveNum"));
                }
                return info;
            }
        }

        /// <summary>
        /// Returns stock number, stock name, location name and supplier and agent supplier names
        /// for each live batch whose Number is in batchKeys.
        /// </summary>
        public List<BatchList> GetRMaterialList(string[] batchKeys, List<RmSuppliers> suppliers)
        {
            var list = new List<BatchList>();
            // Empty keys are dropped and quotes are doubled here, because the keys are joined
            // straight into the IN list below.
            var batchStr = batchKeys.Where(x => x.NotEmpty()).Select(x => x.Replace("'", "''")).ToArray();
            // With no usable key, an empty list comes back without running a query.
            if (batchStr.IsEmpty())
            {
                return list;
            }

            // Joining with "', '" inside the quotes turns the keys N1 and N2 into ('N1', 'N2').
            var sql = $@"  SELECT  a.Number, a.SupplierId,a.AgentSupplierId,a.StockNum,stk.Name as StockName,loc.LocationName FROM rm_material_batch  a
                                    LEFT JOIN rm_stock stk on stk._key = a.StockId
                                    LEFT JOIN rm_stock_location loc on loc._key = a.LocationId
                                    where a.Number in ('{batchStr.Join("', '")}') and a._flag = 1";
            using (var q = Query(sql))
            {
                var list1 = new List<BatchList>();
                if (q.Success && q.Table.Rows.Count > 0)
                {
                    for (var i = 0; i < q.Table.Rows.Count; i++)
                    {
                        var info = new BatchList();
                        info.Number = q.Text(i, "Number");
                        // Both supplier columns are matched by Id against the same caller list,
                        // and either name is null when nothing matches.
                        var supplierInfo = suppliers.FirstOrDefault(a => a.Id == q.Text(i, "SupplierId"));
                        info.SupplierName = supplierInfo?.Name;
                        var aSupplierInfo = suppliers.FirstOrDefault(a => a.Id == q.Text(i, "AgentSupplierId"));
                        info.AgentSupplierName = aSupplierInfo?.Name;
                        info.StockNum = q.Double(i, "StockNum");
                        info.StockName = q.Text(i, "StockName");
                        info.LocationName = q.Text(i, "LocationName");
                        list1.Add(info);
                    }

                }
                return list1;
            }

        }


        /// <summary>
        /// Works like GetRMaterialBatchInfo, but looks the batch up by its Number instead of its
        /// _key and also returns FormerReceiveNum.
        /// </summary>
        public RMaterialInfo GetRMaterialBatchInfoByNo(string batchno, List<RmSuppliers> suppliers)
        {
            var sql = $@"
                select rb._key as Id, Number, rt.Name as MaterialType, MaterialCode,
                o.Remark as Unit, r.Description,rb.FormerReceiveNum,rb.ReceiveNum,rb.SupplierId
                from rm_material_batch rb
                left join rm_material_type rt on rt._key = rb.MaterialTypeId and rt.Status = 1
                left join rm_material r on rb.MaterialCode = r.Code and r.Status = 1
                left join rm_options o on r.Unit = o._key and o.Status = 1
                where rb.Number = '{Escape(batchno)}'   and rb._flag = 1";
            using (var q = Query(sql))
            {
                var info = new RMaterialInfo();
                if (q.Success && q.Table.Rows.Count > 0)
                {
                    info.Id = q.Text(0, "Id");
                    info.Number = q.Text(0, "Number");
                    info.MaterialType = q.Text(0, "MaterialType");
                    info.MaterialCode = q.Text(0, "MaterialCode");
                    info.Unit = q.Text(0, "Unit");
                    var supplierInfo = suppliers.FirstOrDefault(a => a.Id == q.Text(0, "SupplierId"));
                    info.SupplierName = supplierInfo?.Name;
                    info.Description = q.Text(0, "Description");
                    info.ReceiveNum = Convert.ToDouble(q.Text(0, "ReceiveNum"));
                    // FormerReceiveNum goes through the same text-to-double conversion as
                    // ReceiveNum.
                    info.FormerReceiveNum = Convert.ToDouble(q.Text(0, "FormerReceiveNum"));
                }
                return info;
            }
        }
        /// <summary>
        /// Returns the live batch with this _key, or null when there is none.
        /// </summary>
        public RMaterialBatch GetById(string id)
        {
            var sql = $@"select * from rm_material_batch where _key = '{Escape(id)}'   and _flag = 1";
            return Query<RMaterialBatch>(sql).FirstOrDefault();
        }
        /// <summary>
        /// Returns arrival notices with _flag = 1; the profile and type arguments are not used in
        /// the query.
        /// </summary>
        public List<NoticeMessage> GetNoticeMessage(string profile, string type, string prefix)
        {
            var proStr = string.Empty;
            // The material prefix filter applies only when MeltezaNccClient.Required is set;
            // otherwise all live notices are returned. % and _ in the prefix act as LIKE
            // wildcards.
            if (MeltezaNccClient.Required && prefix.NotEmpty())
            {
                // Selects notices that have at least one live detail line whose material_code
                // starts with the prefix.
                proStr += $@"and _key in (SELECT document_key from rm_notice_of_arrival_detail where _flag = 1 and material_code like '{Escape(prefix)}%')";
            }
            var sql = string.Format(@"select * from rm_notice_of_arrival where _flag = 1 {0}", proStr);
            return Query<NoticeMessage>(sql).ToList();
        }

        /// <summary>
        /// 查询库位组件数
        /// </summary>
        /// <param name="location_key"></param>
        /// <returns></returns>
        public Tuple<int,string> GetLocatoinInventory(string location_key)
        {
            // Counts the serial numbers held at one warehouse location and returns the count
            // together with an error text, which stays empty when the location is found.
            var result = string.Empty;
            int componentNum = 0;
// Adds up three counts per location_key: pallets with an applyId whose wh_apply status is 2;
// pallets without an applyId; and status-5 pallets linked to a status-1 wh_other_stockout. The
// first two only count pallet statuses 2, 3, 4 and 21.
string sql = $@"select location_key,sum(numb) numb
            from (SELECT count(asb.serial_nbr) numb,location_key
            from (select * from wh_pack_pallets where applyId is not null and applyId <> '') pp
            left join wh_assembly_status asb on asb.pallet_key = pp._key
            LEFT JOIN wh_apply g on g._key = pp.applyKey
            where pp.status in (2,3,4,21)  and pp._flag = 1 and asb._flag = 1 and g.status = 2
            group by location_key
            union all--拼接
            SELECT count(asb.serial_nbr) numb,location_key
            from wh_pack_pallets pp
            left join wh_assembly_status asb on asb.pallet_key = pp._key
            where pp.status in (2,3,4,21)  and pp._flag = 1 and asb._flag = 1 and (pp.applyId is null or pp.applyId = '')
            group by location_key
            union all--拼接
            SELECT  count(asb.serial_nbr) numb,location_key
            from wh_pack_pallets pp
            left join wh_assembly_status asb on asb.pallet_key = pp._key
            left join wh_other_stockout_entry whentry on pp._key = whentry.pallet_key and whentry._flag = 1
            left join wh_other_stockout whother on whother._key = whentry.parent_key
            where pp.status = 5  and pp._flag = 1 and asb._flag = 1 and whother.status = 1
            group by location_key) a
            group by location_key";

            // The sum is computed for every location, and the one asked for is picked out in
            // memory afterwards.
            var data = Query<LocationNumer>(sql).ToList();
            // The location key is compared exactly; with no match the count stays 0 and the
            // message text is filled in.
            var info = data.Where(j=>j.location_key == location_key).FirstOrDefault();
            if(info == null)
            {
                // The localized text is looked up by its number, and the given Chinese text is the
                // fallback.
                result = Lang.First(320137, "仓库库位组件数查询失败。");
            }
            else
            {
                componentNum = info.numb;
            }

            return new Tuple<int, string>(componentNum, result);
        }
        /// <summary>
        /// Returns live notice detail lines whose planArrivalNumber sign depends on type.
        /// </summary>
        public List<RmNoticeOfArrivalDetail> GetNoticeDetail(string profile, string type)
        {
            var proStr = string.Empty;
            // Type "2" picks negative planned quantities; any other value, including null, picks
            // positive ones. Lines with 0 are never returned.
            if (type == "2")
            {
                proStr += "and planArrivalNumber < 0";
            }
            else
            {
                proStr += "and planArrivalNumber > 0";
            }
            var sql = string.Format(@"select * from rm_notice_of_arrival_detail where  _flag = 1 {0}", proStr);
            return Query<RmNoticeOfArrivalDetail>(sql).ToList();
        }
        /// <summary>
        /// 获取已到货数量
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<NoticeReciveNum> GetBatchCount(string profile)
        {
            // Sums FormerReceiveNum per Noticedetailkey, counting NULL as 0, over live batches
            // with a non-empty notice key, a Status other than 7 and a BatchType of NULL or 0.
            // GetNoticeDetailMessage uses the same sum as hasrecqty.
            var sql = $@"select Noticedetailkey,sum(ISNULL(FormerReceiveNum, 0) ) ReceiveNum from rm_material_batch where Noticedetailkey is not null and Noticedetailkey <> '' and _flag = 1 and status <> 7 and (BatchType is null or BatchType = 0) GROUP BY Noticedetailkey";
            return Query<NoticeReciveNum>(sql).ToList();
        }
        ///单明销售订单
        public List<RmOAMaterialSale> GetMaterialSaleMessage(string profile)
        {
            // Returns live sale orders; the profile only switches the Interior filter on or off.
            var proStr = string.Empty;
            // Any non-empty profile adds " and Interior = 1", and its value never reaches the SQL.
            if (!profile.IsNull() && !profile.IsEmpty())
            {
                proStr = " and Interior = 1";
            }
            var sql = string.Format(@"select * from rm_oa_material_sale where _flag = 1 {0}", proStr);
            return Query<RmOAMaterialSale>(sql).ToList();
        }
        ///明销售订单明细
        public List<RmOAMaterialSaleDetail> GetMaterialSaleDetailMessage(string profile, string sale_no_key)
        {
            // Returns live sale order detail lines for one sale_no_key.
            var proStr = string.Empty;
            // When sale_no_key is null or empty, no filter is added, and every live detail line of
            // all orders is returned.
            if (!sale_no_key.IsNull() && !sale_no_key.IsEmpty())
            {
                proStr = "and sale_no_key = '" + Escape(sale_no_key) + "' and Interior = 1";
            }
            var sql = string.Format(@"select * from rm_oa_material_sale_detail where _flag = 1 {0}", proStr);
            return Query<RmOAMaterialSaleDetail>(sql).ToList();
        }

        /// <summary>
        /// Returns every live arrival notice, with no filter other than _flag = 1.
        /// </summary>
        public List<NoticeMessage> GetNoticeMessage()
        {
            var sql = string.Format(@"select * from rm_notice_of_arrival where _flag = 1");
            return Query<NoticeMessage>(sql).ToList();
        }
        /// <summary>
        /// Returns the live notice detail line with this _key, or null.
        /// </summary>
        public NoticeDetail GetNoticeDetailMessageByKey(string id)
        {
            var sql = string.Format(@"select * from rm_notice_of_arrival_detail where _key = '{0}' and _flag = 1", Escape(id));
            return Query<NoticeDetail>(sql).FirstOrDefault();
        }
        /// <summary>
        /// Returns the detail lines of one notice, each joined with its material, material type,
        /// the latest WaterCode for today's batch prefix and the quantity already received.
        /// Supplier names and ids are then filled in.
        /// </summary>
        public List<NoticeDetail> GetNoticeDetailMessage(string key, string profile, List<RmSuppliers> suppliers, string fcode)
        {
            // The current local date is read once, so every row gets the same datastring.
            var nowDate = DateTime.Now;
            // datastring is fcode followed by the last two digits of the year, then the month and
            // the day, each padded to two digits.
            var datastring = $"{fcode}{nowDate.Year.ToString().Substring(2, 2)}{nowDate.Month:00}{nowDate.Day:00}";
            // The waterCode subquery takes the highest WaterCode of live batches whose DateStr is
            // the material type Code, or the material _key when there is no type, followed by
            // datastring. hasrecqty uses the same per-detail sum as GetBatchCount, and it is NULL
            // for lines that have not been received yet.
            var sql = string.Format(@"select c.Name material_name,c.version, c.Specification, a.document_no,b.*,c.Description as Descriptiones,d._key NId,d.Name,c._key as Id,'{2}' datastring, (SELECT top 1 WaterCode FROM  [rm_material_batch] where _flag =1 --and rm_profile='{1}' 
                         and  DateStr=ISNULL(d.Code, c._key)+'{2}'  ORDER BY WaterCode DESC) waterCode,s.hasrecqty
                         from rm_notice_of_arrival a
                         left join rm_notice_of_arrival_detail b
                         on a._key = b.document_key
                         left join rm_material c
                         on b.material_code = c.Code
                         left join rm_material_type d
                         on c.MaterialTypeId = d._key and d.Status = 1
                        left join (select Noticedetailkey,sum(ISNULL(FormerReceiveNum, 0) ) as hasrecqty from rm_material_batch where Noticedetailkey is not null and Noticedetailkey <> '' and _flag = 1 and status <> 7 and (BatchType is null or BatchType = 0) GROUP BY Noticedetailkey) s on s.Noticedetailkey = b._key
                         where b.document_key = '{0}'", Escape(key), profile, Escape(datastring));

            var list = Query<NoticeDetail>(sql).ToList();
            if (list.Count > 0)
            {
                foreach (var item in list)
                {
                    // Suppliers are matched here by Code, not by Id as elsewhere in this class;
                    // when no supplier matches, both the name and the id stay null.
                    item.supplier_desc = suppliers.FirstOrDefault(a => a.Code == item.supplier_code)?.Name;
                    item.supplier_id = suppliers.FirstOrDefault(a => a.Code == item.supplier_code)?.Id;
                    item.agency_supplier_desc = suppliers.FirstOrDefault(a => a.Code == item.agency_supplier_code)?.Name;
                    item.agency_supplier_id = suppliers.FirstOrDefault(a => a.Code == item.agency_supplier_code)?.Id;
                }
            }
            return list;
        }

        /// <summary>
        /// Despite its name, this matches the batch Number, and unlike GetById it does not filter
        /// on _flag.
        /// </summary>
        public RMaterialBatch GetByPoId(string id)
        {
            var sql = $@"select * from rm_material_batch where Number = '{Escape(id)}'  ";
            return Query<RMaterialBatch>(sql).FirstOrDefault();
        }
        /// <summary>
        /// Sets Status on every batch key in id, which must already be separated by "','"; the
        /// status is quoted as text.
        /// </summary>
        public string updateStatus(String id, string status)
        {
            // InList lets one call cover several keys, so "k1','k2" ends up as in ('k1','k2').
            var sql = $@"update rm_material_batch set Status = '" + Escape(status) + "' where _key in ('" + InList(id) + "') ";
            return Update(sql);
        }
        /// <summary>
        /// Overwrites ReceiveNum with remain on one batch and optionally sets Status, StockNum,
        /// StockId and LocationId; it returns the Update result text.
        /// </summary>
        public string UpdateBatchNum(double remain, string id, string status,string stockid,string locationid,string stockname,string locationname)
        {
            // remain is written into the SQL as the formatted double and replaces the value,
            // unlike ReceiveBatchNum, which adds to it.
            string sql = $@"update rm_material_batch set ReceiveNum={remain} ";
            if (status.NotEmpty())
            {
                // status must be an integer string, because Convert.ToInt32 throws a
                // FormatException on anything else.
                sql += $", Status = {Convert.ToInt32(status)} ";
                // For status "5", StockNum is also reset to FormerReceiveNum within the same
                // statement.
                if ("5".Equals(status))
                {
                    sql += $", StockNum = FormerReceiveNum ";
                }
            }
            // The literal text "undefined" is treated like an empty value, so the stock column is
            // left unchanged.
            if(stockid.NotEmpty() && stockid != "undefined")
            {
                sql += $", StockId ='" + Escape(stockid) + "' ";
            }
            if (locationid.NotEmpty() && locationid != "undefined")
            {
                sql += $", LocationId ='" + Escape(locationid) + "' ";
            }
            sql += $"  where _key = '{Escape(id)}'  ";
            return Update(sql);
        }

        /// <summary>
        /// Adds remain to the current ReceiveNum of one batch using T-SQL's += assignment, so calls
        /// accumulate; 10 followed by 5 adds 15 in total.
        /// </summary>
        public string ReceiveBatchNum(double remain, string id)
        {
            string sql = $@"update rm_material_batch set ReceiveNum +={remain} ";
            sql += $"  where _key = '{Escape(id)}'  ";
            return Update(sql);
        }
        /// <summary>
        /// Despite the plural name, this takes one _key, finds the live batch with it and deletes
        /// it through Delete&lt;RMaterialBatch&gt;. The result texts are concatenated, so a key
        /// with no live row gives an empty string.
        /// </summary>
        public string DeleteByIds(string ids)
        {
            var sql2 = $@"select * from rm_material_batch where _key ='{Escape(ids)}'   and _flag = 1 ";
            var del = Query<RMaterialBatch>(sql2);
            var sb = string.Empty;
            foreach (var item in del)
            {
                // Each Delete call's text is appended with no separator.
                sb += Delete<RMaterialBatch>(item.Key);
            }
            return sb;
        }
        /// <summary>
        /// Sets _flag = 2 on the sub-batches of the batch with this _key, but only when that batch
        /// row already has _flag = 2; it returns the Execute message.
        /// </summary>
        public string DeleteSubByIds(string ids)
        {
            // This uses SQL Server's UPDATE ... FROM join form, so the rows updated are the
            // sub-batch rows joined to the matching batch.
            var sql = $@"update rm_material_sub_batch set _flag=2  from rm_material_batch  a
                          left join rm_material_sub_batch b on a._key = b.BatchId
                          where a._key ='{Escape(ids)}'   and a._flag = 2";
            return Execute(sql).Message;
        }
        /// <summary>
        /// Searches live batches using the optional filters in search, applies the stock role in
        /// memory, sets total to the count after filtering, and returns one page.
        /// </summary>
        public List<MaterialBatchPageModel> GetList(MaterialBatchSearchModel search, string stockrole, string profile, ref int total)
        {

            // ValidTime is returned as text with a unit appended according to TimeType (month,
            // year or day). For any other TimeType the raw value is returned.
            var sql = @"
          select distinct rb._Key as Id, rb.Number, ReceiveTime,rb.ProductionTime, rt.Name as MaterialType, MaterialCode,rb.SupplierBatchNumber,rb.ReceiveNum,r.Unit unit,rstock.Name StockName,rlocal.LocationName,rb.StockId, rb.LocationId, 
            r.Description,rb.FormerReceiveNum,rb.SupplierId as SupplierName,rb.AgentSupplierId as AgentSupplierName
            , rb.Status,rb.StockNum, rb.WarehousingTime EnterTime,rb.nccStorageInCode,rb.document_no,rb.vchangerate,rb.cunitid as cunit,rb.castunitid as castunit
            ,case when rb.TimeType = 'month' then rb.ValidTime+'个月'
               when rb.TimeType = 'year' then rb.ValidTime+'年'
               when rb.TimeType = 'day' then rb.ValidTime+'天'
               else  rb.ValidTime end ValidTime,
               rb.rm_profile profile,
               rb.WarehousingTime EnterTime
                 from rm_material_batch rb
            left join rm_material_type rt on rt._Key = rb.MaterialTypeId and rt.Status = 1
            left join rm_material r on rb.MaterialCode = r.Code and r.Status = 1 and r._flag=1
            --left join [rm_options] ty on ty._Key = r.Unit
            --left join [rm_options] u1 on u1.Code = rb.cunitid
            --left join [rm_options] u2 on u2.Code = rb.castunitid
            left join [rm_stock] rstock on rstock._Key =rb.StockId
			left join [rm_stock_location] rlocal on rlocal._Key =rb.LocationId and rlocal.Status = 1
			--left join (select DISTINCT Number, CreateTime from [rm_material_process_log] where Status = 0) mpl  on rb.Number = mpl.Number 
         where rb._flag = 1 ";
            // Material code, number and type name are substring matches; LIKE wildcards in the
            // input also take effect.
            if (!string.IsNullOrEmpty(search.MaterialCode))
            {
                sql += " and rb.MaterialCode like '%" + Escape(search.MaterialCode) + "%'";
            }
            if (!string.IsNullOrEmpty(search.Number))
            {
                sql += " and rb.Number like '%" + Escape(search.Number) + "%'";
            }
            if (!String.IsNullOrEmpty(search.MaterialType))
            {
                sql += " and rt.Name like '%" + Escape(search.MaterialType) + "%'";
            }
            // NeedCheck is a nullable value, and when it is present it is written into the SQL
            // without quotes.
            if (search.NeedCheck.HasValue)
            {
                sql += $" and rb.NeedCheck = {search.NeedCheck.Value}";
            }
            if (!String.IsNullOrEmpty(search.warehouseName))
            {
                // warehouseName is compared with the stock _Key, so callers pass the key, not the
                // stock name.
                sql += " AND rstock._Key = '" + Escape(search.warehouseName) + "'";
            }
            // When MeltezaNccClient.Required is set, the supplier filter matches only the agent
            // supplier; otherwise it matches either supplier column.
            if (MeltezaNccClient.Required)
            {
                if (!String.IsNullOrEmpty(search.SupplierId))
                {
                    sql += " and  rb.AgentSupplierId ='" + Escape(search.SupplierId) + "' ";
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(search.SupplierId))
                {
                    sql += " and (rb.SupplierId ='" + Escape(search.SupplierId) + "' or rb.AgentSupplierId ='" + Escape(search.SupplierId) + "') ";
                }
            }
            if (!String.IsNullOrEmpty(search.location))
            {
                sql += " AND  rlocal._Key = '" + Escape(search.location) + "'";
            }
            // Only startTime switches the date range on; endTime is then used as the upper bound,
            // and both limits are inclusive.
            if (!String.IsNullOrEmpty(search.startTime))
            {
                sql += " AND  rb.WarehousingTime >= '" + Escape(search.startTime) + "' and rb.WarehousingTime <= '" + Escape(search.endTime) + "'";
            }
            // A non-empty search.Key takes priority over search.status: "1" selects Status 1, and
            // any other Key selects Status 2 or 4.
            if (string.IsNullOrEmpty(search.Key) == false)
            {
                if (search.Key.Equals("1"))
                {
                    sql += " AND  rb.Status = " + search.Key;
                }
                else
                {
                    sql += " AND (rb.Status=2 or rb.Status=4)";
                }
            }
            else
            {
                // status may be a comma list; "2, 4" becomes in ('2','4') through QuotedList.
                if (string.IsNullOrEmpty(search.status) == false)
                {
                    sql += " AND  rb.Status  in (" + QuotedList(search.status) + ") ";
                }
                // Only when status is exactly "5" are batches without stock (StockNum not above 0)
                // dropped.
                if (search.status == "5")
                {
                    sql += " AND  rb.StockNum > 0 ";

                }
            }
            // Newest ReceiveTime comes first, and rows with the same time are ordered by Status.
            sql += " order by ReceiveTime desc, rb.Status ";
            var query = Query<MaterialBatchPageModel>(sql);
            // Any stockrole other than "false" keeps only rows whose StockId is a substring of
            // stockrole; rows without a StockId are dropped.
            if (stockrole != "false")
            {
                //有物料权限
                query = query.FindAll(s => s.StockId != null && stockrole.Contains(s.StockId));
            }
            // total is the count after the stock-role filter, so it counts only the rows the
            // caller may see.
            total = query.Length;
            // Pages start at 1; Page 3 with PageSize 20 skips 40 rows and returns at most 20.
            return query.Skip((search.Page - 1) * search.PageSize).Take(search.PageSize).ToList();
        }

        /// <summary>
        /// Returns live batches whose _key is in ids, which must be separated by "','", mapped to
        /// AllowBatchMode. Num is taken from FormerReceiveNum.
        /// </summary>
        public List<AllowBatchMode> GetList(string ids)
        {
            // The text after "--" on each line is an SQL line comment, and the "\r\n" breaks end
            // each comment before the next clause.
            var sql = " select   rb._key Id, Number, rt.Name as MaterialName, MaterialCode,rb.SupplierBatchNumber,rstock.Name StockName,rlocal.LocationName,\r\n" +
                "            r.Description,rb.SupplierId as SupplierName,rb.MaterialTypeId,rb.SupplierId,rb.AgentSupplierId,rb.ProductionTime,rb.OriginalBatchNo,rb.TimeType,rb.ValidTime,rb.FormerReceiveNum Num --,surb.SubNumber,surb.num Num,\r\n                 from rm_material_batch rb\r\n" +
                "            left join rm_material_type rt on rt._key = rb.MaterialTypeId and rt.Status = 1 and rt._flag=1\r\n             left join rm_material r on rb.MaterialCode = r.Code and r.Status = 1 and r._flag=1\r\n" +
                "            left join [rm_options_type] ty on ty._key = r.Unit\r\n            left join [rm_stock] rstock on rstock._key =rb.StockId\r\n			left join [rm_stock_location] rlocal on rlocal._key =rb.LocationId and rlocal.Status = 1\r\n" +
                 "			--left join [rm_material_sub_batch] surb on surb.BatchId =rb._key\r\n" +
                "            where  rb._key in ('" + InList(ids) + "')  and rb._flag = 1 -- and rb.rm_profile = '" + Escape(RmProfile) + "'";
            using (var q = Query(sql))
            {
                // DataTableToModels maps the columns to AllowBatchMode by name, so the aliases in
                // the select must match its properties.
                return q.Table.DataTableToModels<AllowBatchMode>();
            }
        }
        /// <summary>
        /// Returns batch number, sub-number and quantity for each live sub-batch of the given live
        /// batch keys.
        /// </summary>
        public List<SubList> GetSubList(string ids)
        {
            // The "SubNumber is not null" test removes batches without a live sub-batch, so the
            // LEFT JOIN acts like an inner join.
            var sql = " select rb.Number, ba.SubNumber,ba.Num\r\n                 from rm_material_batch rb\r\n" +
                "            left join rm_material_sub_batch ba on ba.BatchId = rb._key and ba._flag = 1\r\n" +
               "            where  rb._key in ('" + InList(ids) + "')  and rb._flag = 1  and ba.SubNumber is not null";
            using (var q = Query(sql))
            {
                return q.Fill<SubList>().ToList();
            }
        }
        /// <summary>
        /// Returns one fixed page of 20 sub-batches of the live batch whose Number equals sub,
        /// keeping sub-numbers that contain no, and sets total to the full match count.
        /// </summary>
        public List<MaterialSubBatchModel> GetMaterialSubBatchPage(string sub, string no, int page, ref int total)
        {
            var sql = new StringBuilder();
            sql.Append("select B._key as Id, B.BatchId, B.SubNumber, B.Num ");
            sql.Append("from rm_material_batch A ");
            sql.Append("left join rm_material_sub_batch B ");
            sql.Append("on A._key = B.BatchId ");
            sql.Append("where A.Number = '" + Escape(sub) + "' ");
            // A null or empty no gives LIKE '%%', which matches every non-null SubNumber.
            sql.Append("and B.SubNumber like '%" + Escape(no) + "%' and A._flag = 1 ");
            using (var q = Query(sql.ToString()))
            {
                // total counts every matched row, not just the ones on the page returned.
                total = q.Rows;
                var list = new List<MaterialSubBatchModel>();
                // The page size is fixed at 20 and page must be 1 or more; page 2 covers rows 20
                // to 39 and stops early at total.
                for (int i = (page - 1) * 20; i < page * 20; i++)
                {
                    if (i >= total)
                        return list;
                    list.Add(q.Table.Rows[i].DataRowToModel<MaterialSubBatchModel>());
                }
                return list;
            }
        }
        /// <summary>
        /// 用物料批号求物料入库批次信息
        /// </summary>
        /// <param name="batchNo"></param>
        /// <returns></returns>
        public List<PDAReturnStockModel> GetMaterialBatchInfoByNumber(string batchNo, string status)
        {
            // Returns stock details of live batches with this Number, optionally limited to Status
            // values separated by "','"; the result is null when Fill returns null.
            var status_str = "";
            if (!status.IsEmpty())
            {
                // status goes through InList, so "4','5" becomes in ('4','5').
                status_str = $@"and b.Status in ('{InList(status)}')";
            }
            // SupplierName is selected as an empty literal so that the model has the column, and
            // the SQL never fills it.
            var sql = $@"select distinct  b._key as BatchId,
                                b.Number as BatchNo,
                                b.MaterialCode,
                                b.ReceiveNum,
                                b.FormerReceiveNum,
                                b.SupplierBatchNumber,
                                b.SupplierId,
                                b.AgentSupplierId,
                                b.StockNum as Qty,
                                b.IsValid,
                                c.Description AS MaterialDesc,
                                g.Name AS MaterialTypeName,
                                '' AS SupplierName,
                                h.Code as Unit,
                                b.StockId,
                                e.Name AS StockName,
                                b.LocationId,
                                f.LocationName AS StockLocName,
                                g._key as MaterialTypeId,
                                b.Status,
                                g.Code as MaterialTypeCode,
                                c.Specification as Specification,
                                b.ReceiveTime
                                from rm_material_batch b
                                left join rm_material c on c.Code= b.MaterialCode
                                left join rm_stock e on e._key =b.StockId 
                                left join rm_stock_location f on f._key = b.LocationId
                                left join rm_material_type g on g._key = b.MaterialTypeId
                                left join rm_options h on h._key = c.Unit and h.Status = 1
                                where b._flag = 1 {status_str}  and  b.Number = '{Escape(batchNo)}'";

            using (var q = Query(sql))
            {
                // The ?. returns null instead of throwing when Fill gives no sequence.
                return q.Fill<PDAReturnStockModel>()?.ToList();
            }
        }

        /// <summary>
        /// 根据批号Id 查询物料子批信息
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public List<dynamic> GetSubBatchListByBatch(string batchId, string status)
        {
            // Returns the live sub-batches of one batch with batch, material, stock and location
            // details, but only while the parent batch's Status is in the comma list status.
            // checkresult is a text label chosen for IsValid 1, for IsValid 0 and for every other
            // value.
            var sql = $@" select distinct a.*,b.Number as BatchNo,c.Code as MaterialCode,c.Description AS MaterialDesc,g.Name AS MaterialTypeName,g.Code as MaterialTypeCode,
                                    h.Code as Unit,e.Name AS StockName,f.LocationName AS StockLocName,CASE when b.IsValid = 1 then '合格' when b.IsValid = 0 then '不合格' else '未检验' end checkresult
                                    from rm_material_sub_batch a
                                    inner join rm_material_batch b on b._key=a.BatchId
                                    left join rm_material c on c.Code= b.MaterialCode and c.Status = 1
                                    left join rm_stock e on e._key =b.StockId and e.Status = 1
                                    left join rm_stock_location f on f._key = b.LocationId and f.Status = 1
                                    left join rm_material_type g on g._key = b.MaterialTypeId and g.Status = 1
                                    left join rm_options h on h._key = c.Unit and h.Status = 1
                                    where a._flag = 1  and b.Status in ({QuotedList(status)}) and a.BatchId = '{Escape(batchId)}'";
            return Dynamic(sql).ToList();

        }
        /// <summary>
        /// 根据子批信息获取子批检验信息
        /// </summary>
        /// <param name="subbatchId"></param>
        /// <param name="subNumber"></param>
        /// <returns></returns>
        public List<RMaterialSubBatchCheck> GetSubBatchCheck(string subbatchId,string subNumber)
        {
            // Both the SubBatchId and the SubNumber must match, and only live check rows are
            // returned.
            var sql = $@" select * from rm_material_sub_batch_check where  SubBatchId = '{Escape(subbatchId)}'  and SubNumber='{Escape(subNumber)}' and  _flag = 1  ";
            return Query<RMaterialSubBatchCheck>(sql).ToList();
        }
        /// <summary>
        /// 来料批次强制入库(更新批号表 的领用数量=0，库存数量=原领用数量)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool BatchForcedReceiptSql(string id)
        {
            // For each key in id, separated by "','": ReceiveNum is set to 0, StockNum to
            // FormerReceiveNum, IsValid to 2 and Status to 4, and _updated is stamped. This is
            // done in one statement for live batches only.
            var sql = $@"update [rm_material_batch] set ReceiveNum = 0 ,StockNum = FormerReceiveNum ,IsValid = 2,Status =4,_updated={DateTime.Now.Stamp()} where _key in  ('{InList(id)}') and _flag = 1  ";
            // Returns true when at least one row changed, so unknown or deleted keys give false.
            return Execute(sql).Rows > 0;
        }
        /// <summary>
        /// 打印批次信息
        /// </summary>
        /// <param name="batchNo"></param>
        /// <returns></returns>
        public dynamic GetPrintInfo(string batchNo)
        {
            // The INNER JOIN means a batch whose MaterialCode has no rm_material row gives null.
            // Style 20 of CONVERT formats ReceiveTime as yyyy-mm-dd hh:mi:ss.
            var sql = $@"select a.Number,
                            a.MaterialCode,
                            b.Description as MaterialDesc,
                            a.SupplierBatchNumber,
                            CONVERT(varchar(100), a.ReceiveTime, 20) as ReceiveTime 
                            from rm_material_batch a  
                            inner join  rm_material b on b.Code = a.MaterialCode  
                            where a.Number='{Escape(batchNo)}' ";

            return Dynamic(sql).FirstOrDefault();
        }

        /// <summary>
        /// 来料物料批次库位库区移库
        /// </summary>
        /// <param name="wareHouseId"></param>
        /// <param name="location"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string MaterialMove(string wareHouseId, string location, string id)
        {
            // Moves each key in id, separated by "','", to the given stock and location and stamps
            // _updated; there is no _flag filter, so deleted rows move too.
            string sql = $@"update [rm_material_batch] set StockId = '{Escape(wareHouseId)}',LocationId = '{Escape(location)}',_updated = {DateTime.Now.Stamp()} where _key in  ('{InList(id)}')";
            return Update(sql);
        }
        /// <summary>
        /// 修改调库表的调库状态
        /// </summary>
        /// <param name="code"></param>
        /// <param name="type"></param>
        /// <param name="stockId"></param>
        /// <param name="LocationId"></param>
        /// <returns></returns>
        public string ChangeMoveStates(string code, int type, string stockId, string LocationId)
        {
            // Maps type to the transfer status: 1 gives 2, 2 gives 4, 3 gives 3, and any other
            // value keeps 1.
            int status = 1;
            if (type == 1) status = 2;
            if (type == 2) status = 4;
            if (type == 3) status = 3;
            // The transfer record with TransferNo = code gets the status, the new warehouse and
            // location, and an _updated stamp.
            string sql = $@"update [rm_transfer_record] set Status = {status}  ";
            sql += ", NewWarehouse ='" + Escape(stockId) + "',NewLocation = '" + Escape(LocationId) + "',_updated  = " + DateTime.Now.Stamp().ToString() + " where TransferNo='" + Escape(code) + "' ";
            // For type 2, the batches tagged with this AllocationNo are set to Status 5 and their
            // AllocationNo is cleared, before the transfer record is touched.
            if (type == 2)
            {
                string SqlMaterialBatch = $@"UPDATE rm_material_batch set Status=5 ,_updated={DateTime.Now.Stamp()},AllocationNo =''   where AllocationNo ='{Escape(code)}'";
                var SqlMaterialExecute = Update(SqlMaterialBatch);
                // A non-empty Update result is treated as an error, and it is returned without
                // updating the transfer record.
                if (!string.IsNullOrEmpty(SqlMaterialExecute))
                {
                    return SqlMaterialExecute;
                }
            }
            return Update(sql);
        }
        /// <summary>
        /// Copies the parent batches and sub-batches of allocation code into new rm_material_batch
        /// and rm_material_sub_batch rows at the given stock and location, then writes log. All
        /// three inserts run inside InTransaction.
        /// </summary>
        public string InsertMaterial(RMaterialProcessLog log, string code, string storseId, string locationId, int type)
        {
            try
            {
                //需要拷贝的母批
                string sql = "select * from rm_region_allocation_edit a where  AllocationNo ='" + Escape(code) + "'";
                // Both edit lists are read in full before anything is written.
                var list = new List<RRegionAllocationEdit>();
                var list2 = new List<RRegionAllocationEditSub>();
                using (var q = Query(sql))
                {
                    list = q.Fill<RRegionAllocationEdit>().ToList();
                }
                //需要拷贝的子批次
                sql = "select * from rm_region_allocation_edit_sub a where  AllocationNo ='" + Escape(code) + "'";
                using (var q = Query(sql))
                {
                    list2 = q.Fill<RRegionAllocationEditSub>().ToList();
                }
                var batchlist = new List<RMaterialBatch>();
                var subBathlist = new List<RMaterialSubBatch>();
                // Each allocation edit row becomes one new batch with the edited quantity as
                // FormerReceiveNum and nothing received yet.
                foreach (var item in list)
                {
                    var batch = new RMaterialBatch();
                    batch.Number = item.ParentBatchNo;
                    batch.MaterialTypeId = item.MaterialTypeId;
                    batch.MaterialCode = item.MaterialNo;
                    batch.ReceiveNum = 0;
                    batch.FormerReceiveNum = Convert.ToDouble(item.Num);
                    batch.SupplierBatchNumber = item.SupplierBatchNumber;
                    batch.SupplierId = item.SupplierId;
                    batch.AgentSupplierId = item.AgentSupplierId;
                    batch.StockId = storseId;
                    batch.LocationId = locationId;
                    // type 1 sets Status 4 and type 3 sets Status 2; any other type leaves Status
                    // at the value RMaterialBatch gives it when constructed.
                    if (type == 1) batch.Status = 4;
                    if (type == 3) batch.Status = 2;
                    batch.ReceiveTime = DateTime.Now.Lucid();
                    batch.ProductionTime = item.ProductionTime;
                    batch.TimeType = item.TimeType;
                    batch.ValidTime = item.ValidTime;
                    batch.CreateTime = DateTime.Now.Lucid();
                    batch.NeedCheck = 0;
                    batch.AllocationNo = item.AllocationNo;
                    batch.OriginalBatchNo = item.OriginalBatchNo;
                    batch.Created = DateTime.Now.Stamp();
                    batch.WarehousingTime = DateTime.Now.Lucid();
                    batchlist.Add(batch);
                    // Sub-batch edits are linked to a parent by ParentBatchNo matching the new
                    // batch Number, and each one is marked with StockOutStatus 1.
                    foreach (var sub in list2.FindAll(s => s.ParentBatchNo == batch.Number))
                    {
                        var subBath = new RMaterialSubBatch();
                        // Uses the Key the new batch already holds in memory, which is why the
                        // batches are built and linked before any insert.
                        subBath.BatchId = batch.Key;
                        subBath.SubNumber = sub.SubNumber;
                        subBath.Num = Convert.ToDouble(sub.Num);
                        subBath.CreateTime = DateTime.Now.Lucid();
                        subBath.StockOutStatus = 1;
                        subBath.Created = DateTime.Now.Stamp();
                        subBathlist.Add(subBath);
                    }
                }

                // The batches are inserted first, then the sub-batches, then the log; the first
                // failure's message is returned, and null means all three succeeded.
                return InTransaction(() =>
                {
                    var res = Insert(batchlist);
                    if (!res.Success)
                        return res.Message;
                    res = Insert(subBathlist);
                    if (!res.Success)
                        return res.Message;
                    var res1 = Insert(log, false);
                    if (!string.IsNullOrEmpty(res1))
                        return res1;
                    return null;
                });



            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Inserts one process log and returns the insert's message text; false is passed as the
        /// second argument, as in InsertRItBackLog.
        /// </summary>
        public string InsertRMaterialProcessLog(RMaterialProcessLog log)
        {
            return Insert(log, false);
        }

        /// <summary>
        /// Inserts one back log, the same way as InsertRMaterialProcessLog.
        /// </summary>
        public string InsertRItBackLog(RItBackLog log)
        {
            return Insert(log, false);
        }
        /// <summary>
        /// 获取bom料号的批次信息
        /// </summary>
        public Tuple<List<object>,double,double> GetBomBatchInfo(string bomPartNbr,string workOrder)
        {
            // totalSql sums the StockNum of Status-5 live batches of one material, and sql lists
            // the number and stock name of those with StockNum above 0.
            string totalSql = $"SELECT MaterialCode,SUM(StockNum) as qty  FROM rm_material_batch where MaterialCode = '{Escape(bomPartNbr)}' and status = 5 and _flag = 1 GROUP BY MaterialCode";
            string sql = $"SELECT a.Number,b.Name FROM rm_material_batch a left join rm_stock b on a.StockId = b._key where a.MaterialCode = '{Escape(bomPartNbr)}' and a.status = 5 and a.StockNum > 0 and a._flag = 1";

            // Sums StockOutQty of Status-1 live stock-out logs for this material and work order.
            string totalOutSql = $"SELECT MaterialCode,SUM(StockOutQty) as qty  FROM rm_stock_out_log where Status = 1 and MaterialCode = '{Escape(bomPartNbr)}' and WorkOrder ='{Escape(workOrder)}' and _flag = 1 GROUP BY MaterialCode";

            var TotalQty = 0.0;
            var totalOutQty = 0.0;
            using (var q1 = Query(totalSql))
            using (var q2 = Query(totalOutSql))
            {
                // Column 1 is qty; stock is rounded to 4 decimals and the out quantity to 7, and
                // with no rows both stay 0.
                TotalQty = q1.Rows>0 ? Math.Round(q1.Double(0, 1) , 4) :0;
                // Item1 of the tuple holds the dynamic batch rows, Item2 the stock total and Item3
                // the stock-out total for the work order.
                totalOutQty = q2.Rows > 0 ? Math.Round(q2.Double(0, 1),7) : 0;
                return new Tuple<List<object>, double, double>(
                    new List<object>(Dynamic(sql)), TotalQty, totalOutQty
                    );
            }
        }

        /// <summary>
        /// 批量获取多个BOM料号的批次信息（优化版本）
        /// </summary>
        public Dictionary<string, Tuple<List<object>, double, double>> GetBomBatchInfoList(List<string> bomPartNbrs, string workOrder)
        {
            // Same data as GetBomBatchInfo for many materials at once, with three queries in
            // total; the result is keyed by each distinct non-empty part number.
            var result = new Dictionary<string, Tuple<List<object>, double, double>>();
            if (bomPartNbrs == null || bomPartNbrs.Count == 0)
                return result;

            // 去重并过滤空值
            var partNumbers = bomPartNbrs.Where(x => x.NotEmpty()).Distinct().ToList();
            // When every part number was empty, an empty dictionary comes back without querying.
            if (partNumbers.Count == 0)
                return result;

            // 构建IN查询条件
            string partNumbersStr = "'" + string.Join("','", partNumbers.Select(x => Escape(x))) + "'";

            // 批量查询总库存
            string totalSql = $@"SELECT MaterialCode,SUM(StockNum) as qty  FROM rm_material_batch 
                                    where MaterialCode IN ({partNumbersStr}) and status = 5 and _flag = 1 GROUP BY MaterialCode";

            // 批量查询批次详情
            string batchesSql = $@"SELECT a.MaterialCode,a.Number,b.Name FROM rm_material_batch a 
                                 left join rm_stock b on a.StockId = b._key 
                                 where a.MaterialCode IN ({partNumbersStr}) and a.status = 5 and a.StockNum > 0 and a._flag = 1";
            // All three queries share the same escaped IN list, so the totals and batch rows can
            // be matched by MaterialCode.
            string totalOutSql = $@"SELECT MaterialCode,SUM(StockOutQty) as qty  FROM rm_stock_out_log 
                                    where Status = 1 and MaterialCode IN ({partNumbersStr}) and WorkOrder ='{Escape(workOrder)}' and _flag = 1 GROUP BY MaterialCode";

            // 执行查询并组织数据
            var totalQtyDict = new Dictionary<string, double>();
            // Filled from the stock-out query, keyed by the MaterialCode text as the database
            // returns it.
            var totalOutQtyDict = new Dictionary<string, double>();
            // Collects the batch rows of each material, in the order the query returns them.
            var batchesDict = new Dictionary<string, List<object>>();

            // 批量处理总库存
            using (var q1 = Query(totalSql))
            {
                // The keys are exact and case-sensitive, so a code the database returns with other
                // casing than the caller's is not found below and yields 0.
                for (int i = 0; i < q1.Rows; i++)
                {
                    var code = q1.Text(i, "MaterialCode");
                    // Rounded to 4 decimals, like GetBomBatchInfo.
                    totalQtyDict[code] = Math.Round(q1.Double(i, "qty"), 4);
                }
            }
            // Stock-out totals are rounded to 7 decimals, again like the single-material version.
            using (var q2 = Query(totalOutSql))
            {
                for (int i = 0; i < q2.Rows; i++)
                {
                    var code = q2.Text(i, "MaterialCode");
                    totalOutQtyDict[code] = Math.Round(q2.Double(i, "qty"), 7);
                }
            }


            // 批量处理批次详情
            foreach (var item in Dynamic(batchesSql))
            {
                // Each dynamic row is used as a column-name dictionary; this needs the rows from
                // Dynamic to implement IDictionary<string, object>.
                IDictionary<string, object> dict = item;
                var code = Convert.ToString(dict["MaterialCode"]);
                // Rows with an empty MaterialCode cannot be matched to a part and are skipped.
                if (!code.IsEmpty())
                {
                    // The row is copied before MaterialCode is removed, so the entries hold only
                    // Number and Name, as in GetBomBatchInfo.
                    var batchInfo = new Dictionary<string, object>(dict);
                    batchInfo.Remove("MaterialCode");
                    
                    if (!batchesDict.ContainsKey(code))
                    {
                        batchesDict[code] = new List<object>();
                    }
                    batchesDict[code].Add(batchInfo);
                }
            }

            // 组装结果
            foreach (var partNbr in partNumbers)
            {
                // Every requested part number gets a tuple, and a part with no data gets an empty
                // list and two zeros.
                result[partNbr] = new Tuple<List<object>, double, double>(
                    batchesDict.ContainsKey(partNbr) ? batchesDict[partNbr] : new List<object>(),
                    totalQtyDict.ContainsKey(partNbr) ? totalQtyDict[partNbr] : 0,
                    totalOutQtyDict.ContainsKey(partNbr) ? totalOutQtyDict[partNbr] : 0
                );
            }

            return result;
        }
        /// <summary>
        /// 根据批次号获取已出库数量
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public double GetStockOutQtyByBatchId(string batchId)
        {
            // Sums StockOutQty of live logs with Status 1 or 2 for one batch.
            var sql = "select sum(StockOutQty) as sumqty from rm_stock_out_log where Status in (1,2) and " +
                $"  BatchId = '{Escape(batchId)}' and _flag = 1";
            using (var q = Query(sql))
            {
                // An aggregate with no GROUP BY always returns one row, so a batch without logs is
                // read from that one NULL-sum row.
                return q.Rows > 0 ? q.Double() : 0;
            }
        }
        public List<dynamic> GetWoStockOut(string workOrder, string username)
        {
            // Returns the live Status-2 stock-out logs of one work order and operator, with batch,
            // material, stock and location details; the supplier-name columns are empty
            // placeholders.
            string sql = $@"select a._key as Id,a.* ,b.SupplierBatchNumber,c.Description AS MaterialDesc,g.Name AS MaterialTypeName,b.SupplierId,b.AgentSupplierId,'' AS SupplierName
                    ,e.Name AS StockName2,f.LocationName AS StockLocName,'' as secondsupplier,'' as secondsupplier_name, g._key as MaterialTypeId,b.StockNum
	                                                        from  rm_stock_out_log a 
	                                                        inner join rm_material_batch b on b._key = a.BatchId
	                                                        left join rm_material c on c.Code= a.MaterialCode and c.Status = 1
	                                                        left join rm_stock e on e._key =b.StockId and e.Status = 1
	                                                        left join rm_stock_location f on f._key = b.LocationId and f.Status = 1
	                                                        left join rm_material_type g on g._key = b.MaterialTypeId and g.Status = 1
	                                                        where a.Status= 2 and  a.WorkOrder = '{Escape(workOrder)}' and a.OperatorCode='{Escape(username)}' and a._flag = 1";
            return Dynamic(sql).ToList();
        }


        /// <summary>
        /// Reverses one Status-2 stock-out log: the log is voided, its sub-batch is freed if it has
        /// one, and the quantity goes back to the parent batch. It returns null on success, or else
        /// the first failing step's message.
        /// </summary>
        public string DeleteWOStockOut(string id)
        {
            // The log is checked first; a missing log or one already at Status 1 stops before
            // anything changes.
            var stockoutlog = Get<RStockOutLog>(id,1);
            if (stockoutlog == null)
                return "该批次出库记录不存在";
            if (stockoutlog.Status == 1)
                return "该批次已经出库";
            //找到母批
            var batch = Get<RMaterialBatch>(stockoutlog.BatchId,1);
            if (batch == null)
                return "该子批号的母批不存在";
            if (batch.Status != 5)
                return "该子批号的母批已经出库";
            // A sub-batch is loaded only when the log names one, and the check below fails only
            // when it is named and cannot be found.
            var subStock = stockoutlog.SubBatchId.NotEmpty() ? Get<RMaterialSubBatch>(stockoutlog.SubBatchId, 1) : null;
            if (stockoutlog.SubBatchId.NotEmpty() && subStock == null)
                return "该子批不存在";
            //出库记录作废
            stockoutlog.Status = 0;
            // Status 0 and Flag 2 together void the log, and that update is made before the stock
            // is restored.
            stockoutlog.Flag = 2;
            // Update returns an error text, so any non-empty result means the step failed.
            if (Update(stockoutlog).NotEmpty())
            {
                return "删除失败";
            }
            // subStock is not null here, because the checks above already returned when a named
            // sub-batch was missing.
            if (stockoutlog.SubBatchId.NotEmpty())
            {
                //清除子批
                subStock.StockOutStatus = 0;
                // The sub-batch StockNum is set to the logged quantity, replacing its value rather
                // than adding to it.
                subStock.StockNum = stockoutlog.StockOutQty;
                if (Update(subStock).NotEmpty())
                {
                    return "更新子批出库状态失败";
                }
            }
            // The parent gets the logged quantity added back; StockNum 30 with a log of 12 becomes
            // 42, and Status is set to 5 again.
            batch.StockNum = batch.StockNum + stockoutlog.StockOutQty;
            batch.Status = 5;
            //归还库存
            if (Update(batch).NotEmpty())
            {
                return "更新母批库存失败";
            }
            // null means every update succeeded.
            return null;
        }
        /// <summary>
        /// 获取批次IQC检验信息（包括让步结论）
        /// </summary>
        public string QueryBatchIqcInfo(string batchNo)
        {
            // Reads result and isOK from the first rm_iqc row for this receiving batch number.
            var sql = $"SELECT result,isOK from rm_iqc where receiving_batch_no = '{Escape(batchNo)}'";
            using (var q = Query(sql))
            {
                // A failed query and a missing row both return an empty string.
                if (!q.Success)
                    return "";

                if (q.Rows < 1)
                    return "";

                var isOk = q.Text(0, "isOK") ?? "";
                // An empty isOK or isOK "2" returns the result text; otherwise the isOK value
                // itself is returned.
                if (isOk.IsEmpty() || "2".Equals(isOk))
                    return q.Text(0, "result") ?? "";

                return isOk;
            }

        }
        /// <summary>
        /// Looks up a live batch by Number and a live sub-batch by SubNumber, each only when its
        /// number is given, and returns both; either may be null.
        /// </summary>
        public Tuple<RMaterialBatch, RMaterialSubBatch> GetBatchInfoByNumber(string batchNumber, string subBatchNumber, string stockrole)
        {
            RMaterialBatch batch = null;
            RMaterialSubBatch subBatch = null;
            // stockrole becomes an IN list, so "s1,s2" becomes s1','s2 and is wrapped later as
            // in('s1','s2'). A null stockrole throws here.
            stockrole = Escape(stockrole).Replace(",", "','");
            // The sub-batch query only checks the sub-batch's own _flag; the parent batch's flag
            // is not tested.
            var sql2 = $@"select a.* from rm_material_sub_batch  a left join rm_material_batch b on a.BatchId=b._key
                                  where a.SubNumber = '{Escape(subBatchNumber)}' and a._flag = 1  ";
            var sql1 = $@"select * from rm_material_batch where Number = '{Escape(batchNumber)}'  and _flag = 1 ";
            // The text "false" passes Escape unchanged, so it still switches the stock filter off.
            if (stockrole != "false")
            {
                sql2 += " and b.StockId in('" + stockrole + "')";
                sql1 += " and StockId in('" + stockrole + "')";
            }
            //若传入的母批为空则子批搜索
            if (batchNumber.NotEmpty())
            {
                // The batch and sub-batch lookups are independent, so the returned sub-batch need
                // not belong to the returned batch.
                batch = Query<RMaterialBatch>(sql1).FirstOrDefault();
            }
            if (subBatchNumber.NotEmpty())
            {
                subBatch = Query<RMaterialSubBatch>(sql2).FirstOrDefault();
            }

            return new Tuple<RMaterialBatch, RMaterialSubBatch>(batch, subBatch);

        }
        /// <summary>
        /// Same as GetBatchInfoByNumber, except that the sub-batch must also belong to a live
        /// parent batch.
        /// </summary>
        public Tuple<RMaterialBatch, RMaterialSubBatch> GetBatchBackInfoByNumber(string batchNumber, string subBatchNumber, string stockrole)
        {
            RMaterialBatch batch = null;
            RMaterialSubBatch subBatch = null;
            // Builds the same stock-role IN list as GetBatchInfoByNumber.
            stockrole = Escape(stockrole).Replace(",", "','");
            // The added b._flag = 1 drops sub-batches whose parent batch is not live.
            var sql2 = $@"select a.* from rm_material_sub_batch  a left join rm_material_batch b on a.BatchId=b._key
                                  where a.SubNumber = '{Escape(subBatchNumber)}' and a._flag = 1 and b._flag = 1";
            var sql1 = $@"select * from rm_material_batch where Number = '{Escape(batchNumber)}' and _flag = 1 ";
            if (stockrole != "false")
            {
                sql2 += " and b.StockId in('" + stockrole + "')";
                sql1 += " and StockId in('" + stockrole + "')";
            }
            //若传入的母批为空则子批搜索
            if (batchNumber.NotEmpty())
            {
                batch = Query<RMaterialBatch>(sql1).FirstOrDefault();
            }
            if (subBatchNumber.NotEmpty())
            {
                subBatch = Query<RMaterialSubBatch>(sql2).FirstOrDefault();
            }

            return new Tuple<RMaterialBatch, RMaterialSubBatch>(batch, subBatch);

        }
        /// <summary>
        /// Returns the live Status-2 stock-out log for this batch and sub-batch, or null.
        /// </summary>
        public RStockOutLog GetOutLogRecord(string batchId, string subBatchId)
        {
            // ISNULL maps a missing SubBatchId to '', so passing an empty or null subBatchId finds
            // the log written for the whole batch.
            var sql = $@"SELECT * from rm_stock_out_log where BatchId = '{Escape(batchId)}' and ISNULL(SubBatchId, '') = '{Escape(subBatchId)}' and Status = 2 and _flag =1";
            return Query<RStockOutLog>(sql).FirstOrDefault();
        }
        /// <summary>
        /// Returns the live account user with this _key, or null.
        /// </summary>
        public User GetUser(string key)
        {
            var sql = $@"SELECT * from [_account_user] where _key = '{Escape(key)}' and _flag =1";
            return Query<User>(sql).FirstOrDefault();
        }
        /// <summary>
        /// True when a live log with Status 1 or 2 exists for this exact batch and sub-batch; logs
        /// with a NULL SubBatchId never match.
        /// </summary>
        public bool CheckSubBatchIsOut(string batchId, string subBatchId)
        {
            // All columns are selected, but only the row count is used.
            var sql = $@"select * from rm_stock_out_log where Status in ( 1, 2) and BatchId = '{Escape(batchId)}' and SubBatchId = '{Escape(subBatchId)}' and _flag = 1";
            using (var q = Query(sql))
            {
                return q.Rows > 0;
            }
        }
        /// <summary>
        /// 根据传入物料和创建时间检索库存大于0且创建时间小于此时间的物料批
        /// </summary>
        /// <param name="materialCode"></param>
        /// <param name="receiveTime"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public string  SearchOldMaterial(string materialCode,string receiveTime,string number,string stockid)
        {
            // Finds the oldest live Status-5 batch of the same material in the same stock that
            // still has stock, was received before receiveTime and is not the given number.
            var sql = $@"select top 1 a.Number,a.StockNum,b.Name as StockName,c.LocationName 
                            from  rm_material_batch a
                            left join rm_stock b on b._key = a.StockId
                            left join rm_stock_location c on c._key =a.LocationId
                            where a.MaterialCode = '{Escape(materialCode)}' and a.ReceiveTime < '{Escape(receiveTime)}' and a.StockNum >0 and a.Number <> '{Escape(number)}' and a.Status=5 and a._flag = 1 and a.StockId = '{Escape(stockid)}' order by a.ReceiveTime";
            using (var q = Query(sql))
            {
                // When such a batch exists, a message naming its number, stock, location and
                // quantity is returned; otherwise the result is null.
                if (q.Rows > 0)
                {
                     
                    return "该物料还有更早入库的库存未发，批号【" + q.Text(0, "Number") + "】,在【" + q.Text(0, "StockName") + "】【" + q.Text(0, "LocationName") + "】库位，数量" + q.Text(0, "StockNum");
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns the attribute rows of one material code with the attribute and type names and
        /// codes.
        /// </summary>
        public List<dynamic> GetMaterialAttr(string materialCode)
        {
            // Filtering on c.Code in WHERE removes rows whose material join failed, so that LEFT
            // JOIN acts as an inner join.
            var sql = $@"select a.*,b.Name as AttrName,b.Code as AttrCode,c.Code as MaterialCode,d.Code as MaterialTypeCode,d.Name as MaterialTypeName 
                                        from rm_material_attribute a 
                                        left join rm_material_type_attribute b on a.AttributeId = b._key and b.Status = 1
                                        left join rm_material c on a.MaterialId = c._key and c.Status = 1
                                        left join rm_material_type d on b.MaterialTypeId = d._key and d.Status = 1
                                        where c.Code = '{Escape(materialCode)}'";
            return Dynamic(sql).ToList();
        }
        /// <summary>
        /// PDA端获取物料批次
        /// </summary>
        /// <param name="type"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public List<RMaterialBatch> PDASearchMaterialBatchList(string type, string search)
        {
            // Returns live Status-1 batches, optionally limited to one material type and a search
            // text.
            var where = string.Empty;
            if (!type.IsEmpty())
            {
                where += $@" and a.MaterialTypeId ='{Escape(type)}' ";
            }
            // The search text matches anywhere in either the batch Number or the MaterialCode.
            if (!search.IsEmpty())
            {
                where += $@" and (a.Number like '%{Escape(search)}%' or a.MaterialCode like '%{Escape(search)}%') ";
            }
            // Every column of rm_material_batch is selected, plus the material Description.
            var sql = $@"SELECT a.*,c.Description from rm_material_batch a 
                            left join  rm_material c on c.Code= a.MaterialCode
                            where a._flag =1 and a.Status = 1 {where} ";
            return Query<RMaterialBatch>(sql).ToList();
        }


        /// <summary>
        /// Returns detail lines for one document number and sale order, with no _flag filter, so
        /// deleted lines are included; the result is null when Fill returns null.
        /// </summary>
        public List<RmNoticeOfArrivalDetail> GetNoticeOfArrivalDetail(string document_no, string sale_order)
        {
            var sql = $@"select * from rm_notice_of_arrival_detail where document_no = '{Escape(document_no)}' and sale_order = '{Escape(sale_order)}'";
            using (var q = Query(sql))
            {
                return q.Fill<RmNoticeOfArrivalDetail>()?.ToList();
            }
        }

        /// <summary>
        ///获取物料信息
        /// </summary>
        public RMaterial GetMaterialByCode(string material)
        {
            // Returns the live material with this Code, or null.
            var sql = $@"SELECT * from  rm_material
                    where Code ='{Escape(material)}' and _flag = 1 ";
            return Query<RMaterial>(sql).FirstOrDefault();
        }

        /// <summary>
        /// Groups notices of arrival with their detail lines, both filtered in memory by profile;
        /// type is not used.
        /// </summary>
        public List<WhNoticeAndDetail> GetWhNoticeAndDetailList(string documentNo,string profile,string type = "")
        {
            // The result stays empty when no notice matches.
            var data = new List<WhNoticeAndDetail>();
            // The notices are loaded through Query<T>(1) and then filtered in memory rather than
            // in SQL.
            var notices = Query<RMNoticeOfArrival>(1);
            // A profile with "_" must equal x.Profile exactly; without "_", it is compared with
            // the part of x.Profile before the first "_", so "A" matches "A_B".
            notices = notices.FindAll(x => (profile.Contains("_") ? x.Profile : x.Profile.Split("_")[0]) == profile && x.Flag == 1);
            // Notices are ordered by Created before the optional document filter, so that filter
            // keeps this order.
            notices = notices.OrderBy(a => a.Created).ToArray();
            // documentNo is an ordinal substring match on document_no.
            if (documentNo.NotEmpty())
            {
                notices = notices.Where(a => a.document_no.Contains(documentNo)).ToArray();
            }
            // When no notice is left, the method returns before loading any details.
            if (notices.Count() < 1)
            {
                 return data;
            }

            // All details are loaded once, and each notice then picks its own details from this
            // array.
            var details = Query<RmNoticeOfArrivalDetail>(1);
            foreach (var item in notices)
            {
                var suit = new WhNoticeAndDetail();
                suit.Key = item.Key;
                suit.DocumentNo = item.document_no;
                suit.Created = item.Created;
                // Keeps the live details of this notice under the same profile rule whose
                // material_code starts with "M", ordered by Created; each material_code must hold
                // at least one character.
                suit.BatchInfos = details.FindAll(x => (profile.Contains("_") ? x.Profile : x.Profile.Split("_")[0]) == profile &&
                                    x.document_key == item.Key && x.material_code.Substring(0, 1) == "M" && x.Flag == 1).OrderBy(a => a.Created).ToList();
                data.Add(suit);
            }
            return data;
        }

        /// <summary>
        /// Returns the live detail lines of the notice with this document_key; the result is null
        /// when Fill returns null.
        /// </summary>
        public List<RmNoticeOfArrivalDetail> GetNoticeOfArrivalDetailByDocNo(string key)
        {
            var sql = $@"select * from rm_notice_of_arrival_detail where document_key = '{Escape(key)}' and _flag=1 ";
            using (var q = Query(sql))
            {
                return q.Fill<RmNoticeOfArrivalDetail>()?.ToList();
            }
        }

        /// <summary>
        /// PDA获取托盘信息
        /// </summary>
        public WhPackPallets PDAgetPalletInfo(string palletNbr)
        {
            // Returns the first live pallet with this pallet number, or null.
            var sql = $@"SELECT * from wh_pack_pallets  where _flag = 1 and  pallet_nbr = '{Escape(palletNbr)}'";
            return Query<WhPackPallets>(sql).ToList().FirstOrDefault();
        }

        /// <summary>
        /// PDA获取合盘的下的托盘
        /// </summary>
        public List<WhPackPallets> PDAgetStackPallet(string stcakNo)
        {
            // Returns every live pallet whose stack_pallet_no equals the given number.
            var sql = $@"SELECT * from wh_pack_pallets  where _flag = 1 and  stack_pallet_no = '{Escape(stcakNo)}'";
            return Query<WhPackPallets>(sql).ToList();
        }
        /// <summary>
        /// 获取合盘单号
        /// </summary>
        public StackPalletRecord StackPalletCreateBillNo(string billstr)
        {
            // Returns the most recently created stack record whose number starts with billstr, or
            // null; LIKE wildcards in billstr also take effect.
            var sql = $@"select top 1 * from stack_pallet_record where stack_pallet_no like '{Escape(billstr)}%'  order by _created desc";
            return Query<StackPalletRecord>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 获取库位
        /// </summary>
        public RStockLocation getLocationByName(string name)
        {
            // Returns the first live stock location with this exact name, or null.
            var sql = $@"select * from rm_stock_location where _flag = 1 and LocationName='{Escape(name)}'";
            return Query<RStockLocation>(sql).FirstOrDefault();
        }
        /// <summary>
        /// Lists the live pallets at one location with quantity, customer and product description.
        /// </summary>
        public List<PDAQueryPalletsModel> getPalletsByLocation(string key)
        {
            // The apply and material are left-joined on their own _flag, so pallets without a live
            // apply or material still appear, with empty columns.
            var sql = $@"SELECT a.pallet_nbr as PalletNbr,
                            a.pallet_qty as PalletQty,
                            b.customerdesc as Customer,
                            c.Description as Specification
                            FROM wh_pack_pallets a
                            left join wh_apply b  on b._key = a.applyKey and b._flag = 1
                            left join rm_material c on c.Code = a.product_code and c._flag = 1
                            where a._flag = 1 and a.location_key = '{Escape(key)}'
                            ";
            using (var q = Query(sql))
            {
                return q.Fill<PDAQueryPalletsModel>()?.ToList();
            }
        }

        /// <summary>
        /// 查询出库领料单列表
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="status"></param>
        public List<ProductMaterialApplyModel> getProductMaterialApply(string profile, int status)
        {
            //status
            //-1 全部
            //0 待发
            //1 已经发
            //2 已经发
            //3 已操作
            //4 已审核
            var retModel = new List<ProductMaterialApplyModel>();
            // Each branch differs only in its status filter; row_num counts by create_time, while
            // the rows come back newest _created first.
            var sql = string.Empty;
            // status -1 returns every live form, 0 and 1 return that status only, and any other
            // value returns statuses 1, 2 and 4.
            if (status == -1)
            {
                sql = $@"SELECT ROW_NUMBER() OVER (ORDER BY create_time) row_num,*
                            FROM rm_product_material_apply_main
                            where _flag = 1
                            order by _created desc";
            }
            else if (status == 0)
            {
                sql = $@"SELECT ROW_NUMBER() OVER (ORDER BY create_time) row_num,*
                            FROM rm_product_material_apply_main
                            where _flag = 1 and status in (0)
                            order by _created desc";
            }
            else if (status == 1)
            {
                sql = $@"SELECT ROW_NUMBER() OVER (ORDER BY create_time) row_num,*
                            FROM rm_product_material_apply_main
                            where _flag = 1 and status in (1)
                            order by _created desc";
            }
            else
            {
                sql = $@"SELECT ROW_NUMBER() OVER (ORDER BY create_time) row_num,*
                            FROM rm_product_material_apply_main
                            where _flag = 1 and status in (1, 2, 4)
                            order by _created desc";
            }
            using (var q = Query(sql))
            {
                // Each live row becomes one ProductMaterialApplyModel.
                var list = q.Fill<RproductMaterialApplyMain>()?.ToList();
                if (list.Count() > 0)
                {
                    foreach (var item in list)
                    {
                        // pick_department joins the two department values with "|" when the second
                        // is non-empty; otherwise it is the first value alone.
                        retModel.Add(new ProductMaterialApplyModel()
                        {
                            bill_no = item.bill_no,
                            areacode = item.areacode,
                            WorkOrder = item.workorder,
                            SaleOrder = item.sale_order,
                            ProductCode = item.product_code,
                            OutType = item.out_type,
                            Project = item.project,
                            pick_department = !item.department_dode_two.IsEmpty() ? item.department_code_one + "|" + item.department_dode_two : item.department_code_one,
                            pick_user = item.using_name,
                            status = item.status,
                            key = item.Key,
                            create_time = item.create_time,
                            row_num = item.row_num,
                        });
                    }
                }
                // An empty list comes back when no form matches.
                return retModel;
            }
        }
        /// <summary>
        /// 领料单明细
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        public List<RproductMaterialApplyEntry> getProductMaterialEntry(string profile, string key)
        {
            // Returns the live entries of one apply form, newest first, and fills in each entry's
            // material description and type name.
            var mainlist = new List<RproductMaterialApplyEntry>();
            // Entries are matched by parent_key, the form's _key.
            var sql = $@"SELECT *
                            FROM rm_product_material_apply_entry
                            where _flag = 1 and parent_key = '{Escape(key)}'
                            order by _created desc";
            using (var q = Query(sql))
            {
                mainlist = q.Fill<RproductMaterialApplyEntry>()?.ToList();
                if (mainlist.Count() > 0)
                {
                    // A separate RmMaterialAccessor for the same profile and Lang does the
                    // material lookups, and the using block closes it.
                    using (var db = new RmMaterialAccessor(profile, this.Lang))
                    {
                        foreach (var item in mainlist)
                        {
                            // One lookup runs per entry, so N entries mean N queries.
                            var material = db.GetMaterialByCode(item.materialcode);
                            // When the material is not found, materialdesc and materialtype keep
                            // their loaded values.
                            if (!material.IsNull())
                            {
                                item.materialdesc = material.Description;
                                item.materialtype = material.MaterialTypeIdName;
                            }
                        }
                    }
                }
                return mainlist;
            }
        }

        /// <summary>
        /// Doubles each single quote so that the value can sit inside a quoted SQL literal; O'Brien
        /// becomes O''Brien, and null stays null.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Takes keys already separated by "','" and escapes each piece without touching the
        /// separators, so callers wrap the result as ('...'); null gives null.
        /// </summary>
        private static string InList(string value)
        {
            if (value == null) return null;
            // "a','b" splits into a and b, each is escaped, and they are joined back into "a','b".
            return string.Join("','", value.Split(new[] { "','" }, StringSplitOptions.None).Select(Escape));
        }

        /// <summary>
        /// Turns a plain comma list into separately quoted SQL literals for an IN clause; null
        /// gives null.
        /// </summary>
        private static string QuotedList(string value)
        {
            if (value == null) return null;
            // Each item is trimmed and escaped, so "1, 2" becomes '1','2'.
            return string.Join(",", value.Split(',').Select(s => "'" + Escape(s.Trim()) + "'"));
        }
    }
}
