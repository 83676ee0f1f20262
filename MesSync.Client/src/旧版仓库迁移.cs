/*
 * Copies warehouse data from the legacy "wh" database into new records through Api.WhMigrate, one
 * step after another: stocks, locations, apply headers, the pallets of each unmigrated apply,
 * containers with their delivery, batch and transport records, container-pallet links, return
 * records, then assembly records. Links between records are rebuilt through shared key forms: a
 * legacy id becomes "old-" plus the id, and a pallet becomes the MD5 of its number. Most steps
 * read only legacy rows above the highest saved OldID, while containers are rewritten as a whole.
 * Program.Breaking is checked between and within steps, and a step returning false ends the run.
 */
using Apewer;
using Apewer.Source;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesSync;

[Cron(300)]
public sealed class 旧版仓库迁移 : Base {
    /// <summary>
    /// The whole run happens in the constructor. When the WhMigrateEnabled variable is not true, it
    /// returns before connecting. Otherwise the work is handed to Connect as a callback. The steps
    /// are ordered so that keys referenced by later records, such as stock, location, container and
    /// pallet keys, are written by earlier steps.
    /// </summary>
    public 旧版仓库迁移() {
        if (!Api.Poly.GetVariable("WhMigrateEnabled").Boolean()) {
            return;
        }
        Connect(() => {
            // 连接到 wh 数据库。
            var source = MesDB;
            // Switches the shared MesDB client to the "wh" database. Every legacy query below uses
            // unqualified table names from it and reaches mes_main, mes_auth and whs_base only
            // through explicit database prefixes.
            var error = source.Change("wh");
            if (error.NotEmpty()) {
                Logger.Write(this, "无法切换到 wh 数据库。", error);
                return;
            }

            // 同步旧版仓库中的仓库记录。
            if (Program.Breaking) {
                return;
            }
            if (!SyncStock(source)) {
                return;
            }

            // 查询旧版仓库中的产品仓库位。
            if (Program.Breaking) {
                return;
            }
            if (!SyncLocation(source)) {
                return;
            }

            // 同步新版 MES 中的入库申请记录。
            if (Program.Breaking) {
                return;
            }
            if (!SyncApply(source)) {
                return;
            }

            // 同步新版 MES 中的入库申请记录的托盘和组件。
            if (Program.Breaking) {
                return;
            }
            // Each apply is marked migrated only after its pallets were saved. If saving or
            // marking fails, the loop returns with that apply still unmarked.
            var applies = Api.WhMigrate.ListUnmigratedApply();
            if (applies.NotEmpty()) {
                foreach (var apply in applies) {
                    if (Program.Breaking) {
                        return;
                    }
                    if (!SyncApply(source, apply)) {
                        return;
                    }
                    var applyMigratedError = Api.WhMigrate.SetApplyMigrated(apply.Key);
                    if (applyMigratedError.NotEmpty()) {
                        Logger.Write(this, $"更新入库申请 {apply.applyId} 的迁移状态失败。", applyMigratedError);
                        return;
                    }
                    Logger.Write(this, $"已保存入库申请 {apply.applyId} 的托盘。");
                }
            }

            // 同步新版 MES 中的柜（柜号、客户 PO、拼批次、柜状态）记录。
            if (Program.Breaking) {
                return;
            }
            // Containers are saved before SyncCombine because combine records point at "old-" plus
            // the tcontainer id, the key SyncContainers gives each container.
            if (!SyncContainers(source)) {
                return;
            }

            // 同步新版 MES 中的拼柜记录。
            if (Program.Breaking) {
                return;
            }
            if (!SyncCombine(source)) {
                return;
            }

            // 同步旧版仓库中的退库记录。
            if (Program.Breaking) {
                return;
            }
            // SyncBack returns true on every path, so SyncModule still runs when return records
            // could not be read or saved.
            if (!SyncBack(source)) {
                return;
            }

            // 同步每个托盘的组设记录。
            if (Program.Breaking) {
                return;
            }
            if (!SyncModule(source)) {
                return;
            }
        });
    }

    /// <summary>
    /// 同步仓库。
    /// </summary>
    bool SyncStock(IDbClient old) {
        // Every migrated stock gets the key of the stock type whose Remark is "成品仓". If there is
        // none, First yields the default and the step fails before any query.
        var productStock = Api.WhMigrate.ListStockType().Where(x => x.Remark == "成品仓").First(default(Wms.ROptions));
        if (!productStock) {
            Logger.Write(this, $"没有找到仓库“成品仓”，无法同步仓库。");
            return false;
        }

        if (Program.Breaking) {
            return false;
        }
        // Only tstock rows with an id above the highest OldID already saved are read. A rerun
        // therefore skips stocks it has already migrated, and later edits to those legacy rows are
        // not picked up.
        var maxId = Api.WhMigrate.MaxOldId<RStock>();
        if (Program.Breaking) {
            return false;
        }
        var myQl = $@"
select s.*, i.in_min
from tstock s
left join (
    select s.id, min(i.createtime) as in_min
    from tstockinlog i
    left join tstoragelocation l on i.storagelocationid = l.id
    left join tstock s on s.id = l.stockid
    group by s.id
) i on s.id = i.id
where s.id > {maxId}
order by s.id
";
        using var query = old.Query(myQl);
        if (Program.Breaking) {
            return false;
        }
        // A failed query throws SqlException instead of returning false, so the error leaves this
        // method rather than being logged here.
        if (!query.Success) { throw new SqlException(query); }
        var rows = query.Rows;
        if (rows < 1) {
            return true;
        }
        Logger.Write(this, $"开始同步 {rows} 个仓库记录。");
        var records = new List<RStock>(rows);
        for (var i = 0; i < rows; i++) {
            // moment is taken per row, so Created, Updated and CreateTime of one record match, but
            // they can differ slightly between records.
            var moment = DateTime.Now;
            var id = query.Int64(i, "id");
            // The "old-" Key is the form that SyncLocation uses for StockId and that pallets and
            // return records use for stock keys. Code reuses the legacy id as text: id 15 gives
            // Key "old-15" and Code "15".
            var modelItem = new RStock() {
                Key = "old-" + id,
                Flag = 1,
                Created = moment.Stamp(),
                Updated = moment.Stamp(),
                Profile = Profile,
                OldID = id,
                Name = query.Text(i, "name"),
                Code = id.ToString(),
                Type = productStock.Key,
                Status = query.Int32(i, "status"),
                Factory = Factory.Profile,
                CreateTime = moment.Lucid()
            };
            records.Add(modelItem);
        }
        // All new stocks are added in one call. An error stops the run before locations are read.
        var saveError = Api.WhMigrate.Add(records.ToArray(), null);
        if (saveError.NotEmpty()) {
            Logger.Write(this, $"新增厂区失败。", saveError);
            return false;
        }
        return true;
    }

    /// <summary>
    /// 同步库位。
    /// </summary>
    bool SyncLocation(IDbClient old) {
        var maxId = Api.WhMigrate.MaxOldId<Wms.RStockLocation>();
        if (Program.Breaking) {
            return false;
        }
        // For each location, the join takes the tlocationcondition row with status 'Y' and the
        // latest createtime. Locations without such a row still appear, with empty condition
        // columns.
        var myQl = $@"
select l.*, c.*
from tstoragelocation l
left join (
    select b.*
    from (
        select storagelocationid, max(createtime) as createtime
        from tlocationcondition
        where status = 'Y'
        group by storagelocationid
    ) a
    left join tlocationcondition b on a.storagelocationid = b.storagelocationid and a.createtime = b.createtime
) c on l.id = c.storagelocationid
where l.id > {maxId}
order by l.id
";
        using var query = old.Query(myQl);
        if (Program.Breaking) {
            return false;
        }
        if (!query.Success) { throw new SqlException(query); }
        var rows = query.Rows;
        if (rows < 1) {
            return true;
        }
        Logger.Write(this, $"开始同步 {rows} 个库位记录。");
        var records = new List<Wms.RStockLocation>(rows);
        for (var i = 0; i < rows; i++) {
            // 转换公共字段。
            var moment = DateTime.Now;
            var id = query.Int64(i, "id");
            // A legacy deleted value of 1 becomes Flag 2, and any other value becomes Flag 1.
            // StockId is "old-" plus the legacy stockid, matching the Key SyncStock gives that
            // stock.
            var recordItem = new Wms.RStockLocation() {
                Key = "old-" + id,
                Flag = query.Int32(i, "deleted") == 1 ? 2 : 1,
                Created = moment.Stamp(),
                Updated = moment.Stamp(),
                Profile = Profile,
                OldID = id,
                StockId = "old-" + query.Int32(i, "stockid"),
                LocationName = query.Text(i, "locationname"),
                Status = query.Int32(i, "status"),
            };
            // 转换特征字段。
            var rule = new Json();
            // Only non-empty condition columns become rule properties, under new names. For
            // example, a row with color and modulespec filled and the rest empty yields a rule
            // with just assColor and specification.
            RuleString(query, i, rule, "color", "assColor");
            RuleString(query, i, rule, "modulespec", "specification");
            RuleString(query, i, rule, "cellqty", "cellNum");
            RuleString(query, i, rule, "powergrade", "powergrade");
            RuleString(query, i, rule, "igrade", "currentgrade");
            RuleString(query, i, rule, "finalgrade", "finalgrade");
            // A location with no usable condition leaves RuleString unset instead of storing an
            // empty object.
            if (rule.GetProperties().Length != 0) {
                recordItem.RuleString = rule.ToString();
            }
            records.Add(recordItem);
        }
        var saveError = Api.WhMigrate.Add(records.ToArray(), null);
        if (saveError.NotEmpty()) {
            Logger.Write(this, $"新增库位失败。", saveError);
            return false;
        }
        return true;
    }

    /// <summary>
    /// 同步旧版管理后台中的字符串特征，仅当有效值时复制。
    /// </summary>
    void RuleString(IQuery query, int index, Json json, string oldField, string newField) {
        var text = query.Text(index, oldField);
        // Empty text is skipped, so the JSON gets no property at all rather than an empty value.
        if (!text.NotEmpty()) {
            return;
        }
        json[newField] = text;
    }

    /// <summary>
    /// 同步入库申请记录。
    /// </summary>
    bool SyncApply(IDbClient old) {
        var maxId = Api.WhMigrate.MaxOldId<WhApply>();
        if (Program.Breaking) {
            return false;
        }
        // The inner select keeps only the tapplyidinfo row with the highest id for each applyid.
        // The id > maxId filter applies to that row, so a newer row for an applyid that was
        // already migrated comes in as a further record under its own "old-" key. Area
        // description, creator nickname and pallet count are joined on.
        var myQl = @$"
select a.*, w.descriptions as area_desc, u.nickname, c.palletscount
from (
    select b.*
    from (select applyid, max(id) as id from tapplyidinfo group by applyid) a
    left join tapplyidinfo b on a.id = b.id
) a
left join mes_main.dbo.df_areas w on a.area_code = w.area_code
left join mes_auth.dbo.df_user u on a.createuser = u.username
left join (
    select applyid, count(*) as palletscount
    from tapplystoragein
    group by applyid
) c on a.applyid = c.applyid
where a.id > {maxId}
order by a.id
";
        using var query = old.Query(myQl);
        if (Program.Breaking) {
            return false;
        }
        if (!query.Success) { throw new SqlException(query); }
        var rows = query.Rows;
        if (rows < 1) {
            return true;
        }
        Logger.Write(this, $"开始同步 {rows} 个入库申请记录。");
        var models = new List<WhApply>(rows);
        for (var i = 0; i < rows; i++) {
            var id = query.Int64(i, "id");
            // Created and Updated both come from the legacy createtime. status is shifted down by
            // one, so legacy 1 becomes 0. pallect_nbr holds, as text, the number of
            // tapplystoragein rows for that applyid.
            var model = new WhApply() {
                Key = "old-" + id,
                Flag = 1,
                Created = query.DateTime(i, "createtime").Stamp(),
                Updated = query.DateTime(i, "createtime").Stamp(),
                OldID = id,
                Profile = Profile,
                applyId = query.Text(i, "applyid"),
                workshopId = query.Text(i, "area_code"),
                AreaDesc = query.Text(i, "area_desc"),
                status = query.Int32(i, "status") - 1,
                userName = query.Text(i, "createuser"),
                UserNick = query.Text(i, "nickname"),
                pallect_nbr = query.Int64(i, "palletscount").ToString(),
            };
            models.Add(model);
        }
        var saveError = Api.WhMigrate.Add(models.ToArray(), null);
        if (saveError.NotEmpty()) {
            Logger.Write(this, $"新增入库申请记录失败。", saveError);
            return false;
        }
        return true;
    }

    /// <summary>
    /// 同步（更新）一个 WhApply 以及它的所有托盘记录。
    /// </summary>
    bool SyncApply(IDbClient old, WhApply apply) {
        // A missing apply, or one with an empty applyId, counts as done and returns true, so the
        // caller still marks it migrated.
        if (!apply) {
            return true;
        }
        var applyId = apply.applyId;
        if (applyId.IsEmpty()) {
            return true;
        }
        // The apply's existing pallets are revoked first, so each call rebuilds its pallet set
        // instead of adding to it. Breaking is checked after the revoke, so stopping here leaves
        // those pallets revoked and not yet saved again.
        var revokeError = Api.WhMigrate.RevokePalletsByApply(apply.Key);
        if (Program.Breaking) {
            return false;
        }
        if (revokeError.NotEmpty()) {
            Logger.Write(this, $"清理入库申请 {applyId} 的托盘失败。", revokeError);
            return false;
        }
        // Only pallets whose latest tapplystoragein row (highest id per pallet) belongs to this
        // applyid are taken, so a pallet later listed under another apply belongs to that apply.
        // Duplicate numbers are removed.
        var pallets = Apewer.TextUtility.Distinct(old.Column(@$"
select y.pallet
from (select pallet, max(id) as id from tapplystoragein group by pallet) x
left join tapplystoragein y on x.id = y.id
where y.applyid = '{Apewer.Source.SourceUtility.Escape(applyId, 0)}'
order by y.pallet
", true));
        // An apply without pallets returns true, so it is still marked migrated by the caller.
        if (pallets.IsEmpty()) {
            Logger.Write(this, $"入库申请 {applyId} 没有托盘。");
            return true;
        }
        // Each pallet number is escaped, and the list is joined with "','". The quotes in the
        // query then turn it into an IN list, for example P1 and P2 become ('P1','P2').
        var inSql = pallets.Select(x => Apewer.Source.SourceUtility.Escape(x, 0)).ToArray().Join("','");
        // For each pallet, the query takes its latest tstockinlog row and joins the out log,
        // container link, location, stock, user, and the mes_main packing, work order, product and
        // check data.
        var query = @$"
select
    i.palletno, l.stockid, s.name as stock_name, i.storagelocationid, l.locationname,
    wo.customer, wo.oemcustomer as customerdesc, wo.sale_order as ord_code,
    prd.crys_type_desc, prd.cell_qty, prd.mod_spec_value,
    pc.check_status, pc.create_date as check_create_date, cs.check_status_desc,
    i.id as in_id, i.createuser as in_user_name, iu.nickname as in_user_nick, i.createtime as in_create, i.status as in_status, 
    o.id as out_id, o.createuser as out_user_name, o.createtime as out_create, o.stockouttype as out_type,
    cp.id as combine_id, cp.containerno as container_no, cp.createuser as conbine_user_name, cp.createtime as combine_create, cp.status as combine_status,
    p.*
from (
    select ins.* from (
        select palletno, max(id) as id from tstockinlog where palletno in ('{inSql}') group by palletno
    ) ids
    left join tstockinlog ins on ins.id = ids.id
) i
left join tstockoutlog o on o.stockinlogid = i.id
left join tcontainerpallet cp on cp.palletno = i.palletno
left join tstoragelocation l on i.storagelocationid = l.id
left join tstock s on l.stockid = s.id
left join mes_auth.dbo.df_user iu on iu.username = i.createuser
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = i.palletno
left join mes_main.dbo.wo_mfg wo on p.workorder = wo.workorder
left join mes_main.dbo.config_products prd on p.product_code = prd.product_code
left join mes_main.dbo.pallets_check pc on pc.check_nbr = p.check_nbr
left join mes_main.dbo.df_check_status cs on pc.check_status = cs.check_status
-- left join mes_auth.dbo.df_user u on  [operator] = u.username
";
        using var queryResult = old.Query(query);
        if (Program.Breaking) {
            return false;
        }
        // Unlike the other queries, a failure here is logged and returns false instead of
        // throwing.
        if (!queryResult.Success) {
            Logger.Write(this, $"查询 {applyId} 的托盘失败。", queryResult.Message);
            return false;
        }
        var rows = queryResult.Rows;
        if (rows < 1) {
            Logger.Write(this, $"查询 {applyId} 的托盘为空。");
            return true;
        }
        // Fill maps columns onto WhPackPallets by name. Any count that differs from Rows is
        // treated as a failure, so that index i below reads the same row the model came from.
        var modelItems = queryResult.Fill<WhPackPallets>();
        if (modelItems.Length != rows) {
            Logger.Write(this, applyId, $"填充托盘模型失败，填充了 {modelItems.Length} / {rows} 行。");
            return false;
        }
        for (var i = 0; i < rows; i++) {
            var item = modelItems[i];
            // The pallet Key is the MD5 of pallet_nbr. SyncCombine and SyncBack build PalletKey
            // the same way from the pallet number.
            item.Key = item.pallet_nbr.MD5();
            item.Flag = 1;
            item.Created = queryResult.DateTime(i, "in_create").Stamp();
            // Updated takes the stock-out time. When it ends up 0, it is replaced by Created at
            // the end of the loop.
            item.Updated = queryResult.DateTime(i, "out_create").Stamp();
            item.Profile = Profile;
            item.applyKey = apply.Key;
            item.applyId = applyId;
            item.OldID = queryResult.Int64(i, "in_id");
            item.stock_in_stamp = queryResult.DateTime(i, "in_create").Stamp();
            item.userName = queryResult.Text(i, "in_user_name");
            item.UserNick = queryResult.Text(i, "in_user_nick");
            // Warehouse and location keys are "old-" plus the legacy ids, matching the Keys
            // written by SyncStock and SyncLocation.
            item.warehouse_key = "old-" + queryResult.Text(i, "stockid");
            item.warehouse_name = queryResult.Text(i, "stock_name");
            item.location_key = "old-" + queryResult.Text(i, "storagelocationid");
            item.location_name = queryResult.Text(i, "locationname");
            item.container_nbr = queryResult.Text(i, "container_nbr");
            item.pack_date = queryResult.DateTime(i, "pack_date")?.Lucid();
            item.end_time = queryResult.DateTime(i, "end_time")?.Lucid();
            // Legacy in-status values -1, 2 and 4 are kept as they are, 3 becomes 9, and any other
            // value becomes 0. For example, a pallet with legacy status 3, assembled, is stored
            // with status 9.
            var sourceStatus = queryResult.Int32(i, "in_status");
            var localStatus = 0;
            if (sourceStatus == -1) { // 旧版 -1 是退库
                localStatus = -1;
            }
            else if (sourceStatus == 2) { // 旧版 2 是在库
                localStatus = 2;
            }
            else if (sourceStatus == 3) { // 旧版 3 是已组装
                localStatus = 9;
            }
            else if (sourceStatus == 4) { // 旧版 4 是已拼柜
                localStatus = 4;
            }
            item.status = localStatus;
            // Only a positive combine_id sets combine_key, as "old-" plus the tcontainerpallet id.
            // This matches the Key SyncCombine gives that link.
            var combineId = queryResult.Int64(i, "combine_id");
            if (combineId > 0) {
                item.combine_key = "old-" + combineId;
            }
            if (item.Updated == 0) {
                item.Updated = item.Created;
            }
        }
        var saveError = Api.WhMigrate.Add(modelItems, null);
        if (saveError.NotEmpty()) {
            Logger.Write(this, $"保存入库申请 {applyId} 的托盘失败。", saveError);
            return false;
        }
        return true;
    }

    /// <summary>
    /// 同步柜记录。
    /// </summary>
    bool SyncContainers(IDbClient old) {
        // maxId is not used in the query, which reads every tcontainer row each run. It only feeds
        // the single-row shortcut below, while DeliverySave decides whether anything is written.
        var maxId = Api.WhMigrate.MaxOldId<WhContainer>();
        if (Program.Breaking) {
            return false;
        }
        var query = @"
select c.*, s.maxsinstatus, complete.complete_dt
from tcontainer c
left join (
	select c.containerno, max(i.status) as maxsinstatus
	from tcontainer c
	left join tcontainerpallet cp on cp.containerno = c.containerno
	left join tstockinlog i on i.palletno = cp.palletno
	left join tstockoutlog o on o.stockinlogid = i.id
	where o.id is not null
	group by c.containerno
) s on c.containerno = s.containerno
left join (
    select c.containerno, max(cp.createtime) complete_dt
    from tcontainer c
    left join tcontainerpallet cp on c.containerno = cp.containerno
    where c.state = 'complete'
    group by c.containerno
) complete on c.containerno = complete.containerno
order by c.id
";
        using var oldQuery = old.Query(query);
        if (Program.Breaking) {
            return false;
        }
        if (!oldQuery.Success) { throw new SqlException(oldQuery); }
        var rows = oldQuery.Rows;
        if (rows < 1) {
            return true;
        }
        // With exactly one legacy container and saved containers already present, the step is
        // skipped.
        if (rows == 1 && maxId > 0) {
            return true;
        }
        var deliveries = new List<WhDeliveryOrder>();
        var batches = new List<WhDeliveryBatch>();
        var containers = new List<WhContainer>();
        var transports = new List<WhTransport>();
        for (var i = 0; i < rows; i++) {
            if (Program.Breaking) {
                return false;
            }
            var moment = DateTime.Now;
            var containerCode = oldQuery.Text(i, "containerno");
            // Rows with an empty containerno produce none of the four records.
            if (containerCode.IsEmpty()) {
                continue;
            }
            var oldId = oldQuery.Int64(i, "id");
            // The four records made from one container share the key "old-" plus the tcontainer
            // id. They point at one another through ord_key, BatchKey and ContainerKey.
            var deliveryKey = "old-" + oldId;
            var batchKey = deliveryKey;
            var containerKey = deliveryKey;
            var transportKey = deliveryKey;
            // maxsinstatus is the highest stock-in status among the container's pallets that have
            // an out record.
            var maxsinstatus = oldQuery.Int32(i, "maxsinstatus");
            var oldState = oldQuery.Text(i, "state");
            var isSailed = maxsinstatus == 3;
            var isCompleted = oldState == "complete";
            // Sailed takes precedence over complete. maxsinstatus 3 gives transport status 3
            // whatever the state, otherwise state "complete" gives 2, and anything else gives 1.
            var transportStatus = isSailed ? 3 : isCompleted ? 2 : 1;
            var powergrade = oldQuery.Text(i, "powergrade");
            var igrade = oldQuery.Text(i, "igrade");
            var finalgrade = oldQuery.Text(i, "finalgrade");
            var modulespec = oldQuery.Text(i, "modulespec");
            var color = oldQuery.Text(i, "color");
            var celltype = oldQuery.Text(i, "celltype");
            var frame = oldQuery.Text(i, "frame");
            var jbox = oldQuery.Text(i, "jbox");
            var bartype = oldQuery.Text(i, "bartype");
            var materialcompany = oldQuery.Text(i, "materialcompany");
            var plateno = oldQuery.Text(i, "plateno");
            var driverType = oldQuery.Text(i, "drivertype");
            var drivePlate = oldQuery.Text(i, "driveno");
            var driverName = oldQuery.Text(i, "driver");
            var driverPhone = oldQuery.Text(i, "driverphone");
            var billlading = oldQuery.Text(i, "billlading");
            var shipmentcarton = oldQuery.Text(i, "shipmentcarton");
            var shipmentuser = oldQuery.Text(i, "shipmentuser");
            var sealno = oldQuery.Text(i, "");
            var batchnumber = oldQuery.Text(i, "batchnumber");
            var ordcode = oldQuery.Text(i, "");
            var noticetime = oldQuery.DateTime(i, "noticetime");
            var shipdate = oldQuery.DateTime(i, "shipdate");
            var customno = oldQuery.Text(i, "customno");
            // power is the powergrade column read as a number, while the grade fields keep text.
            // The delivery status is 9 when sailed and 1 otherwise.
            var delivery = new WhDeliveryOrder() {
                Key = deliveryKey,
                Flag = 1,
                Created = moment.Stamp(),
                Updated = moment.Stamp(),
                Profile = Profile,
                OldID = oldId,
                ord_no = containerCode,
                power = oldQuery.Double(i, "powergrade"),
                current_grade = igrade,
                final_grade = finalgrade,
                customer = customno,
                delivery_type = 1,
                delivery_time = noticetime.Stamp(),
                status = isSailed ? 9 : 1,
                source = "WMS",
            };
            // The batch status is 2 when sailed and 1 otherwise.
            var batch = new WhDeliveryBatch() {
                Key = batchKey,
                Flag = 1,
                Created = moment.Stamp(),
                Updated = moment.Stamp(),
                Profile = Profile,
                OldID = oldId,
                batch_no = containerCode,
                ord_key = delivery.Key,
                ord_no = delivery.ord_no,
                status = isSailed ? 2 : 1,
            };
            // ReadyStamp takes complete_dt, the latest pallet link time, which the query fills
            // only for containers in state "complete".
            var container = new WhContainer() {
                Key = containerKey,
                Flag = 1,
                Created = moment.Stamp(),
                Updated = moment.Stamp(),
                Profile = Profile,
                OldID = oldId,
                BatchKey = batch.Key,
                Code = containerCode,
                Status = transportStatus,
                ReadyStamp = oldQuery.DateTime(i, "complete_dt").Stamp(),
                PowerGrade = powergrade,
                CurrentGrade = igrade,
                FinalGrade = finalgrade,
                ModuleSpec = modulespec,
                ModuleColor = color,
                CellType = celltype,
                Frame = frame,
                Jbox = jbox,
                BarType = bartype,
            };
            var transport = new WhTransport() {
                Key = transportKey,
                Flag = 1,
                Created = moment.Stamp(),
                Updated = moment.Stamp(),
                Profile = Profile,
                OldID = oldId,
                ContainerKey = container.Key,
                LogisticsCompany = materialcompany,
                ContainerNo = plateno,
                AutoModel = driverType,
                AutoPlate = drivePlate,
                DriverName = driverName,
                DriverPhone = driverPhone,
                BillNo = billlading,
                CartonNo = shipmentcarton,
                SenderName = shipmentuser,
                SealNo = sealno,
                BatchNo = batchnumber,
                OrderCode = ordcode,
                NoticeStamp = noticetime.Stamp(),
                SailStamp = shipdate.Stamp(),
            };
            deliveries.Add(delivery);
            batches.Add(batch);
            containers.Add(container);
            transports.Add(transport);
        }
        // Rows are ordered by c.id, so lastOldId is the highest legacy id among containers with a
        // number. DeliverySave compares each type's saved maximum against it.
        var lastOldId = deliveries.Count > 0 ? deliveries[deliveries.Count - 1].OldID : 0;
        // The four types are saved in order: delivery orders, batches, containers, transports. A
        // failure or Breaking stops before the types after it.
        if (!DeliverySave(deliveries, "发货通知单", lastOldId)) {
            return false;
        }
        if (Program.Breaking) {
            return false;
        }
        if (!DeliverySave(batches, "发货批次", lastOldId)) {
            return false;
        }
        if (Program.Breaking) {
            return false;
        }
        if (!DeliverySave(containers, "柜", lastOldId)) {
            return false;
        }
        if (Program.Breaking) {
            return false;
        }
        if (!DeliverySave(transports, "运输信息", lastOldId)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 作废原有记录后保存新的记录；最后一条记录已存在时跳过。
    /// </summary>
    bool DeliverySave<T>(List<T> records, string modelCaption, long lastOldID) where T : Record, new() {
        // An empty list returns true without revoking anything.
        if (records.Count < 1) {
            return true;
        }
        // When the highest saved OldID of T equals the last legacy id, the saved set counts as
        // current and nothing is written. For example, saved 120 against legacy 120 skips, while a
        // new container 121 rewrites every record. Changes to existing containers are therefore
        // written only once a new container appears.
        if (Api.WhMigrate.MaxOldId<T>() == lastOldID) {
            return true;
        }
        // RevokeAll runs before Add, so the new list replaces every record of T. If Add then
        // fails, the earlier records remain revoked and the method returns false.
        var revokeError = Api.WhMigrate.RevokeAll<T>();
        if (revokeError.NotEmpty()) {
            Logger.Write(this, $"作废【{modelCaption}】记录失败。", revokeError);
            return false;
        }
        var saveError = Api.WhMigrate.Add(records.ToArray(), null);
        if (saveError.NotEmpty()) {
            Logger.Write(this, $"保存【{modelCaption}】记录失败。", saveError);
            return false;
        }
        Logger.Write(this, $"已保存【{modelCaption}】记录 {records.Count} 行。");
        return true;
    }

    /// <summary>
    /// 同步拼柜记录。
    /// </summary>
    bool SyncCombine(IDbClient old) {
        // Reads pages of at most 3000 rows. Each page re-reads maxId from saved records, so
        // progress depends on the previous page's OldIDs being stored. For example, 7000 new rows
        // are read as 3000, 3000 and 1000, and a fourth, empty query returns true.
        while (true) {
            if (Program.Breaking) {
                return false;
            }
            var maxId = Api.WhMigrate.MaxOldId<WhCombine>();
            if (Program.Breaking) {
                return false;
            }
            const int take = 3000;
            var query = @$"
select top {take} cp.*, u.nickname, c.id as containerid
from tcontainerpallet cp
left join mes_auth.dbo.df_user u on cp.createuser = u.username
left join tcontainer c on c.containerno = cp.containerno
where cp.id > {maxId}
order by cp.id
";
            using var oldQuery = old.Query(query);
            if (Program.Breaking) {
                return false;
            }
            if (!oldQuery.Success) { throw new SqlException(oldQuery); }
            var rows = oldQuery.Rows;
            if (rows < 1) {
                return true;
            }
            Logger.Write(this, $"找到 {rows} / {take} 行拼柜记录待保存。");
            var models = new List<WhCombine>(rows);
            for (var i = 0; i < rows; i++) {
                // ContainerKey is "old-" plus the tcontainer id found through containerno,
                // matching SyncContainers. PalletKey is the MD5 of palletno, matching the pallet
                // Key.
                var model = new WhCombine() {
                    Key = "old-" + oldQuery.Int64(i, "id"),
                    Flag = 1,
                    Created = oldQuery.DateTime(i, "createtime").Stamp(),
                    Updated = oldQuery.DateTime(i, "createtime").Stamp(),
                    Profile = Profile,
                    OldID = oldQuery.Int64(i, "id"),
                    SubID = oldQuery.Int64(i, "sub_id"),
                    UserNick = oldQuery.Text(i, "nickname"),
                    ContainerKey = "old-" + oldQuery.Int64(i, "containerid"),
                    PalletKey = oldQuery.Text(i, "palletno").MD5()
                };
                models.Add(model);
            }
            var saveError = Api.WhMigrate.Add(models.ToArray(), null);
            if (saveError.NotEmpty()) {
                Logger.Write(this, $"保存拼柜记录失败。", saveError);
                return false;
            }
            Logger.Write(this, $"已保存 {rows} 行拼柜记录。");
        }
    }

    /// <summary>
    /// 同步旧版仓库中的退库记录。
    /// </summary>
    bool SyncBack(IDbClient old) {
        // There is no Breaking check in this step. It reads only stock-in rows with status -1
        // whose out record has stockouttype 2, above the last saved id.
        var maxId = Api.WhMigrate.MaxOldId<WhBackLog>();
        var queryMyQL = @$"
select
	i.id, i.palletno, o.createtime, i.storagelocationid as locationid, sl.locationname, sl.stockid, s.name as stockname,
	i.status, o.id, o.stockouttype, u.nickname
from tstockinlog i
left join tstockoutlog o on o.stockinlogid = i.id
left join tstoragelocation sl on sl.id = i.storagelocationid
left join tstock s on s.id = sl.stockid
--left join mes_auth.dbo.df_user u on u.username = o.createuser
left join whs_base.dbo.users u on o.createuser = u.id
where i.status = -1 and o.stockouttype = 2 and i.id > {maxId}
order by i.id
";
        using var oldQuery = old.Query(queryMyQL);
        // A failed query returns true without logging, and a failed save below also returns true,
        // so this step never stops the run.
        if (!oldQuery.Success) {
            return true;
        }
        var rows = oldQuery.Rows;
        if (rows < 1) {
            return true;
        }
        Logger.Write(this, $"在旧版仓库中找到 {rows} 行退库记录。");
        var records = new List<WhBackLog>(rows);
        for (var i = 0; i < rows; i++) {
            var createtime = oldQuery.DateTime(i, "createtime").Stamp();
            var id = oldQuery.Int64(i, "id");
            var locationid = oldQuery.Int64(i, "locationid");
            var stockid = oldQuery.Int64(i, "stockid");
            var stockouttype = oldQuery.Int64(i, "stockouttype");
            var palletno = oldQuery.Text(i, "palletno");
            var locationname = oldQuery.Text(i, "locationname");
            var stockname = oldQuery.Text(i, "stockname");
            var nickname = oldQuery.Text(i, "nickname");
            // ActionType holds stockouttype, which the filter limits to 2. Stock and location keys
            // use the "old-" form of SyncStock and SyncLocation.
            var recordItem = new WhBackLog() {
                Key = "old-" + id,
                Flag = 1,
                Created = createtime,
                Updated = createtime,
                Profile = Profile,
                BackStamp = createtime,
                PalletKey = palletno.MD5(),
                PalletNo = palletno,
                ActionType = stockouttype,
                StockID = stockid,
                StockKey = "old-" + stockid,
                StockName = stockname,
                LocationID = locationid,
                LocationKey = "old-" + locationid,
                LocationName = locationname,
                UserNick = nickname,
                OldID = id,
            };
            records.Add(recordItem);
        }
        var saveError = Api.WhMigrate.Add(records.ToArray(), null);
        if (saveError.NotEmpty()) {
            Logger.Write(this, "保存退库记录失败。", saveError);
            return true;
        }
        Logger.Write(this, $"已保存 {rows} 行退库记录。");
        return true;
    }

    /// <summary>
    /// 同步组设。
    /// </summary>
    bool SyncModule(IDbClient old) {
        // Loops until ListPalletForSyncModule returns no pallets, Breaking is set, or a step
        // fails. Each saved batch must drop out of that list, or the same pallets are read again.
        while (true) {
            if (Program.Breaking) {
                return false;
            }
            var pallets = Api.WhMigrate.ListPalletForSyncModule();
            if (Program.Breaking) {
                return false;
            }
            // Duplicates are removed before the empty check and before building the IN list.
            pallets = Apewer.TextUtility.Distinct(pallets).ToArray();
            if (pallets.IsEmpty()) {
                Logger.Write(this, $"没有获取到待同步组件的托盘。");
                return true;
            }
            if (Program.Breaking) {
                return false;
            }
            var palletIn = pallets.Select(x => Apewer.Source.SourceUtility.Escape(x, 0)).ToArray().Join("','");
            // The log carries an MD5 of the joined pallet list, a short mark for the batch,
            // instead of the list itself.
            Logger.Write(this, $"开始同步 {pallets.Length} 个托盘的组件。", $"MD5={palletIn.MD5()}");
            // Each pallet gets the applyid of its latest tapplystoragein row, plus all of its
            // assembly_status rows, reached through pack_pallets.
            var sql = @$"
select 
    a.applyid, asm.*
from (
    select y.applyid, y.pallet
    from (select pallet, max(id) as id from tapplystoragein group by pallet) x
    left join tapplystoragein y on x.id = y.id
) a
left join mes_main.dbo.pack_pallets p on a.pallet = p.pallet_nbr
left join mes_main.dbo.assembly_status asm on asm.pallet_nbr = p.pallet_nbr
where a.pallet in ('{palletIn}')
";
            using var query = old.Query(sql);
            if (Program.Breaking) {
                return false;
            }
            if (!query.Success) {
                Logger.Write(this, $"查询组件异常。", query.Message, pallets.Join(","));
                return false;
            }
            var rows = query.Rows;
            // Zero rows counts as a failure and ends the step with false.
            if (rows < 1) {
                Logger.Write(this, $"查询组件失败，无记录。", query.Message, pallets.Join(","));
                return false;
            }
            var models = query.Fill<assembly_status>();
            if (models.Length != rows) {
                Logger.Write(this, $"填充组件模型失败，已填充 {models.Length} / {rows} 行。", query.Message, pallets.Join(","));
                return false;
            }
            {
                // 状态改为已保存，防止重复保存。
                var moment = DateTime.Now;
                for (var i = 0; i < rows; i++) {
                    var item = models[i];
                    item.Migrated = 1;
                    item.applyId = query.Text(i, "applyid");
                    // The Key combines applyId and serial_nbr, for example the MD5 of "A1|S9". The
                    // same serial under the same apply always gets the same key.
                    item.Key = (item.applyId + "|" + item.serial_nbr).MD5();
                    item.Flag = 1;
                    // One moment serves the whole batch, so all rows share Created and Updated.
                    // The legacy dates are converted with Lucid.
                    item.Created = moment.Lucid();
                    item.Updated = moment.Lucid();
                    item.create_date = query.DateTime(i, "create_date").Lucid();
                    item.last_update = query.DateTime(i, "last_update").Lucid();
                    item.pack_date = query.DateTime(i, "pack_date").Lucid();
                }
            }
            // All assembly rows of the batch are saved in one call, and then the loop asks for the
            // next pallets.
            var saveError = Api.WhMigrate.Add(models, null);
            if (saveError.NotEmpty()) {
                Logger.Write(this, $"保存组件失败。", saveError, pallets.Join(","));
                return false;
            }
            Logger.Write(this, $"已保存 {pallets.Length} 个托盘的 {models.Length} 个组件。");
        }
    }
}
