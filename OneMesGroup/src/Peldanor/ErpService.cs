/*
 * Turns MES production data into ERP documents for one factory site, resolved when the service is
 * built. The constructor finds the factory by profile through the Poly service, then opens that
 * factory's MES database and an ERP source. RcvRptDoc checks pallets, inspection status, work
 * order, warehouse, bin, grade, owner organization, item and document type, then posts a
 * completion receipt; a trace log is inserted before the ERP call and updated with its outcome.
 * MaterialDeliveryDoc reads a MES material-return slip with its batch and child rows, matches them
 * to ERP issue records of the same work order, posts a material delivery document and writes
 * status 2 or 3 back to the slip. Both methods throw on the first missing or ambiguous value. The
 * fields Poly, MesDB, ErpDB and Factory are set in Construct and are used by both public methods.
 */
using Apewer;
using Apewer.Source;
using One.MesMain;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Application = Apewer.Application;
using Console = System.Console;
using ErpMo = One.MesMain.MoCustomModel;

namespace One.MesGroup.Peldanor
{
    /// <summary>
    /// Service over ErpDao that validates MES data against ERP master data before creating ERP
    /// receipt and material delivery documents.
    /// </summary>
    public class ErpService : ServiceBase<ErpDao>
    {
        /// <summary>厂区基标识符。</summary>
        private string Profile = "龙启";

        /// <summary>
        /// Built from the base class Source; supplies the factory lookup, the MES database of a
        /// profile, and Insert/Update for trace logs.
        /// </summary>
        private Poly.Service Poly;

        /// <summary>
        /// MES database of the resolved factory; holds users, pallets, inspection records, work
        /// order configuration and material-return slips.
        /// </summary>
        private IDbClient MesDB;

        /// <summary>
        /// ERP source used for operators, warehouses, bins, enums, work orders, organizations and
        /// document types.
        /// </summary>
        private ErpSource ErpDB;

        /// <summary>
        /// Factory found by Profile; its own Profile, not the field, is passed when the MES
        /// database is opened.
        /// </summary>
        private Poly.Factory Factory;

        /// <summary>初始化实例。</summary>
        /// <param name="profile">厂区基标识符。</param>
        public ErpService(string profile)
        {
            // Profile must be set before Construct, because Construct looks the factory up by it.
            Profile = profile;
            Construct();
        }

        /// <summary>
        /// This overload keeps the field's default Profile, so the default site is resolved; the
        /// given client is wrapped in the ErpDao passed to the base.
        /// </summary>
        public ErpService(IDbClient source) : base(new ErpDao(source))
        {
            Construct();
        }

        public override void Dispose()
        {
            // Poly and ErpDB are released before the base; MesDB is not disposed here, as it was
            // obtained from Poly. Construct also calls this after a partial failure.
            RuntimeUtility.Dispose(Poly);
            RuntimeUtility.Dispose(ErpDB);
            base.Dispose();
        }

        private void Construct()
        {
            try
            {
                // Order matters: the factory and the MES database both come from Poly, so it is
                // created first.
                Poly = new Poly.Service(Source);
                Factory = Poly.GetFactoryByProfile(Profile);
                // An unknown profile stops construction, so no instance exists without a factory.
                if (Factory == null)
                {
                    throw new Exception($"厂区【{Profile}】不存在。");
                }

                // ErpDB is only created after the MES database opens; if that step throws, ErpDB
                // is still unset when Dispose runs.
                MesDB = Poly.MesDB(Factory.Profile);
                ErpDB = new ErpSource();
            }
            catch (Exception ex)
            {
                // Whatever was opened so far is released, then the exception goes to the caller,
                // so no half-built service is returned.
                Dispose();
                throw ex;
            }
        }

        private static string SqlText(string value)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal; null becomes
            // empty. Example: ab'c becomes ab''c.
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>RF终端-入库</summary>
        /// <param name="pallet_nbr">托盘号</param>
        /// <param name="auth">鉴权账号</param>
        /// <param name="rcv">入库人  accepting person</param>
        /// <param name="docTypeId"> 入库单据类型</param>
        public ErpResponse RcvRptDoc(string pallet_nbr, string auth, string rcv, long docTypeId, string lotNo)
        {
            #region 参数检查
            // Each required argument is checked before any database is touched.
            if (auth.IsEmpty())
            {
                throw new Exception("未指定鉴权账号。");
            }
            if (rcv.IsEmpty())
            {
                throw new Exception("未指定入库人。");
            }
            if (pallet_nbr.IsEmpty())
            {
                throw new Exception("未指定托盘号。");
            }
            // pallet_nbr may hold several pallet numbers, one per line; duplicates are removed so
            // the row count can be compared later. Example: P1, P2, P1 on three lines gives [P1,
            // P2].
            string[] readablePalletInnerNbrs = pallet_nbr.SplitLines().Distinct();
            if (readablePalletInnerNbrs.IsEmpty())
            {
                throw new Exception("未指定托盘号。");
            }
            #endregion

            // Logs the call with all inputs before any lookup, so failed attempts also appear in
            // the log.
            Logger.Write("RcvRptDoc", "Begin", auth, rcv, docTypeId, lotNo, readablePalletInnerNbrs.Join(" | "));

            #region 操作账号
            // The MES user's erp_id becomes ID; the null check covers a user that is not found.
            ErpModel srcAuth = MesDB.Query<ErpModel>("select erp_id as id, username as code from mes_auth.dbo.df_user where username = '" + auth.Replace("'", "''") + "'").First();
            if (srcAuth == null)
            {
                throw new Exception("账号【" + auth + "】在 MES 中不存在。");
            }
            // An ID of zero means the MES user exists but is not linked to an ERP account.
            if (srcAuth.ID == 0)
            {
                throw new Exception("账号【" + auth + "】没有对应的 ERP 账号。");
            }
            #endregion

            #region 入库人
            // rcv is converted to a number and looked up as an ERP operator id.
            ErpModel srcRcv = ErpDB.Query<ErpModel>("select id, code from cust_operators where id = " + rcv.Int64()).First();
            if (srcRcv == null)
            {
                throw new Exception("账号【" + rcv + "】不存在。");
            }
            #endregion

            #region 托盘
            // All requested pallets are loaded in one IN query.
            pack_pallets[] pallets = MesDB.Query<pack_pallets>("select * from pack_pallets where pallet_nbr in ('" + string.Join("', '", readablePalletInnerNbrs.Select(x => x.Replace("'", "''"))) + "')");
            // Only when counts differ is the first missing number searched for, ignoring case.
            // Example: P1 and P2 requested, only P1 returned, so P2 is reported.
            if (pallets.Length != readablePalletInnerNbrs.Length)
            {
                foreach (string palletInnerNbr in readablePalletInnerNbrs)
                {
                    if (!pallets.Any(x => string.Equals(x.pallet_nbr, palletInnerNbr, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new Exception($"托盘号【{palletInnerNbr}】在 MES 中不存在。");
                    }
                }
            }

            #region 报检
            // The left join keeps pallets without an inspection record; their check_status is then
            // null and falls to the default case.
            pack_pallets[] checkingPallets = MesDB.Query<pack_pallets>("select a.pallet_nbr,a.check_nbr,b.check_status from pack_pallets a left join pallets_check b on b.check_nbr = a.check_nbr  where a.pallet_nbr in ('" + string.Join("', '", readablePalletInnerNbrs.Select(x => x.Replace("'", "''"))) + "')");
            foreach (pack_pallets checkingPallet in checkingPallets)
            {
                string palletNbr = checkingPallet.pallet_nbr ?? "";
                string checkNbr = checkingPallet.check_nbr ?? "";

                // Only G passes. NG and RC have their own messages, and any other value, including
                // null, means the pallet was never submitted for inspection.
                switch (checkingPallet.check_status)
                {
                    case "G":
                        break;
                    case "NG":
                        throw new Exception($"托盘号【{palletNbr}】报检不合格，报检单号【{checkNbr}】。");
                    case "RC":
                        throw new Exception($"托盘号【{palletNbr}】重新报检中，报检单号【{checkNbr}】。");
                    default:
                        throw new Exception($"托盘号【{palletNbr}】未报检。");
                }
            }
            #endregion
            #endregion

            #region 工单
            // Every pallet in one receipt must share a work order. Example: pallets on W1 and W2
            // give two entries and are rejected.
            string[] moNbrs = pallets.Select(x => x.workorder).Distinct();
            if (moNbrs.Length > 1)
            {
                throw new Exception("托盘号属于多个工单，无法在同一批入库。");
            }

            #region 工单号
            // After the check above there is exactly one entry; it must still be non-empty.
            string moNbr = moNbrs.First();
            if (moNbr.IsEmpty())
            {
                throw new Exception("托盘号没有工单号。");
            }
            #endregion

            #region 工单
            ErpMo srcMo = null;
            // The work order must also exist in ERP; the result is used for both MoKey and PlsKey
            // below.
            srcMo = ErpDB.QueryMo(moNbr);
            if (srcMo == null)
            {
                throw new Exception($"工单号【{moNbr}】在 ERP 中不存在。");
            }
            #endregion

            #region 仓库
            #region 主键
            // The completion warehouse comes from the MES work order settings; zero is treated as
            // not configured.
            long stkKey = MesDB.Cell("select completewh from new_workorder_info where workorder = '" + SqlText(moNbr) + "'").Int64();
            if (stkKey == 0L)
            {
                throw new Exception("工单【" + moNbr + "】未配置仓库。");
            }
            #endregion

            #region 查询
            // Confirms that the configured warehouse id exists in ERP and gets its code.
            ErpModel srcStk = ErpDB.Query<ErpModel>($"select id, code from cust_warehouse where id = '{stkKey}'").First();
            if (srcStk == null)
            {
                throw new Exception($"仓库【{stkKey}】不存在。");
            }
            #endregion  
            #endregion

            #region 库位
            #region 主键
            // Same pattern for the completion bin: MES holds the key, ERP must know it.
            long loctKey = MesDB.Cell("select completebin from new_workorder_info where workorder = '" + SqlText(moNbr) + "'").Int64();
            if (loctKey == 0L)
            {
                throw new Exception("工单【" + moNbr + "】未配置库位。");
            }
            #endregion

            #region 库位
            ErpModel srcLoct = ErpDB.Query<ErpModel>($"select bin as id, bincode as code from cust_bin where bin = {loctKey}").First();
            if (srcLoct == null)
            {
                throw new Exception($"库位【{loctKey}】不存在。");
            }
            #endregion
            #endregion
            #endregion

            #region 状态等级
            #region 只能单一等级
            // A receipt carries one grade, so the pallets may not mix final grades.
            string[] grades = pallets.Select(x => x.final_grade).Distinct();
            if (grades.Length > 1)
            {
                throw new Exception("托盘号存在多种等级，无法在同一批入库。");
            }
            #endregion

            #region 等级主键
            // The MES grade name is mapped to an ERP enum value of type 料品等级; zero means no
            // mapping exists.
            long gradeKey = ErpDB.Cell("select evalue from cust_enum where ename = '" + SqlText(grades.First()) + "' and etypename = '料品等级'").Int64();
            if (gradeKey == 0L)
            {
                throw new Exception("等级【" + grades.First() + "】在 ERP 中没有对应的 ID。");
            }
            #endregion
            #endregion

            #region 货主组织
            #region 主键
            // The owner organization is read from the ERP work order record and must be non-zero.
            long ownKey = ErpDB.Cell("select ownerorg from cust_mes_mo where docno = '" + SqlText(moNbr) + "'").Int64();
            if (ownKey == 0L)
            {
                throw new Exception("工单【" + moNbr + "】没有货主组织。");
            }
            #endregion

            #region 查询
            ErpModel srcOwnOrg = ErpDB.Query<ErpModel>($"select id, code from cust_organization where id = {ownKey}").First();
            if (srcOwnOrg == null)
            {
                throw new Exception($"工单【{moNbr}】的货主组织【{ownKey}】不存在。");
            }
            #endregion
            #endregion

            #region 料品
            // The item also comes from the ERP work order; the row must exist with a non-zero ID
            // and a non-empty code.
            ErpModel srcItm = ErpDB.Query<ErpModel>("select itemmaster_id as id, itemmaster_code as code from cust_mes_mo where docno = '" + SqlText(moNbr) + "'").First();
            if (srcItm == null || srcItm.ID == 0L || srcItm.Code.IsEmpty())
            {
                throw new Exception("工单【" + moNbr + "】没有配置料品。");
            }
            #endregion

            #region 单据类型
            // docTypeId is supplied by the caller and only checked for existence.
            ErpModel srcRptDocTyp = ErpDB.QueryRptDocTypeById(docTypeId);
            if (srcRptDocTyp == null)
            {
                throw new Exception($"单据类型【{docTypeId}】在 ERP 中不存在。");
            }
            #endregion

            #region 总块数
            // Total quantity is the sum of pallet_qty. Example: 40 + 40 + 20 = 100; a sum below 1
            // is rejected.
            int allQty = pallets.Sum(x => x.pallet_qty);
            if (allQty < 1)
            {
                throw new Exception("总块数为零，无法执行入库。");
            }
            #endregion

            #region 有效期
            // Lot validity is taken from the item master and passed on without a range check.
            int validation = ErpDB.Cell($"select LotValidDate from CUST_MES_ItemMaster where ID = {srcItm.ID}").Int32();
            #endregion


            // The receipt is filled only from values validated above; MoKey and PlsKey both
            // reference the same ERP work order.
            RcvRptDoc doc = new RcvRptDoc();
            doc.Auth = srcAuth;
            doc.LotNo = lotNo;
            doc.DocType = srcRptDocTyp;
            doc.RcvPerson = srcRcv;
            doc.Grade = gradeKey;
            doc.CompleteQty = allQty;
            doc.Item = srcItm;
            doc.Warehouse = srcStk;
            doc.Bin = srcLoct;
            doc.OwnerOrg = srcOwnOrg;
            doc.MoKey = srcMo;
            doc.PlsKey = srcMo;
            doc.RcvValiddate = validation;

            // One timestamp feeds both Stamp and Lucid, so the two log fields agree.
            DateTime now = DateTime.Now;
            // The trace record stores ids rather than codes, plus the pallet numbers joined with a
            // pipe.
            PeldanorStockInLog log = new PeldanorStockInLog
            {
                Profile = Profile,
                Stamp = now.Stamp(),
                Lucid = now.Lucid(true, true, true, true),

                StockId = srcStk?.ID.ToString(),
                LocationId = srcLoct?.ID.ToString(),
                UserId = srcAuth?.ID.ToString(),
                SalesmanId = srcRcv?.ID.ToString(),
                PalletNbr = readablePalletInnerNbrs.Join("|"),
                LotNo = lotNo,
            };

            // The log row is inserted before the ERP call so every attempt leaves a record; a
            // non-empty result is an error text, and then the ERP is never called.
            string postResult = Poly.Insert(log);
            if (postResult.NotEmpty())
            {
                throw new SqlException($"无法保存追溯记录：{postResult}");
            }

            try
            {
                // The same log row is updated with ResponseOk = 1 on success or with the exception
                // message on failure; the update result is not checked.
                ErpResponse response = doc.Call();
                log.ResponseOk = 1L;
                Poly.Update(log);
                return response;
            }
            catch (Exception ex)
            {
                log.ResponseEx = ex.Message;
                Poly.Update(log);
                throw ex;
            }
        }

        /// <summary>自动帮料-退料</summary>
        /// <param name="backNum">退料单号</param>
        /// <param name="profile">厂区</param>
        public ErpResponse MaterialDeliveryDoc(string backNum, string profile = "")
        {
            #region 前置工作
            #region 参数
            // The return slip number is required and later embedded in SQL text.
            if (backNum.IsEmpty())
            {
                throw new Exception("未指定退料单号。");
            }

            // The number must equal its trimmed and escaped form, so surrounding whitespace or any
            // character Escape alters is rejected.
            if (backNum.ToTrim().Escape() != backNum)
            {
                throw new Exception($"退料单号【{backNum}】中含有无效字符。");
            }

            Logger.Write("MaterialDeliveryDoc", "Begin", backNum);
            #endregion

            #region 退料单
            // Loads the MES return slip; its work order and username drive all later lookups.
            MaterialBack back = MesDB.Query<MaterialBack>("select * from MaterialBack where backNum = '" + SqlText(backNum) + "'").First();
            if (back == null)
            {
                throw new Exception("退料单【" + backNum + "】不存在。");
            }
            if (back.workOrder.IsEmpty())
            {
                throw new Exception("退料单【" + backNum + "】的工单无效。");
            }
            if (back.username.IsEmpty())
            {
                throw new Exception("退料单【" + backNum + "】的操作账号无效。");
            }
            if (back.username.IsEmpty())
            {
                throw new Exception("退料单【" + backNum + "】未指定业务员。");
            }
            // An unparsable creation date falls back to now; this date becomes the document's
            // BusinessDate.
            if (!DateTime.TryParse(back.createDate, out var backCreateDate))
            {
                backCreateDate = DateTime.Now;
            }
            #endregion
            #endregion

            // Any failure from here on also marks the slip with status 3 in the catch below.
            try
            {
                #region 搜集信息
                #region 账号
                #region 退料人-MES
                string userName = back.username;

                // The slip's MES user must map to an ERP account; that account authenticates the
                // document call.
                ErpModel userAuth = MesDB.Query<ErpModel>($"select erp_id as id, username as code from mes_auth.dbo.df_user where username = '{SqlText(userName)}'").First();
                if (userAuth == null)
                {
                    throw new Exception($"账号【{userName}】在 MES 中不存在。");
                }
                if (userAuth.ID == 0L)
                {
                    throw new Exception($"账号【{userName}】没有对应的 ERP 账号。");
                }
                #endregion

                #region 退料人-ERP
                // ErpSalesmanKey must convert to a non-zero id before it is used in the query.
                if (back.ErpSalesmanKey.Int64() == 0L)
                {
                    throw new Exception($"退料人【{back.ErpSalesmanKey}】无效。");
                }

                // Dept_Id is selected so the operator's department can be looked up next.
                ErpModel schUsr = ErpDB.Query<ErpModel>("select id, code,Dept_Id from cust_operators where id = " + back.ErpSalesmanKey.Int64()).First();
                if (schUsr == null)
                {
                    throw new Exception($"退料人【{back.ErpSalesmanKey}】不存在。");
                }

                // Exactly one department must match; it becomes the issue department.
                ErpModel[] schUsrDeps = ErpDB.Query<ErpModel>("select d.id, d.code from cust_department d where d.id = " + schUsr.Dept_Id);
                if (schUsrDeps.IsEmpty())
                {
                    throw new Exception($"退料人【{back.ErpSalesmanKey}】没有部门。");
                }
                if (schUsrDeps.Length > 1)
                {
                    throw new Exception($"退料人【{back.ErpSalesmanKey}】存在于【{schUsrDeps.Length}】个部门。");
                }
                ErpModel schUsrDep = schUsrDeps[0];
                #endregion
                #endregion

                #region 单据类型
                // The profile argument, not the Profile field, selects the ERP organization; it
                // defaults to empty.
                cust_organization org = ErpDB.GetOrganization(profile);
                if (org == null)
                {
                    throw new Exception($"组织【{profile}】在 ERP 中不存在。");
                }

                // The document type is picked by exact name from the organization's types.
                CUST_MaterialDeliveryDocType mddType = ErpDB.QueryMaterialDeliveryDocType(org.id).Find(x => x.Name == "标准生产材料出入库");
                if (mddType == null)
                {
                    throw new Exception($"单据类型【标准生产材料出入库】在 ERP 中不存在。");
                }
                #endregion

                #region 工单
                // The work order must match exactly one ERP row, and that row must belong to the
                // organization.
                CUST_MES_MO[] workorders = ErpDB.Query<CUST_MES_MO>("select * from CUST_MES_MO where DocNo = '" + SqlText(back.workOrder) + "'");
                if (workorders.IsEmpty())
                {
                    throw new Exception($"退料的工单【{back.workOrder}】在 ERP 中不存在。");
                }
                if (workorders.Length > 1)
                {
                    throw new Exception($"退料的工单【{back.workOrder}】在 ERP 中存在多条记录，请修复 ERP 数据。");
                }

                CUST_MES_MO mo = workorders.First();
                if (mo.Org != org.id)
                {
                    throw new Exception($"退料的工单【{back.workOrder}】不属于组织【{profile}】。");
                }
                #endregion

                #region 子单据
                // Batch rows of the slip; child rows in ZPMaterialBack are linked to them by
                // origId and add to their quantities.
                BatchMaterialBack[] batchBacks = MesDB.Query<BatchMaterialBack>($"select * from BatchMaterialBack where backNum = '{SqlText(backNum)}'");

                #region 批次
                ZPMaterialBack[] childBackBatches = MesDB.Query<ZPMaterialBack>($"select * from ZPMaterialBack where backNum = '{SqlText(backNum)}'");
                #endregion

                // ERP issue records of this work order for the returned lots, fetched in one
                // query.
                CUST_MES_MaterialDeliveryDoc[] erpMdds = ErpDB.Query<CUST_MES_MaterialDeliveryDoc>($"select * from CUST_MES_MaterialDeliveryDoc where MODocNo = {mo.MO_ID} and LotNo in ('{string.Join("','", batchBacks.Select(x => SqlText(x.origLot)))}')");
                // Warehouses and bins are fetched once for all issue records and matched by id
                // inside the loop.
                ErpModel[] wareouses = ErpDB.Query<ErpModel>("select id, code from cust_warehouse where id in (" + erpMdds.Select(x => x.SupplyWh.ToString()).Distinct().Join(", ") + ")");
                ErpModel[] locations = ErpDB.Query<ErpModel>("select bin as id, bincode as code from cust_bin where bin in (" + erpMdds.Select(x => x.Bin.ToString()).Distinct().Join(", ") + ")");
                erpMdds.Ascend(x => x.ModifiedOn);
                #endregion
                #endregion

                #region 数据结构
                List<MaterialDeliveryDocLine> lines = new List<MaterialDeliveryDocLine>();
                // Each batch row becomes one document line, sourced from the first ERP issue
                // record with the same lot.
                foreach (BatchMaterialBack backBatch in batchBacks)
                {
                    MaterialDeliveryDocLine line = new MaterialDeliveryDocLine();
                    line.SourceDocType = mddType.ID;
                    line.IssuedQty = 0D - backBatch.backQty;
                    CUST_MES_MaterialDeliveryDoc[] erpDocs = erpMdds.FindAll(x => x.LotNo == backBatch.origLot);
                    if (erpDocs.IsEmpty())
                    {
                        throw new Exception($"退料批次【{backBatch.origLot}】在 ERP 中未发料。");
                    }
                    CUST_MES_MaterialDeliveryDoc erpDoc = erpDocs.First();

                    line.MOPickList = new ErpModel(erpDoc.MOPick, "");

                    double batchBackQty = backBatch.backQty;
                    // Child quantities sharing the batch's origId are added, then rounded to 6
                    // places. Example: 5 + 1.5 + 0.5 = 7; an issued quantity of 6.5 exceeds it by
                    // 0.5 and is rejected.
                    double childBackQty = childBackBatches.FindAll(x => x.origId == backBatch.origId).Sum(x => x.backQty);
                    double issueQty = (batchBackQty + childBackQty).Round(6);
                    double maxIssueQty = Convert.ToDouble(erpDoc.IssueQty).Round(6);
                    // The 0.0001 margin tolerates rounding differences between the two quantities.
                    if (issueQty - maxIssueQty > 0.0001)
                    {
                        throw new Exception($"退料批次【{backBatch.origLot}】的退料数量【{issueQty}】超出了发料数量【{maxIssueQty}】。");
                    }
                    // The line quantity is the combined batch and child total checked above.
                    line.IssuedQty = issueQty;

                    #region 料品批次
                    #region 主键
                    if (erpDoc.LotMaster == 0L)
                    {
                        throw new Exception($"退料批次【{backBatch.origLot}】的批次主键无效。");
                    }
                    // The lot key comes from ERP and must be non-zero.
                    line.Lot = new ErpModel(erpDoc.LotMaster, erpDoc.LotNo);
                    #endregion
                    #endregion

                    #region 料品
                    #region 主键
                    if (erpDoc.ItemInfo == 0L)
                    {
                        throw new Exception($"退料批次【{backBatch.origLot}】的料品主键无效。");
                    }
                    // The item id comes from ERP, while its code is taken from the MES batch's
                    // materialLot.
                    line.Item = new ErpModel(erpDoc.ItemInfo, backBatch.materialLot);
                    #endregion
                    #endregion

                    #region 发料仓库
                    #region 主键
                    // Warehouse and bin must be among those fetched before the loop; otherwise the
                    // line fails.
                    line.Wh = wareouses.Find(x => x.ID == erpDoc.SupplyWh);
                    if (line.Wh == null)
                    {
                        throw new Exception($"退料批次【{backBatch.origLot}】的发料仓库【{erpDoc.SupplyWh}】不存在。");
                    }
                    #endregion
                    #endregion

                    #region 发料库位
                    #region 主键
                    line.Bin = locations.Find(x => x.ID == erpDoc.Bin);
                    if (line.Bin == null)
                    {
                        throw new Exception($"退料批次【{backBatch.origLot}】的发料库位【{erpDoc.Bin}】不存在。");
                    }
                    #endregion
                    #endregion

                    lines.Add(line);
                }

                // Header: fixed issue type 0, the ERP operator and department, the organization as
                // demand org, and the slip date.
                MaterialDeliveryDocData docData = new MaterialDeliveryDocData();
                docData.MaterialDeliveryDocType = new ErpModel(mddType.ID, mddType.Code);
                docData.MaterialDeliveryDocLines = lines.ToArray();
                docData.IssueType = 0L;
                docData.IssuePerson = schUsr;
                docData.IssueDepartment = schUsrDep;
                docData.DemandOrg = new ErpModel(org.id, org.code);
                docData.BusinessDate = backCreateDate.Lucid(true, false, false, false);
                #endregion

                #region 处理
                // The document is created under the MES user's linked ERP account.
                ErpResponse response = new MaterialDeliveryDoc { Auth = userAuth }.Create(docData);

                // Success sets the slip to 2, otherwise 3; a failed status update is only logged
                // and the response is still returned.
                int status = response.Success ? 2 : 3;
                IExecute mesExecute = MesDB.Execute($"update MaterialBack set status = {status} where backNum = '{SqlText(backNum)}'");
                if (mesExecute.Success)
                {
                    Logger.Write("MaterialDeliveryDoc", "MES", $"已修改状态为 {status}。");
                }
                else
                {
                    Logger.Write("MaterialDeliveryDoc", "MES", $"未能修改状态为 {status}。", mesExecute.Message);
                }

                return response;
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception in the block, including one from Create, marks the slip as 3
                // before it is passed to the caller.
                int status = 3;
                IExecute mesExecute = MesDB.Execute($"update MaterialBack set status = {status} where backNum = '{SqlText(backNum)}'");
                if (mesExecute.Success)
                {
                    Logger.Write("MaterialDeliveryDoc", "MES", $"已修改状态为 {status}。");
                }
                else
                {
                    Logger.Write("MaterialDeliveryDoc", "MES", $"未能修改状态为 {status}。", mesExecute.Message);
                }
                throw ex;
            }
        }
    }
}
