/*
 * Reads, creates and updates the sequence counter kept in seq_ctrl_wo_zx for each workshop and
 * plan date. Query returns null when no row exists for the pair. Create adds a row, and Update
 * overwrites seq_nbr on matching rows.
 */
using Warehouse.Models.mesModel;
using System.Linq;
namespace Warehouse.DAL.Config.WorkOrderSequence
{
    public class WorkOrderSequence
    {
        /// <summary>
        /// 根据分厂和计划时间段查询
        /// </summary>
        /// <param name="Workshop"></param>
        /// <param name="PlanDate"></param>
        /// <returns></returns>
        public seq_ctrl_wo_zx Query(string Workshop, string PlanDate)
        {
            using (var context = new mesModel())
            {
                // PlanDate is compared as a string, so it must use the same text form as the
                // stored plan_date; FirstOrDefault gives null on no match.
                return context.seq_ctrl_wo_zx.Where(a => a.area_code == Workshop && a.plan_date == PlanDate).FirstOrDefault();
            }
        }

        /// <summary>
        /// 修改顺序码
        /// </summary>
        /// <param name="Workshop"></param>
        /// <param name="PlanDate"></param>
        /// <param name="Qty"></param>
        /// <returns></returns>
        public int Update(string Workshop, string PlanDate, int Qty)
        {
            using (var context = new mesModel())
            {
                // Qty is narrowed to short for seq_nbr, so it must stay within short's range;
                // every row for the pair is set, and none if the pair has no row.
                return context.seq_ctrl_wo_zx.Where(a => a.area_code == Workshop && a.plan_date == PlanDate).Update(x => new seq_ctrl_wo_zx
                {
                    seq_nbr = (short)Qty
                });
            }
        }

        /// <summary>
        /// 创建序列码
        /// </summary>
        /// <param name="Sequence"></param>
        /// <returns></returns>
        public int Create(seq_ctrl_wo_zx Sequence)
        {
            using (var context = new mesModel())
            {
                context.seq_ctrl_wo_zx.Add(Sequence);
                return context.SaveChanges();
            }
        }

    }
}
