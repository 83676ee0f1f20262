/*
 * Reads and writes inbound application data: application headers (wh_apply), pallets
 * (wh_pack_pallets), assembly serials (wh_assembly_status), warehousing records, stock-return
 * records, back logs and stock-check plans. It works through the WhAccessor base's Query, Execute,
 * Insert and InTransaction helpers. A saved application stores its pallets at status 0.
 * InWarehousing gives them a location and moves them to 1, and the PDA methods move them to 2.
 * StockReturnOperation moves status-2 pallets to -1 or -2, and BringOut moves -1 to -2. Branches
 * on which ERP client reports Required choose how material codes are derived and checked, and most
 * SQL is built as text from values escaped by EscapeText or SourceUtility.Escape.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Poly;
using One.MesGroup.Jalvirio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace One.Wms.Wh
{
    /// <summary>
    /// 申请入库单数据访问器。
    /// </summary>
    public class WhApplyAccessor : WhAccessor
    {
        public WhApplyAccessor(IDbClient source, OneLanguage lang)
            : base(source, lang)
        {
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal, and
        /// turns null into an empty string; for example a'b becomes a''b. The result is only meant
        /// for quoted literals, which is how every caller in this class places it.
        /// </summary>
        private static string EscapeText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// 保存申请入库单的信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string SaveApplyInfo(MESApplyInfo info, string materialCode)
        {
            // Every validation runs before InTransaction, so a rejected application returns its
            // message without any database write. The header, the assemblies and the pallets are
            // then written inside one InTransaction call, and the lambda returns null on success.
            WhApply applyinfo = info.applyIn;
            if (MeltezaNccClient.Required)
            {
                // Under MeltezaNccClient the header's UserNick comes from the account found by
                // userName, and an unknown user stops the save with a message.
                User user = new One.MesGroup.Account.Service().GetUserByName(applyinfo.userName);
                if (user.IsNull())
                    return "人员信息" + applyinfo.userName + "查询失败";
                applyinfo.UserNick = user.Name;
            }
            if (MeltezaNccClient.Required)
            {
                // Only the first character of final_grade is tested, so any grade beginning with
                // A, B or C passes whatever follows. An empty final_grade makes Substring throw,
                // and a null one throws a NullReferenceException, instead of returning a message.
                if (info.assembliesList.FindAll(x => !new string[] { "A", "B", "C" }.Contains(x.final_grade.Substring(0, 1))).Count() > 0)
                {
                    return $"申请单{applyinfo.applyId}内的托盘号存在不在A、B、C等级中的另外等级，例如ZF。";
                }
            }
            if (One.MesGroup.VelriVex.ErpService.Required)
            {
                if (applyinfo.nccOutType == "" || applyinfo.nccOutType == null)
                {
                    return "请选择交易类型后进行申请入库";
                }
            }

            return InTransaction(() =>
            {
                List<WhPackPallets> pack_palletList = info.pack_palletList;
                foreach (var item in info.assembliesList)
                {
                    // Links each assembly to its pallet by pallet number, using the pallet's Key
                    // as received before the pallets are inserted below. An assembly whose pallet
                    // number is missing from pack_palletList gets a null pallet_key and is still
                    // inserted.
                    item.pallet_key = pack_palletList.Find(s => s.pallet_nbr == item.pallet_nbr)?.Key;
                    if (MeltezaNccClient.Required)
                    {
                        // Grades are tested with Contains in the order B, C, A, so a grade that
                        // holds both A and B takes the B branch. Example: for a 20-character
                        // product_code, the B branch keeps the first 14 characters and appends
                        // 001, giving 17 characters. PadRight then adds 000 to reach 20.
                        // Substring(0, 14) throws when product_code is shorter than 14 characters.
                        if (item.final_grade.Contains("B"))
                        {
                            item.materialCode = item.product_code.Substring(0, 14) + "001";
                            item.materialCode = item.materialCode.PadRight(item.product_code.Length, '0');
                        }
                        else if (item.final_grade.Contains("C"))
                        {
                            item.materialCode = item.product_code.Substring(0, 14) + "002";
                            item.materialCode = item.materialCode.PadRight(item.product_code.Length, '0');
                        }
                        else if (item.final_grade.Contains("A"))
                        {
                            // The three characters from index 15 are compared with the power grade
                            // as text. If they match, the product code is kept unchanged.
                            // Otherwise the code becomes the first 14 characters, then the power
                            // grade text, then everything from index 17 on. The product code needs
                            // at least 18 characters here, or Substring throws.
                            if (item.product_code.Substring(15, 3) == item.power_grade.ToString())
                            {
                                item.materialCode = item.product_code;
                            }
                            else
                            {
                                item.materialCode = item.product_code.Substring(0, 14) + item.power_grade.ToString() + item.product_code.Substring(17); ;
                            }
                        }
                        else
                        {
                            item.materialCode = "";
                        }
                    }
                    else if (One.MesGroup.Jalvirio.ErpService.Required)
                    {
                        item.materialCode = materialCode;
                    }
                    else
                    {
                        item.materialCode = item.product_code ?? "";
                    }
                }
                // Each ERP mode allows only one material per application. MeltezaNccClient and
                // Jalvirio compare the derived assembly material codes, while Velvetor and
                // VelriVex compare pallet product codes. The header's MaterialCode is the first
                // entry. With an empty list, FirstOrDefault returns null and reading its code
                // throws.
                if (MeltezaNccClient.Required)
                {
                    if ((info.assembliesList.Select(x => x.materialCode).Distinct().Count()) > 1)
                    {
                        return $"申请单内存在不止一个物料编码，不允许进行申请入库";
                    }
                    applyinfo.MaterialCode = info.assembliesList.FirstOrDefault().materialCode;
                }
                else if (One.MesGroup.Velvetor.ErpService.Required)
                {
                    if ((pack_palletList.Select(x => x.product_code).Distinct().Count()) > 1)
                    {
                        return $"申请单内存在不止一个物料编码，不允许进行申请入库";
                    }
                    applyinfo.MaterialCode = pack_palletList.FirstOrDefault().product_code;
                }
                else if (One.MesGroup.VelriVex.ErpService.Required)
                {
                    if ((pack_palletList.Select(x => x.product_code).Distinct().Count()) > 1)
                    {
                        return $"申请单内存在不止一个物料编码，不允许进行申请入库";
                    }
                    applyinfo.MaterialCode = pack_palletList.FirstOrDefault().product_code;
                }
                else if (One.MesGroup.Jalvirio.ErpService.Required)
                {
                    if ((info.assembliesList.Select(x => x.materialCode).Distinct().Count()) > 1)
                    {
                        return $"申请单内存在不止一个物料编码，不允许进行申请入库";
                    }
                    applyinfo.MaterialCode = info.assembliesList.FirstOrDefault().materialCode;
                }
                else
                {
                    applyinfo.MaterialCode = info.assembliesList.FirstOrDefault().materialCode;
                }


                // Insert with true reports success by returning a null or empty string. The
                // pallets get applyKey from applyinfo.Key only after the header insert, and each
                // failing step returns its message from inside the transaction lambda.
                string row = Insert(applyinfo, true);
                if (!string.IsNullOrEmpty(row))
                {
                    return "申请单插入失败，" + row;
                }

                Execute fOrm = Insert(info.assembliesList);
                if (!fOrm.Success)
                {
                    return "组件条码批量插入失败，" + fOrm.Message;
                }

                // Pallets are stored at status 0. PageList counts this status as applied, and
                // PDAScanInWarehousing looks for pallets at this status.
                foreach (var item in pack_palletList)
                {
                    item.applyKey = applyinfo.Key;
                    item.status = 0;
                }
                Execute palletOrm = Insert(pack_palletList);
                if (!palletOrm.Success)
                {
                    return "托盘入库数据插入失败," + palletOrm.Message;
                }

                return null;
            });
        }

        //保存申请入库单信息2.0  托盘数据提前插入方便PDA扫码入库，传入直接插入。
        public string SaveApplyInfo2(MESApplyInfo info)
        {
            // Indexes pallets by pallet number and groups assemblies by pallet number.
            // ToDictionary throws on a repeated pallet number. Both steps run before the null test
            // on applyIn, so a null pallet or assembly list throws first.
            var dict = info.pack_palletList.ToDictionary(x => x.pallet_nbr);
            var group = info.assembliesList.Group(x => x.pallet_nbr);

            var apply = info.applyIn;

            if (apply is null)
            {
                throw new Exception("申请单无效。");
            }
            if (MeltezaNccClient.Required)
            {
                // This is the same first-letter grade check as in SaveApplyInfo, with the same
                // exceptions on an empty or null final_grade.
                if (info.assembliesList.FindAll(x => !new string[] { "A", "B", "C" }.Contains(x.final_grade.Substring(0, 1))).Count() > 0)
                {
                    return $"申请单{apply.applyId}内的托盘号存在不在A、B、C等级中的另外等级，例如ZF。";
                }
            }
            // Order matters here. ResetKey runs on the header before its Key is copied into every
            // pallet's applyKey. Each pallet's ResetKey runs before assemblies copy pallet.Key
            // into pallet_key. Moving a ResetKey call after its copy would leave rows pointing at
            // keys that are no longer their parent's.
            apply.ResetKey();
            apply.Flag = 1;

            foreach (var pallet in dict.Values)
            {
                pallet.ResetKey();
                pallet.Flag = 1;
                pallet.applyKey = apply.Key;
            }

            foreach (var k in group)
            {
                foreach (var t in k.Value)
                {
                    // An assembly whose pallet number is not among the pallets throws before any
                    // database write, so nothing is saved unless every assembly has its pallet.
                    // Unlike SaveApplyInfo, this mapping has no A branch: any grade without B or C
                    // goes through the power-grade comparison. Without MeltezaNccClient,
                    // materialCode stays as received and the header's MaterialCode is not set
                    // here.
                    if (dict.TryGetValue(t.pallet_nbr, out WhPackPallets pallet))
                    {
                        t.ResetKey();
                        t.Flag = 1;
                        t.pallet_key = pallet.Key;
                        if (MeltezaNccClient.Required)
                        {
                            if (t.final_grade.Contains("B"))
                            {
                                t.materialCode = t.product_code.Substring(0, 14) + "001";
                                t.materialCode = t.materialCode.PadRight(t.product_code.Length, '0');
                            }
                            else if (t.final_grade.Contains("C"))
                            {
                                t.materialCode = t.product_code.Substring(0, 14) + "002";
                                t.materialCode = t.materialCode.PadRight(t.product_code.Length, '0');
                            }
                            else if (t.product_code.Substring(15, 3) == t.power_grade.ToString())
                            {
                                t.materialCode = t.product_code;
                            }
                            else
                            {
                                t.materialCode = t.product_code.Substring(0, 14) + t.power_grade.ToString() + t.product_code.Substring(17);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"组件【{t.serial_nbr}】的托盘号【{t.pallet_nbr}】不存在。");
                    }
                }
            }

            Logger.Write("SaveApplyInfo", "Begin", apply?.applyId);

            // 批量处理。
            return InTransaction(() =>
            {
                // The header is inserted first. Pallets and then assemblies are bulk-copied. If a
                // bulk copy throws, the exception is logged and the rows of that batch are
                // inserted one at a time. The first row that fails ends the transaction lambda
                // with that row's message.
                string saverow = Source.Insert(apply, null, true);
                if (saverow.NotEmpty())
                {
                    Logger.Write("SaveApplyInfo", "Error", apply?.applyId, saverow);
                    return "保存申请单失败：" + saverow;
                }

                try
                {
                    Source.BulkCopy(dict.Values.ToArray());
                }
                catch (Exception ex)
                {
                    Logger.Write("SaveApplyInfo", "Error", apply?.applyId, "批量保存托盘失败，改为逐条插入。", Extensions.Message(ex));
                    foreach (var pallet in dict.Values)
                    {
                        saverow = Source.Insert(pallet, null, true);
                        if (saverow.NotEmpty())
                        {
                            Logger.Write("SaveApplyInfo", "Error", apply?.applyId, pallet?.pallet_nbr, saverow);
                            return saverow;
                        }
                    }
                }

                // Flattens the per-pallet assembly groups into one list for the assembly bulk
                // copy; the loop above has already given every assembly its pallet_key.
                var items = new List<assembly_status>();
                foreach (var k in group.Values)
                {
                    items.AddRange(k);
                }
                try
                {
                    Source.BulkCopy(items.ToArray());
                }
                catch (Exception ex)
                {
                    Logger.Write("SaveApplyInfo", "Error", apply?.applyId, "批量保存组件失败，改为逐条插入。", Extensions.Message(ex));
                    foreach (var item in items)
                    {
                        saverow = Source.Insert(item, null, true);
                        if (saverow.NotEmpty())
                        {
                            Logger.Write("SaveApplyInfo", "Error", apply?.applyId, item?.pallet_nbr, item?.serial_nbr, saverow);
                            return saverow;
                        }
                    }
                }

                Logger.Write("SaveApplyInfo", "Done", apply?.applyId);

                return null;
            });
        }

        /// <summary>
        /// 保存盘点计划信息
        /// </summary>
        public string SavePlanApplyMessage(AddPlanApplyMessage info)
        {
            // Inserts the single check-plan message carried by the request inside InTransaction.
            // Insert reports success with an empty result, and any other text is returned with a
            // prefix.
            return InTransaction(() =>
            {
                WhCheckPlanMessage msgItems = info.checkPlanMessage;
                string row = Insert(msgItems, true);

                if (!string.IsNullOrEmpty(row))
                {
                    return "组件条码批量插入失败，" + row;
                }
                return null;
            });
        }


        //查询申请列表
        public PageItem<applyData> PageList(string type, int page, int pagesize, string applyno, User[] userList, List<One.MesGroup.Option.OptionBaseResponse> options)
        {
            // type chooses both the status filter and the ordering. "1" takes status 0 or 1
            // ordered by _updated. "2" takes status 2 ordered by confirm_stockin_stamp. Any other
            // integer takes that status ordered by _updated. Text that is not an integer returns
            // an empty page without querying.
            string applysql = string.Empty;
            string orderby = string.Empty;

            //1是待审核
            if (type == "1")
            {
                applysql = " and (app.status = 1 or app.status = 0) ";
                orderby = "ORDER BY app._updated";
            }
            else
            {
                if (!int.TryParse(type, out int status))
                {
                    return new PageItem<applyData>()
                    {
                        Page = page,
                        PageSize = pagesize,
                        Total = 0,
                        DataList = new List<applyData>()
                    };
                }
                applysql = " and app.status = " + status.ToString();
                if (type == "2")
                {
                    orderby = "ORDER BY app.confirm_stockin_stamp";
                }
                else
                {
                    orderby = "ORDER BY app._updated";
                }
            }
            //按计划申请单号查
            if (!Extensions.IsEmpty(applyno))
            {
                // applyno may match anywhere in applyId through LIKE. Its quotes are doubled, but
                // any % or _ in it keeps its LIKE meaning.
                applysql += " and app.applyId like '%" + applyno.Replace("'", "''") + "%'";
            }

            // Rows are numbered in ascending order, and pages are cut from the top end and
            // returned in descending order. Example: with 25 matching applications and pagesize
            // 10, page 1 gives endrow 10 and startrow 0, so row numbers 16 to 25 come back highest
            // first. Page 3 gives the bounds -5 and 5, which returns rows 5 down to 1. Page 0 or
            // less returns nothing.
            var endrow = page * pagesize;
            var startrow = (page - 1) * pagesize;
            // Per application, the pallet join counts pallets at status 0, 1 and 2 separately and
            // sums pallet_qty. COUNT(*) OVER() gives the number of grouped applications before
            // paging. The CASE maps known applyType codes to fixed labels and otherwise falls back
            // to the remark of the option whose code equals nccOutType.
            var sql = $@"
                        WITH cte AS (
                            SELECT
                                app._key as applyKey, app.applyId, app.AreaDesc Areacode, app._profile, app.user_nick as userName,
                                app.customerdesc, app.power_grade, app.current_grade, app.final_grade, app.pallect_nbr,
                                app._created, app._updated,
                                SUM(CASE  WHEN re.status = 0 THEN 1 ELSE 0 END) as apphou, --申请数量
                                SUM(CASE  WHEN re.status = 1 THEN 1 ELSE 0 END) as inhou, --入库数量
                                SUM(CASE  WHEN re.status = 2 THEN 1 ELSE 0 END) as pdainhou, --pda入库数量
                                app.status, app.nccStorageInCode, app.confirm_stockin_time as stockinTime,
                                sum(re.pallet_qty) palletqty,
                                app.applyType, app.materialCode,
                                case when app.applyType = 'TH' then '销售退货' when applyType = 'CG' then '采购入库' when applyType is null then '期初导入' when applyType = 'TR' then '其他入库' when applyType = 'TC' then '其他出库退回' else options.Remark end remark,
                                app.project,
                                COUNT(*) OVER() as TotalRows,
                                ROW_NUMBER() OVER ({orderby}) as row_number
                            from wh_apply app
                            left join wh_pack_pallets re on app.applyId = re.applyId  and re._flag = 1
                            left join rm_options options on options.Code = app.nccOutType and options._flag = 1
                            where app._flag=1 {applysql}
                            group by app._key, app.applyId, app.AreaDesc, app._profile, app.user_nick,
                                app.customerdesc, app.power_grade, app.current_grade, app.final_grade, app.pallect_nbr,
                                app._created, app.status, app.nccStorageInCode, app.confirm_stockin_time,app.confirm_stockin_stamp,
                                app.applyType, app.materialCode, app._updated, options.Remark, app.project
                        )
                        SELECT * FROM cte WHERE row_number > (TotalRows - {endrow}) AND row_number <= (TotalRows - {startrow}) order by row_number desc
                        ";


            using (IQuery query = Query(sql, null))
            {
                var list = query.Fill<applyData>().ToList();
                // Total comes from the first returned row. A page past the end therefore reports a
                // total of 0 even when matching applications exist.
                var total = list.Count > 0 ? list[0].TotalRows : 0;
                if (list.Count > 0)
                {
                    // The application ids of this page are quoted once into an IN list. The
                    // follow-up queries reuse that list to fill product_code, final_grade and
                    // warehouse_name per application.
                    var applyIds = list.Select(x => x.applyId).ToArray();
                    var applys = "'" + string.Join("','", applyIds.Select(x => (x ?? "").Replace("'", "''"))) + "'";
                    //申请单物料
                    var productSql = @"SELECT p1.applyId,
                            STUFF((select ',' + p2.product_code from wh_pack_pallets p2 where p2.applyId = p1.applyId and p2._flag = 1 group by p2.product_code for xml path('')), 1, 1, '') AS product_code
                            FROM wh_pack_pallets p1
                            WHERE p1.applyId IN (" + applys + ") AND p1._flag = 1" + @"
                            GROUP BY p1.applyId";
                    // The product query joins the distinct product codes of each application's
                    // active pallets with commas through FOR XML PATH, and STUFF drops the leading
                    // comma. GROUP BY applyId keeps one row per id, which ToDictionary requires.
                    // An application with no active pallets gets an empty product_code.
                    using (IQuery queryProduct = Query(productSql, null))
                    {
                        var productList = queryProduct.Fill<applyData>().ToList();
                        var productDict = productList.ToDictionary(x => x.applyId, x => x.product_code);
                        foreach (var item in list)
                        {
                            item.product_code = productDict.TryGetValue(item.applyId, out string product_code) ? product_code : "";
                        }
                    }
                    // Only under MeltezaNccClient, final_grade is replaced by the comma-joined
                    // distinct grades of the application's active assemblies. warehouse_name is
                    // filled from the distinct warehouse names of its pallets. When an application
                    // has no assembly row, the header's own final_grade is kept.
                    if (MeltezaNccClient.Required)
                    {
                        //BC料号处理
                        var finalGradeSql = "select applyId,final_grade from wh_assembly_status where _flag = 1 and applyId in (" + applys + ") group by applyId,final_grade";
                        using (IQuery queryFinalGrade = Query(finalGradeSql, null))
                        {
                            var finalGradeList = queryFinalGrade.Fill<assembly_status>().ToList();
                            var finalGradeDict = finalGradeList.GroupBy(x => x.applyId).ToDictionary(g => g.Key, g => string.Join(",", g.Select(x => x.final_grade)));
                            foreach (var item in list)
                            {
                                if (finalGradeDict.TryGetValue(item.applyId, out string final_grade))
                                {
                                    item.final_grade = final_grade;
                                }
                            }
                        }

                        //入库仓库
                        var warehousesql = "SELECT * FROM wh_pack_pallets WHERE applyId IN (" + applys + ")";
                        using (IQuery queryProduct = Query(warehousesql, null))
                        {
                            var products = queryProduct.Fill<WhPackPallets>().ToList();
                            var productDict = products.GroupBy(x => x.applyId).ToDictionary(g => g.Key, g => string.Join(",", g.Select(x => x.warehouse_name).Distinct()));
                            foreach (var item in list)
                            {
                                if (productDict.TryGetValue(item.applyId, out string product_code))
                                {
                                    item.warehouse_name = product_code;
                                }
                            }
                        }

                    }
                }
                // Users are indexed by Nick and options by Code, and the first entry wins when a
                // value repeats. userName holds the header's user_nick, so department is found by
                // nickname. project is looked up among option codes to fill description.
                var departmentDict = userList.Where(x => x.Nick != null).GroupBy(x => x.Nick).ToDictionary(g => g.Key, g => g.First());
                var optionsDict = options.Where(x => x.Code != null).GroupBy(x => x.Code).ToDictionary(g => g.Key, g => g.First());
                foreach (var item in list)
                {
                    if (item.userName != null && departmentDict.TryGetValue(item.userName, out User user))
                    {
                        item.department = user.department ?? "";
                    }
                    if (item.project != null && optionsDict.TryGetValue(item.project, out One.MesGroup.Option.OptionBaseResponse optio))
                    {
                        item.description = optio.Desc;
                    }
                }




                PageItem<applyData> result = new PageItem<applyData>()
                {
                    Page = page,
                    PageSize = pagesize,
                    Total = total,
                    DataList = list
                };
                return result;
            }

        }

        //查询申请托盘列表
        public List<WhPackPallets> PackList(string type)
        {
            // The type argument is compared with applyKey. Only active pallets whose location_key
            // is null or empty are returned, which are the ones that InWarehousing has not yet
            // given a location.
            var sql = "SELECT  * FROM  [wh_pack_pallets] WHERE [applyKey] = N'" + EscapeText(type) + "' and _flag=1 and  ( location_key is  null or  location_key ='')";
            using (IQuery packList = Query(sql, null))
            {
                return packList.Fill<WhPackPallets>().ToList();
            }
        }

        //查询申请托盘列表
        public List<WhPackPallets> getPackListbyApply(string applyKey)
        {
            // Returns every active pallet of the application key, whatever its location or status.
            var sql = "SELECT  * FROM  [wh_pack_pallets] WHERE [applyKey] = N'" + EscapeText(applyKey) + "' and _flag=1 ";
            using (IQuery packList = Query(sql, null))
            {
                return packList.Fill<WhPackPallets>().ToList();
            }
        }

        public List<PlanApply> GetCheckPlanInfoList(string planname)
        {
            var result = new List<PlanApply>();
            // Loads check plans through the base Query<WhCheckPlan>(1), with the latest begin time
            // first, and filters them in memory. A non-empty planname keeps plans whose PlanName
            // contains it, case-sensitively, and a plan with a null PlanName would throw there.
            // Each remaining plan becomes a PlanApply with its key, name, times and operator.
            var plans = this.Query<WhCheckPlan>(1).OrderByDescending(a => a.PlanBeginTime).ToArray();

            if (planname.NotEmpty())
            {
                plans = plans.Where(a => a.PlanName.Contains(planname)).ToArray();
            }

            if (plans.Count() < 1)
            {
                return result;
            }

            foreach (var item in plans)
            {
                PlanApply model = new PlanApply();
                model.key = item.Key;
                model.plan_name = item.PlanName;
                model.plan_end_time = item.PlanEndTime;
                model.plan_begin_time = item.PlanBeginTime;
                model.username = item.Operator;

                result.Add(model);
            }
            return result;
        }

        //查询盘点
        public List<PlanApplyMessage> GetCheckPlanMessaageList(string plankey)
        {
            var result = new List<PlanApplyMessage>();
            // Follows the same pattern for check-plan messages, ordered by creation time. plankey
            // is a substring match on PlanKey, not an equality test, so a short key can match
            // messages of several plans.
            var plans = this.Query<WhCheckPlanMessage>(1).OrderBy(a => a.Created).ToArray();

            if (plankey.NotEmpty())
            {
                plans = plans.Where(a => a.PlanKey.Contains(plankey)).ToArray();
            }

            if (plans.Count() < 1)
            {
                return result;
            }

            foreach (var item in plans)
            {
                PlanApplyMessage model = new PlanApplyMessage();
                model.key = item.Key;

                model.stock_key = item.StockKey;
                model.stock_name = item.StockName;
                model.location_key = item.LocationKey;
                model.location_name = item.LocationName;
                model.plan_key = item.PlanKey;
                model.plan_name = item.PlanName;
                model.true_begintime = item.TrueBeginTime;
                model.true_endtime = item.TrueEndTime;

                result.Add(model);
            }
            return result;
        }

        public List<PalletInCheckPlanModel> GetPalletInPlan(string msgkey)
        {
            // Reads the check-log rows of one plan message under Chinese column aliases. The
            // checker's nickname comes from the account table in the mes_group database, matched
            // on the log's operator key.
            string sqlField = "SELECT c.plan_name AS 盘点计划单, a.pallet_nbr AS 托盘号, a.create_time AS 盘点时间,b._nick AS 盘点人 FROM [dbo].[wh_checklog] a " +
                              @"LEFT JOIN mes_group.dbo._account_user b ON b._key = a.operator
LEFT JOIN wh_checkplan_message c ON c._key = a.plan_messagekey
WHERE a.plan_messagekey = '" + EscapeText(msgkey) + "'";
            using (IQuery planList = Query(sqlField, null))
            {
                return planList.Fill<PalletInCheckPlanModel>().ToList();
            }
        }

        //查询盘点计划
        public List<WhCheckPlan> getPlanList(string planname)
        {
            // Matches plan_name exactly, unlike the substring filter of GetCheckPlanInfoList.
            var sql = "SELECT  * FROM  [wh_checkplan] WHERE plan_name = '" + EscapeText(planname) + "' and  _flag=1 ";
            using (IQuery planList = Query(sql, null))
            {
                return planList.Fill<WhCheckPlan>().ToList();
            }
        }

        //查询盘点计划
        public List<WhCheckPlan> getPlanListbyKey(string key)
        {
            var sql = "SELECT  * FROM  [wh_checkplan] WHERE _key = '" + EscapeText(key) + "' and  _flag=1 ";
            using (IQuery planList = Query(sql, null))
            {
                return planList.Fill<WhCheckPlan>().ToList();
            }
        }

        //查询盘点具体信息
        public List<WhCheckPlanMessage> getPlanMessageListbyKey(string key)
        {
            var sql = "SELECT  * FROM  [wh_checkplan_message] WHERE plan_key = '" + EscapeText(key) + "' and  _flag=1 ";
            using (IQuery planList = Query(sql, null))
            {
                return planList.Fill<WhCheckPlanMessage>().ToList();
            }
        }

        //查询盘点LIST具体信息
        public List<WhCheckPlanMessage> getPlanMessageList(string stock_key, string location_key)
        {
            // Both the stock key and the location key must match for a message row to be returned.
            var sql = "SELECT  * FROM  [wh_checkplan_message] WHERE stock_key = '" + EscapeText(stock_key) + "' and  location_key = '" + EscapeText(location_key) + "' and _flag=1 ";
            using (IQuery planList = Query(sql, null))
            {
                return planList.Fill<WhCheckPlanMessage>().ToList();
            }
        }

        //查询盘点LIST具体信息
        public List<WhCheckPlanMessage> getPlanMessageListbykeylist(string planmessagekey)
        {
            var sql = "SELECT  * FROM  [wh_checkplan_message] WHERE _key = '" + EscapeText(planmessagekey) + "' and _flag=1 ";
            using (IQuery planList = Query(sql, null))
            {
                return planList.Fill<WhCheckPlanMessage>().ToList();
            }
        }

        //查询申请
        public List<WhApply> getApplylist(string apply)
        {
            // Matches the application's _key, while getApplyData below matches the readable
            // applyId; the pallet table refers to applications by both, through applyKey and
            // applyId.
            var sql = "SELECT  * FROM  [wh_apply] WHERE _key = '" + EscapeText(apply) + "' and _flag=1 ";
            using (IQuery existList = Query(sql, null))
            {
                return existList.Fill<WhApply>().ToList();
            }
        }

        public List<WhApply> getApplyData(string applyid)
        {
            var sql = "SELECT  * FROM  [wh_apply] WHERE applyId = '" + EscapeText(applyid) + "' and _flag=1 ";
            using (IQuery existList = Query(sql, null))
            {
                return existList.Fill<WhApply>().ToList();
            }
        }

        //获取工厂
        public List<Factory> GetFactory(string profile)
        {
            // Uses the table name that the base resolves for Factory and keeps only active
            // factories of one profile.
            string sql = "select * from " + Table<One.MesGroup.Poly.Factory>() + " where _flag = 1 and _profile = '" + EscapeText(profile) + "'";
            return this.Query<One.MesGroup.Poly.Factory>(sql).ToList();
        }
        //修改托盘表成品和申请表对应申请单状态 确定入库
        public string ConfirmWarehousing(string applyid, string type)
        {
            // The status text must parse as an integer or a message is returned. The same value is
            // written to every active pallet whose applyKey equals applyid and to the application
            // whose _key equals it, so applyid here is the application key. The two updates run
            // one after the other, without InTransaction.
            if (!int.TryParse(type, out int status))
            {
                return "托盘状态回写错误，" + type;
            }
            var sql = "update  [wh_pack_pallets] set status=" + status.ToString() + " WHERE [applyKey] = N'" + EscapeText(applyid) + "' and _flag=1 ";
            var sql2 = "update  [wh_apply] set status=" + status.ToString() + " WHERE [_key] = N'" + EscapeText(applyid) + "' and _flag=1 ";
            IExecute fOrm = Execute(sql, null);
            if (!fOrm.Success)
            {
                return "托盘状态回写错误，" + fOrm.Message;
            }
            IExecute fOrm2 = Execute(sql2, null);
            if (!fOrm2.Success)
            {
                return "托盘状态回写错误，" + fOrm2.Message;
            }
            return null;
        }
        /// <summary>
        /// Writes the parsed status to the application header only; its pallets keep their status.
        /// </summary>
        public string ConfirmWarehousingOLD(string applyid, string type)
        {
            if (!int.TryParse(type, out int status))
            {
                return "托盘状态回写错误，" + type;
            }
            var sql = "update  [wh_apply] set status=" + status.ToString() + " WHERE [_key] = N'" + EscapeText(applyid) + "' and _flag=1 ";
            IExecute fOrm = Execute(sql, null);
            if (!fOrm.Success)
            {
                return "托盘状态回写错误，" + fOrm.Message;
            }
            return null;
        }

        //入库
        public string InWarehousing(InwareHouseRequest data, string name, string userKey)
        {
            // Pallet keys are escaped and joined into one IN list. The target location fields are
            // escaped once and reused in every statement. The listed pallets move to status 1 at
            // the new location. Only the application named by the first pallet's applyId moves to
            // status 1. An empty pallet list makes FirstOrDefault return null and throws, and a
            // null location throws at the RuleString test below.
            string Ids = string.Join("','", data.pack_palletList.Select(S => EscapeText(S.Key)));
            var locName = EscapeText(data.location?.Name);
            var locStockId = EscapeText(data.location?.StockId);
            var locLocationName = EscapeText(data.location?.LocationName);
            var locId = EscapeText(data.location?.Id);
            var sql = $"update  [wh_pack_pallets] set warehouse_name ='{locName}', warehouse_key= '{locStockId}', location_name='{locLocationName}', location_key='{locId}',status =1,_updated = '{Extensions.Stamp(DateTime.Now)}' WHERE _key in ('{Ids}') ";
            var sqlapply = $"update  [wh_apply] set status=1,_updated = '{Extensions.Stamp(DateTime.Now)}' WHERE [applyId] = N'{EscapeText(data.pack_palletList.FirstOrDefault().applyId)}' and _flag=1 ";
            var locationsql = string.Empty;
            // The location's RuleString is written only when the location has none and the request
            // carries one, so an existing rule is never replaced.
            if (string.IsNullOrEmpty(data.location.RuleString) && !string.IsNullOrEmpty(data.rulestring))
            {
                locationsql = "update rm_stock_location set RuleString ='" + EscapeText(data.rulestring) + "' where _key = '" + locId + "'";
            }

            // Builds one INSERT per pallet into a single batch. Each record gets a fresh key from
            // TextUtility.Key and the caller as creator. PDAInWarehousing later finds these
            // records by pack_pallet_key.
            var sb = new StringBuilder();
            foreach (var item in data.pack_palletList)
            {
                sb.Append(string.Format(@"INSERT INTO [dbo].[wh_warehousing_record]([_key], [_flag], [pack_pallet_key], [pack_pallet], [warehouse_name], [warehouse_key], [location_name], [location_key], [create_id], [create_name], [_created], [_updated]) VALUES 
                            (N'{0}', 1, N'{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', {9}, {10});", TextUtility.Key(), EscapeText(item.Key), EscapeText(item.pallet_nbr), locName, locStockId, locLocationName, locId, EscapeText(userKey), EscapeText(name), Extensions.Stamp(DateTime.Now), Extensions.Stamp(DateTime.Now)));
            }
            // The steps run in this order: the application status, then the pallets, then the
            // optional location rule, then the warehousing records. The first step that fails
            // returns its message from the transaction lambda.
            return InTransaction(() =>
            {
                var fOrm2 = Execute(sqlapply, null);
                if (!fOrm2.Success)
                {
                    return "托盘状态回写错误，" + fOrm2.Message;
                }
                IExecute fOrm = Execute(sql, null);
                if (!fOrm.Success)
                {
                    return "托盘状态回写错误，" + fOrm.Message;
                }
                if (!string.IsNullOrEmpty(locationsql))
                {
                    IExecute location = Execute(locationsql, null);
                    if (!location.Success)
                    {
                        return "托盘状态回写错误，" + location.Message;
                    }
                }
                IExecute fOrm1 = Execute(sb.ToString(), null);
                if (!fOrm1.Success)
                {
                    return "托盘状态回写错误，" + fOrm1.Message;
                }

                return null;
            });
        }

        /// <summary>
        /// PDA扫码入库
        /// </summary>
        /// <param name="packpallet">托盘号</param>
        /// <returns></returns>
        public PDFinData PDAInWarehousing(string packpallet, string name, string userKey, out string errormsg, out string palletKey)
        {
            //验证托盘表里是否是申请入库的数据
            var getkeysql = @"select  _key,pallet_nbr,warehouse_name,location_name, ord_code,customerdesc,pallet_qty,power_grade,current_grade,final_grade,status
                            from wh_pack_pallets where status = 1 and _flag = 1 and pallet_nbr = '" + EscapeText(packpallet) + "'";
            // Only a pallet already placed by InWarehousing, at status 1, qualifies. When none
            // matches, errormsg is "1" rather than null, so a test for null does not take the
            // not-found case for success.
            using (IQuery query = Query(getkeysql, null))
            {
                var result = query.Fill<PDFinData>();
                if (result.Count() == 0)
                {
                    errormsg = "1";
                    palletKey = "";
                    return null;
                }
                var key = result.FirstOrDefault()?._key;
                palletKey = key;

                // The pallet's warehousing record receives the PDA user and time, and then the
                // pallet moves to status 2 with stock_in_stamp. Both updates are judged by their
                // row counts. A pallet with no record from InWarehousing therefore fails at the
                // first update.
                var instocksql = string.Format(@"update wh_warehousing_record set _updated='{0}',pda_create_id='{1}',pda_create_name='{2}',pda_create_time='{3}'   where pack_pallet_key ='{4}'", Extensions.Stamp(DateTime.Now), EscapeText(userKey), EscapeText(name), Extensions.Stamp(DateTime.Now), key);
                var updatesql = string.Format("update  [wh_pack_pallets] set status=2,stock_in_stamp = {0}  WHERE _key='{1}' and _flag=1 ", Extensions.Stamp(DateTime.Now), key);
                var palletfind = Get<WhPackPallets>(key);

                errormsg = InTransaction(() =>
                {
                    IExecute instockfrom = Execute(instocksql, null);
                    if (instockfrom.Rows == 0)
                    {
                        return "修改入库记录表失败";
                    }
                    IExecute updatefrom = Execute(updatesql, null);
                    if (updatefrom.Rows == 0)
                    {
                        return "修改托盘表状态失败";
                    }
                    return null;
                });
                // Returns the pallet row read before the updates, so its status still shows 1.
                if (string.IsNullOrEmpty(errormsg))
                {
                    return result.FirstOrDefault();
                }
                return null;
            }
        }

        /// <summary>
        /// PDA扫码入库
        /// </summary>
        /// <param name="packpallet">托盘号</param>
        /// <returns></returns>
        public PDFinData PDAScanInWarehousing(string packpallet, string stockId, string stockName, string locationId, string locationName, string name, string userKey, out string errormsg, out string palletKey)
        {
            //验证托盘表里是否是申请入库的数据
            var getkeysql = @"select  _key,pallet_nbr,warehouse_name,location_name, ord_code,customerdesc,pallet_qty,power_grade,current_grade,final_grade,status
                            from wh_pack_pallets where status = 0 and _flag = 1 and pallet_nbr = '" + EscapeText(packpallet) + "'";
            // Takes a pallet still at status 0 and skips InWarehousing. It inserts a full
            // warehousing record with both the creator fields and the PDA fields set to the
            // scanning user. It then moves the pallet straight to status 2 at the given stock and
            // location. The same "1" convention marks a missing pallet, and the returned row shows
            // the pallet as it was before the update.
            using (IQuery query = Query(getkeysql, null))
            {
                var result = query.Fill<PDFinData>();
                if (result.Count() == 0)
                {
                    errormsg = "1";
                    palletKey = "";
                    return null;
                }
                var key = result.FirstOrDefault()?._key;
                palletKey = key;
                var instocksql = string.Format(@"INSERT INTO [dbo].[wh_warehousing_record]([_key], [_flag], [pack_pallet_key], [pack_pallet], [warehouse_name], [warehouse_key], [location_name], [location_key], [create_id], [create_name], [_created], [_updated], pda_create_id, pda_create_name, pda_create_time) VALUES 
                            (N'{0}', 1, N'{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', {9}, {10}, '{11}', '{12}', {13});", TextUtility.Key(), palletKey, EscapeText(packpallet), EscapeText(stockName), EscapeText(stockId), EscapeText(locationName), EscapeText(locationId), EscapeText(userKey), EscapeText(name), Extensions.Stamp(DateTime.Now), Extensions.Stamp(DateTime.Now), EscapeText(userKey), EscapeText(name), Extensions.Stamp(DateTime.Now));
                var updatesql = string.Format("update  [wh_pack_pallets] set status=2,stock_in_stamp = {0}, warehouse_key = '{1}',warehouse_name = '{2}',location_key = '{3}',location_name = '{4}'  WHERE _key='{5}' and _flag=1 ", Extensions.Stamp(DateTime.Now), EscapeText(stockId), EscapeText(stockName), EscapeText(locationId), EscapeText(locationName), key);

                errormsg = InTransaction(() =>
                {
                    IExecute newinstockfrom = Execute(instocksql, null);
                    if (newinstockfrom.Rows == 0)
                    {
                        return "新增入库记录表失败";
                    }
                    IExecute updatefrom = Execute(updatesql, null);
                    if (updatefrom.Rows == 0)
                    {
                        return "修改托盘表状态失败";
                    }
                    return null;
                });
                if (string.IsNullOrEmpty(errormsg))
                {
                    return result.FirstOrDefault();
                }
                return null;
            }
        }

        /// <summary>
        /// PDA扫描托盘信息
        /// </summary>
        /// <param name="packpallet">托盘</param>
        public PDFinData PDAInWarehousingInfo(string packpallet, out string errormsg)
        {
            errormsg = "";
            // Reads one active pallet at any status above -1. The combine, container and delivery
            // batch left joins add the container code and the delivery order number, and a pallet
            // without a combine is still returned without them. Only the first row is returned,
            // and errormsg stays empty on success.
            var getkeysql = @"select  a._key,a.pallet_nbr,a.warehouse_name,a.location_name, a.ord_code,a.customerdesc,a.pallet_qty,a.power_grade,a.current_grade,a.final_grade,a.status,a.workorder, a.stock_in_stamp, c.code, d.ord_no 
from wh_pack_pallets a 
LEFT JOIN wh_combine b ON a.combine_key = b._key
LEFT JOIN wh_container c ON b.container_key = c._key
LEFT JOIN wh_delivery_batch d ON c.batch_key = d._key
where  a._flag = 1 and a.status > -1  and a.pallet_nbr = '" + EscapeText(packpallet) + "'";
            using (IQuery query = Query(getkeysql, null))
            {
                var result = query.Fill<PDFinData>();
                if (result.Length == 0)
                {
                    errormsg = "获取不到托盘" + packpallet + "的信息";
                    return null;
                }
                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// 查询托盘是否存在列表
        /// </summary>
        /// <param name="packpallet">托盘列表</param>
        public List<PackPalletData> packepalletList(string packpallet, string stockrole)
        {
            // packpallet holds pallet numbers separated by line feeds, and each break becomes an
            // OR term: "P1\nP2" gives pallet_nbr = 'P1' or pallet_nbr = 'P2'. Escaping runs before
            // the replacement, so the quotes it adds stay in effect. Active pallets at any status
            // are returned along with their application's status and types.
            var sql = @"select a.pallet_nbr,a.warehouse_name,a.location_name,a._created,a.status,b.confirm_stockin_time,b.nccStorageInCode,b.status applyStatus,b.nccOutType,b.applyType
                            from  wh_pack_pallets a 
                            left join wh_apply b on a.applyKey = b._key 
                            where --(status = 2 ) and 
                            a._flag=1 and (pallet_nbr = '" + EscapeText(packpallet).Replace("\n", "' or pallet_nbr = '") + "')";

            // The text "false" turns the warehouse filter off. Any other value is read as
            // comma-separated warehouse keys for an IN list. An empty or null value gives IN (''),
            // which keeps only pallets with an empty warehouse_key.
            if (stockrole != "false")
            {
                sql += " and a.warehouse_key in ('" + EscapeText(stockrole).Replace(",", "','") + "')";
            }

            using (IQuery packList = Query(sql, null))
            {
                return packList.Fill<PackPalletData>().ToList();
            }
        }


        /// <summary>
        /// 成品退库
        /// </summary>
        /// <param name="data">入参</param>
        /// <param name="key">退库人</param>
        /// <param name="type">退库表状态</param>
        public string StockReturnOperation(StockReturnOperationRequest data, string key, string name, int type, string profile)
        {
            //查询托盘对应的车间仓
            var sql = string.Format(@"select distinct p._key pack_pallet_key,p.pallet_nbr pack_pallet,
                            case when a.workshopId = '' then s._key else r._key end as re_warehouse_key,
                            case when a.workshopId = '' then s.Name else r.Name end as re_warehouse_name,
                            p.warehouse_key,p.warehouse_name,p.location_key,p.location_name,
                            '{0}' create_id ,'{1}' create_name,'{2}' remark,{3} type
                            from wh_pack_pallets  p
                            left join wh_apply a on p.applyId = a.applyId and a._flag=1
                            left join rm_stock r on r.Area = a.workshopId and r._flag=1 and r.rm_profile='英利集团'
                            left join rm_stock s on s._key = p.warehouse_key and s._flag=1 and s.rm_profile='英利集团'
                            where p.pallet_nbr in ('{4}') and p.status=2 and p._flag=1", EscapeText(key), EscapeText(name), EscapeText(data.remark), type, EscapeText(data.packpallet).Replace(",", "','"));

            // Returned pallets go to -2 for apply types WY and CG and lose their warehouse. All
            // other types go to -1 and move to the workshop warehouse, or keep their own warehouse
            // when the request names no workshop, as the return record says. Location is cleared
            // in both cases.
            var upSql = @"update wh_pack_pallets set status =(case when a.applyType = 'WY' then -2 when a.applyType = 'CG' then -2 else -1 end),
                            warehouse_key =(case when a.applyType = 'WY' then null when a.applyType = 'CG' then null when a.workshopId = '' then p.warehouse_key else (select _key from rm_stock where Area = a.workshopId and _flag=1) end) 
                            ,warehouse_name = (case when a.applyType = 'WY' then null when a.applyType = 'CG' then null when a.workshopId = '' then p.warehouse_name else (select Name from rm_stock where Area = a.workshopId and _flag=1) end)
                            ,location_key = null,location_name = null
                            from wh_pack_pallets  p
                            left join wh_apply a on p.applyId = a.applyId and a._flag=1
                            --left join rm_stock r on r.Area = a.workshopId and r._flag=1
                            where p.pallet_nbr in ('" + EscapeText(data.packpallet).Replace(",", "','") + "') and p.status=2 and p._flag=1";
            // Builds one StockReturnRecord per status-2 pallet named in the comma-separated list,
            // with the caller, remark and type written into every row as constants. The return
            // warehouse is the pallet's own stock when workshopId equals '', and otherwise the
            // stock whose Area equals workshopId, both within a fixed rm_profile. A null
            // workshopId does not equal '' and takes the workshop branch. The records are read
            // before upSql runs, because upSql moves the pallets out of status 2.
            using (IQuery query = Query(sql, null))
            {
                var stocks = query.Fill<StockReturnRecord>();
                foreach (var item in stocks)
                {
                    Log("pallet", "成品退库", item.pack_pallet, item.pack_pallet_key, 0, nameof(StockReturnOperation), key);
                }

                // The insert and the update run without InTransaction. The insert must add at
                // least one row, so a list that names no status-2 pallet returns a message before
                // any pallet is changed.
                var fOrm = Insert(stocks.ToList());
                if (!fOrm.Success)
                {
                    return "插入退库记录失败。" + fOrm.Message;
                }
                if (fOrm.Rows < 1)
                {
                    return "未插入退库记录。";
                }

                var fOrm2 = Execute(upSql, null);
                if (!fOrm2.Success)
                {
                    return "更新托盘表数据失败。" + fOrm2.Message;
                }
                if (fOrm2.Rows < 1)
                {
                    return "未更新托盘表的数据。";
                }
                return null;
            }
        }

        public List<ReturnMesData> ReturnMesData(string code, string Profile)
        {
            // Lists pallets at status -1 whose stock has Area equal to code within the given
            // profile, together with the remark and type of their return record, with the newest
            // record first. Because the stock and record conditions sit in WHERE, both left joins
            // behave as inner joins, and a pallet with several return records appears once per
            // record.
            var sql = @"select  p._key, p.applyId,p.warehouse_name,p.pallet_nbr,r.remark,p.ord_code,p.customerdesc,p.pallet_qty,p.power_grade,p.current_grade,p.final_grade,p.status,r.type
                                from   wh_pack_pallets p 
								left join rm_stock s on s._key = p.warehouse_key and rm_profile='" + EscapeText(Profile) + @"'
                                left join wh_stock_return_record r on r.pack_pallet_key = p._key
                                where  ((Area = '" + EscapeText(code) + @"' and p.status = -1 and s._flag = 1 and r._flag=1) )  and p._flag = 1   order by r._created desc ";

            using (IQuery query = Query(sql, null))
            {
                return query.Fill<ReturnMesData>().ToList();
            }
        }

        //NCC带出操作 status:-1带出；-2移仓
        public string BringOut(string PalletList, string userid, string userName, int type)
        {
            // With type -1, the return records of the listed pallets at status -1 get the
            // receiving person. With any type, those pallets then move from -1 to -2. Both
            // statements run inside one InTransaction call.
            var sql = @"UPDATE wh_stock_return_record set receiving_person_id='" + EscapeText(userid) + @"',receiving_person_name='" + EscapeText(userName) + @"'
                            from wh_pack_pallets p
                            LEFT JOIN wh_stock_return_record r on p._key=r.pack_pallet_key
                            where p.pallet_nbr in ('" + EscapeText(PalletList).Replace(",", "','") + "') and p.status =-1 ";

            var sqlp = @"UPDATE  wh_pack_pallets  set status = -2 where pallet_nbr in ('" + EscapeText(PalletList).Replace(",", "','") + "') and status in (-1)";
            return InTransaction(() =>
            {
                // The number of comma-separated pallet numbers must equal the rows updated. A
                // repeated or unknown pallet number makes the counts differ, which returns a message
                // and rolls the update back.
                var row = PalletList.Split(',').Count();
                if (type == -1)
                {
                    IExecute fOrm = Execute(sql, null);
                    if (fOrm.Rows != row)
                    {
                        return "更新退库记录失败。" + fOrm.Message;
                    }
                }

                IExecute fOrm2 = Execute(sqlp, null);
                if (fOrm2.Rows != row)
                {
                    return "更新托盘表数据失败。" + fOrm2.Message;
                }
                return null;
            });
        }

        //查询申请ById
        public WhApply GetApplyByID(string applyID)
        {
            // Matches the readable applyId, not _key, escaping it with SourceUtility.Escape. An
            // empty id returns null without a query, and only the first match is returned.
            if (applyID.IsEmpty()) return null;
            var sql = "select * from " + Table<WhApply>() + " where _flag = 1 and applyid = '" + SourceUtility.Escape(applyID) + "'";
            return Source.Query<WhApply>(sql).FirstOrDefault();
        }

        public string SetApplyMigrated(string key, long value)
        {
            // Writes value into the migrated column of the WhApply row with this key through the
            // base SetColumn, and returns that call's result.
            return SetColumn<WhApply>("migrated", key, value);
        }

        //通过托盘号查询托盘信息
        public WhPackPallets GetPalletByCode(string pallet_nbr)
        {
            // The empty check applies to the escaped text. status above -1 excludes pallets moved
            // to -1 or -2 by returns, and only the first active match is returned.
            pallet_nbr = SourceUtility.Escape(pallet_nbr);
            if (pallet_nbr.IsEmpty()) return null;
            var sql = "select * from " + Table<WhPackPallets>() + " where _flag = 1 and status > -1 and pallet_nbr = '" + pallet_nbr + "'";
            return this.Query<WhPackPallets>(sql).FirstOrDefault();
        }

        //通过托盘查询托盘条码
        public List<assembly_status> GetAssemblyInfoByPallet(string pallet_nbr)
        {
            // Returns the active assemblies of an active pallet with status above -1. An empty
            // pallet number throws ArgumentNullException, and an unknown or excluded pallet throws
            // with a message, so callers never receive an empty list. SELECT * over the join also
            // carries the pallet's columns.
            pallet_nbr = SourceUtility.Escape(pallet_nbr);
            if (pallet_nbr.IsEmpty())
            {
                throw new ArgumentNullException(nameof(pallet_nbr), "托盘号为空");
            }
            var sql = "select * from wh_assembly_status a left join wh_pack_pallets b on a.pallet_key = b._key where a._flag = 1 and b._flag = 1 and b.status > -1 and b.pallet_nbr = '" + pallet_nbr + "'";
            using (IQuery query = Query(sql, null))
            {
                var list = query.Fill<assembly_status>();
                if (list.Length == 0)
                {
                    throw new Exception("托盘【" + pallet_nbr + "】不存在。");
                }
                return list.ToList();
            }
        }

        //通过托盘查询托盘条码
        public List<assembly_status> GetAssemblyInfoByPalletForDevan(string pallet_nbr)
        {
            // Works like GetAssemblyInfoByPallet, but the pallet must be at status 2 exactly, so
            // pallets at 0 or 1 are reported as missing.
            pallet_nbr = SourceUtility.Escape(pallet_nbr);
            if (pallet_nbr.IsEmpty())
            {
                throw new ArgumentNullException(nameof(pallet_nbr), "托盘号为空");
            }
            var sql = "select * from wh_assembly_status a left join wh_pack_pallets b on a.pallet_key = b._key where a._flag = 1 and b._flag = 1 and b.status =2 and b.pallet_nbr = '" + pallet_nbr + "'";
            using (IQuery query = Query(sql, null))
            {
                var list = query.Fill<assembly_status>();
                if (list.Length == 0)
                {
                    throw new Exception("托盘【" + pallet_nbr + "】不存在。");
                }
                return list.ToList();
            }
        }

        //中间层出库用查询所有托盘是否都是检验单生成的
        public List<string> CheckQcPallets(string[] pallets)
        {
            // Returns those of the given pallet numbers whose active application has type QC,
            // reading the first column of each row. A pallet number that appears in several pallet
            // rows can be listed more than once.
            var sql = @"SELECT p.pallet_nbr from wh_pack_pallets p
left JOIN wh_apply a on p.applyKey = a._key
where a._flag = 1 and a.applyType = 'QC'
and p.pallet_nbr in ('" + string.Join("','", pallets.Select(x => EscapeText(x))) + "')";

            using (IQuery query = Query(sql, null))
            {
                var list = new List<string>();
                if (query.Rows < 1)
                    return list;
                for (var i = 0; i < query.Rows; i++)
                {
                    list.Add(query.Text(i, 0));
                }
                return list;
            }
        }

        //查询所有的托盘是对应的单号
        public List<string> QueryApplyNoByPallets(string[] pallets)
        {
            // Collects the distinct application keys of active status-2 pallets among the given
            // numbers. An empty array produces IN (''). This query is not placed in a using block
            // like the others.
            var sql = @"select distinct applyKey from  wh_pack_pallets 
 where _flag=1  and pallet_nbr in ('" + string.Join("','", pallets.Select(x => EscapeText(x))) + "') and status = 2";
            IQuery query = Query(sql, null);
            var list = new List<string>();
            if (query.Rows < 1)
                return list;
            for (var i = 0; i < query.Rows; i++)
            {
                list.Add(query.Text(i, 0));
            }
            return list;
        }

        //查询托盘列表
        public List<WhPackPallets> QueryPallets(string[] pallets)
        {
            // Returns full rows for active pallets at status 2 among the given numbers, which is
            // the same set QueryApplyNoByPallets reads keys from.
            var sql = @"select * from wh_pack_pallets where _flag = 1 and pallet_nbr in ('" + string.Join("','", pallets.Select(x => EscapeText(x))) + "') and status = 2";
            return this.Query<WhPackPallets>(sql).ToList();
        }


        //查询成品退库条码
        public List<StockReturnDetailModel> ListStockReturnPallets(string code)
        {
            // An empty code lists every back-log row that has a BackTime. NccReturnNO comes from
            // any back-log row of the same code with a non-empty number, so all pallets of a
            // return show it. If one code carries several different numbers, each pallet row
            // repeats once per number. The indexes read below follow the SELECT order, so any
            // change to the SELECT needs matching index changes.
            var where = string.Empty;
            if (code.NotEmpty() && code.NotNull())
            {
                where += " and bl.code='" + EscapeText(code) + "'";
            }
            var sql = @"SELECT bl.palletno,p.power_grade,p.current_grade,p.final_grade,p.pallet_qty
,bl.stock_name,bl.location_name,bl.BackTime,bl.ReturnType,bl.Remark,a.NccReturnNO
from wh_back_log bl
left join wh_pack_pallets p on p._key = bl.pallet_key and p._flag = 1
LEFT join (SELECT DISTINCT code,NccReturnNO from wh_back_log where ISNULL(NccReturnNO, '')<>'') a
on bl.code = a.code
WHERE bl.BackTime is not NULL " + where + @"
order by bl.BackTime desc";
            using (IQuery query = Query(sql, null))
            {
                var list = new List<StockReturnDetailModel>();
                if (query.Rows < 1)
                    return list;
                for (var i = 0; i < query.Rows; i++)
                {
                    list.Add(new StockReturnDetailModel
                    {
                        PalletNo = query.Text(i, 0),
                        PowerGrade = query.Text(i, 1),
                        CurrentGrade = query.Text(i, 2),
                        FinalGrade = query.Text(i, 3),
                        PalletQty = query.Int32(i, 4),
                        StockName = query.Text(i, 5),
                        LocationName = query.Text(i, 6),
                        BackTime = query.Text(i, 7),
                        ReturnType = query.Text(i, 8),
                        Remark = query.Text(i, 9),
                        NccReturnNo = query.Text(i, 10)
                    });
                }
                return list;
            }
        }

        //查询成品退库列表
        public List<StockReturnModel> ListStockReturn(string code)
        {
            // Each code is taken at its latest _updated among active back-log rows. c supplies the
            // log rows of that latest update, and b counts serials per power grade, final grade
            // and material code. A code therefore yields one row per pairing of its grade groups
            // with those log rows. LocationName joins the distinct locations of the code within
            // the same stock. An empty code lists all codes, newest first.
            var where = string.Empty;
            if (code.NotEmpty() && code.NotNull())
            {
                where += " where a.code='" + EscapeText(code) + "'";
            }
            var sql = @"select a.code,a._updated,c.BackTime,c.ReturnType,c.NccReturnNO,convert(varchar(max), c.remark) Remark,b.PowerGrade,b.FinalGrade,b.MaterialCode,b.SerialNumber,c.stock_name StockName
			,STUFF((SELECT ','+location_name FROM (select distinct code,stock_name,location_name from wh_back_log where _flag = 1) t WHERE code=a.code and stock_name = c.stock_name  FOR XML PATH('')), 1, 1, '') LocationName
			from (select distinct code,max(_updated) _updated from wh_back_log where _flag = 1 group by code) a
			left join (select a.code,b.power_grade PowerGrade,b.final_grade FinalGrade,b.materialCode MaterialCode,COUNT(b.serial_nbr) SerialNumber from wh_back_log a
				left join wh_assembly_status b on a.pallet_key = b.pallet_key
				group by a.code,b.power_grade,b.final_grade,b.materialCode) b on a.code = b.code
			--left join wh_back_log c on a.code = c.code and a._updated = c._updated
            left join (select distinct code,_updated,BackTime,ReturnType,stock_name,NccReturnNO,convert(varchar(max), remark) remark from wh_back_log where _flag = 1) c on a.code = c.code and a._updated = c._updated
            " + where + @"
			order by a._updated desc";
            using (IQuery query = Query(sql, null))
            {
                return query.Fill<StockReturnModel>().ToList();
            }
        }

        //查询送货通知单详情误用
        public RmNoticeOfArrivalDetail GetNoticeArrivalOfDetailByWhApply(string key)
        {
            // Returns the first active notice-of-arrival detail with this key.
            var sql = "select * from rm_notice_of_arrival_detail where _flag = 1 and _key = '" + EscapeText(key) + "'";
            return this.Query<RmNoticeOfArrivalDetail>(sql).FirstOrDefault();
        }

        //查询送货通知单
        public RMNoticeOfArrival GetNoticeArrivalByDetail(string document_key)
        {
            // Returns the notice-of-arrival header by key, with no _flag condition, so inactive
            // rows can be returned too.
            var sql = "select * from rm_notice_of_arrival where _key = '" + EscapeText(document_key) + "'";
            return this.Query<RMNoticeOfArrival>(sql).FirstOrDefault();
        }
    }
}
