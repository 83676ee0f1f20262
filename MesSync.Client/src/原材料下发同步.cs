/*
 * Carries queued parent-batch ("AddBatch") and sub-batch ("AddSubBatch") task records from Api.Rm
 * into MES tables. Each record's JSON content becomes a batch model, and Adjust may convert its
 * quantity first. Parent batches insert into or increment batches_OriginBatches without a
 * transaction. Sub-batches write pack_material_lot plus the parent row inside a MesDB transaction,
 * then CELL sub-batches get their lot attributes copied by AdBatchAttr after the commit. Every
 * task is marked begun, then finished or failed with the handler's message. All SQL is built by
 * concatenation, with SqlText doubling single quotes.
 */
using Apewer;
using One.MesGroup;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Apewer.CollectionUtility;

namespace One.MesSync
{
    [Cron(60)]
    public class 原材料下发同步 : Base
    {
        public 原材料下发同步()
        {
            // Connect from Base receives SyncMaterial as the work to run; the class keeps no
            // fields, so each pass starts from the task lists alone.
            Connect(() =>
            {
                SyncMaterial();
            });
        }

        /// <summary>
        /// 转义 SQL 字符串中的单引号。
        /// </summary>
        static string SqlText(object value) => value?.ToString().Replace("'", "''");

        /// <summary>
        /// All parent-batch tasks run before any sub-batch task, so a sub-batch whose parent task
        /// succeeded in the same pass finds the parent row already written.
        /// </summary>
        void SyncMaterial()
        {
            var batchTasks = Api.Rm.TaskRecordList("AddBatch");
            var subBatchTasks = Api.Rm.TaskRecordList("AddSubBatch");
            #region 母批
            foreach (var batch in batchTasks)
            {
                try
                {
                    Api.Rm.TaskBegin(batch.Key);
                    // Handlers return null on success and an error message otherwise; that message
                    // becomes the fail reason given to TaskFail.
                    string error = HandleBatch(batch);
                    if (error.IsEmpty()) Api.Rm.TaskFinish(batch.Key);
                    else Api.Rm.TaskFail(batch.Key, error);
                }
                catch (Exception exception)
                {
                    // Exceptions such as bad JSON or a null model are caught per task, so one
                    // broken record fails alone and the loop continues.
                    Api.Rm.TaskFail(batch.Key, exception.Message);
                }
            }
            #endregion
            #region 子批
            foreach (var subBatch in subBatchTasks)
            {
                try
                {
                    Api.Rm.TaskBegin(subBatch.Key);
                    // Same begin, handle, finish-or-fail sequence as the parent loop, using
                    // HandleSubBatch.
                    string error = HandleSubBatch(subBatch);
                    if (error.IsEmpty()) Api.Rm.TaskFinish(subBatch.Key);
                    else Api.Rm.TaskFail(subBatch.Key, error);
                }
                catch (Exception exception)
                {
                    Api.Rm.TaskFail(subBatch.Key, exception.Message);
                }
            }
            #endregion
        }

        /// <summary>
        /// 转换玻璃的数量。
        /// </summary>
        void Adjust(Wms.MESBatchAddModel model)
        {
            if (null == model)
            {
                return;
            }
            Apewer.Logger.Write(this, "Adjust", "Begin", MeltezaNccClient.Required, MeltezaNccClient.AdjustNumberOfGlass2);
            // Conversion happens only when both MeltezaNccClient flags are set; otherwise
            // model.Number stays as issued.
            if (MeltezaNccClient.Required && MeltezaNccClient.AdjustNumberOfGlass2)
            {
                IEnumerable<Wms.RMaterial> list = Api.Rm.ListGlassMaterial();
                list = FindAll(list, x => x.Code.NotEmpty());
                // Only materials with main unit MKT and cast unit PC qualify, matching the log
                // text that reports a change from mkt to pc.
                list = FindAll(list, x => x.cunitid == "MKT" && x.castunitid == "PC");
                // When no material code matches, First returns the given default and the else
                // branch only logs the missing code, leaving Number unchanged.
                var data = FindAll(list, x => x.Code == model.MaterialCode).First(default(Wms.RMaterial));
                if (data)
                {
                    // vchangerate is evaluated by Compute; a zero rate skips the division, so
                    // Number is never divided by zero.
                    var rate = data.vchangerate.Compute();
                    Logger.Write(this, "Adjust", "materiaoCode = " + data.Code, "vchangerate = " + data.vchangerate, $"rate = {rate}");
                    if (rate.NotZero())
                    {
                        var number1 = model.Number;
                        // Math.Round without a mode rounds halves to even: 120 MKT at rate 2.5
                        // gives 48 PC, while 25 at rate 2 gives 12.5, which becomes 12.
                        var number2 = Math.Round(number1 / rate);
                        model.Number = number2;
                        Apewer.Logger.Write(this, "已转换玻璃数量。", data.Code, $"from {number1} mkt", $"to {number2} pc");
                    }
                }
                else
                {
                    Logger.Write(this, "Adjust", "物料号" + model.MaterialCode + "不存在。");
                }
            }
        }

        /// <summary>
        /// Copies a material's configured attributes onto the sub-batch lot in
        /// config_mat_cell_attr, overwriting those the lot has and inserting those it lacks, with a
        /// log row for each write. The first failed statement is logged and ends the method,
        /// leaving later attributes untouched; nothing is returned, so HandleSubBatch can't tell.
        /// </summary>
        void AdBatchAttr(Wms.MESBatchAddModel model)
        {
            if (null == model)
            {
                return;
            }
            Apewer.Logger.Write(this, "AdBatchAttr", "Begin", MeltezaNccClient.Required, model);

            // Only configured attributes with a non-empty value count as the source; no rows means
            // nothing to copy and the method does nothing.
            var sql = "SELECT * FROM [mes_main].[dbo].[config_mat_attr] WHERE [part_nbr] = '" + SqlText(model.MaterialCode) + "' and part_type = '" + SqlText(model.MaterialTypeCode) + "' and (attr_value != '' and attr_value is not null)";
            var batch_Attr = MesDB.Query<Wms.MatAttr>(sql).ToList();

            if (batch_Attr.Count != 0)
            {
                // Joining escaped codes with ',' inside the outer quotes forms an IN list, e.g.
                // codes A and B give ('A','B').
                var lotAttr = string.Join("','", batch_Attr.Select(x => SqlText(x.attr_code)));
                var sqlLot = "SELECT * FROM [mes_main].[dbo].[config_mat_cell_attr] WHERE [lot_nbr] = '" + SqlText(model.SubBatchNumber) + "' and part_nbr = '" + SqlText(model.MaterialCode) + "' and attr_code in ('" + lotAttr + "')";
                var lot_Attr = MesDB.Query<Wms.MatCellAttr>(sqlLot).ToList();
                // The lot already holds some of these attributes: update those, then add the
                // configured ones it lacks.
                if (lot_Attr.Count != 0)
                {
                    var notIn = string.Join("','", lot_Attr.Select(x => SqlText(x.attr_code)));
                    // This query has no non-empty attr_value filter, so configured attributes with
                    // empty values can also be inserted below.
                    var sqlNot = "SELECT * FROM [mes_main].[dbo].[config_mat_attr] WHERE  part_nbr = '" + SqlText(model.MaterialCode) + "' and attr_code not in ('" + notIn + "') and part_type = '" + SqlText(model.MaterialTypeCode) + "'";
                    var notList = MesDB.Query<Wms.MatCellAttr>(sqlNot).ToList();
                    foreach (var attr in lot_Attr)
                    {
                        // lot_Attr was limited to codes present in batch_Attr, so Find supplies
                        // the configured value to write for each lot attribute.
                        var objAttr = batch_Attr.Find(x => x.attr_code == attr.attr_code);
                        var updateSql = "update mes_main.dbo.config_mat_cell_attr set attr_value = '" + SqlText(objAttr.attr_value) + "',attr_valuecode = '" + SqlText(objAttr.attr_valuecode) + "' where attr_code = '" + SqlText(attr.attr_code) + "' and lot_nbr = '" + SqlText(model.SubBatchNumber) + "'and part_nbr = '" + SqlText(objAttr.part_nbr) + "'";
                        var updateResult = MesDB.Execute(updateSql);
                        // A failed update stops here, before its log row and before any missing
                        // attributes are inserted.
                        if (!updateResult.Success)
                        {
                            Apewer.Logger.Write(this, "子批" + model.SubBatchNumber + "更新电池片" + attr.attr_code + "属性失败", updateResult);
                            return;
                        }

                        // The log row stores the configured value as both old and new value, with
                        // userid mesadmin and the current local time formatted by Lucid.
                        var insertLoyg = @"insert into mes_main.dbo.config_mat_cell_attr_log (part_nbr,lot_nbr,attr_code,attr_value,attr_valuecode,attr_value_new,attr_valuecode_new,userid,inserttime) 
                               values ('" + SqlText(model.MaterialCode) + "','" + SqlText(model.SubBatchNumber) + "','" + SqlText(attr.attr_code) + "','" + SqlText(objAttr.attr_value) + "','" + SqlText(objAttr.attr_valuecode) + "','" + SqlText(objAttr.attr_value) + "','" + SqlText(objAttr.attr_valuecode) + "','mesadmin','" + DateTime.Now.Lucid(true, true, true, false) + "')";
                        var result2 = MesDB.Execute(insertLoyg);
                        // Inserts count as failed when fewer than one row is affected.
                        if (result2.Rows < 1)
                        {
                            Apewer.Logger.Write(this, "子批" + model.SubBatchNumber + "插入电池片" + attr.attr_code + "属性日志失败", result2);
                            return;
                        }
                    }

                    if (notList.Count != 0)
                    {
                        foreach (var noAttr in notList)
                        {
                            // Each missing attribute is inserted for this lot with its configured
                            // value, then logged the same way.
                            var insertSql2 = @"insert into mes_main.dbo.config_mat_cell_attr (lot_nbr,part_nbr,attr_code,attr_value,attr_valuecode) 
                               values ('" + SqlText(model.SubBatchNumber) + "','" + SqlText(model.MaterialCode) + "','" + SqlText(noAttr.attr_code) + "','" + SqlText(noAttr.attr_value) + "','" + SqlText(noAttr.attr_valuecode) + "')";
                            var result1 = MesDB.Execute(insertSql2);
                            if (result1.Rows < 1)
                            {
                                Apewer.Logger.Write(this, "子批" + model.SubBatchNumber + "插入电池片" + noAttr.attr_code + "属性失败", result1);
                                return;
                            }
                            var insertLogSql = @"insert into mes_main.dbo.config_mat_cell_attr_log (part_nbr,lot_nbr,attr_code,attr_value,attr_valuecode,attr_value_new,attr_valuecode_new,userid,inserttime) 
                               values ('" + SqlText(model.MaterialCode) + "','" + SqlText(model.SubBatchNumber) + "','" + SqlText(noAttr.attr_code) + "','" + SqlText(noAttr.attr_value) + "','" + SqlText(noAttr.attr_valuecode) + "','" + SqlText(noAttr.attr_value) + "','" + SqlText(noAttr.attr_valuecode) + "','mesadmin','" + DateTime.Now.Lucid(true, true, true, false) + "')";
                            var result2 = MesDB.Execute(insertLogSql);
                            if (result2.Rows < 1)
                            {
                                Apewer.Logger.Write(this, "子批" + model.SubBatchNumber + "插入电池片" + noAttr.attr_code + "属性日志失败", result2);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // The lot has none of the attributes yet, so every configured one is inserted
                    // and logged.
                    foreach (var attr in batch_Attr)
                    {
                        var insertSql = @"insert into mes_main.dbo.config_mat_cell_attr (lot_nbr,part_nbr,attr_code,attr_value,attr_valuecode) 
                               values ('" + SqlText(model.SubBatchNumber) + "','" + SqlText(model.MaterialCode) + "','" + SqlText(attr.attr_code) + "','" + SqlText(attr.attr_value) + "','" + SqlText(attr.attr_valuecode) + "')";
                        var result1 = MesDB.Execute(insertSql);
                        if (result1.Rows < 1)
                        {
                            Apewer.Logger.Write(this, "子批" + model.SubBatchNumber + "插入电池片属性失败", result1);
                            return;
                        }

                        var insertLogSql = @"insert into mes_main.dbo.config_mat_cell_attr_log (part_nbr,lot_nbr,attr_code,attr_value,attr_valuecode,attr_value_new,attr_valuecode_new,userid,inserttime) 
                               values ('" + SqlText(model.MaterialCode) + "','" + SqlText(model.SubBatchNumber) + "','" + SqlText(attr.attr_code) + "','" + SqlText(attr.attr_value) + "','" + SqlText(attr.attr_valuecode) + "','" + SqlText(attr.attr_value) + "','" + SqlText(attr.attr_valuecode) + "','mesadmin','" + DateTime.Now.Lucid(true, true, true, false) + "')";
                        var result2 = MesDB.Execute(insertLogSql);
                        if (result2.Rows < 1)
                        {
                            Apewer.Logger.Write(this, "子批" + model.SubBatchNumber + "插入电池片属性日志失败", result2);
                            return;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Handles one parent-batch task: the quantity, after Adjust, is either added to the
        /// batches_OriginBatches row with the same batch number and work order or written as a new
        /// row. Returns null on success or an error message; no transaction is used.
        /// </summary>
        string HandleBatch(Wms.RmTaskRecord batch)
        {
            // If deserialization yields null, Adjust returns quietly and model.BatchNumber then
            // throws, which SyncMaterial records as a task failure.
            var model = Json.DeserializeObject<Wms.MESBatchAddModel>(batch.Content);
            Adjust(model);
            #region 插入批号
            var orgsql = "select * from mes_main.dbo.batches_OriginBatches where orig_batch_nbr = '" + SqlText(model.BatchNumber) + "' and workorder= '" + SqlText(model.WorkOrder) + "' ";
            if (MesDB.Query(orgsql).Rows > 0)
            {
                // Issued and surplus quantities both grow by Number, e.g. 100 and 40 with Number
                // 20 become 120 and 60; remark is replaced by the date and this amount, not
                // appended.
                var updateSql = string.Format("update mes_main.dbo.batches_OriginBatches set originIssue_qty += {0},surplus_qty +={1},second_supplier_code = '{2}',remark = '{3}' where orig_batch_nbr = '{4}' and workorder= '{5}'", model.Number, model.Number, SqlText(model.SecondSupplierCode), DateTime.Now.Lucid(true, true, false, false) + "(" + model.Number + ")", SqlText(model.BatchNumber), SqlText(model.WorkOrder));
                var updateResult = MesDB.Execute(updateSql);
                if (!updateResult.Success) return "更新母批失败:" + updateResult.Message;
            }
            else
            {

                // The is_ok column and its value are added only for the tordedor profile; the
                // empty strings otherwise keep the column list and values aligned.
                string issok = string.Empty, issok_value = string.Empty;
                if (Profile == "tordedor")
                {
                    issok = ",is_ok";
                    issok_value = ",'" + SqlText(model.IsOk) + "'";
                }
                // A new parent row starts with surplus equal to the issued quantity and zero used
                // and damaged quantities.
                var insertSql = string.Format(@" insert into mes_main.dbo.batches_OriginBatches (workorder,part_nbr,orig_batch_nbr,part_type,uom,originIssue_qty,surplus_qty,used_qty,damage_qty,ERP_Flag,operator,CreateDate,supplier_code,second_supplier_code,StockName,remark{0}) 
                                                            VALUES('{1}','{2}','{3}','{4}','{5}',{6},{7},0,0,'仓库发料','进料仓',GETDATE(),'{8}','{9}','{10}','{11}'{12})", issok, SqlText(model.WorkOrder), SqlText(model.MaterialCode), SqlText(model.BatchNumber), SqlText(model.MaterialTypeCode), SqlText(model.Uom), model.Number, model.Number, SqlText(model.SupplierCode), SqlText(model.SecondSupplierCode), SqlText(model.stockName), DateTime.Now.Lucid(true, true, false, false) + "(" + model.Number + ")", issok_value);
                var insertResult = MesDB.Execute(insertSql);
                // The insert is judged by affected rows, while the update above is judged by
                // Success.
                if (insertResult.Rows < 1) return "插入母批号失败:" + insertResult.Message;
            }
            #endregion
            return null;
        }

        /// <summary>
        /// Handles one sub-batch task in a MesDB transaction: adds the quantity to an existing
        /// pack_material_lot row or creates the lot, and in both cases raises the parent's issued
        /// quantity, creating the parent if it is missing. Exceptions roll back and return their
        /// message.
        /// </summary>
        string HandleSubBatch(Wms.RmTaskRecord batch)
        {
            var model = Json.DeserializeObject<Wms.MESBatchAddModel>(batch.Content);
            Adjust(model);
            #region 插入子批号
            // Begin sits outside the try, so an exception from Begin or from deserialization above
            // reaches SyncMaterial without a Rollback.
            MesDB.Begin();
            try
            {
                var querySql = "select * from mes_main.dbo.pack_material_lot where lot_nbr = '" + SqlText(model.SubBatchNumber) + "' and workorder= '" + SqlText(model.WorkOrder) + "' ";
                if (MesDB.Query(querySql).Rows > 0)
                {
                    // For an existing lot only originIssue_qty grows on the parent; surplus_qty is
                    // left as it is, unlike in HandleBatch.
                    var updateSql = string.Format("update mes_main.dbo.batches_OriginBatches set originIssue_qty += {0},remark = '{1}'  where orig_batch_nbr = '{2}' and workorder= '{3}'", model.Number, DateTime.Now.Lucid(true, true, false, false) + "(" + model.Number + ")", SqlText(model.BatchNumber), SqlText(model.WorkOrder));
                    var updateResult = MesDB.Execute(updateSql);
                    if (!updateResult.Success) throw new Exception("更新母批失败" + updateResult.Message);

                    // Both lot_qty and lot_qty_remaining grow by Number; the table name here has
                    // no database prefix, so it resolves against the connection's current
                    // database.
                    var updateSub = string.Format("update pack_material_lot set lot_qty +={0},lot_qty_remaining += {1} where lot_nbr='{2}' and workorder= '{3}'", model.Number, model.Number, SqlText(model.SubBatchNumber), SqlText(model.WorkOrder));
                    if (!MesDB.Execute(updateSub).Success) throw new Exception("更新子批次失败");

                    MesDB.Commit();
                }
                else
                {
                    // The workstation for process code N05 comes from the first row; with no row,
                    // wks_id is stored as an empty string.
                    var sql = @"select * from mes_main.dbo.config_workstation where process_code = 'N05'";
                    var db = MesDB.Query(sql);
                    var wks_id = db.Rows > 0 ? db.Text(0, "wks_id") : "";

                    // A new lot starts with lot_qty and lot_qty_remaining both equal to Number,
                    // and schedule_nbr fixed as N/A.
                    var insertsql = string.Format(@"insert into mes_main.dbo.pack_material_lot (lot_nbr,lot_qty,create_date,part_nbr,supplier_lot,orig_batch_nbr,workorder,schedule_nbr,uom,lot_qty_remaining,serial_requirement,operator,wks_id,supplier_code,second_supplier_code) 
                                                            VALUES('{0}',{1},GETDATE(),'{2}','{3}','{4}','{5}','N/A','{6}',{7},'{8}','仓库发料','{9}','{10}','{11}')", SqlText(model.SubBatchNumber), model.Number, SqlText(model.MaterialCode), SqlText(model.SupplierBatchNo), SqlText(model.BatchNumber), SqlText(model.WorkOrder), SqlText(model.Uom), model.Number, SqlText(model.SerialRequirement), SqlText(wks_id), SqlText(model.SupplierCode), SqlText(model.SecondSupplierCode));
                    var result = MesDB.Execute(insertsql);
                    if (!result.Success) throw new Exception("插入子批号失败" + result.Message);

                    var orgsql = "select * from mes_main.dbo.batches_OriginBatches where orig_batch_nbr = '" + SqlText(model.BatchNumber) + "' and workorder= '" + SqlText(model.WorkOrder) + "' ";
                    // The parent row is looked up by batch number and work order, as in
                    // HandleBatch.
                    if (MesDB.Query<object>(orgsql).ToList().Any())
                    {
                        var updateSql = string.Format("update mes_main.dbo.batches_OriginBatches set originIssue_qty += {0},remark = '{1}' where orig_batch_nbr = '{2}' and workorder= '{3}'", model.Number, DateTime.Now.Lucid(true, true, false, false) + "(" + model.Number + ")", SqlText(model.BatchNumber), SqlText(model.WorkOrder));
                        var updateResult = MesDB.Execute(updateSql);
                        if (!updateResult.Success) throw new Exception("更新母批失败" + updateResult.Message);
                    }
                    else
                    {
                        string issok = string.Empty, issok_value = string.Empty;
                        if (Profile == "tordedor")
                        {
                            issok = ",is_ok";
                            issok_value = ",'" + SqlText(model.IsOk) + "'";
                        }
                        // A parent created here gets surplus_qty 0 and no StockName, unlike one
                        // created by HandleBatch, which sets surplus to Number.
                        var insertSql = string.Format(@" insert into mes_main.dbo.batches_OriginBatches (workorder,part_nbr,orig_batch_nbr,part_type,uom,originIssue_qty,surplus_qty,used_qty,damage_qty,ERP_Flag,operator,CreateDate,supplier_code,second_supplier_code,remark{0}) 
                                                            VALUES('{1}','{2}','{3}','{4}','{5}',{6},0,0,0,'仓库发料','进料仓',GETDATE(),'{7}','{8}','{9}'{10})", issok, SqlText(model.WorkOrder), SqlText(model.MaterialCode), SqlText(model.BatchNumber), SqlText(model.MaterialTypeCode), SqlText(model.Uom), model.Number, SqlText(model.SupplierCode), SqlText(model.SecondSupplierCode), DateTime.Now.Lucid(true, true, false, false) + "(" + model.Number + ")", issok_value);
                        var insertResult = MesDB.Execute(insertSql);
                        if (!insertResult.Success) throw new Exception("插入母批号失败" + insertResult.Message);
                    }
                    MesDB.Commit();
                }
                // The attribute copy runs after Commit, and its own failures are only logged
                // inside it, so they don't fail the task.
                if (model.MaterialTypeCode == "CELL")
                {
                    AdBatchAttr(model);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception raised in the try, including those thrown on failed statements
                // above, rolls back uncommitted changes and becomes the fail reason prefixed with
                // 异常:.
                MesDB.Rollback();
                return "异常:" + ex.Message;
            }
            return null;
        }

    }
}
