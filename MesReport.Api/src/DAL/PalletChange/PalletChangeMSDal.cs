/*
 * Validates and carries out swapping one pallet for another in the container-loading records,
 * using the whMS entity context. QueryLot finds the container a pallet is loaded into and passes
 * that container number to LCLMSDal to fetch its pallet and stock details. Change checks the old
 * pallet (loaded, latest stock log not 2 or 3) and the new pallet (not loaded, latest log not 2 or
 * 3, known to LCLMSDal), compares the old pallet's container attributes with the new pallet's
 * product, then rewrites the pallet number in the loading rows. Each method opens and disposes its
 * own context, so calls share no state. Failures come back as message strings, and Change returns
 * "success" only after every check passes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Warehouse.Models.whMS;
using Warehouse.DAL.LCL;
using System.Data.Entity;
using Apewer;
using One.MesReport;
namespace Warehouse.DAL.PalletChange
{
    public class PalletChangeMSDal
    {

        /// <summary>
        /// 根据托盘号查询托盘和库存信息
        /// </summary>
        /// <param name="Pallet">托盘号</param>
        /// <returns>查询结果</returns>
        public List<object> QueryLot(string Pallet)
        {
            using (whMSModel context = new whMSModel())
            {
                //根据托盘号查询托盘拼柜信息
                List<tcontainerpallet> list = context.tcontainerpallets.Where(p => p.palletno == Pallet).ToList();

                //如果这个托盘没有拼柜信息 就返回null
                if (list.Count == 0)
                {
                    // Callers get null rather than an empty list when the pallet has no loading
                    // row, so they must check for null.
                    return null;
                }
                //从拼柜信息提取柜号，然后调用 QueryPalletinfoAndStockInfo 这个方法查询 托盘和库存信息并返回

                LCLMSDal lCLMSDal = new LCLMSDal();
                // Only the first loading row is used, so if a pallet appears in several, the
                // container chosen depends on query order.
                return lCLMSDal.QueryPalletinfoAndStockInfo(list.FirstOrDefault().containerno);
            }

        }

        /// <summary>
        /// 换托盘
        /// </summary>
        /// <param name="Old">旧托盘</param>
        /// <param name="New">新托盘</param>
        /// <returns></returns>
        public string Change(string Old, string New)
        {
            // The query pairs the old pallet's loading row with its stock log of highest id, which
            // counts as the latest, and yields the container number and that log's status.
            using (whMSModel context = new whMSModel())
            {
                //通过旧托盘号查找拼柜信息和最新的库存log
                var con = context.tcontainerpallets.SelectMany(a => context.tstockinlogs.Where(b => b.palletno == a.palletno).DefaultIfEmpty(), (a, b) => new { a, b }).Where(
                        a => a.a.palletno == Old && a.b.id == context.tstockinlogs.Where(c => c.palletno == Old).Max(c => c.id)
                    ).Select(a => new { a.a.containerno, a.b.status }).FirstOrDefault();
                //判断旧托盘是否拼柜，没有则报错
                if (con == null)
                {
                    return $"托盘:{Old}没有拼柜";

                }
                //如果旧托盘已经入库
                if (con.status.HasValue && Convert.ToInt16(con.status) == 2)
                {
                    return $"托盘:{Old}已经入库";

                }
                //如果旧托盘已经出货
                if (con.status.HasValue && Convert.ToInt16(con.status) == 3)
                {
                    return $"托盘:{Old}已经出货";

                }
                //如果新托盘已有拼柜记录
                if (context.tcontainerpallets.Any(a => a.palletno == New))
                {
                    return $"托盘:{New}已经拼柜";

                }
                //判断新托盘库存log是否为入库或出库状态
                tstockinlog stockinlog = context.tstockinlogs.Where(a => a.id == context.tstockinlogs.Where(c => c.palletno == New).Max(c => c.id)).FirstOrDefault();
               
                // With no stock log the new pallet has no status to block it and goes on to the
                // attribute checks.
                if (stockinlog != null)
                {
                    if (stockinlog.status == 2)
                    {
                        return $"托盘:{New}已经入库";

                    }
                    else if (stockinlog.status == 3)
                    {
                        return $"托盘:{New}已经出货";

                    }
                }

                //查询旧托盘所在柜子的瓦数，电流，颜色，组件规格，电池数量，最终等级等信息，与新托盘比较，有误则返回错误
                tcontainer Servelet = context.tcontainers.FirstOrDefault(a => a.containerno == context.tcontainerpallets.FirstOrDefault(b => b.palletno == Old).containerno);
                LCLMSDal lCLMSDal = new LCLMSDal();
                // The rows are dynamic, so the attribute reads below are resolved at run time;
                // only the first row is compared.
                dynamic product = lCLMSDal.QueryPalletAndProduct(New).FirstOrDefault();
                if (product == null)
                {
                    return $"新托盘{New}不存在";
                }
                // Each attribute check is skipped when the container's field is null, so an unset
                // field accepts any value; otherwise the container's value must equal the product
                // value's string form, and the first mismatch ends the call.
                if (Servelet.powergrade != null && Servelet.powergrade != product.powergrade.ToString())
                {
                    return "旧托盘与新托盘的柜号功率不一致";
                }
                if (Servelet.igrade != null && Servelet.igrade != product.igrade.ToString())
                {
                    return "旧托盘与新托盘的柜号电流不一致";
                }
                if (Servelet.color != null && Servelet.color != product.color.ToString())
                {
                    return "旧托盘与新托盘的柜号颜色不一致";
                }
                if (Servelet.finalgrade != null && Servelet.finalgrade != product.finalgrade.ToString())
                {
                    return "旧托盘与新托盘的柜号最终等级不一致";
                }
                if (Servelet.cellqty != null && Servelet.cellqty != product.cellqty.ToString())
                {
                    return "旧托盘与新托盘的柜号电池数量不一致";
                }
                if (Servelet.bartype != null && Servelet.bartype != product.bartype.ToString())
                {
                    return "旧托盘与新托盘的柜号晶体类型不一致";
                }
                if (Servelet.modulespec != null && Servelet.modulespec != product.modulespec.ToString())
                {
                    return "旧托盘与新托盘的柜号组件规格不一致";
                }
                //替换成功
                context.tcontainerpallets.Where(a => a.palletno == Old).Update(x => new tcontainerpallet() { palletno = New });

                // This is reached only after every check above has passed and the loading rows
                // have been rewritten to the new pallet number.
                return "success";
            }
        }
    }
}
