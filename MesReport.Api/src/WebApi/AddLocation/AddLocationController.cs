/*
 * Exposes two POST endpoints that first ask AddLocationDal to create a stock or a storage
 * location. Only when that call returns "success" does the endpoint insert a matching row into
 * tstock or tstoragelocation. Both endpoints read fields from a dynamic request body and quote
 * them through EscapeSql. Each returns the DAL's result string wrapped in DataContent as JSON.
 */
using Apewer;
using System;
using Warehouse.DAL.Report;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi.AddLocation
{
    public class AddLocationController : ApiController
    {
        AddLocationDal dal = new AddLocationDal();
        /// <summary>
        /// 添加库存
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [Route("api/AddLocation/AddStock"), HttpPost]
        public IHttpActionResult AddStock(dynamic para)
        {
            var stand = para.stand;
            string result = dal.AddStock(stand);
            // The follow-up insert runs only on an exact "success"; any other string goes back to
            // the caller unchanged.
            if(result == "success")
            {
                string addstorage = "insert into [wh].[dbo].[tstock](name,area,type,person,phone,address,remark) \r\n            values ('" + EscapeSql(stand) + "','','成品仓','','','','')";
                dal.insert_sql1(addstorage);
            }
            return Json(new DataContent<string>(result));
        }
        /// <summary>
        /// 添加货位
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [Route("api/AddLocation/AddLocation"), HttpPost]
        public IHttpActionResult AddLocation(dynamic para)
        {
            var stand = para.stand;
            var location = para.location;

            string result = dal.AddLocation(stand, location);
            if (result == "success")
            {
                var addstoragelocation = "insert into [wh].[dbo].[tstoragelocation](locationname,stockid,slarea,changeuserid) values ('" + EscapeSql(location[0]) + "',' ";
                string addstoragelocation2 = addstoragelocation + EscapeSql(stand[0]) + "','','')";
                dal.insert_sql2(addstoragelocation2);
            }
            return Json(new DataContent<string>(result));
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal, so a'b becomes
        /// a''b; null stays null, which string concatenation then treats as empty.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }
    }
}
