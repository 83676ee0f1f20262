/*
 * Moves cell material attributes onto the material sub-batches reported through common_api_server.
 * searchComApiServer reads the pending addMaterialBatch and addMaterialBatches requests and
 * flattens each request's JSON into one MaterialBatch per sub-batch, tagged with the row's _key.
 * It hands the whole list to AdBatchAttr. AdBatchAttr keeps the batches whose material is a CELL
 * part, and for each sub-batch found in pack_material_lot copies the part's configured attributes
 * into config_mat_cell_attr, updating the codes the lot already has, inserting the rest and
 * writing a log row per attribute. A request row is flagged done only once all its sub-batches
 * have gone through, and any failed write ends the pass.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup;
using One.Wms;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesSync
{
    [Cron(300)]
    public class 原材料批次属性同步 : Base
    {
        public 原材料批次属性同步()
        {
            Connect(() =>
            {
                searchComApiServer();
            });
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a quoted SQL literal; null stays
        /// null, which string concatenation and string.Join then write as an empty string.
        /// </summary>
        private static string Escape(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        private void searchComApiServer()
        {
            // Only rows with existattr null or 0 count as pending; AdBatchAttr sets it to 1 when a
            // record is finished, so a record that fails or is skipped is read again on the next
            // run.
            var sql = "select * from mes_group.dbo.common_api_server where (Existattr is null or existattr = 0) and func in('addMaterialBatches','addMaterialBatch')";
            var list = new List<CommonApiServer>();
            var ret = new List<MaterialBatch>();
            using (IQuery query = MesDB.Query(sql))
            {
                var count = query.Rows;
                if (count < 1)
                {
                    Logger.Write(this, "没有查询到需要同步的批次信息。");
                    return;
                }
                for (int i = 0; i < count; i++)
                {
                    var api = new CommonApiServer();
                    api.Key = query.Text(i, "_key");
                    api.Func = query.Text(i, "func");
                    api.Lucid = query.Text(i, "lucid");
                    api.Stamp = query.Int32(i, "stamp");
                    api.Request = query.Text(i, "request");
                    list.Add(api);
                }
            }

            // Single-batch requests are flattened first and multi-batch ones after them, and ret
            // keeps that order.
            var filterListBatches = list.FindAll(x => x.Func == "addMaterialBatches");

            var filterListBatch = list.FindAll(x => x.Func == "addMaterialBatch");
            foreach (var x in filterListBatch)
            {
                // A Request that is not valid JSON throws here, before AdBatchAttr runs, so
                // nothing from that pass is written.
                var obj = JObject.Parse(x.Request);
                // For addMaterialBatch, data holds a single batch object; a missing field, or a
                // JSON null that prints as an empty string, becomes "".
                var item = obj["data"];
                var model = new MaterialBatch();
                model.apikey = x.Key;
                model.profile = item["profile"] == null ? "" : item["profile"].ToString();
                model.materialcode = item["materialCode"] == null ? "" : item["materialCode"].ToString();
                model.batchnum = item["batchNumber"] == null ? "" : item["batchNumber"].ToString();
                model.subbatchnum = item["subBatchNumber"] == null ? "" : item["subBatchNumber"].ToString();
                model.workorder = item["workOrder"] == null ? "" : item["workOrder"].ToString();
                ret.Add(model);
            }

            foreach (var x in filterListBatches)
            {
                var obj = JObject.Parse(x.Request);
                // For addMaterialBatches, data is an array and each element becomes its own
                // MaterialBatch sharing the row's _key; for example, an array of three gives three
                // batches with the same apikey, and an empty array adds nothing, so that row is
                // never flagged and stays pending.
                var lists = obj["data"].ToArray();
                if (lists.Length == 0)
                {
                    continue;
                }
                foreach (var item in lists)
                {
                    var model = new MaterialBatch();
                    model.apikey = x.Key;
                    model.profile = item["profile"] == null ? "" : item["profile"].ToString();
                    model.materialcode = item["materialCode"] == null ? "" : item["materialCode"].ToString();
                    model.batchnum = item["batchNumber"] == null ? "" : item["batchNumber"].ToString();
                    model.subbatchnum = item["subBatchNumber"] == null ? "" : item["subBatchNumber"].ToString();
                    model.workorder = item["workOrder"] == null ? "" : item["workOrder"].ToString();
                    ret.Add(model);
                }
            }

            AdBatchAttr(ret);
        }
        private void AdBatchAttr(List<MaterialBatch> model)
        {
            // With nothing to process, the method returns before writing the Begin log line.
            if (model.Count == 0)
            {
                return;
            }
            Logger.Write(this, "AdBatchAttr", "Begin");
            // Builds the IN list: materials A and B give A','B, which the surrounding quotes turn
            // into ('A','B'); duplicate codes simply repeat in the list.
            var codes = string.Join("','", model.Select(x => Escape(x.materialcode)));
            var sql = @"select * from mes_level4_iface.dbo.master_part where bom_part_nbr in ('" + codes + "') and part_type ='CELL'";
            var listParm = MesDB.Query<MasterPart>(sql).ToList();
            // If no requested material is a CELL part, nothing is written and every record stays
            // pending.
            if (listParm.Count == 0)
            {
                Logger.Write(this, "没有查询到物料信息。");
                return;
            }
            var addList = new List<MaterialBatch>();
            // Keeps each batch whose material code matches a returned CELL part, in the order of
            // model; a batch is added once per matching master_part row.
            foreach (var batchDetail in model)
            {
                foreach (var parm in listParm)
                {
                    if (batchDetail.materialcode == parm.bom_part_nbr)
                    {
                        addList.Add(batchDetail);
                    }
                }
            }
            // Holds the keys of records with at least one sub-batch that had no lot row or no
            // configured attributes; such records are not flagged done in this pass.
            var skipped = new HashSet<string>();

            foreach (var x in addList)
            {
                // The sub-batch must already exist as a lot in pack_material_lot with the same
                // batch, part and work order; otherwise it is skipped.
                var lotsql = @"select lot_nbr from mes_main.dbo.pack_material_lot where lot_nbr = '" + Escape(x.subbatchnum) + "' and orig_batch_nbr = '" + Escape(x.batchnum) + "' and part_nbr = '" + Escape(x.materialcode) + "' and workorder = '" + Escape(x.workorder) + "'";
                var lotData = MesDB.Query(lotsql);
                if (lotData.Rows > 0)
                {
                    // Loads the part's configured CELL attributes, whose values are the ones
                    // copied onto the lot.
                    var sql2 = @"SELECT * FROM [mes_main].[dbo].[config_mat_attr] WHERE [part_nbr] = '" + Escape(x.materialcode) + "' and part_type = 'CELL' and (attr_value != '' or attr_value is not null)";
                    var attrbute = MesDB.Query<MatAttr>(sql2).ToList();
                    if (attrbute.Count != 0)
                    {
                        var attrCodes = string.Join("','", attrbute.Select(x => Escape(x.attr_code)));
                        // Finds which of those attribute codes the lot already carries.
                        var sql1 = @"SELECT * FROM [mes_main].[dbo].[config_mat_cell_attr] WHERE [lot_nbr] = '" + Escape(x.subbatchnum) + "' and attr_code in ('" + attrCodes + "')";
                        var cellattrbute = MesDB.Query<MatCellAttr>(sql1).ToList();
                        if (cellattrbute.Count != 0)
                        {
                            var codes1 = string.Join("','", cellattrbute.Select(x => Escape(x.attr_code)));
                            // These are the configured attributes the lot does not carry yet, read
                            // as MatCellAttr rows so their codes and values can be inserted below.
                            var sql3 = @"SELECT * FROM [mes_main].[dbo].[config_mat_attr] WHERE  part_nbr = '" + Escape(x.materialcode) + "' and attr_code not in ('" + codes1 + "') and part_type = 'CELL'";
                            var attrbute3 = MesDB.Query<MatCellAttr>(sql3).ToList();
                            foreach (var attr in cellattrbute)
                            {
                                // The lot's row is overwritten with the configured value for the
                                // same code, and the log row gets that value in both its old and
                                // its new columns.
                                var parm = attrbute.Find(x => x.attr_code == attr.attr_code);
                                // The row is matched by attribute code, lot and the batch's part
                                // number.
                                var upsql = @"update mes_main.dbo.config_mat_cell_attr set attr_value = '" + Escape(parm.attr_value) + "',attr_valuecode = '" + Escape(parm.attr_valuecode) + "' where attr_code = '" + Escape(attr.attr_code) + "' and lot_nbr = '" + Escape(x.subbatchnum) + "'and part_nbr = '" + Escape(x.materialcode) + "'";
                                var pack1 = MesDB.Execute(upsql);
                                // Any failed write returns from the whole method and leaves this
                                // and all later records pending; on the next run, attributes
                                // inserted before the failure already exist on the lot and fall
                                // into the update branch instead.
                                if (!pack1.Success)
                                {
                                    Logger.Write(this, $"记录{x.apikey}的子批{x.subbatchnum}更新电池片{attr.attr_code}属性失败", pack1);
                                    return;
                                }
                                Logger.Write(this, $"记录{x.apikey}的子批{x.subbatchnum}更新电池片{attr.attr_code}属性成功");

                                var logsql = $@"insert into mes_main.dbo.config_mat_cell_attr_log (part_nbr,lot_nbr,attr_code,attr_value,attr_valuecode,attr_value_new,attr_valuecode_new,userid,inserttime) 
                               values ('{Escape(x.materialcode)}','{Escape(x.subbatchnum)}','{Escape(attr.attr_code)}','{Escape(parm.attr_value)}','{Escape(parm.attr_valuecode)}','{Escape(parm.attr_value)}','{Escape(parm.attr_valuecode)}','mesadmin','" + DateTime.Now.Lucid(true, true, true) + "')";
                                var pack2 = MesDB.Execute(logsql);
                                // Inserts are judged by the affected-row count rather than by
                                // Success, so an insert that reports zero rows counts as failed.
                                if (pack2.Rows < 1)
                                {
                                    Logger.Write(this, $"记录{x.apikey}的子批{x.subbatchnum}插入电池片{attr.attr_code}属性日志失败", pack2);
                                    return;
                                }
                                Logger.Write(this, $"记录{x.apikey}的子批{x.subbatchnum}插入电池片{attr.attr_code}属性日志成功");
                            }
                            if (attrbute3.Count != 0)
                            {
                                foreach (var attr in attrbute3)
                                {
                                    var sql4 = @"insert into mes_main.dbo.config_mat_cell_attr (lot_nbr,part_nbr,attr_code,attr_value,attr_valuecode) 
                               values ('" + Escape(x.subbatchnum) + "','" + Escape(x.materialcode) + "','" + Escape(attr.attr_code) + "','" + Escape(attr.attr_value) + "','" + Escape(attr.attr_valuecode) + "')";
                                    var pack1 = MesDB.Execute(sql4);
                                    if (pack1.Rows < 1)
                                    {
                                        Logger.Write(this, $"记录{x.apikey}的子批{x.subbatchnum}插入电池片{attr.attr_code}属性失败", pack1);
                                        return;
                                    }
                                    Logger.Write(this, $"记录{x.apikey}的子批{x.subbatchnum}插入电池片{attr.attr_code}属性成功");
                                    var logsql = $@"insert into mes_main.dbo.config_mat_cell_attr_log (part_nbr,lot_nbr,attr_code,attr_value,attr_valuecode,attr_value_new,attr_valuecode_new,userid,inserttime) 
                               values ('{Escape(x.materialcode)}','{Escape(x.subbatchnum)}','{Escape(attr.attr_code)}','{Escape(attr.attr_value)}','{Escape(attr.attr_valuecode)}','{Escape(attr.attr_value)}','{Escape(attr.attr_valuecode)}','mesadmin','" + DateTime.Now.Lucid(true, true, true) + "')";
                                    var pack2 = MesDB.Execute(logsql);
                                    if (pack2.Rows < 1)
                                    {
                                        Logger.Write(this, $"记录{x.apikey}的子批{x.subbatchnum}插入电池片{attr.attr_code}属性日志失败", pack2);
                                        return;
                                    }
                                    Logger.Write(this, $"记录{x.apikey}的子批{x.subbatchnum}插入电池片{attr.attr_code}属性日志成功");
                                }
                            }
                        }
                        else
                        {
                            // The lot carries none of the configured codes, so every configured
                            // attribute is inserted along with its log row.
                            foreach (var attr in attrbute)
                            {
                                var sql5 = @"insert into mes_main.dbo.config_mat_cell_attr (lot_nbr,part_nbr,attr_code,attr_value,attr_valuecode) 
                               values ('" + Escape(x.subbatchnum) + "','" + Escape(x.materialcode) + "','" + Escape(attr.attr_code) + "','" + Escape(attr.attr_value) + "','" + Escape(attr.attr_valuecode) + "')";
                                var pack1 = MesDB.Execute(sql5);
                                if (pack1.Rows < 1)
                                {
                                    Logger.Write(this, $"记录{x.apikey}的子批{x.subbatchnum}插入电池片属性{attr.attr_code}失败", pack1);
                                    return;
                                }
                                var logsql = $@"insert into mes_main.dbo.config_mat_cell_attr_log (part_nbr,lot_nbr,attr_code,attr_value,attr_valuecode,attr_value_new,attr_valuecode_new,userid,inserttime) 
                               values ('{Escape(x.materialcode)}','{Escape(x.subbatchnum)}','{Escape(attr.attr_code)}','{Escape(attr.attr_value)}','{Escape(attr.attr_valuecode)}','{Escape(attr.attr_value)}','{Escape(attr.attr_valuecode)}','mesadmin','" + DateTime.Now.Lucid(true, true, true) + "')";
                                var pack2 = MesDB.Execute(logsql);
                                if (pack2.Rows < 1)
                                {
                                    Logger.Write(this, $"记录{x.apikey}的子批{x.subbatchnum}插入电池片属性{attr.attr_code}日志失败", pack2);
                                    return;
                                }
                            }
                        }
                        // Set only after the record's last sub-batch, and only if none of its
                        // sub-batches was skipped.
                        if (skipped.Contains(x.apikey) || addList.Last(b => b.apikey == x.apikey) != x)
                        {
                            continue;
                        }
                        // Setting existattr to 1 drops the record from the pending query in
                        // searchComApiServer. For example, a request with sub-batches S1 and S2 is
                        // flagged only when S2, the last item with that key in addList, reaches
                        // this point and neither sub-batch was skipped.
                        var apisql = @"update mes_group.dbo.common_api_server set existattr = '1' where _key = '" + Escape(x.apikey) + "'";
                        var piReuslt = MesDB.Execute(apisql);
                        if (!piReuslt.Success)
                        {
                            // A failed flag write logs End and stops the pass; the record stays
                            // pending and is processed again on the next run.
                            Logger.Write(this, $"记录{x.apikey}状态反写失败", piReuslt);
                            Logger.Write(this, "AdBatchAttr", "End");
                            return;
                        }
                        Logger.Write(this, $"记录{x.apikey}状态反写成功");
                    }
                    else
                    {
                        skipped.Add(x.apikey);
                        Logger.Write(this, $"记录{x.apikey}未在mes中查询到物料{x.materialcode}的物料属性数据");
                    }
                }
                else
                {
                    skipped.Add(x.apikey);
                    Logger.Write(this, $"记录{x.apikey}未在mes中查询到子批{x.subbatchnum}的数据");
                }
            }
            Logger.Write(this, "AdBatchAttr", "End");
        }
    }
}
