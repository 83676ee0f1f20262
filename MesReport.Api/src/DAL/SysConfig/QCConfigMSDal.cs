/*
 * Reads and sets the quality-check enable flag kept in the tqcisenables table through whMSModel.
 */
using System.Linq;
using Warehouse.Models;
using Warehouse.Models.mesModel;
using Warehouse.Models.whMS;

namespace Warehouse.DAL.SysConfig
{
    /// <summary>
    /// 质检系统参数管理
    /// </summary>
    public class QCConfigMSDal
    {
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="setValue"></param>
        /// <returns></returns>
        public int SetQCConfig(string setValue)
        {
            using (whMSModel base_hbk = new whMSModel())
            {
                // The update has no filter, so isenable is set on every row in the table; returns
                // the affected row count.
                return base_hbk.tqcisenables.Update(x => new tqcisenable() { isenable = setValue });
            }
        }

        /// <summary>
        /// 查询参数
        /// </summary>
        /// <returns></returns>
        public tqcisenable QueryQCConfig()
        {
            using (whMSModel base_hbk = new whMSModel())
            {
                // Returns the first row, or null when the table is empty.
                return base_hbk.tqcisenables.FirstOrDefault();
            }
        }

    }
}
