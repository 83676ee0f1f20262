/*
 * Reads stock, stock-status, department, supplier and operator data from the ERP through
 * GalaxyClient, and turns warehouse location codes into the stock-location fields that ERP
 * documents expect. Each method builds its own client and request, so the calls share no state and
 * can run in any order. View calls deserialize into typed responses. Bill queries return JSON rows
 * as string arrays whose columns follow the order of the FieldKeys list. The two location helpers
 * make no ERP call: one picks a field by the code's first letter, and the other looks the key up
 * in the rm_stock_location table of the given warehouse database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using System.Data;
using One.MesGroup.VelriVex.Models;
using One.MesGroup.Kingdee;
using One.MesGroup.VelriVex.Models.BDOPERATOR;
using One.Wms;
using static Extensions;
using One.MesGroup.VelriVex.Models.DepInfo;

namespace One.MesGroup.VelriVex
{
    public class ErpCommonService
    {

        /// <summary>
        /// Returns only the Result part of the view response. The Id is sent along with the number
        /// and is empty by default.
        /// </summary>
        public StockStatusView StockStatusView(string number, string id = "")
        {
            var stockStatus = new StockStatus();
            var viewRequest = new StockStatusViewRequest { Number = number, Id = id };
            var client = new GalaxyClient();
            var res = client.View(stockStatus.FormId, viewRequest).Object<StockStatusViewResponse>();
            return res.Result;
        }
        /// <summary>
        /// Unlike StockStatusView, this returns the whole response and leaves any status check to
        /// the caller.
        /// </summary>
        public StockViewResponse StockView(string number, string id = "")
        {
            var stock = new Stock();
            var viewRequest = new StockViewRequest { Number = number, Id = id };
            var client = new GalaxyClient();
            return client.View(stock.FormId, viewRequest).Object<StockViewResponse>();
        }


        public string GetDepartNumber(string id)
        {
            // A blank id skips the remote call and yields an empty string. A failed response
            // status and a null Number also yield an empty string.
            if (string.IsNullOrWhiteSpace(id))
            {
                return "";
            }
            var depInfo = new DepInfo();
            var viewRequest = new { Id = id };
            var client = new GalaxyClient();
            var result = client.View(depInfo.FormId, viewRequest).Object<DepInfoViewResponse>();
            if (!result.Result.ResponseStatus.IsSuccess)
            {
                return "";
            }
            return result.Result.Result.Number ?? "";
        }


        public Dictionary<string, string> ListAllDepartment()
        {
            var dic = new Dictionary<string, string>();
            // Asks for up to 10000 departments with an always-true filter, and each returned row
            // is [FNumber, FName].
            var response = new { FormId = "BD_Department", FieldKeys = "FNumber,FName", FilterString = "1=1", Limit = 10000 };
            var client = new GalaxyClient();
            var res = client.ExecuteBillQuery(response);
            if (res.NotNull())
            {
                var resArr = Json.DeserializeObject<string[][]>(res);
                if (resArr.Length > 0)
                {
                    for (int i = 0; i < resArr.Length; i++)
                    {
                        // The number becomes the key and the name the value. A number that appears
                        // twice makes Dictionary.Add throw, and a null or empty result leaves the
                        // dictionary empty.
                        dic.Add(resArr[i][0], resArr[i][1]);
                    }
                }
            }
            return dic;
        }
        public Dictionary<string, string> ListAllSupplier()
        {
            var dic = new Dictionary<string, string>();
            // Uses the same query shape as ListAllDepartment, run against the supplier form.
            var response = new { FormId = "BD_Supplier", FieldKeys = "FNumber,FName", FilterString = "1=1", Limit = 10000 };
            var client = new GalaxyClient();
            var res = client.ExecuteBillQuery(response);
            if (res.NotNull())
            {
                var resArr = Json.DeserializeObject<string[][]>(res);
                if (resArr.Length > 0)
                {
                    for (int i = 0; i < resArr.Length; i++)
                    {
                        dic.Add(resArr[i][0], resArr[i][1]);
                    }
                }
            }
            return dic;
        }
         public string GetDifferentTypesPersonNumber(string type, string id)
        
{
            // Fetches up to 2000 operator entries filtered by the given type. It then matches id
            // against the last column, FEntity_FEntryId, and returns column 3, FEmpNumber, of the
            // first match. No rows or no match gives an empty string.
            var oPERATOR = new OPERATOR();
            var request = new
            {
                FormId = oPERATOR.FormId,
                FieldKeys = "FOperatorId ,FStaffId,FOperatorType_ETY,FEmpNumber,FName,FNumber,FEntity_FEntryId",
                FilterString = new System.Collections.Generic.List<object>() {
                    new { FieldName = "FOperatorType", Compare = "29", Value = type, Left = "", Right = "", Logic = 0 }
                },
                OrderString = "",
                TopRowCount = 0,
                StartRow = 0,
                Limit = 2000,
                SubSystemId = ""
            };
            var client = new GalaxyClient();
            var res = client.ExecuteBillQuery(request).Object<DocSelectResponse>();
            if (res.Data.Count() > 0)
            {
                var list = res.Data.Where(x => x.Last() == id).ToList();
                if (list.Count() > 0)
                {
                    return list.First().ToArray()[3];
                }
            }
            return "";
        }

        /// <summary>
        /// 处理仓位信息转换
        /// </summary>
        public StockLoc HandleSotkcLoc(string location)
        {
            // Only the field whose prefix letter matches is set. For example, "B12" fills
            // FSTOCKLOCID__FF100004, and a code that starts with anything outside A to F returns a
            // model with no field set.
            var model = new StockLoc();
            if (location.StartsWith("A"))
            {
                model.FSTOCKLOCID__FF100001 = new ERPNumberBase() { FNumber = location };
            }
            if (location.StartsWith("B"))
            {
                model.FSTOCKLOCID__FF100004 = new ERPNumberBase() { FNumber = location };
            }
            if (location.StartsWith("C"))
            {
                model.FSTOCKLOCID__FF100006 = new ERPNumberBase() { FNumber = location };
            }
            if (location.StartsWith("D"))
            {
                model.FSTOCKLOCID__FF100007 = new ERPNumberBase() { FNumber = location };
            }
            if (location.StartsWith("E"))
            {
                model.FSTOCKLOCID__FF100008 = new ERPNumberBase() { FNumber = location };
            }
            if (location.StartsWith("F"))
            {
                model.FSTOCKLOCID__FF100009 = new ERPNumberBase() { FNumber = location };
            }
            return model;
        }

        /// <summary>
        /// 处理仓位信息转换
        /// </summary>
        public Json HandleSotkcLocJson(string locationKey, IDbClient WhDB, string type = "")
        {
            const string sql = @"SELECT * from rm_stock_location where _flag = 1 and _key = '{0}'";

            // A key that AntiInject would change is refused with an empty Json, because the key is
            // formatted straight into the SQL text below.
            if (locationKey.AntiInject() != locationKey)
            {
                return new Json();
            }
            var stockLocationSql = string.Format(sql, locationKey);
            RStockLocation[] stockLocations = WhDB.Query<RStockLocation>(stockLocationSql);
            // Only rows with _flag = 1 count. No match gives an empty Json, and if several rows
            // match, the first one is used.
            if (stockLocations.Length < 1)
            {
                return new Json();
            }
            var stockLocation = stockLocations.First();

            var json = new Json();
            // type picks the property prefix: "src" and "dest" pick the source and destination
            // location fields, and anything else picks the plain one. For example, with
            // ERPDistrict 100004 and type "dest", the property is FDESTSTOCKLOCID__FF100004 and it
            // holds { FNumber = LocationName }.
            if ("src".Equals(type))
            {
                json.SetProperty("FSRCSTOCKLOCID__FF" + stockLocation.ERPDistrict, Json.From(new { FNumber = stockLocation.LocationName }));
            }
            else if ("dest".Equals(type))
            {
                json.SetProperty("FDESTSTOCKLOCID__FF" + stockLocation.ERPDistrict, Json.From(new { FNumber = stockLocation.LocationName }));
            }
            else
            {
                json.SetProperty("FSTOCKLOCID__FF" + stockLocation.ERPDistrict, Json.From(new { FNumber = stockLocation.LocationName }));
            }

            return json;
        }



    }
}
