/*
 * Pushes master data built by Api.Rm into the mes_level4_iface database: suppliers, part attribute
 * definitions and parts, and also adds material attribute configuration rows to the MES database.
 * The constructor opens a SqlClient with the MES connection string and switches it to
 * mes_level4_iface. If that switch fails, it logs and stops. SyncSupplier runs first, then
 * SyncMatTypeAttr, SyncMat and SyncMatAttr in that order. Each step reads the target's existing
 * keys once, then writes only the records that need it. An insert failure is logged per record,
 * and the loop continues.
 */
namespace One.MesSync
{
    using Apewer;
    using Apewer.Source;
    using One.MesLevel4;
    using One.MesMain;
    using System.Collections.Generic;
    using System.Linq;

    [Cron(60)]
    public class 进料仓配置信息 : Base
    {
        public 进料仓配置信息()
        {
            Connect(() =>
            {
                // The level4 client is disposed when the block ends; SyncMatAttr is handed MesDB
                // instead, so it writes to the MES database rather than Level4.
                using (var level4 = new SqlClient(MesDB.ConnectionString))
                {
                    // Change returns empty text on success; any other text is the error, and after
                    // logging it no sync step runs.
                    var change = level4.Change("mes_level4_iface");
                    if (change.NotEmpty())
                    {
                        Logger.Write(this, "无法切换到 mes_level4_iface 数据库。", change);
                        return;
                    }
                    SyncSupplier(level4);
                    // The material steps are skipped for the profile named valbenex; suppliers are
                    // synced for every profile.
                    if (OneProgram.ProfileName != "valbenex")
                    {
                        SyncMatTypeAttr(level4);
                        SyncMat(level4);
                        SyncMatAttr(MesDB);
                    }
                }
            });
        }

        // 将 MES 库的物料类型同步到 Level4 库。
        private void SyncMatType(IDbClient mes)
        {
        }

        // 将 MES 库的物料类型属性同步到 Level4 库。
        private void SyncMatTypeAttr(IDbClient level4)
        {
            var localData = Api.Rm.GenDfPartAttr();
            // With no local attributes, Level4 is not queried at all.
            if (localData.IsEmpty()) return;


            var sql_select = "select attr_code from df_part_attr WITH(NOLOCK)";
            // The code list is read once and not extended while inserting, so two local records
            // with the same attr_code both attempt an insert.
            var level4Codes = level4.Column(sql_select).ToList();

            foreach (var data in localData)
            {
                var attrCode = data.attr_code;
                if (attrCode.IsEmpty()) continue;

                if (!level4Codes.Contains(attrCode))
                {
                    // The catch keeps one failing insert from stopping the rest of the loop.
                    try
                    {
                        var sql_insert = level4.Insert(data);
                        if (sql_insert.IsEmpty()) Logger.Write(this, "新增物料字段【" + attrCode + "】成功。");
                        else Logger.Write(this, "新增物料字段【" + attrCode + "】失败。", sql_insert);

                    }
                    catch (System.Exception ex) { Logger.Write(this, "新增物料字段【" + attrCode + "】失败。", ex.Message); }
                }
            }
        }

        // 将 MES 库的物料信息同步到 Level4 库。
        private void SyncMat(IDbClient level4)
        {
            var localData = Api.Rm.GenMasterPart();
            if (localData.IsEmpty()) return;


            foreach (var x in localData)
            {
                // A zero stamp leaves CreateTime as the record already had it.
                if (x.stamp != 0)
                    x.CreateTime = x.stamp.DateTime();
            }


            var sql_select1 = "select part_type from df_part_type WITH(NOLOCK)";
            // A part is inserted only if its part_type already exists in Level4's df_part_type;
            // parts with unknown types are skipped without any log entry.
            var level4Codes1 = level4.Column(sql_select1).Distinct().ToList();
            var sql_select2 = "select bom_part_nbr from master_part WITH(NOLOCK)";
            var level4Codes2 = level4.Column(sql_select2).Distinct().ToList();

            foreach (var data in localData)
            {
                var attrCode = data.bom_part_nbr;
                if (attrCode.IsEmpty()) continue;

                // For example, a part with a bom_part_nbr absent from master_part and a known
                // part_type is inserted. A part whose number already exists is skipped even if its
                // other fields differ, since nothing here updates parts.
                if (!level4Codes2.Contains(attrCode) && level4Codes1.Contains(data.part_type))
                {
                    try
                    {
                        var sql_insert = level4.Insert(data);
                        if (sql_insert.IsEmpty()) Logger.Write(this, "新增物料【" + attrCode + "】成功。");
                        else Logger.Write(this, "新增物料【" + attrCode + "】失败。", sql_insert);
                    }
                    catch (System.Exception ex) { Logger.Write(this, "新增物料【" + attrCode + "】失败。", ex.Message); }
                }
            }
        }

        // 将 MES 库的物料属性信息同步到 Level4 库。
        private void SyncMatAttr(IDbClient mes)
        {
            var select = "select * from config_mat_attr WITH(NOLOCK)";

            var config_mat_attrs = mes.Query<config_mat_attr>(select);

            // If config_mat_attr is empty the method returns before GenConfigMatAttr is called, so
            // an empty table gets no rows added.
            if (config_mat_attrs.IsEmpty()) return;

            // Builds the composite key part_nbr|attr_code, so part P1 with attribute C2 becomes
            // "P1|C2"; localData is matched against it with the same join.
            var local1Codes = config_mat_attrs.Select(x => TextUtility.Join("|", x.part_nbr, x.attr_code)).Distinct().ToList();

            var localData = Api.Rm.GenConfigMatAttr();
            if (localData.IsEmpty()) return;

            foreach (var data in localData)
            {
                var attrCode = TextUtility.Join("|", data.part_nbr, data.attr_code);
                if (attrCode.IsEmpty()) continue;

                if (!local1Codes.Contains(attrCode))
                {
                    try
                    {
                        var sql_insert = mes.Insert(data);
                        if (sql_insert.IsEmpty()) Logger.Write(this, "新增物料属性【" + data.part_nbr + "|" + data.attr_code + "】成功。");
                        else Logger.Write(this, "新增物料属性【" + data.part_nbr + "|" + data.attr_code + "】失败。", sql_insert);
                    }
                    catch (System.Exception ex) { Logger.Write(this, "新增物料属性【" + data.part_nbr + "|" + data.attr_code + "】失败。", ex.Message); }
                }
            }
        }
        private void SyncSupplier(IDbClient level4)
        {
            // NOTE: 请查找已存在数据，对比差异，提交更新。

            // 先查看已存在数据，与本地数据对比，更新无效传递信息。

            master_supplier[] levelDatas = null;    // 最终从 level4 数据库中获得的主数据供应商信息。
            using (var rows = level4.Query("select * from master_supplier WITH(NOLOCK)"))
            {
                // If the supplier query fails, the failure is logged and no supplier is inserted
                // or updated.
                if (!rows.Success)
                {
                    Logger.Write(this, "在 level4 库中查询 master_supplier 失败。", rows.Message);
                    return;
                }
                levelDatas = rows.Fill<master_supplier>();
            }
            // Existing suppliers are looked up by supplier_code to choose between updating and
            // inserting.
            var levelDict = OneExtensions.ToDictionary(levelDatas, x => x.supplier_code);
            var levelCodes = levelDict.Keys.ToList();

            var localDatas = Api.Rm.GenMasterSupplier();    // 本地 Mes 库中的主数据【供应商信息】。

            // 供应商信息对比（与 MES 库中的信息对比）
            foreach (var local in localDatas)
            {
                var code = local.supplier_code;
                if (levelCodes.Contains(code))
                {
                    // 对比后更新
                    var level = levelDict[code];

                    var cols = new List<string>();
                    // The description is overwritten only when the local one is non-empty and
                    // differs, so an empty local description never clears the Level4 value; the
                    // text is escaped before being concatenated into SQL.
                    if (level.descriptions != local.descriptions && local.descriptions.NotEmpty())
                        cols.Add("descriptions = '" + SourceUtility.Escape(local.descriptions, 0) + "'");

                    // Flags are only raised, never lowered: Level4 v_flag_cell 0 with local 1 adds
                    // "v_flag_cell = 1", while Level4 1 with local 0 adds nothing.
                    if (level.v_flag_cell == 0 && local.v_flag_cell == 1) cols.Add("v_flag_cell = 1");
                    if (level.v_flag_bks == 0 && local.v_flag_bks == 1) cols.Add("v_flag_bks = 1");
                    if (level.v_flag_eva == 0 && local.v_flag_eva == 1) cols.Add("v_flag_eva = 1");
                    if (level.v_flag_glass == 0 && local.v_flag_glass == 1) cols.Add("v_flag_glass = 1");
                    if (level.v_flag_hulian == 0 && local.v_flag_hulian == 1) cols.Add("v_flag_hulian = 1");
                    if (level.v_flag_huiliu == 0 && local.v_flag_huiliu == 1) cols.Add("v_flag_huiliu = 1");
                    if (level.v_flag_jbox == 0 && local.v_flag_jbox == 1) cols.Add("v_flag_jbox = 1");
                    if (level.v_flag_glue == 0 && local.v_flag_glue == 1) cols.Add("v_flag_glue = 1");
                    if (level.v_flag_frame == 0 && local.v_flag_frame == 1) cols.Add("v_flag_frame = 1");
                    if (level.v_flag_solder == 0 && local.v_flag_solder == 1) cols.Add("v_flag_solder = 1");
                    if (level.v_flag_abglue == 0 && local.v_flag_abglue == 1) cols.Add("v_flag_abglue = 1");
                    if (level.v_flag_frameglue == 0 && local.v_flag_frameglue == 1) cols.Add("v_flag_frameglue = 1");
                    if (level.v_flag_jboxglue == 0 && local.v_flag_jboxglue == 1) cols.Add("v_flag_jboxglue = 1");
                    if (level.v_flag_isolatingbar == 0 && local.v_flag_isolatingbar == 1) cols.Add("v_flag_isolatingbar= 1");

                    // An UPDATE is sent only when at least one column changed. If the description
                    // and v_flag_eva differ, the statement becomes "update master_supplier set
                    // descriptions = '…', v_flag_eva = 1 where supplier_code = '…'".
                    if (cols.Count >= 1)
                    {
                        var sql_update = "update master_supplier set " + cols.Join(", ") + " where supplier_code = '" + SourceUtility.Escape(code, 0) + "'";
                        // A failed update is logged and the loop moves on to the next supplier.
                        var update = level4.Execute(sql_update);
                        if (update.Success) Logger.Write(this, "已更新供应商 " + code + "【" + local.descriptions + "】。");
                        else Logger.Write(this, "无法更新供应商 " + code + "。", update.Message);
                    }
                }
                else
                {
                    // 新增供应商
                    local.active_flag = 1;
                    // A new supplier is inserted with active_flag forced to 1 on the local object,
                    // whatever value it came with.
                    try
                    {
                        var insert = level4.Insert(local);
                        // An empty result from Insert means success; any text is the error message
                        // that gets logged.
                        if (insert.IsEmpty()) Logger.Write(this, "已新增供应商【" + code + "】【" + local.descriptions + "】。");
                        else Logger.Write(this, "无法新增供应商【" + code + "】【" + local.descriptions + "】。", insert);
                    }
                    catch (System.Exception ex) { Logger.Write(this, "无法新增供应商" + code, ex.Message); }
                }
            }
        }
    }
}
