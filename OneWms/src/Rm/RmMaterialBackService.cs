/*
 * Handles material return requests in the warehouse: it creates return documents and
 * inventory-count return documents, pages and reads them, routes their approval, and deletes them.
 * Creation reads each parent batch's material data from rm_material_batch and rm_material and
 * builds detail rows linked by the header's Key. When the NCC client is required and glass
 * adjustment is on, it converts glass quantities from PC to MKT before handing everything to
 * RmMaterialBackAccessor. Deleting a return reverses stock for plain returns and deletes the
 * matching NCC documents inside a transaction. Every filter value is spliced into SQL text through
 * SqlText or SqlList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup;


namespace One.Wms.Rm
{
    /// <summary>
    /// Each public method opens its own RmMaterialBackAccessor for the given profile and disposes
    /// it before returning, so no database state is kept between calls.
    /// </summary>
    public class RmMaterialBackService : ServiceBase
    {
        /// <summary>
        /// Returns an error message when the document number already exists or a batch is unknown;
        /// otherwise it returns whatever InsertStockBack returns for the header, its parent batch
        /// rows and its child batch rows.
        /// </summary>
        public string InsertMaterialBack(StockBack request)
        {
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(request.profile, Lang))
            {
                // A duplicate number is rejected before any rows are built, so nothing is written
                // for it.
                if (roots.ExistStockReturnByNo(request.StockReturnNo))
                {
                    return request.StockReturnNo + ":已存在该单据号的退料申请";
                }
                StockReturn s = new StockReturn();
                s.StockReturnNo = request.StockReturnNo;
                s.Workshop = request.Workshop;
                s.WorkshopName = request.WorkshopName;
                s.NworkOrder = request.NworkOrder;
                s.workOrder = request.workOrder;
                // A new return always starts with status "1"; MetailBack later treats status "3"
                // as a rejection.
                s.status = "1";
                s.applicant = request.applicant;
                s.productCode = request.productCode;
                s.StockReturnDepartment = request.StockReturnDepartment;
                s.OutReturnDepartment = request.OutReturnDepartment;

                List<RmPBatch> roots2 = new List<RmPBatch>();
                List<RmCBatch> roots3= new List<RmCBatch>();
                // Builds the inner part of an IN list, e.g. codes A1 and B'2 become A1','B''2,
                // which the query below wraps in quotes.
                string str = string.Join("','", request.Plist.Select(s => SqlText(s.PBatchCode)));
                // Because b._flag = 1 sits in the WHERE clause, a batch whose material row is
                // missing or inactive returns no row, and the loop then reports it as not found.
                string sql = @"SELECT a.Number,a.MaterialTypeId,a.MaterialCode,b.MaterialTypeIdName,b.Description,a.SupplierId from rm_material_batch a
                                left join rm_material b on a.MaterialCode = b.Code where a.Number in ('" + str + @"') and a._flag = 1 and b._flag = 1";
                MetailData[] mDate = roots.Query<MetailData>(sql,null);
                foreach (PBatchInfo item in request.Plist)
                {
                    // Takes the first query row whose Number equals the requested batch code; a
                    // code listed twice in Plist produces two parent rows.
                    MetailData metailData = mDate.FindAll(s => s.Number == item.PBatchCode).FirstOrDefault();
                    if (metailData == null) {
                        // Returns before InsertStockBack is called, so one unknown batch discards
                        // the whole request.
                        return "仓库未找到批次("+item.PBatchCode+")数据";
                    }
                    RmPBatch p = new RmPBatch();
                    p.MaterialCode = metailData.MaterialCode;
                    p.MaterialName = metailData.MaterialTypeIdName;
                    p.MaterialDesc = metailData.Description;
                    p.MaterialTypeId = metailData.MaterialTypeId;
                    p.SecondSupplierCode = item.SecondSupplierCode; 
                    // Parent rows point to the header through s.Key, and child rows below point to
                    // p.Key, so both keys must be set before InsertStockBack runs.
                    p.StockReturnKey = s.Key;
                    p.StockReturnNo = s.StockReturnNo;
                    p.PBatchNo = item.PBatchCode;
                    p.PBatchNumber = item.PBatchNumber; 
                    p.SumNumber = (Math.Round(Convert.ToDouble(p.PBatchNumber), 7)).ToString();
                    p.SupplierId = metailData.SupplierId;
                    if (item.CBlist.Count() > 0)
                    {
                       
                        foreach (CBatchInfo item_s in item.CBlist)
                        {
                            RmCBatch c = new RmCBatch();
                            c.StockReturnKey = s.Key;
                            c.StockReturnNo = s.StockReturnNo;
                            c.PBatchKey = p.Key;
                            c.PBatchNo = p.PBatchNo;
                            c.CBatchNo = item_s.CBatchCode;
                            c.CBatchNumber = item_s.CBatchNumber;
                            c.SecondSupplierCode = item_s.SecondSupplierCode;
                            // Adds each child quantity to the running total, rounding at each
                            // step. Example: parent 2.5 with children 1 and 0.25 gives 2.5, then
                            // 3.5, then 3.75.
                            p.SumNumber = (Math.Round((Math.Round(Convert.ToDouble(p.SumNumber), 7)) + (Math.Round(Convert.ToDouble(item_s.CBatchNumber), 7)), 7)).ToString();
                            roots3.Add(c);
                        }
                        
                    }
                    else
                    {
                        // With no child batches the total is the parent quantity string as sent,
                        // without the 7-decimal rounding.
                        p.SumNumber = item.PBatchNumber;
                    }
                    roots2.Add(p);
                }


                // Glass conversion runs only when both NccClient switches are on. It happens after
                // SumNumber is totalled, so the total is converted as one value.
                if (MeltezaNccClient.Required && MeltezaNccClient.AdjustNumberOfGlass) using (RmMaterialService materialService = new RmMaterialService())
                {
                    RMaterial[] materials = materialService.ListGlassMaterial(request.profile);
                    // Only materials with a code, stored in MKT and counted in PC, are candidates
                    // for conversion.
                    materials = materials.FindAll(x => x.Code.NotEmpty());
                    materials = materials.FindAll(x => x.cunitid == "MKT" && x.castunitid == "PC");
                    foreach (RmPBatch rmPBatch in roots2)
                    {
                        // Finds the material whose code matches this parent batch's material code.
                        RMaterial material = materials.FindAll(x => x.Code == rmPBatch.MaterialCode).First();
                        if (material != null)
                        {
                            // A rate computed as zero leaves the quantities unchanged.
                            double rate = material.vchangerate.Compute();
                            if (rate.NotZero())
                            {
                                double pcNumber = rmPBatch.PBatchNumber.Double();
                                double sumNumber = rmPBatch.SumNumber.Double();
                                // Multiplies by the rate and rounds to 6 decimals. Example: 4 PC
                                // at rate 0.5 gives PBatchNumber 2, and a SumNumber of 6 becomes
                                // 3.
                                rmPBatch.PBatchNumber = (pcNumber * rate).Round(6).ToString();
                                rmPBatch.SumNumber = (sumNumber * rate).Round(6).ToString();
                                Logger.Write(this, "退料", "已转换母批玻璃数量。", material.Code, $"from {pcNumber} pc", "to " + rmPBatch.PBatchNumber + " mkt", $"from {sumNumber} pc", "to " + rmPBatch.SumNumber + " mkt", rmPBatch.PBatchNo);
                            }
                        }
                    }
                    // Child batches have no material code of their own, so each one uses the
                    // material of its parent, found through PBatchKey.
                    foreach (RmCBatch cbto in roots3)
                    {
                        RmPBatch pBatchInfo = roots2.Find(pbto => pbto.Key == cbto.PBatchKey);
                        // Proceeds only when a parent row with the child's PBatchKey was matched.
                        if (pBatchInfo)
                        {
                            if (pBatchInfo.MaterialCode.NotEmpty())
                            {
                                RMaterial material = materials.FindAll(x => x.Code == pBatchInfo.MaterialCode).First();
                                if (material != null)
                                {
                                    double rate = material.vchangerate.Compute();
                                    if (rate.NotZero())
                                    {
                                        double pcNumber = cbto.CBatchNumber.Double();
                                        // Converts the child quantity with the parent's rate, e.g.
                                        // 2 PC at 0.5 gives 1 MKT, so the earlier converted
                                        // SumNumber stays close to the converted parent plus
                                        // converted children, apart from rounding.
                                        double mktNumber = pcNumber * rate; 
                                        cbto.CBatchNumber = mktNumber.Round(6).ToString();
                                        Logger.Write(this, "退料", "已转换子批玻璃数量。", material.Code, $"from {pcNumber} pc", $"to {mktNumber} mkt", cbto.CBatchNo, pBatchInfo.PBatchNo);

                                    }
                                }
                            }
                        }
                    }
                }
                // The header, parent rows and child rows are passed together, so storing them is
                // left to the accessor.
                return roots.InsertStockBack(s, roots2, roots3);
            }

        }


        /// <summary>
		/// 退料单和物料转工单
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public string InsertMaterialCheck(StockBack request)
        {
            // Unlike InsertMaterialBack, this checks for no duplicate document number and builds
            // no child batch rows.
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(request.profile, Lang))
            {
                MesMetailCheck s = new MesMetailCheck();
                s.StockReturnNo = request.StockReturnNo;
                // The request's Remark is stored as the count document's CheckTime.
                s.CheckTime = request.Remark;
                s.Workshop = request.Workshop;
                s.WorkshopName = request.WorkshopName;
                s.NworkOrder = request.NworkOrder;
                s.workOrder = request.workOrder;
                s.status = "1";
                s.applicant = request.applicant;
                s.productCode = request.productCode;

                s.StockReturnDepartment = request.StockReturnDepartment;
                s.OutReturnDepartment = request.OutReturnDepartment;
                List<MesMetailPBatch> roots2 = new List<MesMetailPBatch>();
                // Builds an OR chain instead of an IN list, e.g. codes A1 and B2 give a.Number =
                // 'A1' or a.Number ='B2' inside the parentheses below.
                string str = string.Join("' or a.Number ='", request.Plist.Select(s => SqlText(s.PBatchCode)));
                // Here b._flag = 1 is part of the join condition, so a batch without an active
                // material row still matches, with empty material fields.
                string sql = @"SELECT a.Number,a.MaterialTypeId,a.MaterialCode,b.MaterialTypeIdName,b.Description,a.SupplierId from rm_material_batch a
                                left join rm_material b on a.MaterialCode = b.Code and b._flag = 1 where (a.Number = '" + str + @"') and a._flag = 1";
                MetailData[] mDate = roots.Query<MetailData>(sql,null);
                foreach (PBatchInfo item in request.Plist)
                {
                    MetailData metailData = mDate.FindAll(s => s.Number == item.PBatchCode).FirstOrDefault();
                    if (metailData == null)
                    {
                        // As in InsertMaterialBack, one unknown batch ends the request before
                        // anything is written.
                        return "仓库未找到批次(" + item.PBatchCode + ")数据";
                    }
                    MesMetailPBatch p= new MesMetailPBatch();
                    p.MaterialCode = metailData.MaterialCode;
                    p.MaterialName = metailData.MaterialTypeIdName;
                    p.MaterialDesc = metailData.Description;
                    p.MaterialTypeId = metailData.MaterialTypeId;
                    p.SecondSupplierCode = item.SecondSupplierCode;
                    p.StockReturnKey = s.Key;
                    p.StockReturnNo = s.StockReturnNo;
                    p.PBatchNo = item.PBatchCode;
                    p.PBatchNumber = item.PBatchNumber;
                    p.SupplierId = metailData.SupplierId;
                    // Count rows carry only the parent quantity; no SumNumber is kept.
                    roots2.Add(p);
                }

                // Uses the same MKT/PC glass filter as InsertMaterialBack, but converts only
                // PBatchNumber.
                if (MeltezaNccClient.Required && MeltezaNccClient.AdjustNumberOfGlass) using (RmMaterialService materialService = new RmMaterialService())
                {
                    RMaterial[] materials = materialService.ListGlassMaterial(request.profile);
                    materials = materials.FindAll(x => x.Code.NotEmpty());
                    materials = materials.FindAll(x => x.cunitid == "MKT" && x.castunitid == "PC");
                    foreach (MesMetailPBatch mesMetailPBatch in roots2)
                    {
                        RMaterial material = materials.FindAll(x => x.Code == mesMetailPBatch.MaterialCode).First();
                        if (material != null)
                        {
                            double rate = material.vchangerate.Compute();
                            if (rate.NotZero())
                            {
                                double pcNumber = mesMetailPBatch.PBatchNumber.Double();
                                double mktNumber = pcNumber * rate;
                                // Example: 10 PC at rate 0.25 becomes 2.5 MKT, rounded to 6
                                // decimals.
                                mesMetailPBatch.PBatchNumber = mktNumber.Round(6).ToString();
                                Logger.Write(this, "盘点退料", "已转换母批玻璃数量。", material.Code, $"from {pcNumber} pc", "to " + mesMetailPBatch.PBatchNumber + " mkt", mesMetailPBatch.PBatchNo);

                            }
                        }
                    }
                }
                return roots.InsertStockCheck(s, roots2);
            }
        }

        /// <summary>
        /// A stockrole of "false" turns off the stock filter. Any other value is read as
        /// comma-separated stock ids, and only returns with a parent batch held in one of those
        /// stocks are listed.
        /// </summary>
        public PageItem<StockReturn> GetPage(string profile, string no, string status, int page, int pagesize, string stockrole)
        {
            string sql = "";
            if (stockrole != "false")
            {
                // The inner query groups by StockReturnNo so each matching return is selected
                // once, however many of its batches fall in the allowed stocks; the outer query
                // then reads the full header rows.
                sql += @"select * from rm_stock_return where StockReturnNo in 
                        (select d.StockReturnNo from rm_stock_return d
                        left join rm_stock_return_pbatch a on a.StockReturnNo = d.StockReturnNo
                        left join rm_material_batch b on a.PBatchNo = b.Number
                        where d._flag = 1 and d.StockReturnNo is not null and d.rm_profile = '" + SqlText(profile) + "'";
                if (!String.IsNullOrEmpty(no))
                {
                    // Partial match on the document number; the value is wrapped in % on both
                    // sides.
                    sql += " and d.StockReturnNo like '%" + SqlText(no) + "%' ";
                }
                if (!String.IsNullOrEmpty(status))
                {
                    // SqlList turns e.g. "1, '2'" into '1','2', so the status filter accepts
                    // several statuses.
                    sql += " and d.status in (" + SqlList(status) + ")";
                }
                // Escapes the id list and then turns commas into quote-comma-quote, e.g. S1,S2
                // gives IN('S1','S2').
                sql += @"and b.StockId in('"+ SqlText(stockrole).Replace(",", "','") + @"') GROUP BY d.StockReturnNo) ORDER BY _created desc"; 
            }
            else
            {
                sql += @"select * from rm_stock_return
                        where _flag = 1 and StockReturnNo is not null and rm_profile = '" + SqlText(profile) + "'";
                if (!String.IsNullOrEmpty(no))
                {
                    sql += " and StockReturnNo like '%" + SqlText(no) + "%' ";
                }
                if (!String.IsNullOrEmpty(status))
                {
                    sql += " and status in (" + SqlList(status) + ")";
                } 
                sql += " ORDER BY _created desc";
            }
            // Paging is done by the accessor from the finished SQL and the page and pagesize
            // values.
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(profile, Lang))
            {
                return roots.GetList(sql, page, pagesize);
            }
        }
        /// <summary>
        /// Lists inventory-count return documents. The profile is first resolved to an MES factory,
        /// and a missing factory ends the call with an exception.
        /// </summary>
        public PageItem<MesMetailCheck> GetMetailCheckPage(string profile, string no, string status, int page, int pagesize, string stockrole)
        {
            One.MesGroup.Poly.Factory factory = null;
            using (One.MesGroup.Poly.Service service = new One.MesGroup.Poly.Service())
            {
                //2023.10.17 根据wms厂区获取MES基地。
                factory = service.GetFactoryByProfile(profile);
                if (!factory)
                {
                    throw new Exception("厂区不存在");
                }
            }
                string sql= "select * from rm_mesMetail_check where _flag=1 ";
            // The profile filter is applied only when the factory has a ParentKey; otherwise
            // counts from all profiles are listed.
            if (factory.ParentKey.NotEmpty())
            {
                sql += " and rm_profile = '" + SqlText(profile) + "'";
            }
            if (!String.IsNullOrEmpty(no))
            {
                // This fragment has no leading space and relies on the trailing space of the SQL
                // before it.
                sql += "and StockReturnNo like '%" + SqlText(no) + "%' ";
            } 
            if (stockrole != "false")
            {
                // Keeps only counts with at least one parent batch in the allowed stocks, using
                // the same comma-to-quoted-list conversion as GetPage.
                sql += @" and StockReturnNo in (select d.StockReturnNo from  rm_material_batch b  
                                                  left join rm_mesMetail_pbatch a on a.PBatchNo = b.Number 
                                                  left join rm_mesMetail_check d on   a.StockReturnNo=d.StockReturnNo
                                                  where d.StockReturnNo is not null and b.StockId in('" + SqlText(stockrole).Replace(",", "','") + @"') GROUP BY d.StockReturnNo
                                               )";
            }
            // Newest updates come first, and ties are ordered by status.
            sql += " ORDER BY _updated desc,status";
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(profile, Lang))
            {
                return roots.GetMesMetailCheckList(sql, page, pagesize);
            }
        }

        public MesMetailCheck GetMetailCheck(string profile, string key)
        {
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(profile, Lang))
            {
                return roots.Get<MesMetailCheck>(key);
            }
        }

        public StockReturn GetStockReturn(string profile, string key)
        {
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(profile, Lang))
            {
                return roots.Get<StockReturn>(key);
            }
        }

        /// <summary>
        /// Deletes a return together with its batch rows. For a plain return it takes the returned
        /// quantities back out of stock; when the NCC client is required it also deletes the
        /// matching NCC documents. It returns null on success and throws on any failure.
        /// </summary>
        public string DeleteStockReturn(string profile, string key)
        {
            StockReturn s;
            List<RmPBatch> roots2;
            List<RmCBatch> roots3;
            List<RMaterialBatch> roots4;
            List<RMaterialSubBatch> roots5;
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(profile, Lang))
            {
                s = roots.Get<StockReturn>(key);
                if (s == null) 
                {
                    throw new Exception("退料单数据不存在或已删除");
                }
                // A return without parent batch rows cannot be deleted, because the stock reversal
                // below is driven by those rows.
                roots2 = roots.GetRmPBatches(s.Key);
                if (roots2.Count()==0) {
                    throw new Exception("退料单不存在母批次明细数据");
                }
                roots3 = roots.GetRmCBatches(s.Key);
                roots4 = new List<RMaterialBatch>();
                roots5 = new List<RMaterialSubBatch>();

                using (RmMaterialAccessor roots_s = new RmMaterialAccessor(profile, Lang))
                {
                    // Current stock is read for all parent and child batch numbers before the
                    // transaction opens; the numbers are joined with "','" for the accessor's
                    // query.
                    roots4 = roots_s.GetBatchInfo(string.Join("','", roots2.Select(x => x.PBatchNo)));
                    roots5 = roots_s.GetSubBatchInfo(string.Join("','", roots3.Select(x => x.CBatchNo)));
                } 
                // Each failure inside the nested transactions is raised as an exception, so the
                // whole delete can be undone as one unit rather than partly applied.
                return Dao.InTransaction<string>(delegate () {
                    using (RmMaterialAccessor roots_t = new RmMaterialAccessor(profile, Lang))
                    {
                        roots_t.InTransaction(delegate () {
                            // Delete returns an error text, and a non-empty text aborts the
                            // transaction through the throw.
                            string r = roots.Delete<StockReturn>(s.Key);
                            if (r.NotEmpty())
                            {
                                throw new Exception(r);
                            }
                            foreach (RmPBatch item in roots2) {
                                string r2 = roots.Delete<RmPBatch>(item.Key);
                                if (r2.NotEmpty())
                                {
                                    throw new Exception(r2);
                                }
                            } 
                            foreach (RmCBatch item in roots3)
                            {
                                string r3 = roots.Delete<RmCBatch>(item.Key);
                                if (r3.NotEmpty())
                                {
                                    throw new Exception(r3);
                                }
                            }
                            // An empty NworkOrder marks a plain return to stock. Any other value,
                            // including null, is handled as a work-order transfer, which changes
                            // no stock here.
                            if (s.NworkOrder == "")
                            {
                                // Parents with a total of zero or less are skipped. The deduction
                                // uses SumNumber, the parent plus child total stored at creation.
                                foreach (RmPBatch item in roots2.Where(x => Convert.ToDouble(x.SumNumber)>0))
                                {
                                    RMaterialBatch ms = roots4.Find(x => x.Number == item.PBatchNo);
                                    if (ms == null)
                                    {
                                        throw new Exception("退库单母批次" + item.PBatchNo + "未查询到数据");
                                    }
                                    // Stock may not go negative. Example: stock 10 and SumNumber 3
                                    // gives new stock 7, while stock 2 with SumNumber 3 throws.
                                    if (ms.StockNum < Convert.ToDouble(item.SumNumber))
                                    {
                                        throw new Exception("退库单母批次" + item.PBatchNo + "当前库存数不满足删除单据要求");
                                    }
                                    IExecute r2 = roots_t.SetStockBatch(item.PBatchNo, ms.StockNum - Convert.ToDouble(item.SumNumber));
                                    if (!r2.Success) {
                                        throw new Exception(r2.Message);
                                    }
                                }
                                // Child batches are matched by SubNumber and reduced by their own
                                // quantity, with the same sufficient-stock check.
                                foreach (RmCBatch item in roots3.Where(x => Convert.ToDouble(x.CBatchNumber) > 0))
                                {
                                    RMaterialSubBatch ms = roots5.Find(x => x.SubNumber == item.CBatchNo);
                                    if (ms == null)
                                    {
                                        throw new Exception("退库单子批次" + item.CBatchNo + "未查询到数据");
                                    }
                                    if (ms.StockNum < Convert.ToDouble(item.CBatchNumber))
                                    {
                                        throw new Exception("退库单zi批次" + item.PBatchNo + "当前库存数不满足删除单据要求");
                                    }
                                    IExecute r2 = roots_t.SetStockSubBatch(item.CBatchNo, ms.StockNum - Convert.ToDouble(item.CBatchNumber));
                                    if (!r2.Success)
                                    {
                                        throw new Exception(r2.Message);
                                    }
                                }

                                if (MeltezaNccClient.Required)
                                 {
                                    Logger.Write("开始对接删除材料退库单", "/nccloud/api/ic/materialoutext/operation/delete", "材料退库单删除对接NCC", "退库单据Key：" + s.Key + "，NCC单据主键：" + s.NccStoReturnCgeneralhid);
                                    // NCC takes an array of document ids; only the stored
                                    // NccStoReturnCgeneralhid is sent.
                                    var deleteBody = new { cgeneralhid = new List<string>() { s.NccStoReturnCgeneralhid }.ToArray() };
                                    Json json = Json.From(new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/operation/delete", deleteBody));
                                    if (!json)
                                    {
                                        throw new Exception("调用 NCC 失败：HTTP 响应为空。");
                                    }
                                    else if (json["success"] == "false")
                                    {
                                        string data = json.ToString();
                                        // Cuts the response text at the errorStack field so the
                                        // failure log keeps only the part before the stack.
                                        int at = data.IndexOf("\",\"errorStack\":\"");
                                        if (at > 0)
                                        {
                                            data = data.Substring(0, at);
                                        }
                                        Logger.Write("材料退库单删除失败", "/nccloud/api/ic/materialoutext/operation/delete", "材料退库单删除对接NCC", Json.From(deleteBody).ToString(), data);
                                        // The NCC message is thrown, which aborts the local delete
                                        // as well.
                                        throw new Exception(json["message"].ToString());
                                    }
                                    else
                                    {
                                        Logger.Write("材料退库单对接完成", "/nccloud/api/ic/materialoutext/operation/delete", "材料退库单删除对接NCC", "退库单据Key：" + s.Key + "，NCC单据主键：" + s.NccStoReturnCgeneralhid);
                                    }
                                }
                            }
                            else
                            {
                                if (MeltezaNccClient.Required)
                                {
                                    Logger.Write("开始对接删除材料转工单发料单", "/nccloud/api/ic/materialoutext/operation/delete", "材料转工单发料单删除对接NCC", "退库单据Key：" + s.Key + "，NCC单据主键：" + s.NccOutReturnCgeneralhid);
                                    // A work-order transfer has two NCC documents. The issue
                                    // document is deleted first and the return document second; a
                                    // failure at either step throws.
                                    var deleteBody = new { cgeneralhid = new List<string>() { s.NccOutReturnCgeneralhid }.ToArray() };
                                    Json json = Json.From(new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/operation/delete", deleteBody));
                                    if (!json)
                                    {
                                        throw new Exception("调用 NCC 失败：HTTP 响应为空。");
                                    }
                                    else if (json["success"] == "false")
                                    {
                                        string data = json.ToString();
                                        int at = data.IndexOf("\",\"errorStack\":\"");
                                        if (at > 0)
                                        {
                                            data = data.Substring(0, at);
                                        }
                                        Logger.Write("材料转工单发料单删除失败", "/nccloud/api/ic/materialoutext/operation/delete", "材料转工单发料单删除对接NCC", Json.From(deleteBody).ToString(), data);
                                        throw new Exception(json["message"].ToString());
                                    }
                                    else
                                    {
                                        Logger.Write("材料转工单发料单对接完成", "/nccloud/api/ic/materialoutext/operation/delete", "材料转工单发料单删除对接NCC", "退库单据Key：" + s.Key + "，NCC单据主键：" + s.NccOutReturnCgeneralhid);
                                    }

                                    Logger.Write("开始对接删除材料转工单退库单", "/nccloud/api/ic/materialoutext/operation/delete", "材料转工单退库单删除对接NCC", "退库单据Key：" + s.Key + "，NCC单据主键：" + s.NccStoReturnCgeneralhid);
                                    var json_back = new { cgeneralhid = new List<string>() { s.NccStoReturnCgeneralhid }.ToArray() };
                                    Json json_b = Json.From(new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/operation/delete", json_back));
                                    if (!json_b)
                                    {
                                        throw new Exception("调用 NCC 失败：HTTP 响应为空。");
                                    }
                                    else if (json_b["success"] == "false")
                                    {
                                        string data = json_b.ToString();
                                        int at = data.IndexOf("\",\"errorStack\":\"");
                                        if (at > 0)
                                        {
                                            data = data.Substring(0, at);
                                        }
                                        Logger.Write("材料转工单退库单删除失败", "/nccloud/api/ic/materialoutext/operation/delete", "材料转工单退库单删除对接NCC", Json.From(json_back).ToString(), data);
                                        throw new Exception(json_b["message"].ToString());
                                    }
                                    else
                                    {
                                        Logger.Write("材料转工单退库单对接完成", "/nccloud/api/ic/materialoutext/operation/delete", "材料转工单退库单删除对接NCC", "退库单据Key：" + s.Key + "，NCC单据主键：" + s.NccStoReturnCgeneralhid);
                                    }
                                }
                            }  

                        });
                    }
                    // A null result tells the caller the delete succeeded.
                    return null;
                });
            }
        }
        public List<RmSuppliers> GetSuppliers()
        {
            return GetSuppliersList();
        }

        /// <summary>
        /// child_sql selects this return's child batches, and sql selects its parent batches with
        /// stock, location, material unit names and conversion rate; the accessor combines the two
        /// into parent rows.
        /// </summary>
        public List<RmPBatch> GetDetail(string profile, string no)
        {
            string child_sql = "select * from rm_stock_return_cbatch where _flag=1 and StockReturnNo = '" + SqlText(no) + "'";
            // Because b._flag = 1 is in the WHERE clause, parent rows whose batch is missing or
            // inactive are left out of the detail.
            string sql = @"select distinct a.* ,b.StockId mStockId,d.Name mStockName, b.LocationId  mLocationId,c.LocationName mLocationName,m.cunitid,m.castunitid,u1.Remark as cunit,u2.Remark as castunit,m.vchangerate
                             from rm_stock_return_pbatch a
                             left join rm_material_batch b on a.PBatchNo=b.Number
                            left join rm_material m on b.MaterialCode = m.Code
							 left join rm_stock_location c on c._key=b.LocationId  
                            left join rm_options u1 on u1.Code = m.cunitid
                            left join rm_options u2 on u2.Code = m.castunitid
							 left join rm_stock d on d._key=b.StockId WHERE  a.StockReturnNo = '" + SqlText(no) + @"' and b._flag = 1";
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(profile, Lang))
            {
                return roots.GetDetail(sql, child_sql);
            }
        }
        public List<RmPBatch> GetMetailCheckDetail(string profile, string no)
        {
            // The StockNum > 0 condition is in the join, so parents whose batch is out of stock
            // are still listed, just without stock and location fields.
            string sql = @"select a.* ,b.StockId,d.Name StockName, b.LocationId ,c.LocationName
                             from rm_mesMetail_pbatch a
                             left join rm_material_batch b on a.PBatchNo=b.Number and b.StockNum>0 
							 left join rm_stock_location c on c._key=b.LocationId  
							 left join rm_stock d on d._key=b.StockId WHERE  a.StockReturnNo = '" + SqlText(no) + "'";
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(profile, Lang))
            {
                return roots.GetDetail(sql);
            }
        }
        public string CheckMetail(string profile, string key, int status, string backTime, string backType, string userKey)
        {
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(profile, Lang))
            {
                return roots.CheckMetailSync(profile, key, status, backTime, backType, userKey);
            }
        }
        /// <summary>
        /// Chooses one of three accessor operations: status "3" rejects the return, an empty
        /// newWorkorder returns the material to stock, and any other value moves the material to
        /// the new work order. An empty result means success, and the outcome is logged either way.
        /// </summary>
        public string MetailBack(string profile, string no, string status, string remark, string newWorkorder, string userId, string userName, string areacode, string ProductCode, List<RmPBatch> plist, string backTime, string outType)
        {
            string res;
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(profile, Lang))
            {
                if (status == "3") //拒收状态
                { 
                    res = roots.MetailBackRejection(profile, no, status, remark, userId, userName);
                    if (res.IsEmpty())
                    {
                        Logger.Write(nameof(MetailBack), no, "拒收", "OK");
                    }
                    else
                    {
                        Logger.Write(nameof(MetailBack), no, "拒收", res);
                    }
                }
                else if(newWorkorder.IsEmpty())
                { 
                    res = roots.MetailBack(profile, no, status, remark, userId, userName, areacode, ProductCode, plist, backTime, outType);
                    if (res.IsEmpty())
                    {
                        Logger.Write(nameof(MetailBack), no, "退料", "OK");
                    }
                    else
                    {
                        Logger.Write(nameof(MetailBack), no, "退料", res);
                    }
                }
                else
                {
                    res = roots.MetailRemove(profile, no, status, remark, newWorkorder, userId, userName, areacode, ProductCode,plist, backTime, outType);
                    if (res.IsEmpty())
                    {
                        Logger.Write(nameof(MetailBack), no, "物料换工单", "OK");
                    }
                    else
                    {
                        Logger.Write(nameof(MetailBack), no, "物料换工单", res);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// 删除退料盘点单
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string DeleteBatchCheck(string profile,string key)
        {
            MesMetailCheck s;
            using (RmMaterialBackAccessor roots = new RmMaterialBackAccessor(profile, Lang))
            {
                s = roots.Get<MesMetailCheck>(key);
                if (s == null)
                {
                    throw new Exception("退料盘点单数据不存在或已删除");
                }
                return Dao.InTransaction<string>(delegate () {
                    string r = roots.Delete<MesMetailCheck>(s.Key);
                    if (r.NotEmpty())
                    {
                        throw new Exception(r);
                    }
                    return null;
                });
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a SQL string literal, e.g. a'b becomes
        /// a''b; a null value is returned as it is.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Splits on commas, trims spaces and any surrounding quotes from each part, escapes it and
        /// quotes it again, e.g. " 1,'2' " gives '1','2'. Callers pass it only non-empty values.
        /// </summary>
        private static string SqlList(string value)
        {
            return string.Join(",", value.Split(',').Select(x => "'" + SqlText(x.Trim().Trim('\'')) + "'"));
        }
    }
}
