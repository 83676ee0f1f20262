/*
 * Maps one rm_mesmetail_check row through the Apewer.Source Table and Column attributes, deriving
 * from RmRecord. Every column is NVarChar of length 191 except NccResult, which is an integer.
 * Times such as CheckTime, OutTime and ReturnTime are therefore kept as text, not as date types,
 * so any ordering or comparison of them is textual. The row also holds handler key and name pairs
 * for two steps, NCC return numbers with error text, return departments, workshop code and name,
 * product code and status.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_mesmetail_check; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_mesmetail_check", "rm")]
    public class MesMetailCheck : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string applicant { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CheckTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string HandlerKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string HandlerName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        /// <summary>
        /// Integer column, the only non-text one in this record; an unset value is 0.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnOutNO { get; set; }

        /// <summary>
        /// NworkOrder and workOrder are two separate columns, both text.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string NworkOrder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutHandlerKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutHandlerName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutReturnDepartment { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string productCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReturnTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockReturnDepartment { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockReturnNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workOrder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Workshop { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string WorkshopName { get; set; }
    }
}
