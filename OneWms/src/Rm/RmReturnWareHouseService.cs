/*
 * Supports returning defective raw-material batches to the warehouse through three paths: a paged
 * batch list enriched with supplier names and entry time, the return action, and a per-sub-batch
 * inspection table. The return action loads the main batch and builds a process log and a return
 * log from it. It then sets the batch status and inserts both logs in one transaction, reporting
 * an empty string on success or the first error text. GetSubBatchCheck builds a base table of
 * sub-batches with CheckTable and a rule table with CheckRules, then left-joins them on the
 * sub-batch number through Join.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;

namespace One.Wms.Rm
{
    /// <summary>
    /// 原仓不良退库
    /// </summary>
    public class RmReturnWareHouseService : ServiceBase
    {
        /// <summary>
        /// 退库批次
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public PageItem<RReturnWareHouseModel> GetReturnWareHouse(string profile, string whName, string location, string code, string po, int page ,int size)
        {
            using (RmReturnWareHouseAccessor accessor = new RmReturnWareHouseAccessor(profile, this.Lang))
            {
                //获取供应商
                var suppliers = this.GetSuppliersList().ToDictionary(a => a.Id);
                PageItem<RReturnWareHouseModel> dataList = accessor.GetReturnWareHousePage(whName, location, code, po, page ,size);
                //查询仓库收货确认进仓时间
                RStockInLog[] stkinlog= accessor.Query<RStockInLog>(1);

                dataList.DataList.ForEach(e =>
                {
                    // A supplier that is not found gives an empty name rather than failing the
                    // page.
                    e.SuppliersName = suppliers.TryGetValue(e.SupplierId, out var s) ? s.Name : "";
                    e.AgentSupplierName = suppliers.TryGetValue(e.AgentSupplierId, out var s1) ? s1.Name : "";
                    // When several logs share the batch Id only the first is used; with none,
                    // EnterTime keeps whatever the accessor set.
                    var inLog = stkinlog.FindAll(x => x.BatchId == e.Id).FirstOrDefault();
                    if (inLog.NotNull() && inLog.bill_date.NotNull())
                    {
                        e.EnterTime = inLog.bill_date;
                    }
                });
                
                return dataList;
            }
        }
        /// <summary>
        ///不良退库
        /// </summary>
        public string UpdateReturnWareHouse(string profile, string id, string reason,string billDate,string userKey)
        {
            RMaterialProcessLog rmp = new RMaterialProcessLog();
            // The return log records the id passed in as its batch number.
            RItBackLog rblm = new RItBackLog() {
                BatchNo = id,
                CreateTime = DateTime.Now.Lucid(),
                CreateUser = userKey,
            };
            RMaterialBatch model = new RMaterialBatch();
            // The batch is read through its own accessor, which is disposed before the write
            // transaction opens a second one.
            using (RmMaterialBatchAccessor batchAccessor = new RmMaterialBatchAccessor(profile, this.Lang))
            {
                model = batchAccessor.GetById(id);
            }
            if (model == null)
            {
                return "主批信息不存在";
            }
            else
            {
                // Fields are copied from the stored batch, so the log describes the batch as it
                // was loaded before the status change below.
                rmp.Number = model.Number;
                rmp.Num = model.FormerReceiveNum;
                rmp.NumAll = 0;
                rmp.MaterialTypeId = model.MaterialTypeId;
                rmp.SupplierId = model.SupplierId;
                rmp.StockId = model.StockId;
                rmp.LocationId = model.LocationId;
                rmp.AllocationNo = model.AllocationNo;
                rmp.OriginalBatchNo = model.OriginalBatchNo;
                rmp.Status = 4;
                rmp.CreateUserId = userKey;
                rmp.CreateTime = DateTime.Now.Lucid();
                rmp.Reason = reason;
                // Convert.ToDateTime throws on a billDate it cannot parse, and nothing here
                // catches it, so the exception reaches the caller before any write happens.
                rmp.BillDate = Convert.ToDateTime(billDate).Lucid(true, true, true, false);
            }
            using (RmMaterialBatchAccessor accessor = new RmMaterialBatchAccessor(profile, this.Lang))
            {
                // Steps run in order: batch status update, process log insert, return log insert;
                // each reports error text, and the first non-empty one is returned immediately,
                // skipping the rest. An empty string means all three succeeded.
                return accessor.InTransaction(() =>
                {
                    var str2 = accessor.updateStatus(id, "7");
                    if (!string.IsNullOrEmpty(str2))
                    {
                        return str2;
                    }
                    var s1 = accessor.InsertRMaterialProcessLog(rmp);
                    if (!string.IsNullOrEmpty(s1))
                    {
                        return s1;
                    }

                    var s2 = accessor.InsertRItBackLog(rblm);
                    if (!string.IsNullOrEmpty(s2))
                    {
                        return s2;
                    }

                    return "";
                });
            }
        }

        /// <summary>
        /// 退库批次子批
        /// </summary>
        /// <param name="id"></param>  
        /// 
        /// <returns></returns>
        public PageItem<ReturnHouse>  GetSubBatchNum(string profile,string id)
        {
            using(RmMaterialSubBatchAccessor accessor = new RmMaterialSubBatchAccessor(profile, Lang))
            {
                return accessor.GetSubBatchNum(id); 
            }
        }

        /// <summary>
        /// 查询子批次是否合格
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable GetSubBatchCheck(string profile, string id)
        {
            using (RmMaterialSubBatchAccessor accessor = new RmMaterialSubBatchAccessor(profile, Lang))
            {
                // The sub-batch list decides the rows of the result; check results only add rule
                // columns.
                List<RMaterialSubBatchList> list1 = accessor.GetMaterialSubBatch(id);
                List<SubBatchCheckList> list3 = accessor.GetMaterialSubBatchCheck(id);
                System.Data.DataTable dtBaseInfo = new System.Data.DataTable();
                System.Data.DataTable dtStockInfo = new System.Data.DataTable();
                System.Data.DataTable dt = new System.Data.DataTable();
                // With no sub-batches the result is an empty table with no columns; with
                // sub-batches but no check results it is the base table alone.
                if (list1.Count > 0)
                {
                    dtBaseInfo = this.CheckTable(list1);
                    if (list3.Count > 0)
                    {
                        dtStockInfo = this.CheckRules(list3);
                        // Join needs at least one row in the rule table, which holds here because
                        // list3 is non-empty and CheckRules then adds at least one row.
                        dt = Join(dtBaseInfo, dtStockInfo, new DataColumn[] { dtBaseInfo.Columns["子批号"] }, new DataColumn[] { dtStockInfo.Columns["子批号"] });
                        // The joined columns are sequence, sub-batch number, result, the rule
                        // table's sub-batch number renamed with _Second, then one per rule, so
                        // index 3 is that duplicate; for example [序号, 子批号, 检验结果, 子批号_Second, R1,
                        // R2] becomes [序号, 子批号, 检验结果, R1, R2], and moving 检验结果 last gives [序号,
                        // 子批号, R1, R2, 检验结果].
                        dt.Columns.RemoveAt(3);
                        dt.Columns["检验结果"].SetOrdinal(dt.Columns.Count - 1);
                    }
                    else
                    {

                        dt = dtBaseInfo;
                    }
                }

                return dt;
            }
        }

        /// <summary>
        /// 创建子批次Table
        /// </summary>
        /// <param name="list1"></param>
        /// <returns></returns>
        public System.Data.DataTable CheckTable(List<RMaterialSubBatchList> list1)
        {
            System.Data.DataTable dtBaseInfo = new System.Data.DataTable();
            System.Data.DataRow dr;
            // Column order matters: GetSubBatchCheck drops index 3 of the joined table assuming
            // these three come first, and Join matches on the 子批号 name.
            dtBaseInfo.Columns.Add("序号");
            dtBaseInfo.Columns.Add("子批号");
            dtBaseInfo.Columns.Add("检验结果");

            for (int i = 0; i < list1.Count; i++)
            {
                dr = dtBaseInfo.NewRow();
                // Sequence numbers start at 1 and follow list order.
                dr[0] = (i + 1);
                dr[1] = list1[i].SubNumber;
                // IsValid is compared as text, so only exactly True or False map to the pass and
                // fail labels; anything else, including other casing, leaves the cell empty.
                if (list1[i].IsValid == "True")
                {
                    dr[2] = "合格";
                }
                else if (list1[i].IsValid == "False")
                {
                    dr[2] = "不合格";
                }
                else
                {
                    dr[2] = "";
                }

                dtBaseInfo.Rows.Add(dr);
            }

            return dtBaseInfo;
        }

        /// <summary>
        /// 按关联列左连接两个Table
        /// </summary>
        /// <param name="dt1"></param>
        /// <param name="dt2"></param>
        /// <param name="FJC">第一个Table的关联列</param>
        /// <param name="SJC">第二个Table的关联列</param>
        /// <returns></returns>
        public static System.Data.DataTable Join(System.Data.DataTable dt1, System.Data.DataTable dt2, DataColumn[] FJC, DataColumn[] SJC)
        {
            // Left join: every dt1 row appears at least once, once for each matching dt2 row, or
            // once with its dt2 part filled from an array of nulls when nothing matches.
            System.Data.DataTable result = new System.Data.DataTable("Join");
            using (DataSet ds = new DataSet())
            {
                // Copies are added because a DataTable can belong to only one DataSet; this also
                // leaves the caller's tables untouched.
                ds.Tables.AddRange(new System.Data.DataTable[] { dt1.Copy(), dt2.Copy() });

                DataColumn[] parentColumns = new DataColumn[FJC.Length];
                for (int i = 0; i < parentColumns.Length; i++)
                {
                    // Columns are looked up by name in the copies, because the relation must use
                    // columns of tables inside this DataSet.
                    parentColumns[i] = ds.Tables[0].Columns[FJC[i].ColumnName];
                }
                DataColumn[] childColumns = new DataColumn[SJC.Length];
                for (int i = 0; i < childColumns.Length; i++)
                {
                    childColumns[i] = ds.Tables[1].Columns[SJC[i].ColumnName];
                }

                // createConstraints is false, so no unique constraint is placed on dt1's key, and
                // duplicate key values are allowed on either side.
                DataRelation relation = new DataRelation(string.Empty, parentColumns, childColumns, false);
                ds.Relations.Add(relation);

                for (int i = 0; i < dt1.Columns.Count; i++)
                {
                    result.Columns.Add(dt1.Columns[i].ColumnName, dt1.Columns[i].DataType);
                }
                for (int i = 0; i < dt2.Columns.Count; i++)
                {
                    // A dt2 column whose name already exists gets the _Second suffix, keeping the
                    // result's column count equal to dt1's plus dt2's so the concatenated value
                    // arrays line up.
                    if (!result.Columns.Contains(dt2.Columns[i].ColumnName))
                    {
                        result.Columns.Add(dt2.Columns[i].ColumnName, dt2.Columns[i].DataType);
                    }
                    else
                    {
                        result.Columns.Add(dt2.Columns[i].ColumnName + "_Second", dt2.Columns[i].DataType);
                    }
                }

                // BeginLoadData suspends notifications, index maintenance and constraints until
                // EndLoadData.
                result.BeginLoadData();
                // Rows[0] requires dt2 to have at least one row; an empty second table throws
                // here.
                int secondLength = ds.Tables[1].Rows[0].ItemArray.Length;
                foreach (DataRow firstRow in ds.Tables[0].Rows)
                {
                    DataRow[] childRows = firstRow.GetChildRows(relation);
                    if (childRows != null && childRows.Length != 0)
                    {
                        object[] firstValues = firstRow.ItemArray;
                        foreach (DataRow childRow in childRows)
                        {
                            object[] secondValues = childRow.ItemArray;
                            object[] joinValues = new object[firstValues.Length + secondValues.Length];
                            Array.Copy(firstValues, 0, joinValues, 0, firstValues.Length);
                            Array.Copy(secondValues, 0, joinValues, firstValues.Length, secondValues.Length);
                            // LoadDataRow with true accepts changes, so the loaded rows are left
                            // in the Unchanged state.
                            result.LoadDataRow(joinValues, true);
                        }
                    }
                    else
                    {
                        object[] firstValues = firstRow.ItemArray;
                        object[] emptyValues = new object[secondLength];
                        object[] joinValues = new object[firstValues.Length + secondLength];
                        Array.Copy(firstValues, 0, joinValues, 0, firstValues.Length);
                        Array.Copy(emptyValues, 0, joinValues, firstValues.Length, secondLength);
                        result.LoadDataRow(joinValues, true);
                    }
                }
                result.EndLoadData();
            }
            return result;
        }

        /// <summary>
        /// 创建检验结果Table
        /// </summary>
        /// <param name="list3"></param>
        /// <returns></returns>
        public System.Data.DataTable CheckRules(List<SubBatchCheckList> list3)
        {
            // list3 must be grouped by sub-batch number, and every group must list the same rules
            // in the same order as the first group.
            System.Data.DataTable dtStockInfo = new System.Data.DataTable();
            string sNumber = "";
            string sNumberNew = string.Empty;

            dtStockInfo.Columns.Add("子批号");
            // Rule columns come only from the first group, because the loop stops at the first
            // change of sub-batch number; a rule name repeated inside that group makes Columns.Add
            // throw.
            for (int i = 0; i < list3.Count; i++)
            {
                sNumberNew = list3[i].SubNumber;
                if (sNumber != sNumberNew && sNumber != "")
                {
                    break;
                }
                dtStockInfo.Columns.Add(list3[i].RuleName);
                sNumber = sNumberNew;
            }

            System.Data.DataRow dr = null;
            string sSubNumber = string.Empty;
            int j = 0;
            // Builds one row per group: a new sub-batch number saves the previous row and starts
            // another with the first rule value in column 1, and later values of the same group
            // fill columns 2, 3 and so on. For example A/R1=x, A/R2=y, B/R1=z, B/R2=w gives the
            // rows A,x,y and B,z,w.
            for (int i = 0; i < list3.Count; i++)
            {
                string sub = list3[i].SubNumber;
                if (sub != sSubNumber)
                {
                    j = 0;
                    if (i == 0)
                    {
                        dr = dtStockInfo.NewRow();
                        dr[0] = list3[i].SubNumber;
                        dr[1] = list3[i].RuleValue;
                    }
                    else
                    {
                        dtStockInfo.Rows.Add(dr);
                        dr = dtStockInfo.NewRow();
                        dr[0] = list3[i].SubNumber;
                        dr[1] = list3[i].RuleValue;
                    }
                    // The final element closes the current row, since no later change of sub-batch
                    // number will add it.
                    if (i == (list3.Count - 1))
                    {
                        dtStockInfo.Rows.Add(dr);
                    }
                }
                else
                {
                    j++;
                    // A group with more rules than the first goes past the last column and throws;
                    // a group with fewer rules leaves its trailing cells empty.
                    dr[j + 1] = list3[i].RuleValue;
                    if (i == (list3.Count - 1))
                    {
                        dtStockInfo.Rows.Add(dr);
                    }
                }
                sSubNumber = sub;
            }

            return dtStockInfo;
        }
    }
}
