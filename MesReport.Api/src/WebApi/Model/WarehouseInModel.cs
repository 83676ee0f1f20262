/*
 * One packed component row. id and pack_seq are ints; everything else, grades and dates included,
 * stays a string.
 */
using System.Data.OleDb;

namespace Warehouse.WebApi.Model
{
    public class WarehouseInModel
    {
        //出入库数据
        public int id { get; set; }         //ID
        public string serial_nbr { get; set; }  //组件
        /// <summary>
        /// pack_seq is numeric, so it defaults to 0 when unset and can be compared as a number
        /// without parsing, unlike the string fields.
        /// </summary>
        public int pack_seq { get; set; }
        public string workorder { get; set; }
        public string power_grade { get; set; }  //档位
        public string current_grade { get; set; }  //档位
        public string Module_Color { get; set; }
        public string final_grade { get; set; }   //最终档位
        public string pack_date { get; set; }  // 包装日期
        public string source_desc { get; set; }   //类型
        public string palletno { get; set; }
        public string inboundDate { get; set; }
        public string outboundDate { get; set; }
    }
}
