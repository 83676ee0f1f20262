using System;

namespace One.MesReport.Model
{
    public class QCBadInfo
    {
        public string serial_nbr { get; set; }

        public DateTime time { get; set; }
    }

    //一部帕累托
    public class Plato
    {
        /// <summary>
        /// 不良归类代码
        /// </summary>
        public string defect_type_name { get; set; }

        /// <summary>
        /// 不良归类描述
        /// </summary>
        public string defect_type_desc { get; set; }

        /// <summary>
        /// 归类个数
        /// </summary>
        public long num { get; set; }

        /// <summary>
        /// 百分比
        /// </summary>
        public string prop { get; set; }

        /// <summary>
        /// 总百分比
        /// </summary>
        public string totalprop { get; set; }

    }

    //收焊工段一条线体数量
    public class QualitySiteQty
    {
        //总数
        public long total { get; set; }

        //不合格数量
        public long rejectsQty { get; set; }

        //合格数量
        public long normalQty { get; set; }
    }
}
