/*
 * Takes two queues of warehouse task records and writes their JSON content back to the
 * pack_pallets and assembly_status tables in the MES database. The constructor runs
 * UpdatePalletInfo inside Connect. That method first works through "PalletStockInUpdate" tasks
 * with HandlePalletStockIn, then "PalletContainerUpdate" tasks with HandlePallet, each queue
 * oldest first. Every task gets TaskBegin, then TaskFinish when its handler returns an empty
 * string, or TaskFail with the returned text otherwise. An exception from one task is only logged,
 * so processing continues with the next task.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using Apewer;
using Apewer.Source;

using One;
using One.Wms;

namespace One.MesSync
{
    [Cron(1 * 60)]
    public class 回写托盘信息同步 : Base
    {
        public 回写托盘信息同步()
        {
            Connect(() =>
            {
                UpdatePalletInfo();
            });
        }
        private void UpdatePalletInfo()
        {
            //入库更新
            WhTaskRecord[] list = Api.Wh.TaskRecordList("PalletStockInUpdate").OrderBy(a => a.Created).ToArray();
            Logger.Write(this, "入库更新", $"收到 {list.Length} 项任务。");
            foreach (WhTaskRecord task in list)
            {
                try
                {
                    // TaskBegin is inside the try, so if it throws, the handler is skipped and
                    // only the exception is logged.
                    Api.Wh.TaskBegin(task.Key);
                    string error = HandlePalletStockIn(task);
                    if (error.IsEmpty())
                    {
                        Logger.Write(this, "入库更新", task.Key, "finished");
                        Api.Wh.TaskFinish(task.Key);
                    }
                    else
                    {
                        Logger.Write(this, "入库更新", task.Key, "failed", error);
                        Api.Wh.TaskFail(task.Key, error);
                    }
                }
                catch (Exception ex)
                {
                    // Neither TaskFinish nor TaskFail is called here, so a task that threw gets no
                    // completion call in this run.
                    Logger.Write(this, "入库更新", task.Key, ex.GetType().Name, ex.Message);
                }
            }
            //柜更新
            var palletListContainUpdate = Api.Wh.TaskRecordList("PalletContainerUpdate").OrderBy(a => a.Created);
            Logger.Write(this, "柜更新", $"收到 {palletListContainUpdate.Count()} 项任务。");
            foreach (WhTaskRecord task in palletListContainUpdate)
            {
                try
                {
                    Api.Wh.TaskBegin(task.Key);
                    string error = HandlePallet(task);
                    if (error.IsEmpty())
                    {
                        Logger.Write(this, "柜更新", task.Key, "finished");
                        Api.Wh.TaskFinish(task.Key);
                    }
                    else
                    {
                        Logger.Write(this, "柜更新", task.Key, "failed", error);
                        Api.Wh.TaskFail(task.Key, error);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(this, "柜更新", task.Key, ex.GetType().Name, ex.Message);
                }
            }
        }
        /// <summary>
        /// A null value becomes an empty string, so for example a null ContainerNo writes '' into
        /// container_nbr.
        /// </summary>
        private static IDataParameter Parameter(string name, object value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }
        /// <summary>
        /// Success means at least one row matched pallet_nbr. An unknown pallet affects zero rows
        /// and returns "&lt;PalletNbr&gt;:托盘更新柜号失败", which the caller passes to TaskFail.
        /// </summary>
        private string HandlePallet(WhTaskRecord pallet)
        {
            PalletContainInfo param = Json.DeserializeObject<PalletContainInfo>(pallet.Content);
            string sql = "UPDATE pack_pallets set container_nbr=@container_nbr where pallet_nbr = @pallet_nbr;";
            IDataParameter[] parameters = new[] { Parameter("@container_nbr", param.ContainerNo), Parameter("@pallet_nbr", param.PalletNbr) };
            if (MesDB.Execute(sql, parameters).Rows >= 1)
            {
                return string.Empty;
            }
            return param.PalletNbr + ":托盘更新柜号失败";
        }
        /// <summary>
        /// Status picks the SET clause. 1 clears location, operator and both times. 2 sets
        /// location, operator and WarehousApplyTime from HandleTimeStr. 3 sets the same fields but
        /// WarehousTime instead. Any other value changes only pallet_status. The status number is
        /// written into the SQL text, and the pallet number is bound as a parameter.
        /// </summary>
        private string HandlePalletStockIn(WhTaskRecord pallet)
        {
            PalletContainInfo param = Json.DeserializeObject<PalletContainInfo>(pallet.Content);
            string sql = string.Empty;
            switch (param.Status)
            {
                case 1://出库，下架
                    sql = $@"UPDATE pack_pallets set pallet_status = {param.Status} ,stock_in_location = '' ,stock_in_operator = '' ,WarehousTime = null ,WarehousApplyTime = null 
                        where pallet_nbr = @pallet_nbr;";
                    break;
                case 2://申请入库
                    sql = $@"UPDATE pack_pallets set pallet_status = {param.Status} ,stock_in_location = @stock_in_location ,stock_in_operator = @stock_in_operator ,WarehousApplyTime = @handle_time  
                        where pallet_nbr = @pallet_nbr;";
                    break;
                case 3://确认入库
                    sql = $@"UPDATE pack_pallets set pallet_status = {param.Status} ,stock_in_location = @stock_in_location ,stock_in_operator = @stock_in_operator ,WarehousTime = @handle_time  
                        where pallet_nbr = @pallet_nbr;";
                    break;
                default:
                    sql = $"UPDATE pack_pallets set pallet_status = {param.Status} where pallet_nbr = @pallet_nbr;";
                    break;
            }
            // All four parameters are passed whichever statement was chosen, including ones it
            // does not reference; status 1, for instance, uses only @pallet_nbr.
            IDataParameter[] parameters = new[]
            {
                Parameter("@pallet_nbr", param.PalletNbr),
                Parameter("@stock_in_location", param.LocationDesc),
                Parameter("@stock_in_operator", param.OperatorDesc),
                Parameter("@handle_time", param.HandleTimeStr)
            };
            string sql2 = string.Empty;
            IDataParameter[] parameters2 = new[] { Parameter("@pallet_nbr", param.PalletNbr), Parameter("@workorder", param.WorkNo) };
            // The assembly_status update is prepared only for a non-empty ReturnType other than
            // "退库". A value containing "材料" also stores WorkNo as workorder. Null, "" or "退库"
            // leave sql2 empty, so assembly_status is not touched.
            if (param.ReturnType != null && !param.ReturnType.IsEmpty() && param.ReturnType != "退库")
            {
                if (param.ReturnType.Contains("材料"))
                {
                    sql2 = "update assembly_status set isRepair=1,workorder=@workorder where pallet_nbr = @pallet_nbr";
                }
                else
                {
                    sql2 = "update assembly_status set isRepair=1 where pallet_nbr = @pallet_nbr";
                }
            }
            //执行更新入库信息
            if (!sql.IsEmpty())
            {
                IExecute result = MesDB.Execute(sql, parameters);
                if (result.Success)
                {
                    if (result.Rows < 1)
                    {
                        return "托盘【" + param.PalletNbr + "】更新入库信息失败：未影响任何记录。";
                    }
                    else
                    {
                        // The repair-status update is attempted only after the pallet update
                        // succeeded and affected at least one row. Its failure or zero-row result
                        // becomes the task's error message.
                        if (sql2.NotEmpty())
                        {
                            IExecute result2 = MesDB.Execute(sql2, parameters2);
                            if (result2.Success)
                            {
                                if (result2.Rows < 1)
                                {
                                    return "托盘【" + param.PalletNbr + "】更新组件返修状态失败：未影响任何记录。";
                                }
                            }
                            else
                            {
                                return "托盘【" + param.PalletNbr + "】更新组件返修状态失败：" + result2.Message;
                            }
                        }
                    }
                }
                else
                {
                    return "托盘【" + param.PalletNbr + "】更新入库信息失败：" + result.Message;
                }
            }
            return string.Empty;
        }
    }
}
