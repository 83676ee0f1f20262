/*
 * Records shipment details on a container looked up by its number, and sets status 4 on the given
 * stock-in log rows, all through one whMSModel context. InspectionShipment copies the shipment
 * fields from the passed tcontainer onto the stored one. It then builds an id list for a raw SQL
 * update and saves.
 */
using System;
using System.Linq;
using Warehouse.Models;
using Warehouse.Models.mesModel;
using System.Data.Entity;
using System.Collections.Generic;
using Warehouse.Models.whMS;
using tcontainer = Warehouse.Models.whMS.tcontainer;

namespace Warehouse.DAL.InspectionShipment
{
    public class InspectionShipmentMSDal
    {
        public bool InspectionShipment(string Container, tcontainer Shipmentinfo, List<int> StockId)
        {
            using (whMSModel whEntities = new whMSModel())
            {
                var container = whEntities.tcontainers.Where(a => a.containerno == Container);
                if (container == null)
                {
                    return false;
                }
                // If no container matches, nothing changes and the method returns false, so the
                // stock-in log rows are not touched either.
                var temp = container.FirstOrDefault();
                if (temp == null)
                {
                    return false;
                }
                temp.customno = Shipmentinfo.customno;
                temp.driver = Shipmentinfo.driver;
                temp.driverphone = Shipmentinfo.driverphone;
                temp.drivertype = Shipmentinfo.drivertype;
                temp.materialcompany = Shipmentinfo.materialcompany;
                temp.plateno = Shipmentinfo.plateno;
                temp.shipmentuser = Shipmentinfo.shipmentuser;
                temp.driveno = Shipmentinfo.driveno;
                // The shipment time comes from the server clock, not from Shipmentinfo.
                temp.shipmenttime = DateTime.Now;
                temp.billlading = Shipmentinfo.billlading;
                temp.shipmentcarton = Shipmentinfo.shipmentcarton;

                // Builds the IN list: ids [12, 15] give "12,15," and the trailing comma is cut
                // below, leaving "12,15". An empty list skips the update, but the container fields
                // are still saved.
                string sstockId = "";
                foreach (int item in StockId)
                {
                    sstockId += item.ToString() + ",";
                }
                if (sstockId.Length > 0)
                {
                    sstockId = sstockId.Remove(sstockId.Length - 1, 1);

                    var sql = "update wh.dbo.tstockinlog set status =4 where id in(" + sstockId + ")";

                    whEntities.ExecuteSqlCommand(sql);
                }

                whEntities.SaveChanges();

                return true;
            }
        }
    }
}
