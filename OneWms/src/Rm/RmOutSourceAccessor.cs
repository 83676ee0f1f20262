/*
 * Reads and updates outsourced-material issue data: outsource lists in rm_outsource_materials with
 * their BOM lines, issue bills in rm_wyorder_out, and their batch lines in rm_wyorder_out_detail.
 * Most public methods first resolve an outsource list by its order number through
 * GetOutSourceOrderByOrderId and stop when it finds none, then query by that list's internal Key.
 * Reads go through the inherited Query. Deleting a batch line and confirming an issue run inside
 * InTransaction, where each step returns a message string; the first non-empty message ends the
 * callback and null means success. Deleting a line puts its quantity back into batch stock and
 * lowers issued_quantity on the matching BOM lines through GetNeedReturnOutSourceDetail.
 */
using One;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmOutSourceAccessor : RmAccessorBase
    {
        /// <summary>
        /// Both constructors pass the profile, the language and, in the second form, an explicit
        /// database client straight to RmAccessorBase.
        /// </summary>
        public RmOutSourceAccessor(string profile, OneLanguage lang) : base(profile, lang) { }
        public RmOutSourceAccessor(string profile, Apewer.Source.IDbClient source, OneLanguage lang) : base(profile, source, lang) { }



        /// <summary>
        /// 委外发料清单
        /// </summary>
        public List<ROutsourceMaterial> GetOutSourceOrderList()
        {
            // The left join takes product_desc from New_ProductAuthorizedState in the mes_main
            // database, so a list with no matching product still appears, with product_name null.
            string sql = @"select a.*,b.product_desc as product_name from rm_outsource_materials a left join [mes_main].[dbo].[New_ProductAuthorizedState] b on a.product_code = b.product_code where a._flag = 1";
            return Query<ROutsourceMaterial>(sql, null).ToList(); 
        }

        /// <summary>
        /// 委外发料BOM信息
        /// </summary>
        public List<ROutsourceMaterialsDetail> GetOrderSourceOrderBomInfo(string ordId)
        {
            // The list is looked up by its order number, but its BOM lines are matched below on
            // the list's internal Key, not on ordId.
            ROutsourceMaterial mater = GetOutSourceOrderByOrderId(ordId);
            if (!mater)
            {
                throw new Exception("清单不存在或已删除");
            }

            // Detail rows belong to the list through parent_key. Material type name and
            // description come from rm_material, so a line with an unknown material code still
            // returns, with those fields null.
            string orderSql = @"SELECT
	a.*,
	c.MaterialTypeIdName as MaterialTypeName,
    c.Description as MaterialDesc
FROM
	rm_outsource_material_detail a
	--LEFT JOIN rm_material_type b ON a.material_code = b.Code
    LEFT JOIN rm_material c on a.material_code = c.Code
	--LEFT JOIN rm_options op1 ON a.unit_id = op1.code
	--LEFT JOIN rm_options op2 ON a.astunit_id = op2.Code 
WHERE
	a._flag = 1 
	AND a.parent_key = '" + mater.Key + @"'
	--AND b._flag = 1 
	--AND op1._flag = 1 
	--AND op2._flag = 1";
            List<ROutsourceMaterialsDetail> ordList = Query<ROutsourceMaterialsDetail>(orderSql, null).ToList();
            return ordList;
        }

        /// <summary>
        /// 委外发料清单
        /// </summary>
        public List<OrderSourceListResponse> GetOrderSourceOrderList(string ordId, string type)
        {

            ROutsourceMaterial mater = GetOutSourceOrderByOrderId(ordId);
            if (!mater)
            {
                throw new Exception("清单不存在或已删除");
            }
            List<OrderSourceListResponse> result = new List<OrderSourceListResponse>();
            // Type "1" returns at most one open bill (no out_time), with its lines filtered to
            // status 1. Type "2" returns every issued bill, each with an empty Detail list. Any
            // other value returns an empty list.
            if ("1".Equals(type))
            {
                //未发料
                string orderSql = @"select * from rm_wyorder_out where _flag = 1 and (out_time  = '' or out_time is null) and outsource_ord = @ordId";
                // Only the first open bill returned for this order number is used, even if several
                // match.
                var entity = Query<RmWyOrderMaterialOut>(orderSql, new Dictionary<string, object> { { "@ordId", ordId ?? "" } }).FirstOrDefault();
                if (entity)
                {
                    OrderSourceListResponse one = new OrderSourceListResponse()
                    {
                        Key = entity.Key,
                        BillNo = entity.bill_no,
                        SourceOrd = entity.outsource_ord,
                        StockName = entity.stock_name,
                        LineStockName = entity.line_stock_name,
                        UsingName = entity.using_name
                    };
                    // The bill's outsource_key is matched against wy_key in the detail table, and
                    // the same type string becomes the status filter, so an open bill shows only
                    // its status 1 lines.
                    one.Detail = GetOutSourceOrderDetail(entity.outsource_key, type);


                    result.Add(one);
                }
            }
            else if ("2".Equals(type))
            {
            //    已发料
                string orderSql = @"select * from rm_wyorder_out where _flag = 1 and out_time <> '' and out_time is not null and outsource_ord = @ordId";
                // Issued bills are returned without lines. Status 2 lines for the whole list are
                // read by GetOrderSourceOrdeDetailList.
                List<OrderSourceListResponse> list = Query<RmWyOrderMaterialOut>(orderSql, new Dictionary<string, object> { { "@ordId", ordId ?? "" } }).ToList().
                    Select(x =>
                    {
                        return new OrderSourceListResponse()
                        {
                            Key = x.Key,
                            BillNo = x.bill_no,
                            SourceOrd = x.outsource_ord,
                            StockName = x.stock_name,
                            LineStockName = x.line_stock_name,
                            UsingName = x.using_name,
                            Detail = new List<OrderSourceLisDetail>()
                        };
                    }).ToList();

                result.AddRange(list);
            }


            return result;

        }

        /// <summary>
        /// 发料信息
        /// </summary>
        public List<OrderSourceLisDetail> GetOutSourceOrderDetail(string key,string type="")
        {
            List<OrderSourceLisDetail> orderList = new List<OrderSourceLisDetail>();

            // Works in two passes. First it collects the detail rows by wy_key, plus status when
            // type is given. Then it re-reads those rows by _key with joins for batch, material,
            // type, unit, stock and location data.
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "@key", key ?? "" } };
            string typeSql = "";
            // A blank type means no status filter. For example, type "2" appends " and status =
            // @type" and binds @type to "2".
            if (!string.IsNullOrWhiteSpace(type))
            {
                typeSql +=  " and status = @type";
                parameters.Add("@type", type);
            }
            string orderSql = @"select * from rm_wyorder_out_detail where _flag = 1 and wy_key = @key " + typeSql;
            List<RmWyOrderMaterialOutDetails> details= Query<RmWyOrderMaterialOutDetails>(orderSql, parameters).ToList();
            // With no rows from the first pass, an empty list is returned and the joined query
            // never runs.
            if(details.Count <= 0)
            {
                return orderList;
            }

            // Distinct keys from the first pass form the IN list. For example, keys k1 and k2 give
            // IN ('k1','k2'). The check above ensures the list holds at least one key.
            string[] keys = Apewer.TextUtility.Distinct(details.Select(x => x.Key));
            // Both ChangeRate and VChangeRate read d.vchangerate. Unit names are the Remark of the
            // rm_options rows matched by the batch's cunitid and castunitid. The batch is joined
            // by Number, not by key.
            string billSql = @"
SELECT
	a._key AS [Key],
	b.Number AS BatchNumber,
	a.sub_batch_number AS SubBatchNumber,
	b.MaterialCode,
    b. SupplierBatchNumber,
	d.Description AS MaterialCodeDesc,
	c.Name AS MaterialType,
	op1.Remark AS UnitName,
	op2.Remark AS AstUnitName,
	d.vchangerate AS ChangeRate,
	a.out_qty AS Qty,
	e.Name AS StockName,
	f.LocationName,
    d.vchangerate as VChangeRate
FROM
	rm_wyorder_out_detail a
	LEFT JOIN rm_material_batch b ON a.batch_number = b.Number
	LEFT JOIN rm_material_type c ON b.MaterialTypeId = c._key
	LEFT JOIN rm_material d ON b.MaterialCode = d.Code
	LEFT JOIN rm_options op1 ON b.cunitid = op1.Code
	LEFT JOIN rm_options op2 ON b.castunitid = op2.Code
	LEFT JOIN rm_stock e ON b.StockId = e._key
	LEFT JOIN rm_stock_location f ON b.LocationId = f._key 
WHERE
	a._flag = 1 
	AND a._key IN ( '" + string.Join("','", keys) + @"' )";
            orderList = Query<OrderSourceLisDetail>(billSql, null).ToList();
            return orderList;
        }


        /// <summary>
        /// 委外发料明细
        /// </summary>
        public List<OrderSourceLisDetail> GetOrderSourceOrdeDetailList(string ordId)
        {

            ROutsourceMaterial mater = GetOutSourceOrderByOrderId(ordId);
            if (!mater)
            {
                throw new Exception("清单不存在或已删除");
            }

            // Passes the list's Key together with status "2", so only issued lines linked to the
            // list through wy_key come back.
            return GetOutSourceOrderDetail(mater.Key, "2");


        }

        /// <summary>
        /// 删除发料明细
        /// </summary>
        public string DeleteOrderSourceOrdeDetail(string key)
        {
            // Only an active line can be deleted. A missing line returns a message string instead
            // of throwing, unlike the list lookups above.
            RmWyOrderMaterialOutDetails detail = Query<RmWyOrderMaterialOutDetails>("select * from rm_wyorder_out_detail where _flag = 1 and _key = @key", new Dictionary<string, object> { { "@key", key ?? "" } }).FirstOrDefault();
            if (!detail)
            {
                return "批次信息不存在或已删除";
            }
            // 找到发料合并清单
            List<ROutsourceMaterialsDetail> sendDetailList = Query<ROutsourceMaterialsDetail>($"select * from rm_outsource_material_detail where _flag = 1 and parent_key = '{detail.wy_key}'", null).ToList();

            // The line's wy_key names its outsource list, so all BOM lines of that list are loaded
            // first. GetNeedReturnOutSourceDetail then lowers their issued_quantity in memory
            // before the transaction starts; nothing is saved until the Update calls inside it.
            List<ROutsourceMaterialsDetail> updSend = GetNeedReturnOutSourceDetail(sendDetailList,detail.material_code, detail.out_qty);
            // Order inside the transaction: build the stock-return statement, delete the line, run
            // the stock update, then save each changed BOM line. The first failure's message is
            // returned.
            return InTransaction(() =>
            {
                string sql = "";
                // A line with no sub-batch gives its out_qty back to the batch row with that
                // Number. Otherwise only the sub-batch row gets it. For example, out_qty 5 on
                // sub-batch S1 adds 5 to S1's StockNum.
                if (string.IsNullOrWhiteSpace(detail.sub_batch_number))
                {
                    //处理库存
                    sql += string.Format("update [rm_material_batch] set StockNum = StockNum + {0} where Number = '{1}' ", detail.out_qty.Double(), detail.batch_number);
                }
                else
                {
                    //处理库存
                    sql += string.Format("update [rm_material_sub_batch] set StockNum = StockNum + {0} where SubNumber = '{1}'", detail.out_qty.Double(), detail.sub_batch_number);
                }


                // 删除信息
                string errorMsg =  Delete<RmWyOrderMaterialOutDetails>(detail.Key);
                if (errorMsg.NotEmpty())
                {
                    return errorMsg;
                }

                // 处理库存
                Apewer.Source.IExecute result =  Execute(sql);
                if (!result.Success)
                {
                    return result.Message;
                }
                // 修改发料清单相关信息
                foreach (ROutsourceMaterialsDetail sendDetail in updSend)
                {
                    string sendDetailUpdMsg = Update(sendDetail);
                    if (sendDetailUpdMsg.NotEmpty())
                    {
                        return sendDetailUpdMsg;
                    }
                }

                return null;
            });
        }


        /// <summary>
        /// Walks the BOM lines in list order and takes the returned quantity off issued_quantity on
        /// lines with the same material until it is used up. Example: lines A=3 and B=10 with
        /// out_qty 5 leave A at 0 with 2 still to return, then B at 8, and the loop stops; both
        /// lines are returned for saving. The passed objects are changed in place. If the issued
        /// total is below out_qty, every matching line ends at 0 and the remainder is dropped.
        /// </summary>
        public List<ROutsourceMaterialsDetail> GetNeedReturnOutSourceDetail(List<ROutsourceMaterialsDetail> sendDetailList,string material_code, double out_qty)
        {      
            List<ROutsourceMaterialsDetail> result = new List<ROutsourceMaterialsDetail>();
            foreach (ROutsourceMaterialsDetail detail in sendDetailList)
            {
                if (detail.material_code == material_code)
                {
                    if (detail.issued_quantity - out_qty >= 0)
                    {                                
                        detail.issued_quantity -= out_qty;   
                        result.Add(detail);
                        break;
                    } else
                    {
                        out_qty -= detail.issued_quantity;                                      
                        detail.issued_quantity =  0; 
                        result.Add(detail);
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// 确认发料
        /// </summary>
        public string ConfirmOrderSourceOrder(OrderSourceConfirmRequst request)
        {
            ROutsourceMaterial mater = GetOutSourceOrderByOrderId(request.OrdId);
            if (!mater)
            {
                throw new Exception("清单不存在或已删除");
            }

            // A blank ConfirmOutTime falls back to the current local time as yyyy-MM-dd HH:mm:ss.
            // Setting out_time is what moves the bill from the open queries to the issued ones.
            string confrmOutTime = !string.IsNullOrWhiteSpace(request.ConfirmOutTime) ? request.ConfirmOutTime : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // When the list has several open bills, the most recently created one is confirmed.
            string orderSql = @"select * from rm_wyorder_out where _flag = 1 and outsource_key = '" + mater.Key + @"' and (out_time is null or out_time = '') order by _created desc ";

            RmWyOrderMaterialOut detailMaster = Query<RmWyOrderMaterialOut>(orderSql, null).FirstOrDefault();
            if (!detailMaster)
            {
                return "发料单创建失败";
            }

            // Only status 1 lines whose parent_key is this bill's Key are confirmed. With none,
            // confirmation is refused with a message.
            List<RmWyOrderMaterialOutDetails> detailList = Query<RmWyOrderMaterialOutDetails>($"select * from rm_wyorder_out_detail where _flag = 1 and status = 1 and parent_key = '{detailMaster.Key}'", null).ToList();
            if (detailList.Count <= 0)
            {
                return "请录入批次后，再进行确认发料";
            }

            return InTransaction(() =>
            {
                detailMaster.out_time = confrmOutTime;
                detailMaster.stock_name = request.StockName;
                detailMaster.stock_id = request.StockId;
                detailMaster.line_stock_name = request.LocatioName;
                detailMaster.line_stock_id = request.LocationId;
                detailMaster.using_name = request.UseName;
                detailMaster.using_key = request.UseId;
                detailMaster.area_code = request.AreaCode;
                detailMaster.department = request.Department;

                foreach (RmWyOrderMaterialOutDetails detail in detailList)
                {
                    // With a non-empty DetailKey, only the named lines become status 2. The other
                    // lines are detached by clearing parent_key and bill_no; they keep status 1
                    // and their wy_key, so they match GetNeedUpdateWySendDetail again. With no
                    // DetailKey, every line becomes status 2.
                    if (!request.DetailKey.IsNull() && request.DetailKey.Count() > 0)
                    {
                        if (request.DetailKey.Contains(detail.Key))
                        {
                            detail.status = 2;
                        }
                        else
                        {
                            detail.parent_key = "";
                            detail.bill_no = "";
                        }
                    }
                    else
                    {
                        detail.status = 2;
                    }
                }
                // 修改发货单
                string billUpdMsg = Update(detailMaster);
                if (billUpdMsg.NotEmpty())
                {
                    return billUpdMsg;
                }

                foreach (RmWyOrderMaterialOutDetails detail in detailList)
                {
                   
                    // 修改发货明细
                    string billDetailUPdMsg = Update(detail);
                    if (billDetailUPdMsg.NotEmpty())
                    {
                        return billDetailUPdMsg;
                    }
                }


                return null;
            });


        }

        /// <summary>
        /// 根据委外清单ID获取委外清单详情
        /// </summary>
        public ROutsourceMaterial GetOutSourceOrderByOrderId(string id)
        {
            // Returns the first active list with this outsource_ord, or the default when none
            // matches. A null id is sent as an empty string.
            string sql = "select * from rm_outsource_materials where _flag = 1 and outsource_ord = @id";
            List<ROutsourceMaterial> order = Query<ROutsourceMaterial>(sql, new Dictionary<string, object> { { "@id", id ?? "" } }).ToList();
            return order.FirstOrDefault();
        }

        /// <summary>
        /// 根据批次ID，查询批次信息
        /// </summary>
        public RMaterialBatch GetSubedMaterialBatch(string key)
        {
            // There is no _flag filter here, so a batch is found whatever its _flag value.
            string sql = "select * from rm_material_batch where  _key = @key";
            RMaterialBatch batch = Query<RMaterialBatch>(sql, new Dictionary<string, object> { { "@key", key ?? "" } }).FirstOrDefault();
            return batch;
        }

        /// <summary>
        /// 委外退料单
        /// </summary>
        public RmWyOrderMaterialOut GetRmWyOrderMaterialOut()
        {
            // Picks the most recently created open bill across all lists; no list filter is
            // applied.
            string sql = "select * from rm_wyorder_out where _flag = 1 and (out_time  = '' or out_time is null) order by _created desc";
            return Query<RmWyOrderMaterialOut>(sql, null).FirstOrDefault();
        }

        /// <summary>
        /// 委外退料单明细
        /// </summary>
        public List<RmWyOrderMaterialOutDetails> GetRmWyOrderOutDetail(string keys)
        {
            string sql = "";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (!string.IsNullOrWhiteSpace(keys))
            {
                // keys arrives as values joined by quote-comma-quote. For example, "a','b" splits
                // into a and b, which are bound as @key0 and @key1. Blank keys drop the key
                // filter, return all active lines and pass null parameters.
                string[] keyList = keys.Split(new[] { "','" }, StringSplitOptions.None);
                List<string> names = new List<string>();
                for (int i = 0; i < keyList.Length; i++)
                {
                    string name = "@key" + i;
                    names.Add(name);
                    parameters.Add(name, keyList[i] ?? "");
                }
                sql += " and _key in (" + string.Join(", ", names) + ")";
            }
            string orderSql = @"select * from rm_wyorder_out_detail where _flag = 1 " + sql;
            return Query<RmWyOrderMaterialOutDetails>(orderSql, parameters.Count > 0 ? parameters : null).ToList();
        }

        /// <summary>
        /// 获取发料清单中需要，委外改造清单分配信息
        /// </summary>
        public List<RmWyOrderMaterialOutDetails> GetNeedUpdateWySendDetail(string key)
        {
            // Finds lines of a list (wy_key) that belong to no bill yet: parent_key and bill_no
            // are both empty or null, as left by a partial confirmation.
            string sql = "select * from rm_wyorder_out_detail where _flag = 1 and wy_key = @key and (parent_key = '' or parent_key is null ) and (bill_no = '' or bill_no is null)";
            return Query<RmWyOrderMaterialOutDetails>(sql, new Dictionary<string, object> { { "@key", key ?? "" } }).ToList();
        }

        /// <summary>
        /// 委外改造发料主单明细
        /// </summary>
        public List<OrderSourceLisDetail> GetOrderSourceOrdeDetailListFromDocument(string sendKey)
        {

            // Uses the same joined projection as GetOutSourceOrderDetail, but selects lines by
            // bill (parent_key) instead of by list, with no status filter.
            string billSql = @"
SELECT
	a._key AS [Key],
	b.Number AS BatchNumber,
	a.sub_batch_number AS SubBatchNumber,
	b.MaterialCode,
    b. SupplierBatchNumber,
	d.Description AS MaterialCodeDesc,
	c.Name AS MaterialType,
	op1.Remark AS UnitName,
	op2.Remark AS AstUnitName,
	d.vchangerate AS ChangeRate,
	a.out_qty AS Qty,
	e.Name AS StockName,
	f.LocationName,
    d.vchangerate as VChangeRate
FROM
	rm_wyorder_out_detail a
	LEFT JOIN rm_material_batch b ON a.batch_number = b.Number
	LEFT JOIN rm_material_type c ON b.MaterialTypeId = c._key
	LEFT JOIN rm_material d ON b.MaterialCode = d.Code
	LEFT JOIN rm_options op1 ON b.cunitid = op1.Code
	LEFT JOIN rm_options op2 ON b.castunitid = op2.Code
	LEFT JOIN rm_stock e ON b.StockId = e._key
	LEFT JOIN rm_stock_location f ON b.LocationId = f._key 
WHERE
	a._flag = 1 
	AND a.parent_key = @sendKey";
            return Query<OrderSourceLisDetail>(billSql, new Dictionary<string, object> { { "@sendKey", sendKey ?? "" } }).ToList();
        }
    }
}
