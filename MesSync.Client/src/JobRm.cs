/*
 * Applies material-return tasks, taken from Api.Rm under the name MetailBack, to the MES database.
 * SyncMaterial marks each task begun and hands it to HandleBatch. It finishes the task when
 * HandleBatch returns no text, or fails it with the returned or thrown message. HandleBatch
 * updates the MaterialBack row's status, handler and remark. When the status is "3", it also
 * reverses the returned quantities on the origin batches and on the lots of the return's work
 * order, all in one transaction that rolls back on any failure or row-count mismatch.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace One.MesSync
{
    [Cron(60)]
    public class 回写工单退料 : Base
    {
        public 回写工单退料()
        {
            Connect(() =>
            {
                SyncMaterial();
            });
        }

        private static string Escape(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        private void SyncMaterial()
        {
            var taskRecord = Api.Rm.TaskRecordList("MetailBack");
            foreach (RmTaskRecord batch in taskRecord)
            {
                // An exception while handling one task is reported against that task, and the loop
                // goes on with the next one.
                try
                {
                    Api.Rm.TaskBegin(batch.Key);
                    var err = HandleBatch(batch);
                    if (err.IsEmpty())
                    {
                        Api.Rm.TaskFinish(batch.Key);
                    }
                    else
                    {
                        Api.Rm.TaskFail(batch.Key, err);
                    }

                }
                catch (Exception exc)
                {
                    Api.Rm.TaskFail(batch.Key, exc.Message);
                }
            }
        }
        private string HandleBatch(RmTaskRecord batch)
        {
            var model = Json.DeserializeObject<MetailBackData>(batch.Content);
            // Built here but executed first, inside the transaction below.
            var sql1 = @"UPDATE MaterialBack set status='" + Escape(model.status) + "',warehouseTube='" + Escape(model.userName) + "',Remark='" + Escape(model.remark) + "' where backNum='" + Escape(model.no) + "'";
            var sql_insel = @"SELECT * FROM MaterialBack WHERE backNum='" + Escape(model.no) + "'";
            var backModel = new MaterialBack();
            using (IQuery query = MesDB.Query(sql_insel))
            {
                // The first MaterialBack row with this backNum supplies the work order that scopes
                // the lot updates.
                backModel = query.Fill<MaterialBack>().FirstOrDefault();
            }
            var sqlbatch = new StringBuilder();
            var sqllot = new StringBuilder();
            var batchNumber = 0;
            var lotNumber = 0;
            // Only status "3" reverses quantities; any other status just updates the MaterialBack
            // row.
            if (model.status == "3")
            {
                var sql2 = @"select * from BatchMaterialBack   where backNum = '" + Escape(model.no) + "'";
                List<BatchMaterialBack> data;
                using (IQuery query2 = MesDB.Query(sql2))
                {
                    data = query2.Fill<BatchMaterialBack>().ToList();
                }
                batchNumber = data.Count();
                foreach (BatchMaterialBack item in data)
                {
                    // For each batch row, back_qty and used_qty drop by backQty and surplus_qty
                    // rises by it; for example, backQty 5 on a batch with back 5, used 20 and
                    // surplus 0 leaves 0, 15 and 5.
                    sqlbatch.Append(string.Format("update batches_OriginBatches set back_qty -={0}, used_qty -={1}, surplus_qty +={2} where id ='{3}';",
                        item.backQty,
                        item.backQty,
                        item.backQty,
                        Escape(item.origId)
                        ));
                }
                var sql3 = @"select * from ZPMaterialBack  where backNum ='" + Escape(model.no) + "'";
                ZPMaterialBack[] data2 = MesDB.Query<ZPMaterialBack>(sql3);
                lotNumber = data2.Count();
                foreach (ZPMaterialBack item in data2)
                {
                    // Each lot gets backQty added to lot_qty_remaining and taken from back_qty.
                    sqllot.Append(string.Format("update pack_material_lot set lot_qty_remaining +={0},back_qty -={1} where lot_nbr='{2}' and workorder='{3}' ;",
                        item.backQty,
                        item.backQty,
                        Escape(item.lotNbr),
                        Escape(backModel.workOrder)
                        ));
                }
            }
            MesDB.Begin();
            try
            {
                IExecute core = MesDB.Execute(sql1);
                if (!core.Success)
                {
                    MesDB.Rollback();
                    return core.Message;
                }

                if (batchNumber > 0)
                {
                    IExecute batchResult = MesDB.Execute(sqlbatch.ToString());
                    if (!batchResult.Success)
                    {
                        MesDB.Rollback();
                        return batchResult.Message;
                    }
                    // The combined statements are expected to touch one row each, so two batch
                    // rows need an affected count of 2; an id that matches no row makes the count
                    // fall short and undoes everything.
                    if (batchResult.Rows != batchNumber)
                    {
                        MesDB.Rollback();
                        return "更新母批数量不符合";
                    }
                }

                if (lotNumber > 0)
                {
                    IExecute core2 = MesDB.Execute(sqllot.ToString());
                    if (!core2.Success)
                    {
                        MesDB.Rollback();
                        return core2.Message;
                    }
                    if (core2.Rows != lotNumber)
                    {
                        MesDB.Rollback();
                        return "更新母批数量不符合";
                    }
                }
                MesDB.Commit();
            }
            catch
            {
                MesDB.Rollback();
                throw;
            }
            return null;
        }
    }
}
