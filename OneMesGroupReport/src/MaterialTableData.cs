using System.Data.SqlClient;
using Apewer;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One;
using One.Excel;

namespace One.MesGroup.Report
{
    /// <summary>
    /// 物料类别清单
    /// </summary>
    public class MaterialTableData
    {
        /// <summary>
        /// ID and id are separate properties, because C# names are case-sensitive, so neither
        /// mirrors the other and each must be set on its own. ID is the only property here without
        /// a Caption attribute, so it is the one member given no column label. Renaming either
        /// property to differ only by case from the other would clash in any code that matches
        /// these properties by name without regard to case. Adding a Caption to ID would give it a
        /// label alongside the 序号 column that id already carries.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        [Caption("序号")]
        public long id { get; set; }

        /// <summary>
        /// 工单号
        /// </summary>
        [Caption("工单号")]
        public string wo_code { get; set; }

        /// <summary>
        /// 产品编码
        /// </summary>
        [Caption("产品编码")]
        public string prd_code { get; set; }

        /// <summary>
        /// 产品工艺类型
        /// </summary>
        [Caption("产品工艺类型")]
        public string prd_process { get; set; }

        /// <summary>
        /// 子批号
        /// </summary>
        [Caption("子批号")]
        public string lot_nbr { get; set; }

        /// <summary>
        /// 物料类别
        /// </summary>
        [Caption("物料类别")]
        public string part_type { get; set; }

        /// <summary>
        /// 物料明细信息
        /// </summary>
        [Caption("物料明细信息")]
        public string part_detail { get; set; }

        /// <summary>
        /// 流程代码
        /// </summary>
        [Caption("流程代码")]
        public string process_code { get; set; }

        /// <summary>
        /// 流程描述
        /// </summary>
        [Caption("流程描述")]
        public string process_desc { get; set; }

        /// <summary>
        /// 变更时间戳
        /// </summary>
        [Caption("变更时间戳")]
        public long log_stamp { get; set; }

        /// <summary>
        /// 变更日期
        /// </summary>
        [Caption("变更日期")]
        public string log_date { get; set; }

        /// <summary>
        /// 变更时间
        /// </summary>
        [Caption("变更时间")]
        public string log_time { get; set; }

        /// <summary>
        /// 车间代码
        /// </summary>
        [Caption("车间代码")]
        public string area_code { get; set; }

        /// <summary>
        /// 车间描述
        /// </summary>
        [Caption("车间描述")]
        public string area_desc { get; set; }

        /// <summary>
        /// 线别代码
        /// </summary>
        [Caption("线别代码")]
        public string line_id { get; set; }

        /// <summary>
        /// 线别描述
        /// </summary>
        [Caption("线别描述")]
        public string line_desc { get; set; }

        /// <summary>
        /// 班组代码
        /// </summary>
        [Caption("班组代码")]
        public long shift_type { get; set; }

        /// <summary>
        /// 班组描述
        /// </summary>
        [Caption("班组描述")]
        public string shift_desc { get; set; }

        /// <summary>
        /// 变更类型（0 初始化，1 变更）
        /// </summary>
        [Caption("变更类型（0 初始化，1 变更）")]
        public long change_type { get; set; }

    }
}
