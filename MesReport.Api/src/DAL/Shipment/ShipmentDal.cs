/*
 * Records a container shipment. It copies the carrier and customer fields onto the stored
 * container row, marks the listed stock-in records with status 3 in one raw update, and then
 * saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models;

namespace Warehouse.DAL.Shipment
{
    public class ShipmentDal
    {

        public bool ShipmentContainer(string Container, tcontainer Shipmentinfo, List<object> StockInfo)
        {
            using (var Context = new whModel())
            {

              var container =   Context.tcontainers.Where(a => a.ContainerNo == Container).FirstOrDefault();

                // An unknown container number returns false and changes nothing.
                if (container == null)
                    return false;

                tcontainer temp = container;
                temp.CustomerNo = Shipmentinfo.CustomerNo;
                temp.Driver = Shipmentinfo.Driver;
                temp.DriverPhone = Shipmentinfo.DriverPhone;
                temp.DriveType = Shipmentinfo.DriveType;
                temp.MaterialCompany = Shipmentinfo.MaterialCompany;
                temp.PlateNo = Shipmentinfo.PlateNo;
                temp.shipmentuser = Shipmentinfo.shipmentuser;
                temp.DriveNo = Shipmentinfo.DriveNo;


                string ids = "";

                foreach (var item in StockInfo)
                {
                    // Each item must expose a stockid convertible to Int64. Because each value
                    // passes through the conversion, the IN list holds only digits and commas; for
                    // example, stock ids 5 and 12 give "5,12,".
                    ids += Convert.ToInt64((object)((dynamic)item).stockid) + ",";
                }

                // Drops the trailing comma, so "5,12," becomes "5,12". StockInfo must not be
                // empty: an empty ids string makes Remove throw ArgumentOutOfRangeException.
                ids = ids.Remove(ids.Length - 1, 1);

                string str = "update wh.tstockinlog set status =3 where id in(" + ids + ")";

                Context.ExecuteSqlCommand(str);

                Context.SaveChanges();

                return true;

            }
        }

    }
}
