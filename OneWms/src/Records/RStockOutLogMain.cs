/*
 * Maps a row of rm_stock_out_log_main in the rm schema: the header of a stock-out, with bill
 * number, departments, executor and operator, line stock, out type, project, orders and status,
 * plus NccCgeneralhid, NccReturnNO, NccResult and NccErrMsg. Text properties are NVarChar of
 * length 191, and Status and NccResult are integers.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stock_out_log_main; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stock_out_log_main", "rm")]
    public class RStockOutLogMain : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string AreaCode { get; set; }

        /// <summary>
        /// bill_no keeps its snake-case property name, unlike its neighbours.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DepartmentCodeOne { get; set; }

        /// <summary>
        /// DepartmentCodeTwo, LineStockName, OperatorName and OutType name their columns explicitly
        /// in snake case. Neighbours such as DepartmentCodeOne and OperatorKey leave the name to
        /// the attribute's default.
        /// </summary>
        [Column("department_code_two", ColumnType.NVarChar, 191)]
        public string DepartmentCodeTwo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ExecutorKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ExecutorName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LineStockId { get; set; }

        [Column("line_stock_name", ColumnType.NVarChar, 191)]
        public string LineStockName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OperatorKey { get; set; }

        [Column("operator_name", ColumnType.NVarChar, 191)]
        public string OperatorName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutTime { get; set; }

        [Column("out_type", ColumnType.NVarChar, 191)]
        public string OutType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Project { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SaleOrder { get; set; }

        /// <summary>
        /// Status is declared with ColumnType.Integer, while NccResult has only a bare Column,
        /// though both are int.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WorkOrder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        [Column]
        public int NccResult { get; set; }
    }
}
