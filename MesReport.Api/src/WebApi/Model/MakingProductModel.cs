/*
 * Filter and result shapes: MakingProductModel carries query filters, ResponseData is one detail
 * row, the two wrapper classes pair a summary list with a detail list, and MadeInModel counts
 * serials per area and process.
 */
using System;
using System.Collections.Generic;
namespace Warehouse.WebApi.Model
{
    /// <summary>
    /// None of the filters is validated, so every string and the work-order list may be null when a
    /// client leaves them out.
    /// </summary>
    public class MakingProductModel
    {
        public string AreaCode { get; set; }

        public string ShiftType { get; set; }

        public string Line { get; set; }

        public string ClassShift { get; set; }

        public string ProcessCode { get; set; }

        public string WksId { get; set; }

        public string Grade { get; set; }

        /// <summary>
        /// Only WorkOrder is a list; every other filter takes one string value.
        /// </summary>
        public List<string> WorkOrder { get; set; }

        public string OrderCode { get; set; }

        public string BeginTime { get; set; }

        public string EndTime { get; set; }

        public string SerialNum { get; set; }

    }

    /// <summary>
    /// All twenty-six fields are strings, including VisitData, so values reach the client exactly
    /// as they were filled in.
    /// </summary>
    public class ResponseData
    {
        public string WksId { get; set; }
        public string WksName { get; set; }
        public string AreaName { get; set; }
        public string ProcessName { get; set; }
        public string ShiftName { get; set; }
        public string ExteriorGrade { get; set; }
        public string ElGrade { get; set; }
        public string FinalGrade { get; set; }
        public string CurrentGrade { get; set; }
        public string PowerGrade { get; set; }
        public string Eldef { get; set; }
        public string Wgdef { get; set; }
        public string ClassName { get; set; }
        public string WorkOrder { get; set; }
        public string ProductCode { get; set; }
        public string OrderCode { get; set; }
        public string SerialNbr { get; set; }
        public string Operator { get; set; }
        public string OperatorName { get; set; }
        public string StatusName { get; set; }
        public string OtherUser { get; set; }
        public string VisitData { get; set; }
        public string LaminatorPosition { get; set; }
        public string CELLLINECODE { get; set; }
        public string CELLLINENAME { get; set; }
        public string PROCESSNAME { get; set; }
    }

    /// <summary>
    /// Typed variant: DetailList holds ResponseData rows while ShowList stays untyped.
    /// </summary>
    public class MakingProductreModel
    {
        public List<Object> ShowList { get; set; }

        public List<ResponseData> DetailList { get; set; }
    }

    /// <summary>
    /// Fully untyped variant in which both lists accept any object.
    /// </summary>
    public class MakingProductReturnModel
    {
        public List<Object> ShowList { get; set; }

        public List<Object> DetailList { get; set; }
    }

    /// <summary>
    /// Nothing here ties the three values together; Serials.Length equaling Count minus MadeIn
    /// depends entirely on the code that fills them.
    /// </summary>
    public class MadeInModel
    {
        /// <summary>
        /// 制程名
        /// </summary>
        public string AreaName { get; set; }
        /// <summary>
        /// 工序名
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// 总数
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 有产出的数量
        /// </summary>
        public int MadeIn { get; set; }

        /// <summary>
        /// 未产出的条码
        /// </summary>
        public object[] Serials { get; set; }
    }
}
