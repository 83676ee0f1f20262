/*
 * Maps each row of the js_mes.rt_eqp_flash table onto one object through data-annotation
 * attributes. The class has no logic, so every rule it keeps comes from those attributes and from
 * the property types. A row is identified by work order, module and test time together, so one
 * module can have many rows under one work order as long as their timestamps differ. Text columns
 * are capped by StringLength, which data-annotation validation checks. Numeric readings are
 * doubles: a leading group of them cannot be null, and the rest stay null when no value is
 * present.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel {
    /// <summary>
    /// The class maps to the table named here, so renaming the class does not change which table it
    /// reads and writes.
    /// </summary>
    [Table("js_mes.rt_eqp_flash")]
    public class rt_eqp_flash
    {
        /// <summary>
        /// WorkOrder_ID, Module_ID and TEST_DATETIME each carry [Key] and together form one
        /// composite key. The Column Order values 0, 1 and 2 fix each property's position in that
        /// key, so a lookup by key must pass the values in that order.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(40)]
        public string WorkOrder_ID { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(40)]
        public string Module_ID { get; set; }

        /// <summary>
        /// As a non-nullable DateTime, an unset value is DateTime.MinValue rather than null.
        /// Because it is part of the key, this timestamp is the only thing that keeps apart two
        /// rows for the same module in the same work order.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        public DateTime TEST_DATETIME { get; set; }

        /// <summary>
        /// REMARK and FLAG have no counterpart in rt_mid_flash, so a row copied between the two
        /// classes loses them.
        /// </summary>
        [StringLength(50)]
        public string REMARK { get; set; }

        [StringLength(50)]
        public string FLAG { get; set; }

        [StringLength(500)]
        public string TITLE { get; set; }

        [StringLength(500)]
        public string CommentValue { get; set; }

        [StringLength(50)]
        public string OP { get; set; }

        [StringLength(500)]
        public string DATAFILE { get; set; }

        [StringLength(500)]
        public string MODTYPE { get; set; }

        /// <summary>
        /// PMAX, FF, VOC, ISC and VPM are plain doubles, so a missing reading loads or saves as 0
        /// and cannot be told apart from a measured 0. From IPM on, the doubles are nullable and
        /// keep an absent value as null.
        /// </summary>
        public double PMAX { get; set; }

        public double FF { get; set; }

        public double VOC { get; set; }

        public double ISC { get; set; }

        public double VPM { get; set; }

        public double? IPM { get; set; }

        public double? IRR { get; set; }

        public double? CIRR { get; set; }

        public double? TMOD { get; set; }

        public double? CTMOD { get; set; }

        public double? RS { get; set; }

        public double? RSH { get; set; }

        public double? CELLEFF { get; set; }

        public double? MODEFF { get; set; }

        public double? VLD { get; set; }

        public double? IVLD { get; set; }

        public double? PVLD { get; set; }

        public double? RCCC { get; set; }

        public double? LAMPVOLTAGE { get; set; }

        public double? FREQUENCY { get; set; }

        public double? SWEEPDELAY { get; set; }

        public double? SWEEPLENGTH { get; set; }

        public double? SLOPE { get; set; }

        public double? SWEEPDIRECTION { get; set; }

        public double? LAMPI { get; set; }

        public double? LOADV { get; set; }

        public double? INTV { get; set; }

        /// <summary>
        /// 响应度 2
        /// </summary>
        public double? RCCC2 { get; set; }

        /// <summary>
        /// 响应度 3
        /// </summary>
        public double? RCCC3 { get; set; }

        /// <summary>
        /// 响应度 4
        /// </summary>
        public double? RCCC4 { get; set; }

        /// <summary>
        /// 光照强度 2
        /// </summary>
        public double? INTV2 { get; set; }

        /// <summary>
        /// 光照强度 3
        /// </summary>
        public double? INTV3 { get; set; }

        /// <summary>
        /// 光照强度 4
        /// </summary>
        public double? INTV4 { get; set; }

        public double? NUMPOINTS { get; set; }

        public double? PULSEWIDTH { get; set; }

        public double? PULSEWIDTH2 { get; set; }

        public double? PULSEWIDTH3 { get; set; }

        public double? PULSEWIDTH4 { get; set; }

        public double? TREF1 { get; set; }

        public double? TREF2 { get; set; }

        public double? TREF3 { get; set; }

        public double? TREF4 { get; set; }

        [StringLength(500)]
        public string IVCURVEDATAPATH { get; set; }

        [StringLength(500)]
        public string IVCURVEFILENAME { get; set; }

        /// <summary>
        /// MODULETYPE, CONDITION and LABELFILENAME each come as ten numbered slots, 1 to 10, all
        /// capped at 500 characters. Nothing here treats the slots as a list, so an eleventh slot
        /// would need its own property and column.
        /// </summary>
        [StringLength(500)]
        public string MODULETYPE1 { get; set; }

        [StringLength(500)]
        public string MODULETYPE2 { get; set; }

        [StringLength(500)]
        public string MODULETYPE3 { get; set; }

        [StringLength(500)]
        public string MODULETYPE4 { get; set; }

        [StringLength(500)]
        public string MODULETYPE5 { get; set; }

        [StringLength(500)]
        public string MODULETYPE6 { get; set; }

        [StringLength(500)]
        public string MODULETYPE7 { get; set; }

        [StringLength(500)]
        public string MODULETYPE8 { get; set; }

        [StringLength(500)]
        public string MODULETYPE9 { get; set; }

        [StringLength(500)]
        public string MODULETYPE10 { get; set; }

        [StringLength(500)]
        public string CONDITION1 { get; set; }

        [StringLength(500)]
        public string CONDITION2 { get; set; }

        [StringLength(500)]
        public string CONDITION3 { get; set; }

        [StringLength(500)]
        public string CONDITION4 { get; set; }

        [StringLength(500)]
        public string CONDITION5 { get; set; }

        [StringLength(500)]
        public string CONDITION6 { get; set; }

        [StringLength(500)]
        public string CONDITION7 { get; set; }

        [StringLength(500)]
        public string CONDITION8 { get; set; }

        [StringLength(500)]
        public string CONDITION9 { get; set; }

        [StringLength(500)]
        public string CONDITION10 { get; set; }

        [StringLength(500)]
        public string LABELFILENAME1 { get; set; }

        [StringLength(500)]
        public string LABELFILENAME2 { get; set; }

        [StringLength(500)]
        public string LABELFILENAME3 { get; set; }

        [StringLength(500)]
        public string LABELFILENAME4 { get; set; }

        [StringLength(500)]
        public string LABELFILENAME5 { get; set; }

        [StringLength(500)]
        public string LABELFILENAME6 { get; set; }

        [StringLength(500)]
        public string LABELFILENAME7 { get; set; }

        [StringLength(500)]
        public string LABELFILENAME8 { get; set; }

        [StringLength(500)]
        public string LABELFILENAME9 { get; set; }

        [StringLength(500)]
        public string LABELFILENAME10 { get; set; }

        /// <summary>
        /// Every value from CELLAREA through CURCORR is a nullable double, including NUMSERIES,
        /// NUMPARALLEL and PTCOUNT. Whole numbers in these columns therefore arrive as double and
        /// need converting before use as an int.
        /// </summary>
        public double? CELLAREA { get; set; }

        public double? MODULEAREA { get; set; }

        public double? NUMSERIES { get; set; }

        public double? NUMPARALLEL { get; set; }

        public double? PTCOUNT { get; set; }

        public double? LAMPDESIRED { get; set; }

        public double? TEMPCORR1 { get; set; }

        public double? TEMPCORR2 { get; set; }

        public double? VOLTCORR { get; set; }

        public double? CURCORR { get; set; }

        [StringLength(45)]
        public string IMPGrade { get; set; }

        public double? Eff { get; set; }
        public double? EnvTemp { get; set; }

        public double? SurfTemp { get; set; }

        /// <summary>
        /// Temp appears only in this class, and rt_mid_flash has workshop in its place, so the two
        /// classes share most columns but cannot be used in place of each other.
        /// </summary>
        public double? Temp { get; set; }
    }
}
