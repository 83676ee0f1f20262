/*
 * Reads and changes the warehouse stock-in records behind a battery return. The query methods join
 * stock-in logs to storage locations and left-join the containers recorded on each pallet, so
 * there is one row per container, or one row with an empty container code. ReturnStockPallet marks
 * a pallet's newest log row with status -1, and SetStockCondictionStatus changes the status of a
 * location's intake conditions. CheckOldLocationMoveToNewLocation compares a record's stored
 * condition with a target location's active one. Each method opens and disposes its own whMSModel
 * context, so no state is kept between calls.
 */
using Apewer;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Collections;
using System.Security.Cryptography;
using System.ComponentModel;
using Warehouse.Models.whMS;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using Apewer.Web;
using Warehouse.DAL;

namespace Warehouse.DAL.ReturnStock
{
    public class ReturnStockMSDal
    {
        /// <summary>
        /// 通过托码 将 托码的电池 回退库位  
        /// 将 托盘Id状态 -1
        /// </summary>
        public int ReturnStockPallet(string Pallet)
        {
            using (var mc = new whMSModel())
            {
                //通过托码 得到 当前最大Id
                var MaxId = mc.tstockinlogs.Where(a => a.palletno == Pallet).Max(a => a.id);
                // Only that one row is set to -1, and the number of changed rows is returned, so 0
                // means nothing matched.
                return mc.tstockinlogs.Where(a => a.palletno == Pallet && a.id == MaxId ).Update(x => new tstockinlog() { status = -1 });
            }
        }
        /// <summary>
        /// 通过 库位 修改库位下入库条件的状态
        /// </summary>
        public int SetStockCondictionStatus(int StockLoaction, string Status)
        {
            using (var mc = new whMSModel())
            {
                // Every condition row on the location is changed, not just one.
                // CheckOldLocationMoveToNewLocation only treats a condition as the location's live
                // rule when its status is "Y".
                return mc.tlocationconditions.Where(a => a.storagelocationid == StockLoaction).Update(x => new tlocationcondition() { status = Status });
            }
        }
        /// <summary>
        /// 查询托盘信息 可回退
        /// </summary>

        public IEnumerable<object> QueryStockInfoByPallet(string pallet)
        {
            using (var context = new whMSModel())
            {
                // The inner join drops logs whose location id has no location row. The filter
                // keeps only the pallet's newest log row, paired with each of its containers. If
                // the pallet has no logs, the subquery's MAX is NULL and no row matches.
                var list = context.tstockinlogs.Join(context.tstoragelocations, a => a.storagelocationid,
                     b => b.id, (a, b) => new { a, b }).SelectMany(chr => context.tcontainerpallets.Where(cp => cp.palletno == chr.a.palletno).DefaultIfEmpty(), (chr,  c ) => new { chr, c }).Where(chs => chs.chr.a.id == context.tstockinlogs.Where(a => a.palletno == pallet ).Max(a => a.id)).
                     Select(a => new { a.chr.a.palletno, a.chr.a.storagelocationid, a.chr.a.createtime, a.chr.b.locationname, a.chr.a.storagelocationconditionid, a.chr.a.status, containerno = a.c.containerno != null ? a.c.containerno : "" });
                if (list != null)
                {
                    // ToList runs the query while the context is still open; a deferred query
                    // would fail after the using block disposes it.
                    return list.ToList();
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        ///  条码查询电池信息 可回退
        /// </summary>       
        public IEnumerable<object> QueryStockInfoByContainer(string Container)
        {
            using (var context = new whMSModel())
            {
                // The container code sits inside the subquery, so only rows paired with that
                // container get a maximum to match. For example, pallet P1 has containers C1 and
                // C2 and logs 5 and 9: asking for C2 keeps only the row for log 9 with C2.
                var list = context.tstockinlogs.Join(context.tstoragelocations, a => a.storagelocationid,
                      b => b.id, (a, b) => new { a, b }).SelectMany(chv => context.tcontainerpallets.Where(cp => cp.palletno == chv.a.palletno).DefaultIfEmpty(), (chv, c) => new { chv, c }).Where(chw => chw.chv.a.id == context.tstockinlogs.Where(a => a.palletno == chw.c.palletno && chw.c.containerno == Container  ).Max(a => a.id)).
                      Select(a => new { a.chv.a.palletno, a.chv.a.storagelocationid, a.chv.a.createtime, a.chv.b.locationname, a.chv.a.storagelocationconditionid, a.chv.a.status, containerno = a.c.containerno != null ? a.c.containerno : "" });
                if (list != null)
                {
                    return list.ToList();
                }
                else
                {
                    return null;

                }
            }
        }

        /// <summary>
        /// 查询库位信息 可回退
        /// </summary>
        public IEnumerable<object> QueryLocationInfo(int StockLocation)
        {
            using (var context = new whMSModel())
            {
                // Every log at the location with status 2 is returned, not just each pallet's
                // newest one, with one row per container.
                return context.tstockinlogs.Join(context.tstoragelocations, a => a.storagelocationid,
                        b => b.id, (a, b) => new { a, b }).SelectMany(cie => context.tcontainerpallets.Where(cp => cp.palletno == cie.a.palletno).DefaultIfEmpty(), (cie, c) => new { cie, c }).Where(a => a.cie.a.storagelocationid == StockLocation && a.cie.a.status == 2).
                        Select(a => new { a.cie.a.palletno, a.cie.a.storagelocationid, a.cie.a.createtime, a.cie.b.locationname, a.cie.a.storagelocationconditionid, a.cie.a.status, containerno = a.c.containerno != null ? a.c.containerno : "" }).ToList();
            }
        }
        /// <summary>
        /// 新库位 校验
        /// </summary>
        public string CheckOldLocationMoveToNewLocation(int OldLocationCondictionId, int NewLocation)
        {
            using (var context = new whMSModel())
            {
                // The old condition is found by its own id, while the new one is found through the
                // location and must be active ("Y"). If several are active, whichever the database
                // returns first is used.
                var OldLoactionCondition = context.tlocationconditions.Where(a => a.id == OldLocationCondictionId).FirstOrDefault();
                var NewLocationCondition = context.tlocationconditions.Where(a => a.storagelocationid == NewLocation && a.status == "Y").FirstOrDefault();
                // A missing old condition is reported before the new location is considered.
                if (OldLoactionCondition == null)
                { return "旧库位没有入库条件"; }
                else if (NewLocationCondition == null)
                {
                    // A target with no active condition accepts any stock.
                    return "success";
                }
                else if (OldLoactionCondition.powergrade != NewLocationCondition.powergrade)
                { return "旧库位与新库位的功率不一致"; }
                else if (OldLoactionCondition.igrade != NewLocationCondition.igrade)
                { return "旧库位与新库位的电流不一致"; }
                else if (OldLoactionCondition.color != NewLocationCondition.color)
                { return "旧库位与新库位的颜色不一致"; }
                else if (OldLoactionCondition.finalgrade != NewLocationCondition.finalgrade)
                { return "旧库位与新库位的最终等级不一致"; }
                else if (OldLoactionCondition.cellqty != NewLocationCondition.cellqty)
                { return "旧库位与新库位的电池数量不一致"; }
                else if (OldLoactionCondition.bartype != NewLocationCondition.bartype)
                { return "旧库位与新库位的晶体类型不一致"; }
                else if (OldLoactionCondition.modulespec != NewLocationCondition.modulespec)
                { return "旧库位与新库位的组件规格不一致"; }

                // All seven fields matched; callers check for this exact string, since each
                // mismatch returns a different message.
                return "success";
            }
        }

    }
}
