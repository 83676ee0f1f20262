/*
 * Entity mapped to wh.tcontainer. One row describes a shipping container: its state, a set of
 * product attribute columns, a free-text condition, transport and driver details, the module
 * count, and the shipping and packing users. The attribute columns from powergrade through
 * modulespec have the same names as those in wh.tlocationcondition. IsLimitConditionFlg says
 * whether those attributes restrict the container.
 */
namespace Warehouse.Models
{
    using System;
    using System.Data.Entity;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("wh.tcontainer")]
    public class tcontainer
    {
        public long id { get; set; }

        [StringLength(45)]
        public string ContainerNo { get; set; }

        [StringLength(45)]
        public string State { get; set; }

        [StringLength(45)]
        public string powergrade { get; set; }

        [StringLength(45)]
        public string color { get; set; }

        [StringLength(45)]
        public string igrade { get; set; }

        [StringLength(45)]
        public string celltype { get; set; }

        [StringLength(45)]
        public string finalgrade { get; set; }

        /// <summary>
        /// This is a string even though it holds a quantity, so numeric comparisons must parse it
        /// first.
        /// </summary>
        [StringLength(45)]
        public string cellqty { get; set; }

        [StringLength(45)]
        public string frame { get; set; }

        [StringLength(45)]
        public string jbox { get; set; }

        [StringLength(45)]
        public string bartype { get; set; }

        [StringLength(45)]
        public string modulespec { get; set; }

        /// <summary>
        /// Allows up to 300 characters, wider than the 45-character limit on every other string
        /// column in this class.
        /// </summary>
        [StringLength(300)]
        public string condiction { get; set; }

        //客户编号
        [StringLength(45)]
        public string CustomerNo { get; set; }

        //供应商编号
        [StringLength(45)]
        public string MaterialCompany { get; set; }

        //车牌号
        [StringLength(45)]
        public string PlateNo { get; set; }

        //司机
        [StringLength(45)]
        public string Driver { get; set; }

        //司机手机号
        [StringLength(45)]
        public string DriverPhone { get; set; }

        //运输类型,自备车、物流等
        [StringLength(45)]
        public string DriveType { get; set; }

        //运输工号
        [StringLength(45)]
        public string DriveNo { get; set; }

        //箱内组件数
        public int? Count { get; set; }

        //Ship出货人工号
        [StringLength(45)]
        public string shipmentuser { get; set; }

        //打包人工号
        [StringLength(45)]
        public string createuser { get; set; }

        /// <summary>
        /// Nullable here, but the whMS tcontainer requires a creation time, so copying a row from
        /// this type to that one needs a null check.
        /// </summary>
        public DateTime? createtime { get; set; }

        //是否限制条件,1:则限制,0:不限制
        public int? IsLimitConditionFlg { get; set; }
    }
}
