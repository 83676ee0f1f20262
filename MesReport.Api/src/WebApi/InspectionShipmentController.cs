/*
 * Exposes two POST endpoints that check a container's pallets before inspection-loading and then
 * record it. Both actions look up the container's pallets with
 * LCLMSDalobj.QueryPalletinfoAndStockInfo and run the same chain of state checks on each pallet.
 * QueryContainerInfo only reports the result and returns the pallet list. InspectionShipment also
 * collects the pallets' stock ids, builds a tcontainer record from the request, and passes all of
 * it to InspectionShipmentMSDalobj. Each field creates its own data-access object when the
 * controller is constructed.
 */
using Warehouse.Code;
using Warehouse.DAL;
using Warehouse.DAL.LCL;
using Warehouse.DAL.InspectionShipment;
using Warehouse.DAL.Shipment;
using Warehouse.Models;
using Apewer.AspNetBridge;
using System.Collections.Generic;
using System.Web;
using Apewer.AspNetBridge.Interfaces;
using System;
using System.Net.Http;
using Newtonsoft.Json;
namespace Warehouse.WebApi
{
    public  class InspectionShipmentController : ApiController
    {
        whModel db = new whModel();
        LCLDal LCLDalobj = new LCLDal();
        /// <summary>
        /// Provides the pallet and stock lookup that both actions depend on.
        /// </summary>
        LCLMSDal LCLMSDalobj = new LCLMSDal();
        ShipmentDal ShipmentDalobj = new ShipmentDal();
        /// <summary>
        /// Performs the single write made by this controller, in the InspectionShipment action.
        /// </summary>
        InspectionShipmentMSDal InspectionShipmentMSDalobj = new InspectionShipmentMSDal();
        [Route("api/InspectionShipment/QueryContainerInfo")]
        [HttpPost]
        public IHttpActionResult QueryContainerInfo(dynamic para)
        {
            // The container number sent by the client in para.container is the only lookup key.
            string content = Convert.ToString(para.container);
            // Only the SQL Server database type is handled here; every other setting goes to the
            // else branch.
            if (Common.DBType == (int)Common.enumDBType.MSSqlServer)
            {
                List<Object> userList = LCLMSDalobj.QueryPalletinfoAndStockInfo(content);
                // A null list is taken to mean the container number is wrong, so the request fails
                // with that message.
                if (userList == null)
                {
                    return Json(new
                    {
                        msg = "fail",
                        ds = "柜号不正确",
                    });
                }
                //判断托盘 是否存在拼柜
                foreach (dynamic item in userList)
                {
                    // The order of the checks matters: a "doing" status is tested before any stock
                    // status. The first pallet that matches a check ends the request, so only that
                    // one pallet is reported. Stock statuses "3", "1", "-1", empty and "4" are
                    // rejected, with messages that read as already shipped, applied for inbound,
                    // returned, not in stock and already inspection-loaded. Any other stock status
                    // passes.
                    if (item.status.ToString() == "doing")
                    {
                        string palletno1 = item.palletno.ToString();
                        return Json(new
                        {
                            msg = "fail",
                            ds = "托盘:" + palletno1 + "正在拼柜",
                        });
                    }
                    else if (item.stockstatus.ToString() == "3")
                    {
                        string palletno2 = item.palletno.ToString();
                        return Json(new
                        {
                            msg = "fail",
                            ds = "托盘:" + palletno2 + "已经出货",
                        });
                    }
                    else if (item.stockstatus.ToString() == "1")
                    {
                        string palletno3 = item.palletno.ToString();
                        return Json(new
                        {
                            msg = "fail",
                            ds = "托盘:" + palletno3 + "是申请入库状态",
                        });
                    }
                    else if (item.stockstatus.ToString() == "-1")
                    {
                        string palletno4 = item.palletno.ToString();
                        return Json(new
                        {
                            msg = "fail",
                            ds = "托盘:" + palletno4 + "已经退库",
                        });
                    }
                    else if (item.stockstatus.ToString() == "")
                    {
                        string palletno5 = item.palletno.ToString();
                        return Json(new
                        {
                            msg = "fail",
                            ds = "托盘:" + palletno5 + "未入库",
                        });
                    }
                    else if (item.stockstatus.ToString() == "4")
                    {
                        string palletno6 = item.palletno.ToString();
                        return Json(new
                        {
                            msg = "fail",
                            ds = "托盘:" + palletno6 + "已经监装",
                        });
                    }
                }

                // Reached only when no pallet failed a check. This includes an empty list, which
                // succeeds with no pallets. The pallet rows are wrapped as info.info in the
                // response.
                return Json(new
                {
                    msg = "success",
                    ds = "",
                    info = new
                    {
                        info = userList
                    }
                });
            }
            else
            {
                // For non-SQL-Server configurations the action returns null instead of a JSON
                // body.
                return null;
            }
        }
        [Route("api/InspectionShipment/InspectionShipment")]
        [HttpPost]
        public IHttpActionResult InspectionShipment(dynamic para)
        {
            // This action has no database-type branch and always queries through the SQL Server
            // data-access object.
            string content = Convert.ToString(para.container);
            //根据柜号查询对应的托盘号
            List<Object> userList = LCLMSDalobj.QueryPalletinfoAndStockInfo(content);
            // The null check and the per-pallet checks below repeat those in QueryContainerInfo,
            // so the save path applies the same rules.
            if (userList == null)
            {
                return Json(new
                {
                    msg = "fail",
                    ds = "柜号不正确",
                });
            }
            // Gathers the stock id of every pallet on the container, for the data-access call
            // below.
            List<int> stockid = new List<int>();
            foreach (dynamic item in userList)
            {
                // The id is added before the status checks. A failing pallet returns straight
                // away, so a partial list is never used. The cast requires stockid to convert to
                // int at runtime.
                stockid.Add((int)item.stockid);
                //判断托盘 是否存在拼柜
                if (item.status.ToString() == "doing")
                {
                    string palletno1 = item.palletno.ToString();
                    return Json(new
                    {
                        msg = "fail",
                        ds = "托盘:" + palletno1 + "正在拼柜",
                    });
                }
                else if (item.stockstatus.ToString() == "3")
                {
                    string palletno2 = item.palletno.ToString();
                    return Json(new
                    {
                        msg = "fail",
                        ds = "托盘:" + palletno2 + "已经出货",
                    });
                }
                else if (item.stockstatus.ToString() == "1")
                {
                    string palletno3 = item.palletno.ToString();
                    return Json(new
                    {
                        msg = "fail",
                        ds = "托盘:" + palletno3 + "是申请入库状态",
                    });
                }
                else if (item.stockstatus.ToString() == "-1")
                {
                    string palletno4 = item.palletno.ToString();
                    return Json(new
                    {
                        msg = "fail",
                        ds = "托盘:" + palletno4 + "已经退库",
                    });
                }
                else if (item.stockstatus.ToString() == "")
                {
                    string palletno5 = item.palletno.ToString();
                    return Json(new
                    {
                        msg = "fail",
                        ds = "托盘:" + palletno5 + "未入库",
                    });
                }
                else if (item.stockstatus.ToString() == "4")
                {
                    string palletno6 = item.palletno.ToString();
                    return Json(new
                    {
                        msg = "fail",
                        ds = "托盘:" + palletno6 + "已经监装",
                    });
                }
            }
            //添加柜号信息          
            global::Warehouse.Models.whMS.tcontainer info = new global::Warehouse.Models.whMS.tcontainer();
            // The container header comes from the nested para.shipmentinfo object, mapped field by
            // field into the tcontainer columns.
            info.customno = Convert.ToString(para.shipmentinfo.CustomerNo);
            info.driveno = Convert.ToString(para.shipmentinfo.DriveNo);
            info.driver = Convert.ToString(para.shipmentinfo.Driver);
            info.driverphone = Convert.ToString(para.shipmentinfo.DriverPhone);
            info.drivertype = Convert.ToString(para.shipmentinfo.DriveType);
            info.materialcompany = Convert.ToString(para.shipmentinfo.MaterialCompany);
            info.shipmentuser = Convert.ToString(para.shipmentinfo.Shipmentuser);
            info.plateno = Convert.ToString(para.shipmentinfo.PlateNo);
            info.billlading = Convert.ToString(para.shipmentinfo.BillLading);
            info.shipmentcarton = Convert.ToString(para.shipmentinfo.ShipmentCarton);
            //监装
            bool f = InspectionShipmentMSDalobj.InspectionShipment(content, info, stockid);
            // On success the reply carries only a message and no data.
            if (f)
            {
                return Json(new
                {
                    msg = "success",
                    ds = "监装成功",
                });

            }
            else
            {
                // A false result gives a generic failure message, with no detail on the cause.
                return Json(new
                {
                    msg = "fail",
                    ds = "监装失败",
                });
            }
        }
    }
}
