/*
 * Shared models for the open interface: Letter records an issued key for an App with its IP and a
 * validity window, and the remaining classes are plain property bags for orders, purchase orders,
 * material delivery plans and workorders. Letter is the only type with logic, and its constructor
 * fills every property at creation. Order and Workorder are what the edit, get and list responses
 * return, and AddPurchaseOrderRequest and AddMaterialDeliveryPlanRequest each hold a list of
 * detail rows.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using One;

namespace One.MesGroup.Open.Models
{
    /// <summary>
    /// 对接标识。
    /// </summary>
    [Serializable]
    public sealed class Letter
    {

        /// <summary>
        /// 获取或设置标识代码。
        /// </summary>
        public String Sample { get; set; }

        /// <summary>
        /// 获取或设置应用。
        /// </summary>
        public App App { get; set; }

        /// <summary>
        /// 获取或设置 IP。
        /// </summary>
        public String IP { get; set; }

        /// <summary>
        /// 获取或设置生成时间。
        /// </summary>
        public DateTime Moment { get; set; }

        /// <summary>
        /// 获取或设置失效时间。
        /// </summary>
        public DateTime Expires { get; set; }

        /// <summary>
        /// 初始化数据。
        /// </summary>
        /// <param name="app">应用。</param>
        /// <param name="ip">IP。</param>
        public Letter(App app, String ip = null)
        {
            // A null app is rejected up front because Expires reads app.Seconds.
            if (app == null) throw new ArgumentNullException(nameof(app));
            // Sample takes a new value from Apewer.TextUtility.Key on each construction.
            Sample = Apewer.TextUtility.Key();
            App = app;
            IP = ip;
            // Moment is local time from DateTime.Now, and Expires is measured from it.
            Moment = DateTime.Now;
            // Math.Max keeps the lifetime at least one second: app.Seconds of 0 or -5 gives Moment
            // plus 1 second, while 300 gives Moment plus 5 minutes.
            Expires = Moment.AddSeconds(Math.Max(1, app.Seconds));
        }
    }

    [Serializable()]
    public class Order
    {
        public String Code { get; set; }
        public String CreateTime { get; set; }
        public String BeginTime { get; set; }
        public String EndTime { get; set; }
        public String Creator { get; set; }
        public String ProductCode { get; set; }
        public String Customer { get; set; }
        /// <summary>
        /// Counts are Int32 and times are strings; Type is a plain integer code.
        /// </summary>
        public Int32 TotalNum { get; set; }
        public Int32 OfflineNum { get; set; }
        public Int32 OnlineNum { get; set; }
        public Int32 InboundNum { get; set; }
        public Int32 SaleNum { get; set; }
        public String PowerGear { get; set; }
        public String PowerGearRange1 { get; set; }
        public String PowerGearRange2 { get; set; }
        public Int32 Type { get; set; }
    }
}


namespace One.MesGroup.Open.Models
{
    class Request
    {

    }

    public class AddPurchaseOrderRequest
    {
        public string DocumentNo { get; set; }
        public string DocumentId { get; set; }
        public string Profile { get; set; }
        /// <summary>
        /// DocumentDetail is a list of OrderDetail rows and stays null unless the caller assigns
        /// it.
        /// </summary>
        public List<OrderDetail> DocumentDetail { get; set; }

        public string Type { get; set; }
    }

    public class OrderDetail
    {
        public string LineId { get; set; }
        public string ContractNo { get; set; }
        public string PurchaseOrderNo { get; set; }
        public string MaterialCode { get; set; }
        public string SupplierCode { get; set; }
        public string AgencySupplierCode { get; set; }
        /// <summary>
        /// Quantities and rates here are strings, so any rounding or parsing is up to whoever
        /// builds or reads them.
        /// </summary>
        public string PlanArrivalNumber { get; set; }   //小数点后保留6位
        public string PlanArrivalTime { get; set; }
        public string UnitId { get; set; }
        public string AstUnitId { get; set; }
        public string ChangeRate { get; set; }
        public string Profile { get; set; }
        public string OrderBillType { get; set; }
        public string OrderBusinessType { get; set; }
        public string ContractBillType { get; set; }
        public string ContractBusinessType { get; set; }
        public string BuyerCode { get; set; }
        public string BuyerDepartmentCode { get; set; }
        public string CellGrade { get; set; }
        public string CellColor { get; set; }
        public string CellEff { get; set; }
        public string CellUop { get; set; }
        public string CurrentGrade { get; set; }
        /// <summary>
        /// IsGiveAway is the only Int32 on OrderDetail and defaults to 0.
        /// </summary>
        public Int32 IsGiveAway { get; set; }
    }

    [Serializable()]
    public class DeletePurchaseOrderRequest
    {
        /// <summary>
        /// Identifies the purchase order to delete by number, id and Profile, the same three keys
        /// AddPurchaseOrderRequest carries.
        /// </summary>
        public string DocumentNo { get; set; }
        public string DocumentId { get; set; }
        public string Profile { get; set; }
    }

    public class AddMaterialDeliveryPlanRequest
    {
        public string SaleNo { get; set; }
        /// <summary>
        /// BusinessType and deliveryTime are long, while MaterialSaleTime is a string.
        /// </summary>
        public long BusinessType { get; set; }
        public string MaterialSaleTime { get; set; }
        public long deliveryTime { get; set; }
        public string Profile { get; set; }
        public List<MaterialDeliveryDetail> MaterialDeliveryDetail { get; set; }
    }

    public class MaterialDeliveryDetail
    {
        public string LineId { get; set; }
        public string BillNo { get; set; }
        public string MaterialCode { get; set; }
        public string discripTionOfGoods { get; set; }
        /// <summary>
        /// Number is a Double here, unlike the string quantities in OrderDetail, and IsGift is a
        /// long.
        /// </summary>
        public Double Number { get; set; }
        public string CustomerCode { get; set; }
        public string Customer { get; set; }
        public long IsGift { get; set; }
        public string CellGrade { get; set; }
        public string CellColor { get; set; }
        public string CellEff { get; set; }
        public string CellUop { get; set; }
        public string CurrentGrade { get; set; }
        public string ERPSaleOrder { get; set; }
    }

    [Serializable()]
    public class Workorder
    {
        public String Code { get; set; }
        public String AreaCode { get; set; }
        public String AreaDesc { get; set; }
        public String TypeCode { get; set; }
        public String TypeDesc { get; set; }
        public String OrderCode { get; set; }
        public String OrderTypeCode { get; set; }
        public String OrderTypeDesc { get; set; }
        public String Customer { get; set; }
        public String OEMCustomer { get; set; }
        public String ProductCode { get; set; }
        public String ProductGrade { get; set; }
        /// <summary>
        /// Counts are Int64, wider than the int counts in the edit and set-number requests, so
        /// assigning those into Workorder needs no cast.
        /// </summary>
        public Int64 PlanNum { get; set; }
        public Int64 WarnNum { get; set; }
        public Int64 TargetNum { get; set; }
        public String BeginTime { get; set; }
        public String EndTime { get; set; }
        public String CreateTime { get; set; }
    }


}
